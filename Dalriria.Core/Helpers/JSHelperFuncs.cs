using System;
using System.IO;

namespace Dalriria.Core.Helpers
{
    public static class JSHelperFuncs
    {
        /// <summary>
        /// A new text file name in the temp folder for a dropped note.
        /// </summary>
        public static string GetNoteFileName()
        {
            return Path.Combine(Path.GetTempPath(), "Note " + TimeStamp() + ".txt");
        }

        /// <summary>
        /// A new PNG file name, in the temp folder when temporary, else in the user's Pictures folder.
        /// </summary>
        public static string GetScreenshotName(bool temporary)
        {
            string folder = temporary ? Path.GetTempPath() : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            return Path.Combine(folder, "Screenshot " + TimeStamp() + ".png");
        }

        /// <summary>
        /// True for an absolute http or https URL.
        /// </summary>
        public static bool ValidateUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private static string TimeStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss.fff");
        }
    }
}
