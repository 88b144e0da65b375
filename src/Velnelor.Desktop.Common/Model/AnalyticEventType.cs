/*
 * Names analytic events, each tagged with System.ComponentModel's DescriptionAttribute; code that
 * reads the attribute gets that text, not the member name. Members take implicit values from 0 in
 * declaration order, so DesktopQuitClicked is 0, DesktopCreateDocumentFailed is 24 and
 * FileAddBookmark is 25. Inserting a member shifts every later value.
 */
using System.ComponentModel;

namespace Velnelor.Desktop.Common.Model
{
    public enum AnalyticEventType
    {
        [Description("DesktopQuitClicked")]
        DesktopQuitClicked,
        [Description("DesktopUserLogin")]
        DesktopUserLogin,
        [Description("DesktopSignOutClicked")]
        DesktopSignOutClicked,
        [Description("DesktopOpenReadOnly")]
        DesktopOpenReadOnly,
        [Description("DesktopOpenEdit")]
        DesktopOpenEdit,
        [Description("DesktopOpenReadOnlyAlreadyOnDisk")]
        DesktopOpenReadOnlyAlreadyOnDisk,
        [Description("DesktopOpenEditAlreadyOnDisk")]
        DesktopOpenEditAlreadyOnDisk,
        [Description("DesktopChangedToEdit")]
        DesktopChangedToEdit,
        [Description("DesktopChangedToReadOnly")]
        DesktopChangedToReadOnly,
        [Description("DesktopUploadNewVersionSucceeded")]
        DesktopUploadNewVersionSucceeded,
        [Description("DesktopUploadNewVersionStarted")]
        DesktopUploadNewVersionStarted,
        [Description("DesktopLockedByAnotherUserWhenDownloading")]
        DesktopLockedByAnotherUserWhenDownloading,
        [Description("DesktopOfflineSave")]
        DesktopOfflineSave,
        [Description("DesktopUploadFailedBecauseLocked")]
        DesktopUploadFailedBecauseLocked,
        [Description("DesktopUploadFailedBecauseOfPermissions")]
        DesktopUploadFailedBecauseOfPermissions,
        [Description("DesktopUploadFailedBecauseDeleted")]
        DesktopUploadFailedBecauseDeleted,
        [Description("DesktopDownloadFailed")]
        DesktopDownloadFailed,
        [Description("DesktopUploadFailedForUnknownReason")]
        DesktopUploadFailedForUnknownReason,
        [Description("DesktopRecentFileClicked")]
        DesktopRecentFileClicked,
        [Description("DesktopOpenedAFilenameWithUnavailableExtension")]
        DesktopOpenedAFilenameWithUnavailableExtension,
        [Description("DesktopIsAlive")]
        DesktopIsAlive,
        [Description("DesktopOpenedAsReadOnlyNotEditPermissions")]
        DesktopOpenedAsReadOnlyNotEditPermissions,
        [Description("DesktopOpenedOffline")]
        DesktopOpenedOffline,
        [Description("DesktopCreateDocumenStarted")]
        DesktopCreateDocumenStarted,
        [Description("DesktopCreateDocumentFailed")]
        DesktopCreateDocumentFailed,

        /// <summary>
        /// From here on the description often differs from the member name; for example,
        /// FileLockAttempted carries File - Locked. Searching for a recorded event therefore needs
        /// the description text.
        /// </summary>
        [Description("File - Added to bookmarks")]
        FileAddBookmark,
        [Description("File - Removed from bookmarks")]
        FileRemovedBookmark,
        [Description("File - Locked")]
        FileLockAttempted,
        [Description("File - Unlocked")]
        FileUnlockAttempted,
        [Description("File - Uploaded")]
        FileUploaded,
        /// <summary>
        /// Here the member name and the description differ: DocumentWebSearch carries
        /// DesktopLaunchWebSearch.
        /// </summary>
        [Description("DesktopLaunchWebSearch")]
        DocumentWebSearch,
        [Description("DesktopLaunchDashboard")]
        DesktopLaunchDashboard,
        [Description("DesktopLaunchWorkspace")]
        DesktopLaunchWorkspace,
        [Description("DesktopLaunchCreateWorkspace")]
        DesktopLaunchCreateWorkspace,
        [Description("File - Opened")]
        FileOpened,
        /// <summary>
        /// These two descriptions begin with a lowercase letter, unlike the Desktop-prefixed ones
        /// above.
        /// </summary>
        [Description("desktopOnboardingShown")]
        DesktopOnboardingShown,
        [Description("desktopOnboardingCompleted")]
        DesktopOnboardingCompleted,
        /// <summary>
        /// From here on several member names drop the Desktop prefix, while their descriptions keep
        /// it.
        /// </summary>
        [Description("DesktopInContextSearchStarted")]
        InContextSearchStarted,
        [Description("DesktopOpenVelnelorWeb")]
        OpenVelnelorWeb,
        [Description("DesktopDocumentFailedToOpen")]
        DocumentFailToOpen,
        [Description("DesktopSignInAttempt")]
        UISignAttempt,
        [Description("DesktopCreateDocumentSucceeded")]
        DocumentCreated,
        /// <summary>
        /// The last member, with value 42; a new event appended after it takes 43 and leaves
        /// existing values unchanged.
        /// </summary>
        [Description("DesktopUploadNewVersionFailed")]
        DocumentUploadedFailedPostUpdated
    }
}
