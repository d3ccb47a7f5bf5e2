using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;

namespace Dalriria.Core.Utils
{
    public class SnapshotManager : IMessageListener
    {
        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.CaptureScreenshot)
            {
                MessageManager.Shared.SendMessage(new JSMessage(JSMessageNames.UploadFileAndDelete, CaptureScreen()));
            }
        }

        /// <summary>
        /// Saves the whole virtual screen, every monitor, as a PNG in the temp folder.
        /// </summary>
        private static string CaptureScreen()
        {
            string filePath = JSHelperFuncs.GetScreenshotName(true);
            Rectangle bounds = SystemInformation.VirtualScreen;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bitmap.Save(filePath, ImageFormat.Png);
            }
            return filePath;
        }
    }
}
