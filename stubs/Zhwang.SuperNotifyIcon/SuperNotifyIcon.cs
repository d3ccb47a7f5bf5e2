// Stand-in for the Zhwang.SuperNotifyIcon library: a Windows Forms NotifyIcon, and a small drop
// window over the tray corner that raises DragEnter, DragLeave and DragDrop.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zhwang.SuperNotifyIcon
{
    public class SuperNotifyIcon : IDisposable
    {
        private const int DropSize = 48;
        private readonly NotifyIcon _notifyIcon = new NotifyIcon();
        private Form _dropWindow;

        public event DragEventHandler DragEnter;
        public event EventHandler DragLeave;
        public event DragEventHandler DragDrop;

        public NotifyIcon NotifyIcon
        {
            get
            {
                return _notifyIcon;
            }
        }

        public Icon Icon
        {
            get
            {
                return _notifyIcon.Icon;
            }
            set
            {
                _notifyIcon.Icon = value;
            }
        }

        public string Text
        {
            get
            {
                return _notifyIcon.Text;
            }
            set
            {
                _notifyIcon.Text = value;
            }
        }

        /// <summary>
        /// Places the drop window over the tray corner of the primary screen. It is all but
        /// transparent unless showWindow asks to see where it lies.
        /// </summary>
        public void InitDrop(bool showWindow = false)
        {
            if (_dropWindow == null)
            {
                _dropWindow = new Form();
                _dropWindow.FormBorderStyle = FormBorderStyle.None;
                _dropWindow.ShowInTaskbar = false;
                _dropWindow.TopMost = true;
                _dropWindow.AllowDrop = true;
                _dropWindow.StartPosition = FormStartPosition.Manual;
                _dropWindow.Size = new Size(DropSize, DropSize);
                _dropWindow.DragEnter += (sender, e) => DragEnter?.Invoke(this, e);
                _dropWindow.DragLeave += (sender, e) => DragLeave?.Invoke(this, e);
                _dropWindow.DragDrop += (sender, e) => DragDrop?.Invoke(this, e);
            }
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            _dropWindow.Location = new Point(screen.Right - DropSize, screen.Bottom - DropSize);
            _dropWindow.Opacity = showWindow ? 0.5 : 0.01;
            _dropWindow.Show();
        }

        public void Dispose()
        {
            _notifyIcon.Dispose();
            if (_dropWindow != null)
            {
                _dropWindow.Dispose();
            }
        }
    }
}
