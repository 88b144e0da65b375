/*
 * Central list of user-visible text: notification titles and messages, tray menu entries, dialog
 * titles, bodies and button labels, and connection status labels. Entries containing {0} or {1}
 * are composite format strings for string.Format, and the number and order of their placeholders
 * are part of each entry's contract with its callers. Almost every entry is a compile-time const;
 * the two that join paragraphs with Environment.NewLine are static properties because that value
 * is only known at run time.
 */
using System;

namespace Velnelor.Desktop.Core.UI
{
    public static class UIStrings
    {
        #region  "Notifications"

        /// <summary>
        /// Being const, the value is copied into calling code at compile time, so other assemblies
        /// must be rebuilt to see a change to any const here.
        /// </summary>
        public const string ApplicationNameLocalisable = "Velnelor";

        public const string UploadStartedNotificationTitle = "Upload in progress";
        /// <summary>
        /// {0} is wrapped in escaped double quotes, which appear in the shown text.
        /// </summary>
        public const string UploadStartedNotificationMessage = "\"{0}\" is uploading to Jalroro Collaboration Portal";
        public const string UploadCompletedNotificationTitle = "Upload complete";
        public const string UploadCompletedNotificationMessage = "\"{0}\" uploaded to Jalroro Collaboration Portal successfully";
        public const string UploadDocumentCompletedTitle = "File uploaded";
        /// <summary>
        /// This placeholder has no quotes around it, unlike the in-progress and queued upload
        /// messages.
        /// </summary>
        public const string UploadDocumentCompletedNotificationMessage = "{0} is now available on Jalroro Collaboration Portal";
        public const string UploadQueuedTitle = "Queued for upload";
        public const string UploadQueuedNotificationMessage = "\"{0}\" is queued for upload to Jalroro Collaboration Portal";
        public const string UploadSingleFileTitle = "Unable to upload";
        /// <summary>
        /// Has no placeholder and is shown exactly as written.
        /// </summary>
        public const string UploadSingleFileMessage = "Please choose a single file. Upload multiple files or folders via our website";
        /// <summary>
        /// The four upload error titles share one text; only the message beneath each one names the
        /// cause.
        /// </summary>
        public const string UploadErrorFileDeletedTitle = "We couldn't save your work";
        /// <summary>
        /// Takes one placeholder, as do the locked and no-permission messages that follow.
        /// </summary>
        public const string UploadErrorFileDeletedMessage = "Someone else has deleted {0}";
        public const string UploadErrorFileLockedTitle = "We couldn't save your work";
        public const string UploadErrorFileLockedMessage = "Someone else is editing {0}";
        public const string UploadErrorNoPermissionTitle = "We couldn't save your work";
        public const string UploadErrorNoPermissionMessage = "You no longer have permission to edit {0}";
        public const string UploadErrorUnexpectedTitle = "We couldn't save your work";
        /// <summary>
        /// The unexpected-error message has no placeholder, unlike the other three upload errors.
        /// </summary>
        public const string UploadErrorUnexpectedMessage = "If you continue to have trouble, please 'Save as' somewhere safe";
        public const string NetworkConnectionErrorTitle = "No Internet Connectivity";
        public const string NetworkConnectionErrorMessage = "Please check your internet connection";
        public const string NotFoundErrorTitle = "We couldn't find this file in Jalroro Collaboration Portal";
        public const string NotFoundErrorMessage = "Please refresh your web browser";
        /// <summary>
        /// This title has no companion message constant.
        /// </summary>
        public const string ClientForbiddenTitle = "You've Been Signed Out";
        public const string ServerErrorTitle = "Sorry something went wrong";
        /// <summary>
        /// The server error pair has no placeholder.
        /// </summary>
        public const string ServerErrorMessage = "Please try again later";
        public const string AuthenticationErrorTitle = "Disconnected from Jalroro Collaboration Portal";
        public const string AuthenticationErrorMessage = "Please sign in again to continue using Jalroro Collaboration Portal";

