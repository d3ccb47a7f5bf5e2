using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Dalriria.Core;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Dalriria.Core.Utils;
using Xunit;

namespace Dalriria.Tests
{
    [Collection("Dalriria")]
    public class SharingTests
    {
        private readonly DalririaFixture _fixture;
        private readonly MessageManager _messages = MessageManager.Shared;

        public SharingTests(DalririaFixture fixture)
        {
            _fixture = fixture;
            UserData.SetSettingsForKey("ServerUrl", fixture.ServerUrl);
            Assert.True(SignIn("secret"));
        }

        private bool SignIn(string password)
        {
            var results = new Recorder(JSMessageNames.LoginResult);
            _messages.SendMessage(new JSMessage(JSMessageNames.LoginUser, new Dictionary<string, object>() { { "Email", "ann@example.com" }, { "Password", password } }));
            return (bool)results.Next().Data;
        }

        private static IDictionary<string, object> Data(JSMessage msg)
        {
            return (IDictionary<string, object>)msg.Data;
        }

        private static string TempFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void InitApplicationStartsTheUpdaterThenTheApplication()
        {
            var recorder = new Recorder(JSMessageNames.StartUpdater, JSMessageNames.ApplicationStarted);

            _messages.SendMessage(new JSMessage(JSMessageNames.InitApplication, true));

            Assert.Equal(JSMessageNames.StartUpdater, recorder.Next().Name);
            Assert.Equal(true, recorder.Next().Data);
        }

        [Fact]
        public void SignInStoresTheUserOnlyWithTheRightPassword()
        {
            UserData.SetUserSettingsForKey("FirstName", "");

            Assert.False(SignIn("wrong"));
            Assert.Equal("", UserData.GetUserSettingsForKey("FirstName"));

            Assert.True(SignIn("secret"));
            Assert.Equal("Ann", UserData.GetUserSettingsForKey("FirstName"));
            Assert.Equal("Lee", UserData.GetUserSettingsForKey("LastName"));
            Assert.NotEqual("", UserData.GetUserSettingsForKey("Token"));
        }

        [Fact]
        public void DroppedFilesGiveLinksOnTheClipboardThatServeThem()
        {
            var recorder = new Recorder(JSMessageNames.UploadComplete, JSMessageNames.UploadProgress);
            string[] files = { TempFile("first " + new string('a', 1000000)), TempFile("second") };

            _messages.SendMessage(new JSMessage(JSMessageNames.FilesReceivedForUpload, new Dictionary<string, object>()
            {
                { "FileList", files },
                { "PostAction", JSPostUploadAction.CopyLinkToClipboard },
                { "Destination", "My Uploads" }
            }));

            var frames = new List<int>();
            var links = new List<string>();
            while (links.Count < 2)
            {
                JSMessage msg = recorder.Next();
                if (msg.Name == JSMessageNames.UploadProgress)
                {
                    frames.Add((int)msg.Data);
                }
                else
                {
                    links.Add((string)Data(msg)["Link"]);
                }
            }
            Assert.Equal(links[1], DalririaFixture.ReadClipboard());
            Assert.Equal(files.Select(File.ReadAllText), links.Select(link => new WebClient().DownloadString(link)));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 0, 10 }, frames);
        }

        [Fact]
        public void ShortenedActionCopiesAShortLinkToTheFile()
        {
            var recorder = new Recorder(JSMessageNames.UploadComplete);
            string file = TempFile("short");

            _messages.SendMessage(new JSMessage(JSMessageNames.FilesReceivedForUpload, new Dictionary<string, object>()
            {
                { "FileList", new[] { file } },
                { "PostAction", JSPostUploadAction.CopyShortenedLinkToClipboard },
                { "Destination", "My Uploads" }
            }));

            var result = Data(recorder.Next());
            string copied = DalririaFixture.ReadClipboard();
            Assert.Equal(result["ShortLink"], copied);
            Assert.NotEqual(result["Link"], copied);
            Assert.Equal("short", new WebClient().DownloadString(copied));
        }

        [Fact]
        public void DroppedUrlGivesALinkThatLeadsToIt()
        {
            var recorder = new Recorder(JSMessageNames.UploadComplete);
            string url = "https://example.com/page?q=1";

            _messages.SendMessage(new JSMessage(JSMessageNames.FilesReceivedForUpload, new Dictionary<string, object>()
            {
                { "URL", url },
                { "PostAction", JSPostUploadAction.CopyLinkToClipboard }
            }));

            var request = (HttpWebRequest)WebRequest.Create((string)Data(recorder.Next())["Link"]);
            request.AllowAutoRedirect = false;
            using (var response = request.GetResponse())
            {
                Assert.Equal(url, response.Headers["Location"]);
            }
        }

        [Fact]
        public void UploadFileAndDeleteDeletesOnlyAnUploadedFile()
        {
            var recorder = new Recorder(JSMessageNames.UploadComplete, JSMessageNames.UploadFailed, JSMessageNames.ShowNotification);
            string uploaded = TempFile("note");
            string kept = TempFile("kept");

            _messages.SendMessage(new JSMessage(JSMessageNames.UploadFileAndDelete, uploaded));
            Assert.Equal("note", new WebClient().DownloadString((string)Data(recorder.Next(msg => msg.Name == JSMessageNames.UploadComplete))["Link"]));
            Assert.False(File.Exists(uploaded));

            UserData.SetSettingsForKey("ServerUrl", "http://localhost:" + DalririaFixture.FreePort() + "/");
            _messages.SendMessage(new JSMessage(JSMessageNames.UploadFileAndDelete, kept));
            // JSController answers UploadFailed with ShowNotification before the recorder sees it.
            Assert.Contains(kept, (string)recorder.Next(msg => msg.Name == JSMessageNames.ShowNotification).Data);
            Assert.Equal(kept, Data(recorder.Next(msg => msg.Name == JSMessageNames.UploadFailed))["File"]);
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void TogglePrintScreenUploadsAPng()
        {
            var recorder = new Recorder(JSMessageNames.UploadComplete);

            _messages.SendMessage(new JSMessage(JSMessageNames.TogglePrintScreen));

            byte[] png = new WebClient().DownloadData((string)Data(recorder.Next())["Link"]);
            Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
        }

        [Fact]
        public void ApplicationCheckerReportsReachableAndAuthenticatedOnlyWhenTrue()
        {
            var states = new Recorder(JSMessageNames.ApplicationState);
            const JSApplicationState both = JSApplicationState.DalririaReachable | JSApplicationState.Authenticated;

            using (new ApplicationChecker())
            {
                Assert.Equal(both, (JSApplicationState)states.Next().Data & both);
            }

            UserData.SetUserSettingsForKey("Token", "");
            UserData.SetSettingsForKey("ServerUrl", "http://localhost:" + DalririaFixture.FreePort() + "/");
            using (new ApplicationChecker())
            {
                Assert.Equal((JSApplicationState)0, (JSApplicationState)states.Next(msg => ((JSApplicationState)msg.Data & both) != both).Data & both);
            }
        }
    }
}
