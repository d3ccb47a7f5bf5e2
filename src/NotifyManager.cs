/*
 * Puts the application's tray icon on screen and turns user actions on it into MessageManager
 * messages. Clicks toggle the main window or print-screen mode, and files, text, URLs or bitmaps
 * dropped on the icon become upload messages. It also receives messages and changes the icon and
 * its hover text to match the ApplicationState flags, the upload progress frames and a short-lived
 * done icon. The constructor builds the icon and records its thread's dispatcher. After that,
 * ReceiveMessage and the done timer drive the icon image, and the drag handlers read the same
 * _appState to decide whether drag feedback is shown. Dispose raises closing before it releases
 * the icon.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;
using Dalriria.UI;
using Dalriria.UI.Helpers;
using Zhwang.SuperNotifyIcon;
using Action = System.Action;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using Key = System.Windows.Input.Key;
using MessageBox = System.Windows.Forms.MessageBox;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace Dalriria
{
    /// <summary>
    /// Owns the SuperNotifyIcon and a DragTooltipWindow that is created on first use.
    /// </summary>
    internal class NotifyManager : IMessageListener, IDisposable
    {
        #region Constants

        /// <summary>
        /// Resource-name prefix for every icon. It is static, so when the constructor rewrites it
        /// from small to big on a non-96 DPI screen, every later icon load by any instance uses the
        /// new folder.
        /// </summary>
        private static string iconPathFolder = "Dalriria.Resources.Icons.small.";

        #endregion

        #region Private Variables

        private SuperNotifyIcon _notifyIcon;
        private bool _disposed;
        private DragTooltipWindow _dragTooltip;
        /// <summary>
        /// Flags from the last ApplicationState message. It starts with no flags set, so drag
        /// feedback stays off until the first state message arrives.
        /// </summary>
        private JSApplicationState _appState;
        private MessageManager _messageManager = MessageManager.Shared;
        private Dispatcher _dispatcher;
        /// <summary>
        /// Non-null while the done icon is shown. While it exists, ReceiveMessage stores
        /// ApplicationState flags without redrawing the icon.
        /// </summary>
        private Timer doneIconTimer;
        /// <summary>
        /// Last upload progress frame shown, with 0 meaning none. Each UploadProgress value is
        /// compared with it so the same frame is not loaded twice.
        /// </summary>
        private int uploadingIconNumber;

        #endregion

        #region Public Properties

        public string[] ListenTo { get; set; }

        public SuperNotifyIcon NotifyIcon
        {
            get
            {
                return _notifyIcon;
            }
        }

        /// <summary>
        /// Reading this property creates the window if it does not exist yet, which is why
        /// timer_Tick checks the field before it checks visibility.
        /// </summary>
        public DragTooltipWindow DragTooltip
        {
            get
            {
                if (_dragTooltip == null)
                {
                    _dragTooltip = new DragTooltipWindow();
                }
                return _dragTooltip;
            }
            set
            {
                _dragTooltip = value;
            }
        }

        /// <summary>
        /// Holds the constructing thread's dispatcher, and timer_Tick posts its UI work to it.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
            set
            {
                _dispatcher = value;
            }
        }

        #endregion

        #region Private Funcs

        /// <summary>
        /// Raised from Dispose before the icon is released. Dispose(true) then detaches every
        /// handler.
        /// </summary>
        public event EventHandler closing;

        /// <summary>
        /// Loads a 32 by 32 icon from the assembly's embedded resources, under whatever folder
        /// iconPathFolder holds at the time of the call.
        /// </summary>
        private static Icon GetNotifyIcon(string iconResourcePath)
        {
            Icon iconResult = null;
            try
            {
                // The resource name is the folder prefix plus the file name, for example
                // "Dalriria.Resources.Icons.small.upload.ico". If the resource is missing, the
                // stream is null and the Icon constructor throws. That exception is swallowed
                // here, so callers receive a null icon.
                using (var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(iconPathFolder + iconResourcePath))
                {
                    iconResult = new Icon(iconStream, 32, 32);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return iconResult;
        }

        /// <summary>
        /// Called by the constructor. It sets the disabled icon, launches the helper process, sets
        /// the hover text, shows the icon and calls InitDrop with false, then hooks the three drag
        /// handlers and the mouse-up handler.
        /// </summary>
        public void SetupNotifier()
        {
            if (_notifyIcon == null)
            {
                _notifyIcon = new SuperNotifyIcon();
            }
            _notifyIcon.Icon = GetNotifyIcon(iconPathDisabled);

            ShowNotifyIcon();
            _notifyIcon.Text = "Dalriria " + Assembly.GetEntryAssembly().GetName().Version + "\n" + "Drag files here to share";
            _notifyIcon.NotifyIcon.Visible = true;
            _notifyIcon.InitDrop(false);

            _notifyIcon.DragDrop += NotifyIcon_DragDrop;
            _notifyIcon.DragEnter += NotifyIcon_DragEnter;
            _notifyIcon.DragLeave += NotifyIcon_DragLeave;
            _notifyIcon.NotifyIcon.MouseUp += NotifyIcon_MouseUp;
        }

        /// <summary>
        /// Starts JSNotificationManager.exe from the entry assembly's folder with no window and
        /// redirected standard output. This app domain's friendly name is passed as the argument
        /// string, and the method returns without waiting for the process.
        /// </summary>
        private static void ShowNotifyIcon()
        {
            var process = new Process();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "JSNotificationManager.exe";
            process.StartInfo.Arguments = AppDomain.CurrentDomain.FriendlyName;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            process.Start();
        }

        /// <summary>
        /// Keyboard state is read when the button comes up. Left click with either Ctrl key sends
        /// TogglePrintScreen, any other left click or any right click sends ToggleWindowVisibility,
        /// and other buttons do nothing.
        /// </summary>
        private void NotifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    _messageManager.SendMessage(new JSMessage(JSMessageNames.TogglePrintScreen));
                }
                else
                {
                    _messageManager.SendMessage(new JSMessage(JSMessageNames.ToggleWindowVisibility));
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                _messageManager.SendMessage(new JSMessage(JSMessageNames.ToggleWindowVisibility));
            }
        }

        private void NotifyIcon_DragLeave(object sender, EventArgs e)
        {
            // Drag feedback is suppressed unless all three flags are set: Authenticated,
            // HasConnectivity and DalririaReachable. DragEnter uses the same test, so Enter and
            // Leave stay paired.
            if ((_appState & JSApplicationState.Authenticated) == 0 || (_appState & JSApplicationState.HasConnectivity) == 0 || (_appState & JSApplicationState.DalririaReachable) == 0)
            {
                return;
            }
            DragTooltip.Visibility = Visibility.Hidden;
            setIconForAppState();
        }

        /// <summary>
        /// Sets the drag effect by data type, tested in the order FileDrop, Text, Bitmap: files get
        /// All, and text and bitmaps get Copy. Unsupported data gets None and leaves the icon and
        /// tooltip as they are. Supported data switches the icon to the upload image and shows the
        /// tooltip by the cursor.
        /// </summary>
        private void NotifyIcon_DragEnter(object sender, DragEventArgs e)
        {
            if ((_appState & JSApplicationState.Authenticated) == 0 || (_appState & JSApplicationState.HasConnectivity) == 0 || (_appState & JSApplicationState.DalririaReachable) == 0)
            {
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(DataFormats.Bitmap))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            _notifyIcon.Icon = GetNotifyIcon(iconPathUpload);

            //Place the window next to the cursor
            try
            {
                var tbInfo = WindowPositioning.GetTaskBarInfo();
                // With the taskbar on the right, the tooltip opens to the left of the cursor: a
                // cursor X of 1900 and a width of 200 give Left 1690. Otherwise it sits half a
                // cursor width to the right of the cursor.
                if (tbInfo.Alignment == WindowPositioning.TaskBarAlignment.Right)
                {
                    DragTooltip.Left = e.X - DragTooltip.Width - 10;
                    DragTooltip.Top = e.Y;
                }
                else
                {
                    DragTooltip.Left = e.X + SystemParameters.CursorWidth / 2;
                    DragTooltip.Top = e.Y;
                }
            }
            catch
            {
                // If the taskbar lookup throws, the tooltip falls back to the same left-of-cursor
                // placement used for a right-hand taskbar.
                DragTooltip.Left = e.X - DragTooltip.Width - 10;
                DragTooltip.Top = e.Y;
            }
            DragTooltip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tests data types in the same order as DragEnter, so a drop holding both files and text
        /// is handled as files. The icon is not reset here; it keeps the upload image until a later
        /// message or the timer changes it.
        /// </summary>
        private void NotifyIcon_DragDrop(object sender, DragEventArgs e)
        {
            //Hide the drag box on drop
            DragTooltip.Visibility = Visibility.Hidden;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                //Check drop types
                var filenames = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                //Determine the Upload Action on drop, and make appropriate message
                bool swapLinkActions = false;
                // Holding Alt at drop time swaps the two clipboard-link actions, and any other
                // configured action is kept. For example, a setting of CopyLinkToClipboard becomes
                // CopyShortenedLinkToClipboard.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    //Check for modifier keys
                    swapLinkActions = true;
                }
                // The stored setting is unboxed directly, so it must be a boxed JSPostUploadAction
                // or a value of its underlying integer type.
                JSPostUploadAction postUploadAction = (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction");
                if (swapLinkActions)
                {
                    if (postUploadAction == JSPostUploadAction.CopyLinkToClipboard)
                    {
                        postUploadAction = JSPostUploadAction.CopyShortenedLinkToClipboard;
                    }
                    else if (postUploadAction == JSPostUploadAction.CopyShortenedLinkToClipboard)
                    {
                        postUploadAction = JSPostUploadAction.CopyLinkToClipboard;
                    }
                }
                // The receiver gets the dropped paths under FileList, the chosen action under
                // PostAction and the fixed destination "My Uploads".
                var dict = new System.Collections.Generic.Dictionary<string, object>()
                {
                   { "FileList", filenames },
                   { "PostAction", postUploadAction },
                   { "Destination", "My Uploads" }
                };
                var fileMessage = new JSMessage(JSMessageNames.FilesReceivedForUpload, dict);
                _messageManager.SendMessage(fileMessage);
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                //Paste format is text, not bitmap or filedrop
                e.Effect = DragDropEffects.Copy;

                //Create file path for temporary file
                string filePath = JSHelperFuncs.GetNoteFileName();

                //Write new file to disk
                string content = (string)e.Data.GetData(DataFormats.Text, false);
                // Text that passes ValidateUrl is sent as a URL upload and nothing is written to
                // disk. Any other text is saved to the note file and uploaded from there.
                if (JSHelperFuncs.ValidateUrl(content))
                {
                    JSPostUploadAction postUploadAction = (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction");
                    // Holding Alt swaps the two link actions here too, as for dropped files.
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        if (postUploadAction == JSPostUploadAction.CopyLinkToClipboard)
                        {
                            postUploadAction = JSPostUploadAction.CopyShortenedLinkToClipboard;
                        }
                        else if (postUploadAction == JSPostUploadAction.CopyShortenedLinkToClipboard)
                        {
                            postUploadAction = JSPostUploadAction.CopyLinkToClipboard;
                        }
                    }
                    var urlMessage = new JSMessage(JSMessageNames.FilesReceivedForUpload, new System.Collections.Generic.Dictionary<string, object>()
                    {
                       { "URL", content },
                       { "PostAction", postUploadAction },
                    });
                    _messageManager.SendMessage(urlMessage);
                }
                else
                {
                    // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark.
                    File.WriteAllText(filePath, content, Encoding.Unicode);
                    var pasteMessage = new JSMessage(JSMessageNames.UploadFileAndDelete, filePath);
                    _messageManager.SendMessage(pasteMessage);
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.Bitmap))
            {
                //If there is bitmap data, upload as new file
                e.Effect = DragDropEffects.Copy;
                // The bitmap is saved as PNG to a path from GetScreenshotName and disposed once
                // saved. The path is then sent as UploadFileAndDelete, the same message used for
                // plain text.
                string filePath = JSHelperFuncs.GetScreenshotName(true);
                Bitmap bmap = (Bitmap)e.Data.GetData(DataFormats.Bitmap);
                bmap.Save(filePath, ImageFormat.Png);
                bmap.Dispose();

                var bitmapMessage = new JSMessage(JSMessageNames.UploadFileAndDelete, filePath);
                _messageManager.SendMessage(bitmapMessage);
            }
        }

        #endregion

        #region Constructor

        private string iconPathNormal = "Kangroo.ico";
        private string iconPathDisabled = "Kangroo.ico";
        private string iconPathUpload = "upload.ico";
        private string iconPathUploading = "uploading.uploading_{0}.ico";
        private string iconPathUploadingDone = "uploading.uploading_done.ico";

        public NotifyManager()
        {
            // Set up our share icon and drag and drop
            SetupNotifier();
            // SetupNotifier has to run before this message so that the message carries the created
            // icon and not null.
            _messageManager.SendMessage(new JSMessage(JSMessageNames.SetupNotifier, _notifyIcon));
            // timer_Tick posts its work to this dispatcher, so it belongs to the thread that
            // constructs the manager.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // Reads the non-public static DpiX property of SystemParameters through reflection.
            int dpi = (int)typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);

            bool is96DPiSetting = (dpi == 96);
            // Any DPI other than 96, such as 120 or 144, switches later icon loads to the big
            // folder. The icon that SetupNotifier already set was loaded from the small folder.
            if (!is96DPiSetting)
            {
                iconPathFolder = iconPathFolder.Replace("small", "big");
            }
        }

        #endregion

        #region Implement Message Listener

        /// <summary>
        /// Messages are ignored until the icon exists. ApplicationState stores the flags and
        /// redraws unless the done timer is running, UploadProgress shows a numbered frame, and
        /// UploadComplete shows the done icon and starts a 4-second timer.
        /// </summary>
        public void ReceiveMessage(JSMessage msg)
        {
            if (_notifyIcon == null)
            {
                return;
            }

            if (msg.Name == JSMessageNames.ApplicationState)
            {
                _appState = (JSApplicationState)msg.Data;
                // When the UploadComplete flag is cleared, the frame counter resets, so the next
                // uploading icon drawn by setIconForAppState starts at frame 00.
                if ((_appState & JSApplicationState.UploadComplete) != JSApplicationState.UploadComplete)
                {
                    uploadingIconNumber = 0;
                }
                if (doneIconTimer == null)
                {
                    try
                    {
                        // Exceptions from redrawing are swallowed, so a failed icon update leaves
                        // the previous image in place.
                        setIconForAppState();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (msg.Name == JSMessageNames.UploadProgress)
            {
                try
                {
                    // A payload that is not an int makes the cast throw. The catch prints the
                    // message and leaves the icon unchanged.
                    var progress = (int)msg.Data;
                    if (progress == uploadingIconNumber)
                    {
                        return;
                    }
                    uploadingIconNumber = progress;
                    // Frame names use at least two digits: progress 7 loads
                    // uploading.uploading_07.ico, and 125 yields uploading_125.ico.
                    _notifyIcon.Icon = GetNotifyIcon(string.Format(iconPathUploading, uploadingIconNumber.ToString("00")));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else if (msg.Name == JSMessageNames.UploadComplete)
            {
                // Every UploadComplete message creates a new timer and replaces the field. An
                // earlier timer that is still pending is disposed first, so only the newest fires.
                if (doneIconTimer != null)
                {
                    doneIconTimer.Dispose();
                }
                doneIconTimer = new Timer();
                doneIconTimer.Elapsed += timer_Tick;
                // System.Timers.Timer repeats by default, so timer_Tick keeps firing every 4000 ms
                // until it disposes the timer.
                doneIconTimer.Interval = 4000;
                _notifyIcon.Icon = GetNotifyIcon(iconPathUploadingDone);
                uploadingIconNumber = 0;
                doneIconTimer.Start();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Picks the icon and hover text from _appState, testing the branches in order so the first
        /// match wins. With Reachable, Connectivity and Authenticated set and neither
        /// UploadComplete nor UploadFailed, the normal icon shows. Connectivity and Authenticated
        /// without Reachable match none of the named branches and fall to the else branch.
        /// </summary>
        private void setIconForAppState()
        {
            if (isTrue(JSApplicationState.DalririaReachable) && isTrue(JSApplicationState.HasConnectivity) && isTrue(JSApplicationState.Authenticated) && isFalse(JSApplicationState.UploadComplete) && isFalse(JSApplicationState.UploadFailed))
            {
                _notifyIcon.Icon = GetNotifyIcon(iconPathNormal);
                _notifyIcon.Text = "Dalriria " + Assembly.GetEntryAssembly().GetName().Version + "\n" + "Drag files here to share";
            }
            else if ((_appState & JSApplicationState.DalririaReachable) != 0 && (_appState & JSApplicationState.HasConnectivity) == 0 && (_appState & JSApplicationState.Authenticated) != 0)
            {
                _notifyIcon.Icon = GetNotifyIcon(iconPathDisabled);
                _notifyIcon.Text = "Dalriria " + Assembly.GetEntryAssembly().GetName().Version + "\n" + "Cannot reach Dalriria. Check connection";
            }
            else if ((_appState & JSApplicationState.HasConnectivity) != 0 && (_appState & JSApplicationState.Authenticated) == 0)
            {
                _notifyIcon.Icon = GetNotifyIcon(iconPathDisabled);
                _notifyIcon.Text = "Dalriria " + Assembly.GetEntryAssembly().GetName().Version;
            }
            else if ((_appState & JSApplicationState.HasConnectivity) == 0 && (_appState & JSApplicationState.Authenticated) == 0)
            {
                _notifyIcon.Icon = GetNotifyIcon(iconPathDisabled);
                _notifyIcon.Text = "Dalriria " + Assembly.GetEntryAssembly().GetName().Version + "\n" + "No Internet connectivity";
            }
            else if (isTrue(JSApplicationState.UploadComplete) && isTrue(JSApplicationState.DalririaReachable) && isTrue(JSApplicationState.HasConnectivity) && isTrue(JSApplicationState.Authenticated))
            {
                _notifyIcon.Icon = GetNotifyIcon(string.Format(iconPathUploading, uploadingIconNumber.ToString("00")));
                _notifyIcon.Text = "Dalriria " + Assembly.GetEntryAssembly().GetName().Version + "\n" + "Uploading...";
            }
            else
            {
                _notifyIcon.Icon = GetNotifyIcon(iconPathNormal);
            }
        }

        #endregion

        #region Timer Event Handlers

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so all UI work is posted to the captured
        /// dispatcher.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            //if no drag is in progress, set the icon back to normal.
            _dispatcher.BeginInvoke(
                (Action)(
                    () =>
                    {
                        // Reads the field first so that an unused tooltip is not created just to
                        // check its visibility. While a drag tooltip is visible, the done icon
                        // stays.
                        if (_dragTooltip != null && DragTooltip.Visibility == Visibility.Visible)
                        {
                            return;
                        }
                        // Clearing doneIconTimer here, on the dispatcher once no drag is in
                        // progress, is what lets ApplicationState messages drive the icon again.
                        // Until then they only update _appState, and the timer ticks again.
                        if (doneIconTimer != null)
                        {
                            doneIconTimer.Dispose();
                            doneIconTimer = null;
                        }
                        setIconForAppState();
                        _notifyIcon.InitDrop();
                    }
                    )
            );
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// True when any bit of stateToTest is set in _appState. Every caller here passes a single
        /// flag, so for them it is a plain flag test.
        /// </summary>
        private bool isTrue(JSApplicationState stateToTest)
        {
            /*
            Matrix to Test for State
            a b a&b a&b!=0
            0 0 0  0
            0 1 0  0
            1 0 0  0
            1 1 1  1
            */
            return (_appState & stateToTest) != 0;
        }

        /// <summary>
        /// True only when no bit of stateToTest is set. For a single flag it is the negation of
        /// isTrue.
        /// </summary>
        private bool isFalse(JSApplicationState stateToTest)
        {
            /*
            Matrix to Test for State
            a b a&b a&b==0
            0 0 0  1
            0 1 0  1
            1 0 0  1
            1 1 1  0
            */
            return (_appState & stateToTest) == 0;
        }

        /// <summary>
        /// Raises closing before releasing anything, so handlers run while the icon is still live.
        /// Dispose(true) then removes every handler, so a second call raises nothing and the
        /// _disposed guard skips the rest.
        /// </summary>
        public void Dispose()
        {
            if (closing != null)
            {
                closing(this, new EventArgs());
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposeManagedResources is false, the method only marks the object disposed and
        /// releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!_disposed)
            {
                if (disposeManagedResources)
                {
                    _notifyIcon.Dispose();
                    if (closing != null)
                    {
                        // Removing each delegate in the invocation list leaves closing null.
                        foreach (var @delegate in closing.GetInvocationList())
                        {
                            closing -= (EventHandler)@delegate;
                        }
                    }
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }

        #endregion
    }
}