        public const string NotificationLoginSuccessTitle = "Connected to Jalroro Collaboration Portal";
        public const string NotificationLoginSuccessMessage = "You can now open and edit Jalroro Collaboration Portal files with familiar desktop applications";

        public const string NotificationOpeningTitle = "Opening";
        /// <summary>
        /// The read-only opening message below has exactly this text; only the titles differ.
        /// </summary>
        public const string NotificationOpeningMessage = "{0} is downloading and will open shortly, please be patient";

        public const string NotificationOpenedTitle = "File opened";
        /// <summary>
        /// The quoted menu wording is part of the literal text, with the file going into {0}.
        /// </summary>
        public const string NotificationOpenedMessage = "Using 'file - save' will save changes made to {0} directly to Jalroro Collaboration Portal";
        public const string NotificationOpeningReadOnlyTitle = "Opening (read-only)";
        public const string NotificationOpeningReadOnlyMessage = "{0} is downloading and will open shortly, please be patient";

        public const string NotificationOpenedReadOnlyTitle = "File opened (read-only)";
        public const string NotificationOpenedReadOnlyMessage = "Changes made to {0} will not be saved to Jalroro Collaboration Portal";

        #endregion

        #region  "Context Menu"

        /// <summary>
        /// The tray menu labels that follow take no placeholders.
        /// </summary>
        public const string ContextMenuShowDesktop = "Show Jalroro Collaboration Portal Desktop";
        public const string ContextMenuOpenOnWeb = "Open Jalroro Collaboration Portal on the web";
        public const string ContextMenuQuit = "Quit";
        public const string ContextMenuAbout = "About";

        #endregion

        #region  "Document editing/download"

        public const string DownloadReadOnlyNotEditAsPermissionsTitle = "File permissions have changed";
        /// <summary>
        /// DownloadReadOnlyNotEditAsLockedMessage and
        /// OpenToEditDocumentNotEditPermissionDialogMessage hold exactly this text as well;
        /// changing one leaves the others as they are.
        /// </summary>
        public const string DownloadReadOnlyNotEditAsPermissionsMessage =
            "{0} will open as Read-only, changes will not be saved to Jalroro Collaboration Portal";

        /// <summary>
        /// Unlike most titles, this one takes a placeholder, wrapped in single quotes.
        /// </summary>
        public const string DownloadReadOnlyNotEditAsLockedTitle = "'{0}' has locked this file";

        public const string DownloadReadOnlyNotEditAsLockedMessage =
            "{0} will open as Read-only, changes will not be saved to Jalroro Collaboration Portal";

        public const string DownloadUnauthorizedTitle = "File permissions have changed";
        /// <summary>
        /// The unauthorized and deleted download messages take no placeholder.
        /// </summary>
        public const string DownloadUnauthorizedMessage = "You no longer have permission to download the File";
        public const string DownloadDeletedTitle = "File download failed";
        public const string DownloadDeletedMessage = "File could not be downloaded, someone has deleted it";
        public const string UpdateAvailableTitle = "Jalroro Collaboration Portal - new update available";
        /// <summary>
        /// Shown without a placeholder.
        /// </summary>
        public const string UpdateAvailableMessage = "We'll install it automatically when you next restart the app or your computer";

        #endregion

        #region "Conflicted save when online"
        public const string SaveDetectedWhilstUnavailableTitle = "Working Offline";
        /// <summary>
        /// {0} takes whatever is named as the item to upload on reconnect.
        /// </summary>
        public const string SaveDetectedWhilstUnavailableMessage = "When you reconnect, we'll automatically upload the latest version of {0}";
        #endregion

        #region "Version conflict dialog"
        /// <summary>
        /// A property rather than a const because Environment.NewLine is read at run time; two of
        /// them leave a blank line between paragraphs, giving "\r\n\r\n" on Windows and "\n\n"
        /// elsewhere. {0} goes in the first sentence and {1} in the clause after it.
        /// </summary>
        public static string VersionOverwrittenDialogMessage => "While you were working on {0}, {1} uploaded a new version. Your latest version may be missing their work." +
                                                              System.Environment.NewLine + System.Environment.NewLine +
                                                              "Previous versions are available for download in Jalroro Collaboration Portal, would you like to go there now?";
        public const string VersionOverwrittenDialogTitle = "Version conflict";
        /// <summary>
        /// Label for the button that accepts the version conflict dialog; the ignore label follows.
        /// </summary>
        public const string VersionOverwrittenDialogOkButton = "Open Jalroro Collaboration Portal";
        public const string VersionOverwrittenDialogIgnoreButton = "Ignore";
        #endregion

