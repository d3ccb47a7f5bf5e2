using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Newtonsoft.Json;

namespace Dalriria.Core.Network
{
    /// <summary>
    /// Downloads a newer version from the server and hands it to Dalriria.Updater.exe.
    /// </summary>
    public class JSUpdater : IMessageListener
    {
        private static readonly string UpdateZip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalriria", "update.zip");

        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.StartUpdater)
            {
                CheckForUpdate();
            }
        }

        /// <summary>
        /// Starts the updater with the downloaded zip, this program's folder and the restart flag.
        /// </summary>
        public void ApplyUpdates(bool restart)
        {
            if (!File.Exists(UpdateZip))
            {
                return;
            }
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            Process.Start(Path.Combine(folder, "Dalriria.Updater.exe"), String.Format("\"{0}\" \"{1}\" {2}", UpdateZip, folder, restart));
        }

        private void CheckForUpdate()
        {
            try
            {
                using (var client = new WebClient())
                {
                    var update = JsonConvert.DeserializeObject<Dictionary<string, string>>(client.DownloadString(Settings.Default.ServerUrl + "update"));
                    if (new Version(update["Version"]) <= typeof(JSUpdater).Assembly.GetName().Version)
                    {
                        return;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(UpdateZip));
                    client.DownloadFile(update["Url"], UpdateZip);
                    UserData.SetSettingsForKey("ApplyUpdateOnNextLaunch", true);
                }
            }
            catch (WebException)
            {
                // No update on the server, or the server is out of reach: nothing to apply.
            }
        }
    }
}
