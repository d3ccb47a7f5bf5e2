/*
 * Message name constants shared by senders and listeners; each value equals its identifier, and
 * MessageManager matches these strings exactly against ListenTo, so a value must stay identical on
 * both sides for delivery to happen.
 */
namespace Dalriria.Core.Messenger
{
    public static class JSMessageNames
    {
        public const string AnnotateImage = "AnnotateImage";
        /// <summary>
        /// Sent by JSController on InitApplication, carrying the InitApplication data unchanged.
        /// </summary>
        public const string ApplicationStarted = "ApplicationStarted";
        /// <summary>
        /// Sent by ApplicationChecker every 5 seconds with a JSApplicationState value;
        /// JSShellManager uses it to decide when queued files may go out.
        /// </summary>
        public const string ApplicationState = "ApplicationState";
        public const string ApplyUpdates = "ApplyUpdates";
        public const string AuthenticateUser = "AuthenticateUser";
        public const string CancelGifProcess = "CancelGifProcess";
        public const string CancelReplaceDuplicate = "CancelReplaceDuplicate";
        public const string CancelUpload = "CancelUpload";
        public const string CaptureActiveWindow = "CaptureActiveWindow";
        public const string CaptureAndAnnotateRectSnap = "CaptureAndAnnotateRectSnap";
        public const string CaptureCurrentApp = "CaptureCurrentApp";
        public const string CaptureRectSnap = "CaptureRectSnap";
        /// <summary>
        /// Sent by JSController in reply to TogglePrintScreen, with no data.
        /// </summary>
        public const string CaptureScreenshot = "CaptureScreenshot";
        public const string CloseApp = "CloseApp";
        public const string CopyDirectLink = "CopyDirectLink";
        public const string CopyLink = "CopyLink";
        public const string DeleteFile = "DeleteFile";
        public const string DestroyAudioRecorder = "DestroyAudioRecorder";
        public const string DestroyBookmark = "DestroyBookmark";
        public const string DestroyScreencast = "DestroyScreencast";
        public const string DestroySnapper = "DestroySnapper";
        public const string DestroyTextComposer = "DestroyTextComposer";
        public const string DownloadAndAnnotateImage = "DownloadAndAnnotateImage";
        public const string DownloadFile = "DownloadFile";
        public const string DuplicateItem = "DuplicateItem";
        public const string FileFinishedProcess = "FileFinishedProcess";
        public const string FileIsBeingProcessed = "FileIsBeingProcessed";
        public const string FilesQueuedToUpload = "FilesQueuedToUpload";
        /// <summary>
        /// Handled by UploadManager; data is a dictionary with PostAction and either URL, or
        /// Destination plus a string[] FileList.
        /// </summary>
        public const string FilesReadyToUpload = "FilesReadyToUpload";
        /// <summary>
        /// Sent by JSShellManager with FileList, PostAction and Destination; JSController forwards
        /// the same dictionary as FilesReadyToUpload.
        /// </summary>
        public const string FilesReceivedForUpload = "FilesReceivedForUpload";
        /// <summary>
        /// Data is a string[] of paths, split from one pipe message by JSShellManager.
        /// </summary>
        public const string FilesReceivedFromExtension = "FilesReceivedFromExtension";
        public const string GetContactsSuggestion = "GetContactsSuggestion";
        public const string GoogleOAuthResponse = "GoogleOAuthResponse";
        /// <summary>
        /// Handled by JSController, which sends StartUpdater and then ApplicationStarted, in that
        /// order.
        /// </summary>
        public const string InitApplication = "InitApplication";
        public const string LockWindow = "LockWindow";
        public const string LockWindowForTime = "LockWindowForTime";
        public const string LogOutUser = "LogOutUser";
        public const string LoggedOut = "LoggedOut";
        /// <summary>
        /// Data is a bool: true when the server accepted the credentials and the user's details
        /// were saved.
        /// </summary>
        public const string LoginResult = "LoginResult";
        /// <summary>
        /// Data is a dictionary with string Email and Password entries.
        /// </summary>
        public const string LoginUser = "LoginUser";
        public const string PostConnectivityQueue = "PostConnectivityQueue";
        public const string PostLoginQueue = "PostLoginQueue";
        public const string PrintScreenShortcut = "PrintScreenShortcut";
        public const string PromptToDownloadFile = "PromptToDownloadFile";
        public const string QuitDalriria = "QuitDalriria";
        public const string RecordingStarted = "RecordingStarted";
        public const string RecordingStopped = "RecordingStopped";
        public const string RegisterShortcut = "RegisterShortcut";
        public const string RenameFileFolder = "RenameFileFolder";
        public const string ReplaceItem = "ReplaceItem";
        public const string SendFeedback = "SendFeedback";
        public const string SendShare = "SendShare";
        public const string SetContactsSuggestion = "SetContactsSuggestion";
        public const string SetFavoritesListSource = "SetFavoritesListSource";
        public const string SetItemLockState = "SetItemLockState";
        public const string SetItemSelfDestruct = "SetItemSelfDestruct";
        public const string SetLaunchAtStartup = "SetLaunchAtStartup";
        public const string SetUrlShortener = "SetUrlShortener";
        public const string SetupListSource = "SetupListSource";
        public const string SetupNotifier = "SetupNotifier";
        /// <summary>
        /// Data is the notification text as a string.
        /// </summary>
        public const string ShowNotification = "ShowNotification";
        public const string ShowTourAgain = "ShowTourAgain";
        public const string ShowUpgradeTab = "ShowUpgradeTab";
        public const string SignUpResult = "SignUpResult";
        public const string SignUpUser = "SignUpUser";
        public const string SignUpUserGoogle = "SignUpUserGoogle";
        /// <summary>
        /// Handled by JSUpdater, which checks the server for a newer version.
        /// </summary>
        public const string StartUpdater = "StartUpdater";
        public const string ToggleFavoriteButton = "ToggleFavoriteButton";
        public const string ToggleFavoriteFile = "ToggleFavoriteFile";
        public const string TogglePrintScreen = "TogglePrintScreen";
        public const string ToggleWindowVisibility = "ToggleWindowVisibility";
        public const string TourFirstRun = "TourFirstRun";
        public const string TryUploadFiles = "TryUploadFiles";
        public const string UISetWindowControl = "UISetWindowControl";
        public const string UIShowControl = "UIShowControl";
        public const string UIShowReplaceDuplicate = "UIShowReplaceDuplicate";
        public const string UIShowShareBox = "UIShowShareBox";
        public const string UIShowStats = "UIShowStats";
        public const string UIShowUpdateWindow = "UIShowUpdateWindow";
        public const string UIShowUpgradeWindow = "UIShowUpgradeWindow";
        public const string UIUploadAudio = "UIUploadAudio";
        public const string UIUploadScreencast = "UIUploadScreencast";
        public const string UIUploadScreenshot = "UIUploadScreenshot";
        public const string UIUploadText = "UIUploadText";
        public const string UnlockWindow = "UnlockWindow";
        public const string UnregisterShortcut = "UnregisterShortcut";
        public const string UpdateViewerTheme = "UpdateViewerTheme";
        public const string UploadCancelled = "UploadCancelled";
        /// <summary>
        /// Sent by UploadManager with Link, ShortLink and PostAction; JSController copies one of
        /// the links to the clipboard.
        /// </summary>
        public const string UploadComplete = "UploadComplete";
        /// <summary>
        /// Sent by UploadManager with File, the path or URL, and Error, the exception message.
        /// </summary>
        public const string UploadFailed = "UploadFailed";
        /// <summary>
        /// Data is one file path; the file is deleted only after a successful upload.
        /// </summary>
        public const string UploadFileAndDelete = "UploadFileAndDelete";
        public const string UploadFromClipboard = "UploadFromClipboard";
        /// <summary>
        /// Data is an int from 0 to 10, the tenths of the current file written so far.
        /// </summary>
        public const string UploadProgress = "UploadProgress";
        public const string UploadReadyAction = "UploadReadyAction";
        public const string WarningMessage = "WarningMessage";
    }

    /// <summary>
    /// Names meant for the SynchronousListenTo arrays of synchronous listeners, kept apart from the
    /// names above.
    /// </summary>
    public static class JSSynchronousMessageNames
    {
        public const string CanRegisterShortcut = "CanRegisterShortcut";
    }
}
