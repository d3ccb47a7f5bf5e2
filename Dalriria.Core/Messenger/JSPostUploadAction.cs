/*
 * Decides which link UploadComplete copies: the full Link or the ShortLink.
 */
namespace Dalriria.Core.Messenger
{
    public enum JSPostUploadAction
    {
        CopyLinkToClipboard,
        CopyShortenedLinkToClipboard
    }
}
