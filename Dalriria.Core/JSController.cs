/*
 * Reacts to application messages through the shared MessageManager: start-up triggers the update
 * check and a start announcement, a login request posts the credentials and answers with a true or
 * false LoginResult, upload events become a clipboard copy and a notification, and a print-screen
 * toggle becomes a capture request. Each reply is sent synchronously on the thread that delivered
 * the incoming message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Newtonsoft.Json;

namespace Dalriria.Core
{
    /// <summary>
    /// Starts the application, signs the user in and turns upload events into clipboard links and
    /// notifications.
    /// </summary>
    public class JSController : IMessageListener, IDisposable
    {
        private readonly MessageManager _messageManager = MessageManager.Shared;

        /// <summary>
        /// Set by the caller after construction; a message reaches ReceiveMessage only when its
        /// name is in this array.
        /// </summary>
        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.InitApplication)
            {
                _messageManager.SendMessage(new JSMessage(JSMessageNames.StartUpdater));
                _messageManager.SendMessage(new JSMessage(JSMessageNames.ApplicationStarted, msg.Data));
            }
            else if (msg.Name == JSMessageNames.LoginUser)
            {
                // Data must be a dictionary with string Email and Password entries; any other
                // shape throws an invalid cast or a missing-key exception here.
                var credentials = (IDictionary<string, object>)msg.Data;
                _messageManager.SendMessage(new JSMessage(JSMessageNames.LoginResult, Login((string)credentials["Email"], (string)credentials["Password"])));
            }
            else if (msg.Name == JSMessageNames.FilesReceivedForUpload)
            {
                _messageManager.SendMessage(new JSMessage(JSMessageNames.FilesReadyToUpload, msg.Data));
            }
            else if (msg.Name == JSMessageNames.UploadComplete)
            {
                var result = (IDictionary<string, object>)msg.Data;
                // Picks the ShortLink entry when PostAction is CopyShortenedLinkToClipboard, else
                // the Link entry; UploadManager fills both from the server's reply.
                bool shortened = (JSPostUploadAction)result["PostAction"] == JSPostUploadAction.CopyShortenedLinkToClipboard;
                string link = (string)result[shortened ? "ShortLink" : "Link"];
                // Blocks until the clipboard thread finishes, so the notification goes out only
                // after the copy.
                CopyToClipboard(link);
                _messageManager.SendMessage(new JSMessage(JSMessageNames.ShowNotification, "Link copied to the clipboard: " + link));
            }
            else if (msg.Name == JSMessageNames.UploadFailed)
            {
                var failure = (IDictionary<string, object>)msg.Data;
                _messageManager.SendMessage(new JSMessage(JSMessageNames.ShowNotification, String.Format("Upload of {0} failed: {1}", failure["File"], failure["Error"])));
            }
            else if (msg.Name == JSMessageNames.TogglePrintScreen)
            {
                _messageManager.SendMessage(new JSMessage(JSMessageNames.CaptureScreenshot));
            }
        }

        /// <summary>
        /// Posts the credentials and stores the user's details and token when the server takes them.
        /// </summary>
        private static bool Login(string email, string password)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var form = new NameValueCollection() { { "email", email }, { "password", password } };
                    // Posts email and password as URL-encoded form fields and decodes the reply
                    // bytes as UTF-8 text.
                    string json = Encoding.UTF8.GetString(client.UploadValues(Settings.Default.ServerUrl + "login", form));
                    // The reply must hold FirstName, LastName and Token; a missing one throws
                    // KeyNotFoundException, which the WebException catch below lets through to the
                    // caller.
                    var user = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    UserData.SetUserSettingsForKey("Email", email);
                    UserData.SetUserSettingsForKey("FirstName", user["FirstName"]);
                    UserData.SetUserSettingsForKey("LastName", user["LastName"]);
                    UserData.SetUserSettingsForKey("Token", user["Token"]);
                    return true;
                }
            }
            catch (WebException)
            {
                // WebClient also raises WebException for HTTP error statuses, so a refused login
                // yields false rather than an exception.
                return false;
            }
        }

        /// <summary>
        /// The clipboard needs an STA thread, and upload events arrive on background threads.
        /// </summary>
        private static void CopyToClipboard(string text)
        {
            var thread = new Thread(() => Clipboard.SetText(text));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        public void Dispose()
        {
        }
    }
}
