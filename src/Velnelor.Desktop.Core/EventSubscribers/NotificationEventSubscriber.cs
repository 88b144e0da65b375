/*
 * Turns hub events about uploads, downloads, connectivity, updates and sign-in into user-facing
 * messages. Most events become a toast through the notification view; failed opens and the
 * offline-files limit become modal OK dialogs. The constructor subscribes every handler and then
 * shows the view. Almost every toast uses NotificationType.General and an EmptyClickAction. The
 * exception is a successful upload, whose toast opens the document's web link when clicked. The
 * queued-for-upload handler alone reads state, from the network monitor and metadata store, to
 * decide whether to show anything. Several download events are also handled by
 * DocumentEventSubscriber, so one event can both update recent files and raise a toast here.
 */
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Data;


namespace Velnelor.Desktop.Core.EventSubscribers;

public class NotificationEventSubscriber : INotificationEventSubscriber
{
    private readonly INetworkMonitor _networkMonitor;
    private readonly IModalDialogDisplayer _modalDialogDisplayer;
    private readonly IMetaDataStore _metaDataStore;

    /// <summary>
    /// The view that renders the toasts. It is shown once, at the end of the constructor.
    /// </summary>
    private readonly INotificationView _notifier;

    /// <summary>
    ///     Constructs an NotificationEventSubscriber
    /// </summary>
    /// <param name="hub">The message hub</param>
    /// <param name="notifier">The view that provides the actual UI functionality of showing notification messages</param>
    public NotificationEventSubscriber(IMessageHub hub, INotificationView notifier,
        IModalDialogDisplayer modalDialogDisplayer, INetworkMonitor networkMonitor,
        IMetaDataStore metaDataStore)
    {
        _notifier = notifier;
        _modalDialogDisplayer = modalDialogDisplayer;
        _networkMonitor = networkMonitor;
        _metaDataStore = metaDataStore;

        hub.Subscribe<UploadFailedBecauseDeletedEvent>(OnUploadFailedBecauseDeleted);
        hub.Subscribe<UploadFailedBecauseOfPermissionsEvent>(OnUploadFailedBecauseOfPermissions);
        // The overload is chosen by the event type. This subscription binds to the
        // OnUploadFailedBecauseDeleted overload that takes UploadFailedForUnknownReasonEvent,
        // which shows the "Save as" advice rather than the deleted-file text.
        hub.Subscribe<UploadFailedForUnknownReasonEvent>(OnUploadFailedBecauseDeleted);
        hub.Subscribe<UploadFailedBecauseLockedEvent>(OnUploadFailedBecauseLocked);
        hub.Subscribe<UploadVersionSucceededEvent>(OnUploadVersionSucceeded);
        hub.Subscribe<UploadVersionStartedEvent>(OnUploadVersionStarted);
        hub.Subscribe<UploadNewVersionFailedBecauseLockedEvent>(OnUploadNewVersionFailedBecauseLocked);
        hub.Subscribe<SaveDetectedWhilstNetworkUnavailable>(OnSaveWhilstDisconnected);
        hub.Subscribe<FailedToOpenDocumentEvent>(OnFailedToOpenDocument);
        hub.Subscribe<DocumentDownloadUnknownErrorEvent>(OnDownloadUnknownException);


        hub.Subscribe<ApiSaturationEvent>(OnApiSaturation);
        hub.Subscribe<DocumentDownloadStartedEvent>(OnDownloadStarted);
        hub.Subscribe<DocumentDownloadOpenedEvent>(OnDownloadOpened);
        hub.Subscribe<DocumentDownloadReadOnlyNotEditAsLockedEvent>(OnDownloadReadOnlyNotEditLock);
        hub.Subscribe<DocumentDownloadAsReadOnlyNotEditPermissionsEvent>(OnDownloadReadOnlyNotEditPermissions);
        hub.Subscribe<ImpossibleToCompleteCommandBecauseOfServerProblemEvent>(OnServerProblem);
        hub.Subscribe<DocumentDownloadUnauthorisedEvent>(OnDownloadUnauthorised);
        hub.Subscribe<DocumentDownloadConflictEvent>(OnDownloadConflict);
        hub.Subscribe<DocumentDownloadDeletedEvent>(OnDownloadDeleted);
        hub.Subscribe<UpdateAvailableEvent>(OnUpdateAvailable);
        hub.Subscribe<UserLoggedInEvent>(OnUserLoggedIn);
        hub.Subscribe<DocumentQueuedForUploadEvent>(OnDocumentQueuedForOpen);
        hub.Subscribe<DocumentOpenSkippedDueToDisconnectionEvent>(OnDocumentOpenSkipped);
        hub.Subscribe<OfflineFilesLimitReachedEvent>(OnOfflineFilesLimitReached);

        // Called only after every subscription is in place.
        _notifier.Show();
    }

