using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Dalriria.Updater
{
    /// <summary>
    /// Dalriria.Updater.exe ZIP FOLDER RESTART: once Dalriria has exited, unpacks the zip over the
    /// folder, deletes the zip and, when RESTART is True, starts Dalriria.exe again.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string zip = args[0];
            string folder = args[1];
            bool restart = args.Length > 2 && Boolean.Parse(args[2]);

            while (Process.GetProcessesByName("Dalriria").Length > 0)
            {
                Thread.Sleep(500);
            }

            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(folder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Folder entries have no name and nothing to write.
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
            File.Delete(zip);

            if (restart)
            {
                Process.Start(Path.Combine(folder, "Dalriria.exe"));
            }
        }
    }
}
