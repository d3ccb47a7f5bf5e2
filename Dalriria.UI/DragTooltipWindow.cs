using System.Windows;
using System.Windows.Controls;

namespace Dalriria.UI
{
    /// <summary>
    /// Shown beside the cursor while files are dragged over the tray icon.
    /// </summary>
    public class DragTooltipWindow : Window
    {
        public DragTooltipWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Width = 120;
            Height = 36;
            Content = new TextBlock() { Text = "Drop to share", Margin = new Thickness(8) };
        }
    }
}
