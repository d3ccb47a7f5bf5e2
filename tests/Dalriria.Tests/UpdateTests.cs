/*
 * Exercises the updater in two ways, with both tests running against a shared fixture. The first
 * sends StartUpdater messages after writing a server version and zip under the fixture's data
 * folder. It then checks that the local update.zip and the ApplyUpdateOnNextLaunch flag appear
 * together, and only for a newer version. The second builds a zip, invokes the Dalriria.Updater
 * entry point by reflection and checks that the zip's contents replace the folder's.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Dalriria.Core;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Xunit;

namespace Dalriria.Tests
{
    [Collection("Dalriria")]
    public class UpdateTests
    {
        /// <summary>
        /// Local path where a downloaded update is expected to land; its existence is compared with
        /// the apply-on-next-launch flag.
        /// </summary>
        private static readonly string UpdateZip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalriria", "update.zip");
        private readonly DalririaFixture _fixture;

        public UpdateTests(DalririaFixture fixture)
        {
            _fixture = fixture;
            // The tests rely on this server serving the fixture's DataFolder, since the downloaded
            // zip must match the text written there.
            UserData.SetSettingsForKey("ServerUrl", fixture.ServerUrl);
        }

        /// <summary>
        /// Returns the flag after one updater run, and asserts it matches whether the zip was
        /// downloaded.
        /// </summary>
        private bool StartUpdaterWithServerVersion(string version)
        {
            string folder = Path.Combine(_fixture.DataFolder, "update");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "version.txt"), version);
            File.WriteAllText(Path.Combine(folder, "update.zip"), "zip " + version);
            // Clearing the old zip and flag first means the result reflects only this run.
            File.Delete(UpdateZip);
            UserData.SetSettingsForKey("ApplyUpdateOnNextLaunch", false);

            MessageManager.Shared.SendMessage(new JSMessage(JSMessageNames.StartUpdater));

            Assert.Equal(File.Exists(UpdateZip), Settings.Default.ApplyUpdateOnNextLaunch);
            return Settings.Default.ApplyUpdateOnNextLaunch;
        }

        [Fact]
        public void OnlyANewerVersionIsDownloaded()
        {
            // A server version equal to the running assembly's is expected to download nothing,
            // while 99.0 is expected to count as newer.
            Assert.False(StartUpdaterWithServerVersion(typeof(Settings).Assembly.GetName().Version.ToString()));
            Assert.True(StartUpdaterWithServerVersion("99.0"));
            Assert.Equal("zip 99.0", File.ReadAllText(UpdateZip));
            // Cleanup removes the served folder, the zip and the flag for other tests in the
            // shared collection.
            Directory.Delete(Path.Combine(_fixture.DataFolder, "update"), true);
            File.Delete(UpdateZip);
            UserData.SetSettingsForKey("ApplyUpdateOnNextLaunch", false);
        }

        [Fact]
        public void UpdaterUnpacksTheZipOverTheFolder()
        {
            string folder = Path.Combine(_fixture.DataFolder, "program");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Dalriria.Core.dll"), "old");
            string zip = Path.Combine(_fixture.DataFolder, "program.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("Dalriria.Core.dll").Open()))
                {
                    writer.Write("new");
                }
                // The trailing slash makes this a directory entry; the assertion below expects it
                // to become a folder.
                archive.CreateEntry("Resources/");
            }

            // Arguments are passed in order: the zip path, the target folder, then "False".
            Assembly.Load("Dalriria.Updater").EntryPoint.Invoke(null, new object[] { new[] { zip, folder, "False" } });

            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "Dalriria.Core.dll")));
            Assert.True(Directory.Exists(Path.Combine(folder, "Resources")));
            // The updater is expected to delete the zip after unpacking it.
            Assert.False(File.Exists(zip));
        }
    }
}
