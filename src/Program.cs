/*
 * Entry point of the desktop app. It first checks that the required files sit in the executable's
 * folder, then uses a named mutex so only one instance runs; a later instance forwards its file
 * arguments over a named pipe and exits. The first instance creates the WPF App and upgrades
 * settings when flagged. It then builds the managers and subscribes each one, on the shared
 * MessageManager, to the message names it handles. A separate STA thread hosts the notification
 * manager, file paths and InitApplication are sent, and the app runs until exit, after which the
 * mutex is released and several managers are disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using System.Threading;

using Dalriria.Core;
using Dalriria.Core.Network;
using Dalriria.Core.Messenger;
using Dalriria.Core.Utils;
using Dalriria.UI;
using Dalriria.UI.UIHelper;
using Microsoft.Win32;
using Dalriria.Core.Helpers;
using System.Reflection;

namespace Dalriria
{
    /// <summary>
    /// The static fields are reachable from the static event handlers; both stay null in an
    /// instance that exits at the mutex check.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Read by SystemEvents_SessionEnding to apply pending updates; it is assigned only after
        /// this instance has taken the mutex.
        /// </summary>
        static JSUpdater updater = null;

        /// <summary>
        /// Disposed in Application_Exit once the WPF app shuts down.
        /// </summary>
        static ApplicationChecker applicationChecker = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The name has no "Global\" prefix, so it falls in the session-local namespace:
            // instances in the same user session see the same mutex.
            string mutexLocker = @"Dalriria.WindowsApp.Mutex.Lock";

            // Relative paths among the arguments name files in the caller's folder.
            string callerDirectory = Directory.GetCurrentDirectory();

            // Makes the executable's folder the working directory. The relative names in
            // CheckAppAllFilesExists are resolved against this folder.
            System.IO.Directory.SetCurrentDirectory(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath));

            // This runs before the mutex is taken, so an incomplete install is reported by every
            // launch, including a second one.
            if (!CheckAppAllFilesExists())
            {
                System.Windows.MessageBox.Show("Dalriria cannot run, please visit Dalriria.com/apps to download the installer again", "Dalriria", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // With initiallyOwned false the mutex is acquired only through WaitOne below; the
            // using block closes the handle when Main leaves.
            using (var mutex = new Mutex(false, mutexLocker))
            {
                // Starts true because an AbandonedMutexException from WaitOne still means this
                // thread now owns the mutex, and the finally block must release it.
                bool hasHandle = true;

                // These are declared outside the try so the finally block can dispose whichever
                // were created; null means creation never happened.
                NotifyManager notifyManager = null;
                MessageManager msgManager = null;
                ShortcutManager shortcutManager = null;
                JSController controller = null;
                Dalriria.UI.JSUIManager uiManager = null;
                UploadManager uploadManager = null;
                SnapshotManager snapManager = null;
                CaptureApplicationManager captureAppManager = null;
                Dalriria.UI.UIHelper.JSUIUploaderHelper uiuploaderhelper = null;
                Dalriria.Core.Utils.JSClipboardManager clipboardManager = null;
                JSShellManager shellmanager = null;

                // Subscribed before the instance check, so a second instance also subscribes
                // before it returns.
                Microsoft.Win32.SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

                try
                {
                    try
                    {
                        // Waits 10 ms; false means another process holds the mutex.
                        if (!mutex.WaitOne(TimeSpan.FromMilliseconds(10), false))
                        {
                            hasHandle = false;

                            // A second instance forwards its arguments to the running one and
                            // exits without showing any UI. A leading "/minimized" is no file.
                            if (args.Length > 0)
                            {
                                // For example, ["/minimized", "a.png"] forwards only ["a.png"],
                                // while ["a.png"] is forwarded whole.
                                UploadFromCL(args.Skip(args[0].Trim() == "/minimized" ? 1 : 0).ToArray(), callerDirectory);
                            }

                            // The return still passes through the finally block, but with
                            // hasHandle false nothing is released or disposed.
                            return;
                        }
                    }
                    catch (AbandonedMutexException) { }

                    // Constructing the App makes it Application.Current before any manager or
                    // window is created.
                    App app = new App();

                    // Must run before the managers are built, since it may upgrade and save the
                    // settings they read.
                    CheckAppSettings();

                    uiManager = JSUIManager.Create();

                    msgManager = MessageManager.Shared;

                    shortcutManager = new ShortcutManager();
                    // A manager receives only the message names in its ListenTo. One name can sit
                    // on several lists: ApplicationState, for instance, reaches the shortcut,
                    // upload, snapshot, UI, uploader-helper, shell and notify managers.
                    shortcutManager.ListenTo = new string[] { JSMessageNames.RegisterShortcut,
                                                              JSMessageNames.PrintScreenShortcut,
                                                              JSMessageNames.UnregisterShortcut,
                                                              JSMessageNames.ApplicationState};

                    // Synchronous message names are kept in their own list and registered through
                    // a separate call below.
                    shortcutManager.SynchronousListenTo = new string[] { JSSynchronousMessageNames.CanRegisterShortcut };

                    msgManager.AddMessageListener(shortcutManager);
                    msgManager.AddSynchronusMessageListener(shortcutManager);

                    controller = new JSController();
                    uploadManager = new UploadManager();
                    snapManager = new SnapshotManager();
                    clipboardManager = new Core.Utils.JSClipboardManager();
                    updater = new JSUpdater();

                    shellmanager = new JSShellManager();
                    uiuploaderhelper = new JSUIUploaderHelper();
                    captureAppManager = new CaptureApplicationManager();
                    // Some names here also go to other listeners, such as CancelUpload and
                    // ReplaceItem to the upload manager and SendShare to the UI manager.
                    controller.ListenTo = new string[] { JSMessageNames.InitApplication,
                        JSMessageNames.LoginUser,
                        JSMessageNames.SignUpUser,
                        JSMessageNames.SignUpUserGoogle,
                        JSMessageNames.UploadComplete,
                        JSMessageNames.CopyLink,
                        JSMessageNames.DeleteFile,
                        JSMessageNames.ToggleFavoriteFile,
                        JSMessageNames.CopyDirectLink,
                        JSMessageNames.FilesReceivedForUpload,
                        JSMessageNames.SendShare,
                        JSMessageNames.LogOutUser,
                        JSMessageNames.SetLaunchAtStartup,
                        JSMessageNames.UploadReadyAction,
                        JSMessageNames.UploadFailed,
                        JSMessageNames.SetItemLockState,
                        JSMessageNames.SetItemSelfDestruct,
                        JSMessageNames.PostLoginQueue,
                        JSMessageNames.UploadCancelled,
                        JSMessageNames.SendFeedback,
                        JSMessageNames.TogglePrintScreen,
                        JSMessageNames.PostConnectivityQueue,
                        JSMessageNames.AuthenticateUser,
                        JSMessageNames.SetUrlShortener,
                        JSMessageNames.FilesQueuedToUpload,
                        JSMessageNames.CancelUpload,
                        JSMessageNames.SetFavoritesListSource,
                        JSMessageNames.UpdateViewerTheme,
                        JSMessageNames.RenameFileFolder,
                        JSMessageNames.GetContactsSuggestion,
                        JSMessageNames.RecordingStarted,
                        JSMessageNames.RecordingStopped,
                        JSMessageNames.FileIsBeingProcessed,
                        JSMessageNames.FileFinishedProcess,
                        JSMessageNames.CancelGifProcess,
                        JSMessageNames.ReplaceItem,
                        JSMessageNames.GoogleOAuthResponse,
                        JSMessageNames.DownloadFile,
                        JSMessageNames.DownloadAndAnnotateImage,
                        JSMessageNames.CloseApp};

                    msgManager.AddMessageListener(controller);

                    uploadManager.ListenTo = new string[] { JSMessageNames.FilesReadyToUpload, 
                        JSMessageNames.CancelUpload,
                        JSMessageNames.ApplicationState,
                        JSMessageNames.UploadFileAndDelete,
                        JSMessageNames.CancelReplaceDuplicate,
                        JSMessageNames.ReplaceItem,
                        JSMessageNames.DuplicateItem};

                    msgManager.AddMessageListener(uploadManager);

                    snapManager.ListenTo = new string[] { JSMessageNames.CaptureScreenshot,
                    JSMessageNames.CaptureRectSnap,
                    JSMessageNames.CaptureAndAnnotateRectSnap,
                    JSMessageNames.ApplicationState,
                    JSMessageNames.CaptureActiveWindow};

                    msgManager.AddMessageListener(snapManager);

                    // Only UploadFromClipboard is routed to the clipboard manager.
                    clipboardManager.ListenTo = new string[] { JSMessageNames.UploadFromClipboard };

                    msgManager.AddMessageListener(clipboardManager);

                    uiManager.ListenTo = new string[] { JSMessageNames.UIShowControl,
                        JSMessageNames.UISetWindowControl,
                        JSMessageNames.SetupListSource,
                        JSMessageNames.LoginResult,JSMessageNames.SignUpResult,
                        JSMessageNames.SendShare,JSMessageNames.ShowNotification,
                        JSMessageNames.UIShowShareBox,JSMessageNames.LoggedOut,
                        JSMessageNames.ApplicationState,JSMessageNames.SetLaunchAtStartup,
                        JSMessageNames.ToggleWindowVisibility,
                        JSMessageNames.SetContactsSuggestion,
                        JSMessageNames.SetupNotifier,
                        JSMessageNames.QuitDalriria,
                        JSMessageNames.AnnotateImage,
                        JSMessageNames.UIUploadText,
                        JSMessageNames.UIUploadScreencast,
                        JSMessageNames.UIUploadScreenshot,
                        JSMessageNames.UIUploadAudio,
                        JSMessageNames.UIShowStats,
                        JSMessageNames.UIShowUpdateWindow,
                        JSMessageNames.ToggleFavoriteButton,
                        JSMessageNames.WarningMessage,
                        JSMessageNames.DestroySnapper,
                        JSMessageNames.DestroyScreencast,
                        JSMessageNames.DestroyAudioRecorder,
                        JSMessageNames.DestroyTextComposer,
                        JSMessageNames.DestroyBookmark,
                        JSMessageNames.RecordingStopped,
                        JSMessageNames.CancelGifProcess,
                        JSMessageNames.ShowUpgradeTab,
                        JSMessageNames.TourFirstRun,
                        JSMessageNames.DownloadFile,
                        JSMessageNames.ShowTourAgain,
                        JSMessageNames.UIShowReplaceDuplicate,
                        JSMessageNames.UnlockWindow,
                        JSMessageNames.UIShowUpgradeWindow,
                        JSMessageNames.LockWindow,
                        JSMessageNames.LockWindowForTime,
                        JSMessageNames.PromptToDownloadFile,
                        JSMessageNames.ApplicationStarted};

                    msgManager.AddMessageListener(uiManager);

                    uiuploaderhelper.ListenTo = new string[] { JSMessageNames.ApplicationState, JSMessageNames.TryUploadFiles };
                    msgManager.AddMessageListener(uiuploaderhelper);

                    updater.ListenTo = new string[] { JSMessageNames.StartUpdater, JSMessageNames.ApplyUpdates };
                    msgManager.AddMessageListener(updater);

                    shellmanager.ListenTo = new string[] { JSMessageNames.FilesReceivedFromExtension, JSMessageNames.ApplicationState };
                    msgManager.AddMessageListener(shellmanager);

                    captureAppManager.ListenTo = new string[] { JSMessageNames.CaptureCurrentApp };
                    msgManager.AddMessageListener(captureAppManager);

                    // NotifyManager is created on its own thread and runs its own dispatcher loop
                    // there, so its UI objects belong to that thread. Its closing event calls
                    // InvokeShutdown, which ends Dispatcher.Run and lets the thread finish. The
                    // captured notifyManager variable is set on that thread, so it can still be
                    // null when the finally block checks it.
                    Thread notifyThread = new Thread(new ThreadStart(() =>
                    {
                        notifyManager = new NotifyManager();
                        notifyManager.ListenTo = new string[] { JSMessageNames.ApplicationState, JSMessageNames.UploadComplete, JSMessageNames.UploadProgress };
                        msgManager.AddMessageListener(notifyManager);

                        notifyManager.closing += (sender2, e2) =>
                        {
                            notifyManager.Dispatcher.InvokeShutdown();
                        };

                        Dispatcher.Run();
                    }));

                    // WPF objects need an STA thread, and the apartment state has to be set before
                    // Start.
                    notifyThread.SetApartmentState(ApartmentState.STA);
                    notifyThread.Start();

                    applicationChecker = new ApplicationChecker();

                    bool startApplicationMinimized = false;

                    // A leading "/minimized" sets the start-minimized flag and is removed, so that
                    // only file paths remain. For example, ["/minimized", "a.png"] becomes
                    // ["a.png"], and ["/minimized"] becomes an empty array, so no files are sent.
                    if (args.Length > 0)
                    {
                        if (args[0].Trim() == "/minimized")
                        {
                            startApplicationMinimized = true;

                            List<string> copyArgs = new List<string>();
                            foreach (string item in args)
                            {
                                copyArgs.Add(item);
                            }

                            copyArgs.RemoveAt(0);
                            args = copyArgs.ToArray();
                        }

                        if (args.Length > 0)
                        {
                            // file paths received from shell extension
                            msgManager.SendMessage(new JSMessage(JSMessageNames.FilesReceivedFromExtension, args.Select(file => Path.Combine(callerDirectory, file)).ToArray()));
                        }
                    }

                    // The file paths are sent first; InitApplication follows and carries the
                    // minimized flag.
                    msgManager.SendMessage(new JSMessage(JSMessageNames.InitApplication, startApplicationMinimized));

                    // Handlers are attached before Run, which blocks until the application shuts
                    // down.
                    app.Exit += Application_Exit;
                    app.DispatcherUnhandledException += Application_DispatcherUnhandledException;
                    app.Run();
                }
                finally
                {
                    // Only the instance that owns the mutex releases it; ReleaseMutex must run on
                    // the thread that acquired it, which is this one.
                    if (hasHandle)
                    {
                        mutex.ReleaseMutex();
                        hasHandle = false;

                        if (shortcutManager != null)
                            shortcutManager.Dispose();

                        if (uploadManager != null)
                            uploadManager.Dispose();

                        if (controller != null)
                            controller.Dispose();

                        if (uiManager != null)
                            uiManager.Dispose();

                        if (notifyManager != null)
                            notifyManager.Dispose();
                    }
                }
            }

        }

        /// <summary>
        /// Runs when the WPF app exits, before app.Run returns to the finally block in Main.
        /// </summary>
        private static void Application_Exit(object sender, ExitEventArgs e)
        {
            if (applicationChecker != null)
            {
                applicationChecker.Dispose();
            }
        }

        /// <summary>
        /// Makes each argument absolute and sends them all as one "::"-joined string over the named
        /// pipe. For example, with the caller's folder C:\Users\Ann, ["a.png", @"C:\b.txt"] becomes
        /// "C:\Users\Ann\a.png::C:\b.txt".
        /// </summary>
        private static void UploadFromCL(string[] args, string currentDirectory)
        {
            string[] paths = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                string file = args[i];

                if (!Path.IsPathRooted(file))
                {
                    // Plain concatenation rather than Path.Combine: with C:\Users\Ann, "sub\x.png"
                    // becomes C:\Users\Ann\sub\x.png.
                    file = currentDirectory + "\\" + file;
                }

                paths[i] = file;
            }

            // Nothing is sent for an empty array; all paths travel in one message.
            if (paths.Length > 0)
            {
                string pathMsg = String.Join("::", paths);
                JSPipeClient pClient = new JSPipeClient();
                // The pipe name is the one the running instance listens on; the last argument is
                // passed through to JSPipeClient as 1000.
                pClient.Send(pathMsg, "Dalriria.WindowsApp.Pipe", 1000);
            }
        }

        /// <summary>
        /// Shows the stack trace and sets Handled, so WPF does not terminate the application over
        /// this exception.
        /// </summary>
        private static void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(String.Format("Application Exception:\n{0}", e.Exception.StackTrace));
            e.Handled = true;
        }

        /// <summary>
        /// Migrates settings from a previous version only when the UpdateSettings flag is set and
        /// GetPreviousVersion finds a FirstRun value from an earlier version. Otherwise the method
        /// returns at once, changing nothing.
        /// </summary>
        private static void CheckAppSettings()
        {
            var upgradeRequired = Settings.Default.UpdateSettings;

            var previousFirstRun = Settings.Default.GetPreviousVersion("FirstRun");

            if (!(upgradeRequired && (previousFirstRun != null)))
            {
                return;
            }

            // Upgrade copies the previous version's values into both settings classes, and Save
            // persists them.
            Settings.Default.Upgrade();
            UserSettings.Default.Upgrade();

            Settings.Default.Save();
            UserSettings.Default.Save();

            SetupShellExtension();

            // Stores the negation of the current UpdateShellExtension value; setting
            // UpdateSettings to false keeps the upgrade from repeating on the next launch.
            UserData.SetSettingsForKey("UpdateShellExtension", !Settings.Default.UpdateShellExtension);
            UserData.SetSettingsForKey("UpdateSettings", false);
        }

        /// <summary>
        /// The names are relative, so they resolve against the working directory that Main set to
        /// the executable's folder. The check returns false at the first missing file.
        /// </summary>
        private static bool CheckAppAllFilesExists()
        {
            List<string> allAppFiles = new List<string>();

            allAppFiles.Add("JSNotificationManager.exe");
            allAppFiles.Add("Dalriria.exe");
            allAppFiles.Add("Dalriria.Updater.exe");
            allAppFiles.Add("AurelienRibon.Ui.SyntaxHighlightBox.dll");

            // Only the ffmpeg build matching the process bitness is required, but both libmp3lame
            // builds are checked.
            if (Environment.Is64BitProcess)
            {
                allAppFiles.Add("ffmpeg.exe");
            }
            else
            {
                allAppFiles.Add("ffmpegx86.exe");
            }

            allAppFiles.Add("HockeyApp.dll");
            allAppFiles.Add("HockeyAppPCL.dll");
            allAppFiles.Add("Interop.SHDocVw.dll");
            allAppFiles.Add("Dalriria.exe.config");
            allAppFiles.Add("Dalriria.Core.dll");

            allAppFiles.Add("Dalriria.GoogleOAuth.dll");
            allAppFiles.Add("Dalriria.HttpServerLib.dll");
            allAppFiles.Add("Dalriria.ShellExtension.dll");
            allAppFiles.Add("Dalriria.UI.dll");
            allAppFiles.Add("libmp3lame.32.dll");
            allAppFiles.Add("libmp3lame.64.dll");

            allAppFiles.Add("NAudio.dll");
            allAppFiles.Add("NAudio.Lame.dll");
            allAppFiles.Add("NDde.dll");
            allAppFiles.Add("Newtonsoft.Json.dll");
            allAppFiles.Add("SharpShell.dll");
            allAppFiles.Add("SocketIOClient.dll");

            allAppFiles.Add("WebSocket4Net.dll");
            allAppFiles.Add("WpfAnimatedGif.dll");
            allAppFiles.Add("Zhwang.SuperNotifyIcon.dll");
            allAppFiles.Add("Syroot.Windows.IO.KnownFolders.dll");
            allAppFiles.Add("TrayNotificationManagement.dll");

            foreach (string item in allAppFiles)
            {
                if (!System.IO.File.Exists(item))
                {
                    return false;
                }
            }


            return true;
        }

        private static void SetupShellExtension()
        {
            // DefaultValue is the setting's declared default as a string; Convert.ToBoolean parses
            // "True" or "False" without regard to case and yields false for null.
            string updateShellExtension = Core.Settings.Default.Properties["UpdateShellExtension"].DefaultValue as string;
            bool updateShell = Convert.ToBoolean(updateShellExtension);
        }

        /// <summary>
        /// Starts explorer.exe only when no process named "explorer" exists; the path is built from
        /// WINDIR, for example C:\Windows\explorer.exe.
        /// </summary>
        public static void StartExplorer()
        {
            if (Process.GetProcessesByName("explorer").Length == 0)
            {
                // explorer.exe isn't running

                string explorerPath = String.Format("{0}\\{1}", Environment.GetEnvironmentVariable("WINDIR"), "explorer.exe");

                Process explorerProcess = new Process();
                explorerProcess.StartInfo = new ProcessStartInfo()
                {
                    FileName = explorerPath,
                    UseShellExecute = true

                };

                explorerProcess.Start();
            }
        }

        /// <summary>
        /// When an update is pending at logoff or shutdown, the flag is cleared first, then a
        /// blocking message box is shown, and only after it is closed are the updates applied with
        /// false.
        /// </summary>
        private static void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (Settings.Default.ApplyUpdateOnNextLaunch)
            {
                UserData.SetSettingsForKey("ApplyUpdateOnNextLaunch", false);
                MessageBox.Show("Please wait Dalriria update is in progress", "Dalriria Updater", MessageBoxButton.OK, MessageBoxImage.Information);

                updater.ApplyUpdates(false);
            }
        }
    }
}
