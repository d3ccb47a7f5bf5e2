/*
 * A background thread serves a named pipe forever and turns each connection's text into a
 * FilesReceivedFromExtension message. This listener then queues those paths and releases the whole
 * queue as one FilesReceivedForUpload once the latest ApplicationState holds the signed-in,
 * connected and reachable flags. Both a file arrival and each state update try to flush the queue,
 * so files wait at most until the next state message after those conditions are met.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;

namespace Dalriria.Core.Utils
{
    /// <summary>
    /// Receives file paths from the command line and from later starts over the named pipe, and
    /// queues them until the user is signed in and Dalriria can be reached.
    /// </summary>
    public class JSShellManager : IMessageListener
    {
        #region Private Variables

        private const string PipeName = "Dalriria.WindowsApp.Pipe";
        /// <summary>
        /// All three bits must be set and extra bits do not matter, so 7 passes and 3 does not.
        /// </summary>
        private const JSApplicationState ReadyState = JSApplicationState.Authenticated | JSApplicationState.HasConnectivity | JSApplicationState.DalririaReachable;
        private readonly MessageManager _messageManager = MessageManager.Shared;
        private readonly List<string> _queue = new List<string>();
        /// <summary>
        /// Starts with no flags, so nothing is sent before the first ApplicationState arrives.
        /// </summary>
        private JSApplicationState _appState;

        #endregion

        public string[] ListenTo { get; set; }

        public JSShellManager()
        {
            var thread = new Thread(RunPipeServer);
            thread.IsBackground = true;
            thread.Start();
        }

        #region Implement Message Listener

        public void ReceiveMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.FilesReceivedFromExtension)
            {
                lock (_queue)
                {
                    _queue.AddRange((string[])msg.Data);
                }
                SendQueuedFiles();
            }
            else if (msg.Name == JSMessageNames.ApplicationState)
            {
                _appState = (JSApplicationState)msg.Data;
                SendQueuedFiles();
            }
        }

        #endregion

        #region Helpers

        private void SendQueuedFiles()
        {
            string[] files;
            lock (_queue)
            {
                if ((_appState & ReadyState) != ReadyState || _queue.Count == 0)
                {
                    return;
                }
                files = _queue.ToArray();
                // Taking and clearing the queue in one hold of the lock means each path is sent
                // once, even when two threads flush at the same time; the message goes out after
                // the lock is released.
                _queue.Clear();
            }
            _messageManager.SendMessage(new JSMessage(JSMessageNames.FilesReceivedForUpload, new Dictionary<string, object>()
            {
                { "FileList", files },
                { "PostAction", (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction") },
                { "Destination", "My Uploads" }
            }));
        }

        /// <summary>
        /// Each connection carries one "::"-joined list of paths.
        /// </summary>
        private void RunPipeServer()
        {
            while (true)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(PipeName, PipeDirection.In))
                    {
                        server.WaitForConnection();
                        string text = new StreamReader(server).ReadToEnd();
                        // Example: "a.txt::b.txt::" becomes a.txt and b.txt, because empty pieces
                        // are dropped; an empty write sends an empty array, which adds nothing to
                        // the queue.
                        _messageManager.SendMessage(new JSMessage(JSMessageNames.FilesReceivedFromExtension, text.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries)));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        #endregion
    }
}
