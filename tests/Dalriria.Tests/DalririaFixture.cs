using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dalriria.Core;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Dalriria.Core.Network;
using Dalriria.Core.Utils;
using Xunit;

namespace Dalriria.Tests
{
    [CollectionDefinition("Dalriria")]
    public class DalririaCollection : ICollectionFixture<DalririaFixture>
    {
    }

    /// <summary>
    /// The server stand-in on a free localhost port, and the managers on MessageManager.Shared with
    /// the messages Program gives them.
    /// </summary>
    public class DalririaFixture
    {
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "dalriria-tests-" + Guid.NewGuid().ToString("N"));

        public string ServerUrl { get; }

        public DalririaFixture()
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "accounts.txt"), "ann@example.com secret Ann Lee\n");
            ServerUrl = "http://localhost:" + FreePort() + "/";
            string[] args = { new Uri(ServerUrl).Port.ToString(), DataFolder };
            var server = new Thread(() => Assembly.Load("DalririaServer").EntryPoint.Invoke(null, new object[] { args }));
            server.IsBackground = true;
            server.Start();
            UserData.SetSettingsForKey("ServerUrl", ServerUrl);
            while (!IsServing())
            {
                Thread.Sleep(100);
            }

            var messages = MessageManager.Shared;
            messages.AddMessageListener(new JSController() { ListenTo = new[] { JSMessageNames.InitApplication, JSMessageNames.LoginUser, JSMessageNames.UploadComplete, JSMessageNames.FilesReceivedForUpload, JSMessageNames.UploadFailed, JSMessageNames.TogglePrintScreen } });
            messages.AddMessageListener(new UploadManager() { ListenTo = new[] { JSMessageNames.FilesReadyToUpload, JSMessageNames.ApplicationState, JSMessageNames.UploadFileAndDelete } });
            messages.AddMessageListener(new SnapshotManager() { ListenTo = new[] { JSMessageNames.CaptureScreenshot, JSMessageNames.ApplicationState } });
            messages.AddMessageListener(new JSUpdater() { ListenTo = new[] { JSMessageNames.StartUpdater, JSMessageNames.ApplyUpdates } });
            messages.AddMessageListener(new JSShellManager() { ListenTo = new[] { JSMessageNames.FilesReceivedFromExtension, JSMessageNames.ApplicationState } });
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private bool IsServing()
        {
            try
            {
                new WebClient().DownloadData(ServerUrl + "ping");
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public static string ReadClipboard()
        {
            string text = null;
            var thread = new Thread(() => text = Clipboard.GetText());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return text;
        }
    }

    /// <summary>
    /// Records the messages it listens to, from the moment it is added.
    /// </summary>
    public class Recorder : IMessageListener
    {
        private readonly BlockingCollection<JSMessage> _received = new BlockingCollection<JSMessage>();

        public string[] ListenTo { get; set; }

        public Recorder(params string[] names)
        {
            ListenTo = names;
            MessageManager.Shared.AddMessageListener(this);
        }

        public void ReceiveMessage(JSMessage msg)
        {
            _received.Add(msg);
        }

        /// <summary>
        /// The next message that matches, waiting up to 20 seconds.
        /// </summary>
        public JSMessage Next(Func<JSMessage, bool> match = null)
        {
            JSMessage msg;
            while (_received.TryTake(out msg, 20000))
            {
                if (match == null || match(msg))
                {
                    return msg;
                }
            }
            throw new TimeoutException("No message among " + String.Join(", ", ListenTo));
        }

        public bool IsEmpty(int waitMs)
        {
            Thread.Sleep(waitMs);
            return _received.Count == 0;
        }
    }
}
