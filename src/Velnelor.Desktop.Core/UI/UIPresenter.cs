/*
 * Turns application messages into calls to named functions on a web-based page. Each subscribed
 * hub event becomes a script string that names a page function and passes it JSON-serialised
 * arguments. Until the page reports that it is ready, these scripts are held in arrival order. The
 * ready event replays them, and after that each script goes straight to the view. Some handlers
 * also change shared state: a flag recording that an update is available, which is announced again
 * on sign-in, and a store of documents marked as deleted on the server.
 */
using System.Text;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Json;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.Jitter;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Core.UI.Events;
using Velnelor.Desktop.Data.Events;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.UI;

/// <summary>
/// Page scripts reach the view only through ExecuteScript or the replay loop in OnUIReady. Show and
/// the application-ready handler call the view directly, so they bypass the queue and take effect
/// even before the page is ready.
/// </summary>
public class UIPresenter : IUIPresenter
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<UIPresenter>();

    private readonly IUIView _view;
    private readonly IMessageHub _messengerHub;
    private readonly IDeletedDocumentStore _deletedDocumentStore;

    /// <summary>
    /// Set by the first update event and never cleared in this class, so the page is told about the
    /// update again after every later sign-in refresh.
    /// </summary>
    private bool _updateAvailable;

    /// <summary>
    /// Holds fully built scripts in the order they were requested while the page is not ready; only
    /// OnUIReady empties it.
    /// </summary>
    private readonly List<string> _queuedCommands = [];
    /// <summary>
    /// False until the first UIReadyEvent arrives; nothing here resets it, so from then on scripts
    /// run at once.
    /// </summary>
    private bool _uiReady;

    public UIPresenter(IUIView view, IMessageHub messengerHub, IDeletedDocumentStore deletedDocumentStore)
    {
        _view = view;
        _messengerHub = messengerHub;
        _deletedDocumentStore = deletedDocumentStore;
        // Runs after all three dependencies are assigned, so no handler can be reached while a
        // field is still unset.
        Initialise();
    }

    private void Initialise()
    {
        _messengerHub.Subscribe<UIReadyEvent>(OnUIReady);
        _messengerHub.Subscribe<UISaveEvent>(OnSaveEvent);
        _messengerHub.Subscribe<UIOfflineAddedEvent>(OnOfflineAddedEvent);
        _messengerHub.Subscribe<UIOfflineRemovedEvent>(OnOfflineRemovedEvent);
        _messengerHub.Subscribe<UIRecentAddedEvent>(OnRecentAddedEvent);
        _messengerHub.Subscribe<UIUserUpdatedEvent>(OnUserUpdatedEvent);

        _messengerHub.Subscribe<NetworkAvailableEvent>(OnNetworkAvailableEvent);
        _messengerHub.Subscribe<NetworkUnAvailableEvent>(OnNetworkUnavailableEvent);
        _messengerHub.Subscribe<JitterStartedEvent>(OnJitterStarted);
        _messengerHub.Subscribe<JitterEndedEvent>(OnJitterEnded);
        _messengerHub.Subscribe<UITrafficEvent>(OnTrafficEvent);

        _messengerHub.Subscribe<UIOpenEvent>(OnOpenEvent);
        _messengerHub.Subscribe<UISignOutEvent>(OnSignOutEvent);
        _messengerHub.Subscribe<UISigningOutEvent>(OnSigningOutEvent);
        _messengerHub.Subscribe<UISignInEvent>(OnSignInEvent);
        _messengerHub.Subscribe<UIShowOnboardingEvent>(OnShowOnboardingEvent);
        _messengerHub.Subscribe<UIRecentRemovedEvent>(OnRecentRemovedEvent);
        _messengerHub.Subscribe<UIDocumentDeletedEvent>(OnDocumentDeletedEvent);

        _messengerHub.Subscribe<UpdateAvailableEvent>(OnUpdateAvailable);
        _messengerHub.Subscribe<UIShowAboutEvent>(OnShowAbout);
        _messengerHub.Subscribe<WorkspacesUpdatedEvent>(OnWorkspacesUpdated);

        _messengerHub.Subscribe<FileDraggedOverEvent>(OnFileDraggedOver);
        _messengerHub.Subscribe<ShowVelnelorBrowseDialogEvent>(OnShowVelnelorBrowseDialog);
        _messengerHub.Subscribe<FileDragLeaveEvent>(OnFileDragLeave);

        // Upload started, succeeded, locked, unknown-failure and permission-failure events all
        // just refresh the document row. On success the refresh is requested before
        // uploadVersionSucceeded, so the page receives them in that order whether they are queued
        // or run at once.
        _messengerHub.Subscribe((UploadVersionStartedEvent e) => OnUploadEvent(e.DocumentSelfLink));
        _messengerHub.Subscribe((UploadVersionSucceededEvent e) =>
        {
            OnUploadEvent(e.DocumentSelfLink);
            CallJsFunctionWhenReady("uploadVersionSucceeded", e.DocumentSelfLink);
        });
        _messengerHub.Subscribe((RecentListRefreshedEvent e) => CallJsFunctionWhenReady("recentListRefreshed", ""));
        _messengerHub.Subscribe((UploadFailedBecauseLockedEvent e) => OnUploadEvent(e.DocumentSelfLink));
        // The deleted case uses a named handler because it must also update the deleted-document
        // store, not just refresh the row.
        _messengerHub.Subscribe<UploadFailedBecauseDeletedEvent>(OnUploadFailedBecauseDeleted);
        _messengerHub.Subscribe((UploadFailedForUnknownReasonEvent e) => OnUploadEvent(e.DocumentSelfLink));
        _messengerHub.Subscribe((UploadFailedBecauseOfPermissionsEvent e) => OnUploadEvent(e.DocumentSelfLink));
        // A locked new-version upload opens a dialog rather than refreshing the row, and it passes
        // the absolute URI string.
        _messengerHub.Subscribe((UploadNewVersionFailedBecauseLockedEvent e) => OnUploadDocumentLockedEvent(e.DocumentSelfLink));

        _messengerHub.Subscribe<DocumentDownloadDeletedEvent>(OnDocumentDownloadDeleted);

        _messengerHub.Subscribe<DocumentLockedEvent>(OnDocumentLockedEvent);
        _messengerHub.Subscribe<DocumentUnLockedEvent>(OnDocumentUnlockedEvent);
        _messengerHub.Subscribe<DocumentLockStatusChangedEvent>(OnDocumentLockStatusChangedEvent);

        _messengerHub.Subscribe((UIShowClickedEvent e) => Show());
        _messengerHub.Subscribe((ApplicationReadyEvent e) => _view.FinishLoading());
        _messengerHub.Subscribe<UISortRecents>(OnSortRecents);

        // Subscribe to folder contents loaded event
        _messengerHub.Subscribe<UIFolderContentsLoadedEvent>(OnFolderContentsLoaded);

        // Subscribe to Open Dialog event
        _messengerHub.Subscribe<ShowOpenDialogEvent>(OnShowOpenDialog);
    }

    public void Show()
    {
        _log.LogDebug("Showing UI");
        _view.ShowUI();
    }

    /// <summary>
    /// Queued scripts replay in the order they were queued, so a later event such as recentRemoved
    /// still follows the recentAdded that came before it. The flag is set before the loop, so any
    /// call made while replaying runs at once instead of being added to the list being enumerated,
    /// which would throw. The list is cleared after the replay, so a second ready event does not
    /// run the queued scripts again.
    /// </summary>
    private void OnUIReady(UIReadyEvent evt)
    {
        _uiReady = true;

        foreach (var jsCommand in _queuedCommands)
        {
            _log.LogDebug("CALLING Queued JS :" + jsCommand);

            _view.ExecuteJavaScript(jsCommand);
        }

        _queuedCommands.Clear();
    }

    private void OnShowVelnelorBrowseDialog(ShowVelnelorBrowseDialogEvent obj)
    {
        _log.LogDebug("OnShowVelnelorBrowseDialog called with file: {0}", obj.FilePath);

        // Use the event's filename and extension, or fall back to computing them
        var filename = !string.IsNullOrEmpty(obj.FileName) ? obj.FileName : obj.FilePath.GetFileNameWithOutExtension();
        var extension = !string.IsNullOrEmpty(obj.Extension) ? obj.Extension : Path.GetExtension(obj.FilePath);
        var fullPath = obj.FilePath;

        _log.LogDebug("Calling showVelnelorBrowse with path={0}, filename={1}, extension={2}, uiReady={3}",
            fullPath, filename, extension, _uiReady);

        CallJsFunctionWhenReady("showVelnelorBrowse", fullPath, filename, extension);
    }

    private void OnShowOpenDialog(ShowOpenDialogEvent obj)
    {
        _log.LogDebug("Showing Open Dialog");

        CallJsFunctionWhenReady("showOpenDialog");
    }

    private void OnShowAbout(UIShowAboutEvent obj)
    {
        CallJsFunctionWhenReady("showAbout");
    }

    private void OnFileDraggedOver(FileDraggedOverEvent evt)
    {
        _log.LogDebug("OnFileDraggedOver called with filePath: '{0}'", evt.FilePath ?? "null");

        // A null, empty or whitespace-only path still notifies the page, but with no argument, so
        // the page function is called as fileDraggedOver().
        if (!string.IsNullOrWhiteSpace(evt.FilePath))
        {
            // Use the path directly from the event.
            var substitutedPath = evt.FilePath;

            _log.LogDebug("Calling fileDraggedOver with path: '{0}'", substitutedPath);
            CallJsFunctionWhenReady("fileDraggedOver", substitutedPath);
        }
        else
        {
            _log.LogDebug("Calling fileDraggedOver without path (invalid drop)");
            CallJsFunctionWhenReady("fileDraggedOver");
        }
    }

    private void OnFileDragLeave(FileDragLeaveEvent obj)
    {
        CallJsFunctionWhenReady("fileDragLeave");
    }

    private void OnUpdateAvailable(UpdateAvailableEvent obj)
    {
        _updateAvailable = true;
        CallJsFunctionWhenReady("updateAvailable");
    }

    private void OnTrafficEvent(UITrafficEvent obj)
    {
        CallJsFunctionWhenReady("refreshTraffic", obj.ToModel());
    }

    private void OnNetworkUnavailableEvent(NetworkUnAvailableEvent obj)
    {
        OnNetworkChangeEvent(false);
    }

    private void OnNetworkAvailableEvent(NetworkAvailableEvent obj)
    {
        OnNetworkChangeEvent(true);
    }

    private void OnJitterStarted(JitterStartedEvent evt)
    {
        // Only reconnect delays toggle the page's jitter indicator, and other delay types are
        // ignored. OnJitterEnded applies the same filter, so each reconnect start is paired with a
        // false when it ends.
        if (evt.JitterType == JitterDelayTypes.Reconnect)
        {
            _log.LogDebug("Jitter Change");
            CallJsFunctionWhenReady("jitterChanged", true);
        }
    }

    private void OnJitterEnded(JitterEndedEvent evt)
    {
        if (evt.JitterTypes == JitterDelayTypes.Reconnect)
        {
            _log.LogDebug("Jitter Change");
            CallJsFunctionWhenReady("jitterChanged", false);
        }
    }

    private void OnNetworkChangeEvent(bool networkAvailable)
    {
        _log.LogDebug("Net Change");
        CallJsFunctionWhenReady("networkStatusChanged", networkAvailable);
    }

    /// <summary>
    /// A null link refreshes nothing. The Uri object itself is handed to the serialiser, whereas
    /// OnSaveEvent passes the AbsoluteUri string.
    /// </summary>
    private void OnUploadEvent(Uri? selfUri)
    {
        _log.LogDebug("Save");

        if (selfUri is not null)
        {
            // Don't encode the URI - we're not putting it in a URL, just passing it as a string parameter
            CallJsFunctionWhenReady("refreshDocument", selfUri);
        }
    }

    /// <summary>
    /// The store is marked before the refresh script is built, so the deleted state is recorded
    /// even while that script waits in the queue.
    /// </summary>
    private void OnUploadFailedBecauseDeleted(UploadFailedBecauseDeletedEvent evt)
    {
        _log.LogDebug("Upload failed because document was deleted on server");

        if (evt.DocumentSelfLink is not null)
        {
            // Mark document as deleted in the store
            _deletedDocumentStore.MarkAsDeleted(evt.DocumentSelfLink);

            // Refresh the UI to show the document as deleted
            CallJsFunctionWhenReady("refreshDocument", evt.DocumentSelfLink);
        }
    }

    /// <summary>
    /// Follows the same mark-then-refresh order as OnUploadFailedBecauseDeleted, but for downloads,
    /// keyed by the event's DocumentUri.
    /// </summary>
    private void OnDocumentDownloadDeleted(DocumentDownloadDeletedEvent evt)
    {
        _log.LogDebug("Document download failed because document was deleted on server");

        if (evt.DocumentUri is not null)
        {
            // Mark document as deleted in the store
            _deletedDocumentStore.MarkAsDeleted(evt.DocumentUri);

            // Refresh the UI to show the document as deleted
            CallJsFunctionWhenReady("refreshDocument", evt.DocumentUri);
        }
    }

    private void OnUploadDocumentLockedEvent(Uri? selfUri)
    {
        _log.LogDebug("Save");

        if (selfUri is not null)
        {
            CallJsFunctionWhenReady("showDocumentLockedDialog", selfUri.AbsoluteUri);
        }
    }

    private void OnDocumentLockedEvent(DocumentLockedEvent lockedEvent)
    {
        _log.LogDebug($"Document locked: {lockedEvent.DocumentUri}");

        if (lockedEvent.DocumentUri is not null)
        {
            CallJsFunctionWhenReady("documentLocked", lockedEvent.DocumentUri.AbsoluteUri);
        }
    }

    private void OnDocumentUnlockedEvent(DocumentUnLockedEvent unlockedEvent)
    {
        _log.LogDebug($"Document unlocked: {unlockedEvent.DocumentUri}");

        if (unlockedEvent.DocumentUri is not null)
        {
            CallJsFunctionWhenReady("documentUnlocked", unlockedEvent.DocumentUri.AbsoluteUri);
        }
    }

    /// <summary>
    /// Lock changes pushed from the server reuse the same page functions as the direct locked and
    /// unlocked events, so the page handles both sources alike.
    /// </summary>
    private void OnDocumentLockStatusChangedEvent(DocumentLockStatusChangedEvent lockStatusEvent)
    {
        _log.LogDebug($"Document lock status changed via push notification: {lockStatusEvent.DocumentUri}, IsLocked: {lockStatusEvent.IsLocked}");

        if (lockStatusEvent.DocumentUri is not null)
        {
            if (lockStatusEvent.IsLocked)
            {
                CallJsFunctionWhenReady("documentLocked", lockStatusEvent.DocumentUri.AbsoluteUri);
            }
            else
            {
                CallJsFunctionWhenReady("documentUnlocked", lockStatusEvent.DocumentUri.AbsoluteUri);
            }
        }
    }

    private void OnSaveEvent(UISaveEvent saveEvent)
    {
        _log.LogDebug("Save");

        if (saveEvent.SelfLink is not null)
        {
            CallJsFunctionWhenReady("refreshDocument", saveEvent.SelfLink.AbsoluteUri);
        }
    }

    private void OnRecentAddedEvent(UIRecentAddedEvent addedEvent)
    {
        _log.LogDebug("Recent");

        if (addedEvent.SelfLink is not null)
        {
            // The index is passed as a second argument after the absolute URI and reaches the page
            // as a number literal.
            CallJsFunctionWhenReady("recentAdded", addedEvent.SelfLink.AbsoluteUri, addedEvent.Index);
        }
    }

    private void OnRecentRemovedEvent(UIRecentRemovedEvent removedEvent)
    {
        _log.LogDebug("RecentRemoved");

        if (removedEvent.SelfLink is not null)
        {
            // The UriId goes to the page alongside the URI so that it can locate the row to
            // remove.
            CallJsFunctionWhenReady("recentRemoved", removedEvent.SelfLink.AbsoluteUri, removedEvent.UriId);
        }
    }

    private void OnOfflineRemovedEvent(UIOfflineRemovedEvent removedEvent)
    {
        _log.LogDebug("Bookmark Removed");

        if (removedEvent.SelfLink is not null)
        {
            CallJsFunctionWhenReady("bookmarkRemoved", removedEvent.SelfLink.AbsoluteUri);
        }
    }

    private void OnOfflineAddedEvent(UIOfflineAddedEvent addedEvent)
    {
        _log.LogDebug("OffAdded");

        if (addedEvent.SelfLink is not null)
        {
            CallJsFunctionWhenReady("bookmarkAdded", addedEvent.SelfLink.AbsoluteUri);
        }
    }

    private void OnWorkspacesUpdated(WorkspacesUpdatedEvent addedEvent)
    {
        _log.LogDebug("WorkspacesUpdated");
        CallJsFunctionWhenReady("reloadWorkspaces");
    }

    private void OnOpenEvent(UIOpenEvent obj)
    {
        // The page receives both the absolute URI and the id that ToUIUriId derives from that same
        // string.
        CallJsFunctionWhenReady("refreshOpen", obj.SelfLink.AbsoluteUri, obj.SelfLink.AbsoluteUri.ToUIUriId());
    }

    /// <summary>
    /// The avatar file path, which the event holds already escaped, is prefixed with the local file
    /// scheme, so the page can load it as a URL. The user and avatar links may be null.
    /// </summary>
    private void OnUserUpdatedEvent(UIUserUpdatedEvent addedEvent)
    {
        var escapedPath = UIFacade.LocalFileProtocol + "://" + addedEvent.UnescapedFilePath;

        CallJsFunctionWhenReady("refreshUser", addedEvent.UserSelfLink.ToNullableString(), addedEvent.AvatarLink.ToNullableString(), escapedPath);
    }

    private void OnSignInEvent(UISignInEvent obj)
    {
        CallJsFunctionWhenReady("refreshOnSignIn");
        // The reminder is requested after refreshOnSignIn, so even when both are queued the update
        // notice comes after the sign-in refresh.
        if (_updateAvailable)
        {
            CallJsFunctionWhenReady("updateAvailable");
        }
    }

    private void OnShowOnboardingEvent(UIShowOnboardingEvent obj)
    {
        CallJsFunctionWhenReady("showOnboarding");
    }

    private void OnSigningOutEvent(UISigningOutEvent obj)
    {
        CallJsFunctionWhenReady("showSigningOutProgress");
    }

    private void OnSignOutEvent(UISignOutEvent obj)
    {
        CallJsFunctionWhenReady("refreshOnSignOut");
    }

    private void OnDocumentDeletedEvent(UIDocumentDeletedEvent obj)
    {
        // Don't encode the URI - we're not putting it in a URL, just passing it as a string parameter
        CallJsFunctionWhenReady("deleteDocument", obj.DocumentUri, obj.UriId);
    }

    private void OnSortRecents(UISortRecents obj)
    {
        CallJsFunctionWhenReady("refreshAllRecents");
    }

    private void OnFolderContentsLoaded(UIFolderContentsLoadedEvent evt)
    {
        _log.LogDebug("FolderContentsLoaded: RequestId={0}, Success={1}", evt.RequestId, evt.IsSuccess);

        // Exactly one of the last two arguments carries data. A success passes the contents JSON
        // and null, and a failure passes null and the error, so the page always gets three
        // arguments.
        if (evt.IsSuccess)
        {
            CallJsFunctionWhenReady("folderContentsLoaded", evt.RequestId, evt.FolderContentsJson, null);
        }
        else
        {
            CallJsFunctionWhenReady("folderContentsLoaded", evt.RequestId, null, evt.Error);
        }
    }

    /// <summary>
    /// The script is serialised as soon as this is called, even when it will only be queued, so
    /// later changes to the argument objects do not alter what the page receives. Calling with no
    /// arguments yields an empty array and a call with an empty argument list.
    /// </summary>
    private void CallJsFunctionWhenReady(string functionName, params object[] args)
    {
        var script = CreateScript(functionName, args);

        // Every handler in this class goes through this check. A script is either run now or
        // appended, and never both.
        if (_uiReady == false)
        {
            _log.LogDebug("Queuing JS :" + script);
            _queuedCommands.Add(script);
        }
        else
        {
            ExecuteScript(script);
        }
    }

    /// <summary>
    /// Used only after the page is ready; scripts run before that go through the replay loop in
    /// OnUIReady instead.
    /// </summary>
    private void ExecuteScript(string script)
    {
        _log.LogDebug("CALLING JS :" + script);
        _view.ExecuteJavaScript(script);
    }

    private static string CreateScript(string functionName, object[] args)
    {
        // The argument list is read back from the UIJsCommand, so its Args decide what gets
        // serialised.
        var jsCommand = new UIJsCommand(functionName, args);

        var sb = new StringBuilder();
        // The flag places a comma only between arguments. No arguments produce an empty list, and
        // one argument produces no comma.
        bool first = true;
        foreach (var arg in jsCommand.Args)
        {
            if (!first)
            {
                sb.Append(",");
            }

            first = false;

            sb.Append(JsonHelper.SerializeObject(arg));
        }

        // Each argument is JSON-serialised, so strings arrive quoted and escaped, numbers and
        // booleans arrive as literals, and null arrives as null. For
        // showVelnelorBrowse("C:\a.docx", "a", ".docx") the argument list is
        // "C:\\a.docx","a",".docx". The typeof guard means a missing page function only logs a
        // console warning instead of throwing a script error. The function name goes into the
        // script unescaped, so it must be a plain identifier.
        return
            $@"if( typeof({jsCommand.FunctionName})==typeof(Function)){{console.log('[UIPresenter] Calling {
                jsCommand.FunctionName
            } with args:', {sb}); {jsCommand.FunctionName}({sb}); }} else {{ console.warn('[UIPresenter] Function {
                jsCommand.FunctionName
            } not found or not a function'); }};";
    }
}
