using System;
using System.Windows.Forms;
using Dalriria.Core.Messenger;
using Zhwang.SuperNotifyIcon;

namespace Dalriria.UI
{
    /// <summary>
    /// Shows and hides MainWindow, shows sign-in results and balloon notifications.
    /// </summary>
    public class JSUIManager : IMessageListener, IDisposable
    {
        private MainWindow _mainWindow;
        private SuperNotifyIcon _notifyIcon;

        public string[] ListenTo { get; set; }

        /// <summary>
        /// Called on the UI thread, which then owns MainWindow.
        /// </summary>
        public static JSUIManager Create()
        {
            var uiManager = new JSUIManager();
            uiManager._mainWindow = new MainWindow();
            return uiManager;
        }

        public void ReceiveMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.SetupNotifier)
            {
                _notifyIcon = (SuperNotifyIcon)msg.Data;
                return;
            }
            // Messages arrive on the sender's thread; the window is handled on its own.
            _mainWindow.Dispatcher.BeginInvoke((Action)(() => HandleMessage(msg)));
        }

        private void HandleMessage(JSMessage msg)
        {
            if (msg.Name == JSMessageNames.ApplicationStarted)
            {
                if (!(bool)msg.Data)
                {
                    _mainWindow.Show();
                }
            }
            else if (msg.Name == JSMessageNames.ToggleWindowVisibility)
            {
                if (_mainWindow.IsVisible)
                {
                    _mainWindow.Hide();
                }
                else
                {
                    _mainWindow.Show();
                    _mainWindow.Activate();
                }
            }
            else if (msg.Name == JSMessageNames.ShowNotification)
            {
                if (_notifyIcon != null)
                {
                    _notifyIcon.NotifyIcon.ShowBalloonTip(5000, "Dalriria", (string)msg.Data, ToolTipIcon.Info);
                }
            }
            else if (msg.Name == JSMessageNames.LoginResult)
            {
                _mainWindow.ShowLoginResult((bool)msg.Data);
            }
        }

        public void Dispose()
        {
        }
    }
}