        #region "Warn Dialog on Exit"
        public const string WarnOnExitDialogTitleQuit = "Closing Jalroro Collaboration Portal";
        /// <summary>
        /// The exit warning has no placeholder.
        /// </summary>
        public const string WarnOnExitDialogMessageQuit = "Closing this application will stop your changes being saved to Jalroro Collaboration Portal.";
        #endregion

        #region "Warn Dialog Buttons"
        /// <summary>
        /// WarnDialogQuitButton below holds the same "Close" text.
        /// </summary>
        public const string WarnDialogOkButton = "Close";
        public const string WarnDialogCancelButton = "Cancel";
        #endregion

        #region "Growl not installed"
        public const string GrowlNotInstalledTitle = "Growl not installed";
        /// <summary>
        /// This message uses a typographic apostrophe, where the other entries use a plain one.
        /// </summary>
        public const string GrowlNotInstalledMessage = "Thanks for installing Velnelor. To see desktop notifications, you’ll need to purchase Growl (a third-party tool) from the Mac App Store.";
        /// <summary>
        /// The two button labels of this dialog, in button order by name.
        /// </summary>
        public const string GrowlNotInstalledButton1 = "Open the Mac App Store";
        public const string GrowlNotInstalledButton2 = "Continue without notifications";
        public const string GrowlInstallationUrl = "https://itunes.apple.com/us/app/growl/id467939042";
        #endregion

        #region "Warn Dialog on Sign out"
        public const string WarnOnSignOutDialogTitle = "Signing out";
        /// <summary>
        /// Mirrors the exit warning wording for signing out.
        /// </summary>
        public const string WarnOnSignOutDialogMessage = "Signing out will stop your changes being saved to Jalroro Collaboration Portal.";
        public const string WarnOnSignOutDialogOkButton = "Sign Out";
        public const string WarnOnSignOutDialogCancelButton = "Cancel";
        #endregion

        #region "Warn Dialog Buttons Quit & SignOut"
        public const string WarnDialogQuitButton = "Close";
        /// <summary>
        /// Holds the same text as WarnOnSignOutDialogOkButton.
        /// </summary>
        public const string WarnDialogSignOutButton = "Sign Out"; 
        #endregion

        #region "Cannot open document"
        /// <summary>
        /// Title paired with FailedToOpenDocumentMessage below.
        /// </summary>
        public const string FailedToOpenDocumentTitle = "Cannot open this type of file";

        /// <summary>
        /// A property for the same reason as VersionOverwrittenDialogMessage; {0} goes in the first
        /// paragraph and {1} in the second, which ends with the word "files".
        /// </summary>
        public static string FailedToOpenDocumentMessage => "{0} cannot be opened because you have no application to view or edit this type of file." +
                                                            System.Environment.NewLine + System.Environment.NewLine +
                                                            "To open this type of file you will need to install additional software, or configure an existing application to handle {1} files.";

        /// <summary>
        /// General OK button text with no region-specific wording.
        /// </summary>
        public const string GenericOkButton = "OK";
        #endregion

        #region "Offline File - Not on disk"
        /// <summary>
        /// Long message with no placeholder and no title constant of its own.
        /// </summary>
        public const string OfflineFileNotOnDiskMessage = "Sorry, we're unable to open this file right now as you're offline. Bookmark this file when you're back online and you will be able to access it when you're offline in the future.";
        #endregion

