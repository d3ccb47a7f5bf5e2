/*
 * Takes upload requests from messages and runs each one on its own background thread; the threads
 * wait on one lock, so uploads run one after another, though not necessarily in the order they
 * were requested. Each upload is a POST to ServerUrl with the stored token as the Authorization
 * header. File bodies are streamed in 64 KB chunks with progress messages, and the Link and
 * ShortLink of the JSON reply go out in UploadComplete, while any exception becomes UploadFailed
 * instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Newtonsoft.Json;

namespace Dalriria.Core.Network
{
    /// <summary>
    /// Uploads files and links to the server on background threads, one at a time, and reports
    /// progress, the links or the failure.
    /// </summary>
    public class UploadManager : IMessageListener, IDisposable
    {
        #region Private Variables

        private readonly MessageManager _messageManager = MessageManager.Shared;
        private readonly object _uploadLock = new object();
        /// <summary>
        /// The most recent request, kept so Dispose can abort it; upload threads write it and
        /// Dispose reads it without a lock.
        /// </summary>
        private HttpWebRequest _request;
        /// <summary>
        /// Checked under _uploadLock before each upload starts; Dispose sets it without the lock,
        /// so an upload already running is only stopped through _request.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Implement Message Listener

        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.FilesReadyToUpload)
            {
                var dict = (IDictionary<string, object>)msg.Data;
                // The cast throws on the sending thread, before any upload starts, if PostAction
                // is missing or is not a JSPostUploadAction.
                var postAction = (JSPostUploadAction)dict["PostAction"];
                if (dict.ContainsKey("URL"))
                {
                    string url = (string)dict["URL"];
                    StartUpload(() => Upload("upload?url=" + Uri.EscapeDataString(url), url, null, postAction));
                }
                else
                {
                    string folder = (string)dict["Destination"];
                    StartUpload(() =>
                    {
                        // All files of one message upload within a single hold of the lock, so
                        // another message's uploads cannot interleave with them; a failure on one
                        // file does not stop the rest.
                        foreach (string file in (string[])dict["FileList"])
                        {
                            UploadFile(file, folder, postAction);
                        }
                    });
                }
            }
            else if (msg.Name == JSMessageNames.UploadFileAndDelete)
            {
                string file = (string)msg.Data;
                // The post action comes from the saved UploadAction setting rather than from the
                // message.
                var postAction = (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction");
                StartUpload(() =>
                {
                    if (UploadFile(file, "My Uploads", postAction))
                    {
                        // The file is deleted only when Upload returned true, so a failed upload
                        // leaves it in place.
                        File.Delete(file);
                    }
                });
            }
        }

        #endregion

        #region Uploads

        private void StartUpload(Action upload)
        {
            var thread = new Thread(() =>
            {
                lock (_uploadLock)
                {
                    if (!_disposed)
                    {
                        upload();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private bool UploadFile(string file, string folder, JSPostUploadAction postAction)
        {
            string query = "upload?name=" + Uri.EscapeDataString(Path.GetFileName(file)) + "&folder=" + Uri.EscapeDataString(folder);
            return Upload(query, file, file, postAction);
        }

        /// <summary>
        /// Posts the file's bytes, or an empty body when file is null, and sends UploadComplete or
        /// UploadFailed for the item.
        /// </summary>
        private bool Upload(string query, string item, string file, JSPostUploadAction postAction)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Settings.Default.ServerUrl + query);
                request.Method = "POST";
                request.Headers[HttpRequestHeader.Authorization] = UserSettings.Default.Token;
                // Without write buffering the body streams straight to the network, which requires
                // ContentLength to be set before the request stream is opened, as both branches
                // below do.
                request.AllowWriteStreamBuffering = false;
                _request = request;
                if (file == null)
                {
                    request.ContentLength = 0;
                }
                else
                {
                    WriteBody(request, file);
                }

                Dictionary<string, string> links;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // The reply must be a JSON object with Link and ShortLink entries; a missing
                    // key throws into the catch below and is reported as a failure.
                    links = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                }
                _messageManager.SendMessage(new JSMessage(JSMessageNames.UploadComplete, new Dictionary<string, object>()
                {
                    { "Link", links["Link"] },
                    { "ShortLink", links["ShortLink"] },
                    { "PostAction", postAction }
                }));
                return true;
            }
            catch (Exception ex)
            {
                _messageManager.SendMessage(new JSMessage(JSMessageNames.UploadFailed, new Dictionary<string, object>()
                {
                    { "File", item },
                    { "Error", ex.Message }
                }));
                return false;
            }
        }

        /// <summary>
        /// Writes the file as the request body, sending UploadProgress with the frame 0..10 each
        /// time the written tenth changes.
        /// </summary>
        private void WriteBody(HttpWebRequest request, string file)
        {
            using (var input = File.OpenRead(file))
            {
                long length = input.Length;
                request.ContentLength = length;
                using (var body = request.GetRequestStream())
                {
                    var buffer = new byte[65536];
                    long written = 0;
                    int frame = 0;
                    int read;
                    _messageManager.SendMessage(new JSMessage(JSMessageNames.UploadProgress, frame));
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        written += read;
                        // Example: a 1,000,000-byte file read in 65,536-byte chunks reaches
                        // 131,072 bytes after two reads, and 131072*10/1000000 = 1, so frame 1 is
                        // sent; frames only increase, ending at 10. An empty file sends frame 0
                        // and nothing more, because the loop never runs.
                        if ((int)(written * 10 / length) != frame)
                        {
                            frame = (int)(written * 10 / length);
                            _messageManager.SendMessage(new JSMessage(JSMessageNames.UploadProgress, frame));
                        }
                    }
                }
            }
        }

        #endregion

        public void Dispose()
        {
            _disposed = true;
            if (_request != null)
            {
                _request.Abort();
            }
        }
    }
}
