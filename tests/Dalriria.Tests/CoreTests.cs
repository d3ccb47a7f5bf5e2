using Dalriria.Core;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Xunit;

namespace Dalriria.Tests
{
    [Collection("Dalriria")]
    public class CoreTests
    {
        [Fact]
        public void MessageManagerDeliversOnlyToListenersOfTheName()
        {
            var wanted = new Recorder("Tests.Wanted");
            var other = new Recorder("Tests.Other");

            MessageManager.Shared.SendMessage(new JSMessage("Tests.Wanted", 7));

            Assert.Equal(7, wanted.Next().Data);
            Assert.True(other.IsEmpty(0));
        }

        [Fact]
        public void StoredUploadActionComesBackAsPostUploadAction()
        {
            UserData.SetSettingsForKey("UploadAction", JSPostUploadAction.CopyShortenedLinkToClipboard);
            Settings.Default.Reload();

            Assert.Equal(JSPostUploadAction.CopyShortenedLinkToClipboard, (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction"));
            UserData.SetSettingsForKey("UploadAction", JSPostUploadAction.CopyLinkToClipboard);
        }

        [Fact]
        public void ValidateUrlTakesHttpUrlsOnly()
        {
            Assert.True(JSHelperFuncs.ValidateUrl("https://example.com/a?b=c"));
            Assert.True(JSHelperFuncs.ValidateUrl("http://localhost:8080/"));
            Assert.False(JSHelperFuncs.ValidateUrl("just some text"));
            Assert.False(JSHelperFuncs.ValidateUrl(""));
            Assert.False(JSHelperFuncs.ValidateUrl("ftp://example.com/a"));
        }
    }
}