        #region "Offline File - On Disk"
        public const string OfflineFileOnDiskEditableTitle = "Open file - working offline";
        public const string OfflineFileOnDiskEditableMessage = "Other people may edit this file while you are offline";
        public const string OfflineFileOnDiskEditableButtonEdit = "Edit Offline";
        /// <summary>
        /// "Open Read-only" also appears in OfflineFileOnDiskReadOnlyButton1 and
        /// OpenAsEditButReadOnlyDialogOpenButtonText.
        /// </summary>
        public const string OfflineFileOnDiskEditableButtonReadOnly = "Open Read-only";
        #endregion

        #region "Offline File - Read Only"
        /// <summary>
        /// Same title text as OfflineFileOnDiskEditableTitle.
        /// </summary>
        public const string OfflineFileOnDiskReadOnlyTitle = "Open file - working offline";
        public const string OfflineFileOnDiskReadOnlyMessage = "You don't have permission to edit this file";
        public const string OfflineFileOnDiskReadOnlyButton1 = "Open Read-only";
        #endregion

        #region "Open To Edit - Edit then check lock status"
        public const string OpenToEditDocumentNotEditPermissionDialogTitle = "File permissions have changed";

        public const string OpenToEditDocumentNotEditPermissionDialogMessage =
            "{0} will open as Read-only, changes will not be saved to Jalroro Collaboration Portal";

        public const string OpenToEditDocumentLockedDialogTitle =
            "This file is already locked";

        /// <summary>
        /// {0} is read as the one who locked it and {1} as the item locked, so argument order
        /// matters.
        /// </summary>
        public const string OpenToEditDocumentLockedDialogMessage =
            "{0} has already locked {1} to make their changes. Would you like to open in read-only mode instead?";

        public const string OpenAsEditButReadOnlyDialogOpenButtonText = "Open Read-only";
        public const string OpenAsEditButReadOnlyDialogCancelText = "Cancel";
        #endregion

        public const string ApiSaturatedTitle = "No Jalroro Collaboration Portal Connectivity";
        /// <summary>
        /// {0} is read as a count of seconds.
        /// </summary>
        public const string ApiSaturatedMessage = "Jalroro Collaboration Portal is busy right now, please wait and you'll be reconnected in {0} seconds";
        /// <summary>
        /// Three short status labels: live push, connected without push, and offline.
        /// </summary>
        public const string ContextConnectionPushLive = "Live";
        public const string ContextConnectedNoPush = "Connected";
        public const string ContextConnectedOffline = "Offline";

        #region "Remember to Startup dialog"

        public const string ShowOnStartupQuestionDialogTitle =
            "Launch Jalroro Collaboration Portal on startup";
        /// <summary>
        /// Question body for the startup dialog, with yes and no labels below.
        /// </summary>
        public const string ShowOnStartupQuestionDialogMessage =
            "Would you like the Jalroro Collaboration Portal application to appear when you turn on your computer?";
        public const string ShowOnStartupQuestionDialogYes = "Yes, appear";
        public const string ShowOnStartupQuestionDialogNo = "No, hide";

        #endregion

        #region  "Manual Open document When offline"
        
            public const string OpenSkippedDueToOfflineTitle =
                "You're working offline";
            /// <summary>
            /// Has no placeholder.
            /// </summary>
            public const string OpenSkippedDueToOfflineMessage =
                "We cannot open your document from Jalroro Collaboration Portal when offline. Please try again later.";

        #endregion
        /// <summary>
        /// General dialog title text.
        /// </summary>
        public const string VelnelorDialogTitle = "Jalroro Collaboration Portal";
        #region "ToastNotification"
        /// <summary>
        /// Verbatim literal; the count 50 is fixed in the text, not supplied through a placeholder.
        /// </summary>
        public const string OfflineFilesLimitReachedMessage = @"Sorry, you can only bookmark up to 50 files at a time.";
        #endregion
        #region "Workspace Tree View"
        /// <summary>
        /// CantLoadFolderMessage below holds the same text under a different region.
        /// </summary>
        public const string CantLoadWorkspaceMessage = @"Can't load folder";

        #endregion

        #region "User Authorisation"
        /// <summary>
        /// Same text as CantLoadWorkspaceMessage.
        /// </summary>
        public const string CantLoadFolderMessage = @"Can't load folder";
        #endregion
    }
}