    #region Message Publishers

    /// <summary>
    /// Started and succeeded both quote the file name in the message. Only the success toast does
    /// anything when clicked.
    /// </summary>
    private void OnUploadVersionStarted(UploadVersionStartedEvent evt)
    {
        _notifier.DisplayNotification(
            "Upload in progress",
            $"\"{evt.FileName}\" is uploading to {UIStrings.ApplicationNameLocalisable}",
            new EmptyClickAction(), NotificationType.General);
    }

    private void OnUploadVersionSucceeded(UploadVersionSucceededEvent evt)
    {
        // Clicking the success toast opens the document's web link through OpenUriAction.
        _notifier.DisplayNotification(
            "Upload complete",
            $"\"{evt.FileName}\" uploaded to {UIStrings.ApplicationNameLocalisable} successfully",
            new OpenUriAction(evt.DocumentWebLink), NotificationType.General);
    }

    private void OnUploadFailedBecauseLocked(UploadFailedBecauseLockedEvent evt)
    {
        _notifier.DisplayNotification(
            "We couldn't save your work",
            $"Someone else is editing {evt.FileName}",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// Shows the same title and text as the locked-upload handler above, so either lock event looks
    /// identical to the user.
    /// </summary>
    private void OnUploadNewVersionFailedBecauseLocked(UploadNewVersionFailedBecauseLockedEvent evt)
    {
        _notifier.DisplayNotification(
            "We couldn't save your work",
            $"Someone else is editing {evt.FileName}",
            new EmptyClickAction(), NotificationType.General);
    }


    private void OnUploadFailedBecauseOfPermissions(UploadFailedBecauseOfPermissionsEvent evt)
    {
        _notifier.DisplayNotification("We couldn't save your work",
            $"You no longer have permission to edit {evt.FileName}",
            new EmptyClickAction(), NotificationType.General);
    }

    private void OnUploadFailedBecauseDeleted(UploadFailedBecauseDeletedEvent evt)
    {
        _notifier.DisplayNotification("We couldn't save your work",
            $"Someone else has deleted {evt.FileName}",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// Handles the unknown-reason upload failure. It shares its name with the overload above but
    /// takes a different parameter type, so the two do not clash.
    /// </summary>
    private void OnUploadFailedBecauseDeleted(UploadFailedForUnknownReasonEvent evt)
    {
        _notifier.DisplayNotification("We couldn't save your work",
            $"If you continue to have trouble, please 'Save as' somewhere safe",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// Uses a blocking-style OK dialog instead of a toast. The file name and extension are passed
    /// to the shared format string as arguments 0 and 1.
    /// </summary>
    private void OnFailedToOpenDocument(FailedToOpenDocumentEvent evt)
    {
        _modalDialogDisplayer.ShowOkDialog(new ModalDialogOneButton(
            "Cannot open this type of file",
            string.Format(UIStrings.FailedToOpenDocumentMessage, evt.Filename, evt.Extension)));
    }

    private void OnSaveWhilstDisconnected(SaveDetectedWhilstNetworkUnavailable evt)
    {
        _notifier.DisplayNotification("Working Offline",
            $"When you reconnect, we'll automatically upload the latest version of {evt.FileName}",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// Also shown when DocumentEventSubscriber fails to open an offline file, because that path
    /// publishes this event with a null payload.
    /// </summary>
    private void OnDownloadUnknownException(DocumentDownloadUnknownErrorEvent evt)
    {
        _notifier.DisplayNotification("Sorry something went wrong", "Please try again later",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// The back-off delay is put into the text as a number followed by "seconds"; for example, a
    /// delay of 30 reads "reconnected in 30 seconds". StatusEventSubscriber handles the same event
    /// to change the tray icon.
    /// </summary>
    private void
        OnApiSaturation(ApiSaturationEvent
            obj)
    {
        _notifier.DisplayNotification(
            $"No {UIStrings.ApplicationNameLocalisable} Connectivity",
            $"{UIStrings.ApplicationNameLocalisable} is busy right now, please wait and you'll be reconnected in {obj.BackOffDelay} seconds",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// The read-only flag only changes the title and wording; the click action and notification
    /// type are the same on both branches.
    /// </summary>
    private void OnDownloadStarted(DocumentDownloadStartedEvent evt)
    {
        if (evt.ReadOnly)
            _notifier.DisplayNotification("Opening (read-only)",
                $"{evt.FileName} is downloading and will open shortly, please be patient", new EmptyClickAction(),
                NotificationType.General);
        else
            _notifier.DisplayNotification("Opening", $"{evt.FileName} is downloading and will open shortly, please be patient",
                new EmptyClickAction(), NotificationType.General);
    }
    /// <summary>
    /// The read-only branch warns that changes stay local. The edit branch says that saving writes
    /// back to the server copy.
    /// </summary>
    private void OnDownloadOpened(DocumentDownloadOpenedEvent evt)
    {
        if (evt.ReadOnly)
            _notifier.DisplayNotification("File opened (read-only)",
                $"Changes made to {evt.FileName} will not be saved to {UIStrings.ApplicationNameLocalisable}",
                new EmptyClickAction(), NotificationType.General);
        else
            _notifier.DisplayNotification("File opened",
                $"Using 'file - save' will save changes made to {evt.FileName} directly to {UIStrings.ApplicationNameLocalisable}",
                new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// The lock owner's name goes into the title in single quotes, as it appears on the event.
    /// </summary>
    private void OnDownloadReadOnlyNotEditLock(DocumentDownloadReadOnlyNotEditAsLockedEvent evt)
    {
        _notifier.DisplayNotification($"'{evt.LockedByOwnerName}' has locked this file",
            $"{evt.FileName} will open as Read-only, changes will not be saved to {UIStrings.ApplicationNameLocalisable}",
            new EmptyClickAction(), NotificationType.General);
    }

    private void OnDownloadReadOnlyNotEditPermissions(DocumentDownloadAsReadOnlyNotEditPermissionsEvent evt)
    {
        _notifier.DisplayNotification($"File permissions have changed",
            $"{evt.FileName} will open as Read-only, changes will not be saved to {UIStrings.ApplicationNameLocalisable}",
            new EmptyClickAction(), NotificationType.General);
    }


    private void OnDownloadDeleted(DocumentDownloadDeletedEvent obj)
    {
        _notifier.DisplayNotification("File download failed", "File could not be downloaded, someone has deleted it", new EmptyClickAction(), NotificationType.General);
    }

    private void OnUpdateAvailable(UpdateAvailableEvent obj)
    {
        _notifier.DisplayNotification(
            $"{UIStrings.ApplicationNameLocalisable} - new update available",
            "We'll install it automatically when you next restart the app or your computer",
            new EmptyClickAction(), NotificationType.General);
    }


    /// <summary>
    /// A conflict, like the server-problem event below, shows the same generic text as an unknown
    /// download error.
    /// </summary>
    private void OnDownloadConflict(DocumentDownloadConflictEvent obj)
    {
        _notifier.DisplayNotification("Sorry something went wrong", "Please try again later", new EmptyClickAction(), NotificationType.General);
    }


    private void OnDownloadUnauthorised(DocumentDownloadUnauthorisedEvent obj)
    {
        _notifier.DisplayNotification("File permissions have changed", "You no longer have permission to download the File", new EmptyClickAction(),
            NotificationType.General);
    }


    private void OnServerProblem(ImpossibleToCompleteCommandBecauseOfServerProblemEvent obj)
    {
        _notifier.DisplayNotification("Sorry something went wrong", "Please try again later", new EmptyClickAction(), NotificationType.General);
    }

    private void OnUserLoggedIn(UserLoggedInEvent obj)
    {
        _notifier.DisplayNotification("Connected to " + UIStrings.ApplicationNameLocalisable,
            $"You can now open and edit {UIStrings.ApplicationNameLocalisable} files with familiar desktop applications",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// Shows nothing unless the network monitor reports it is reconnecting and the metadata store
    /// finds a document for the event's content. If either condition fails, the event is silently
    /// ignored.
    /// </summary>
    private void OnDocumentQueuedForOpen(DocumentQueuedForUploadEvent obj)
    {
        if (_networkMonitor.IsReconnecting)
        {
            var hDoc = _metaDataStore.GetVelnelorDocumentFor(obj.Content);
            if (hDoc != null)
            {
                var text = $"\"{hDoc.FileName}\" is queued for upload to {UIStrings.ApplicationNameLocalisable}";

                _notifier.DisplayNotification("Queued for upload", text, new EmptyClickAction(), NotificationType.General);
            }
        }
    }

    private void OnDocumentOpenSkipped(DocumentOpenSkippedDueToDisconnectionEvent obj)
    {
        _notifier.DisplayNotification("You're working offline",
            $"We cannot open your document from {UIStrings.ApplicationNameLocalisable} when offline. Please try again later.",
            new EmptyClickAction(), NotificationType.General);
    }

    /// <summary>
    /// The limit of 50 in this message is fixed text and is not read from the event.
    /// </summary>
    private void OnOfflineFilesLimitReached(OfflineFilesLimitReachedEvent obj)
    {
        var dialog = new ModalDialogOneButton(UIStrings.ApplicationNameLocalisable,
            $"Sorry, you can only bookmark up to 50 files at a time.");
        _modalDialogDisplayer.ShowOkDialog(dialog);
    }

    #endregion
}
