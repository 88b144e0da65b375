/*
 * Turns application-wide hub messages into actions: sign-in and sign-out, network loss and
 * recovery, API saturation, update failures, user prompts, restart and termination. Handlers only
 * run after SubscribeToEvents registers them, and most of them hand work to injected services: the
 * command processor for queued commands, the push facade for the live server connection, the
 * stores for settings, and the dialog displayer for prompts. Three pieces of state are shared
 * between calls: a timestamp that drops repeated forbidden events, an interlocked flag that allows
 * one upload dialog at a time, and a flag set on reconnect that defers a full recent-list refresh
 * until the app next gains focus. EnsureAppIsSignedOut is the common teardown for the sign-out
 * button, forbidden-client and authentication events. It ends by publishing a NotLoggedIn state
 * change, which this class also handles.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Core.TimedComponents;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Core.Housekeeping;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Client.Events;

namespace Velnelor.Desktop.Core.EventSubscribers
{
    public class ApplicationEventSubscriber : IApplicationEventSubscriber
    {
        /// <summary>
        /// Stores every dependency, builds a logger typed to this class and reads the user settings
        /// once into _cachedUserSettings, so that field reflects whoever was signed in when the
        /// object was built.
        /// </summary>
        public ApplicationEventSubscriber(
            IMessageHub hub,
            ICommandProcessor commandProcessor,
            ITerminator terminator,
            IVelnelorDesktopLogger logger,
            IUserSettingStore userSettingStore,
            IUrlOpener urlOpener,
            IModalDialogDisplayer modalDialogDisplayer,
            IMetaDataStore metadataStore,
            IUserDataCleaner userDataCleaner,
            IContextMenuPresenter contextmenuPresenter,
            IConnectionStatusPresenter connectionStatusPresenter,
            INetworkMonitor networkMonitor,
            IOfflineChecker offlineFilesChecker,
            IAutoUpdater autoUpdater,
            IVelnelorApiFacade apiFacade,
            IVelnelorApiPushFacade apiPushConnectionFacade,
            ILoginViewPresenter loginViewPresenter,
            IStoreAvatar avatarStore,
            IStoreOptions optionsStore,
            ILinkCreator linkCreator,
            IWorkspacesStore workspacesStore,
            IUIView uiView)
        {
            _hub = hub;
            _commandProcessor = commandProcessor;
            _terminator = terminator;
            _userSettingStore = userSettingStore;
            _urlOpener = urlOpener;
            _log = logger.GetLog<ApplicationEventSubscriber>();
            _modalDialogDisplayer = modalDialogDisplayer;
            _metaDataStore = metadataStore;
            _userDataCleaner = userDataCleaner;
            _contextmenuPresenter = contextmenuPresenter;
            _connectionStatusPresenter = connectionStatusPresenter;
            _networkMonitor = networkMonitor;
            _offlineFilesChecker = offlineFilesChecker;
            _autoUpdater = autoUpdater;
            _apiFacade = apiFacade;
            _apiPushConnectionFacade = apiPushConnectionFacade;
            _loginViewPresenter = loginViewPresenter;
            _avatarStore = avatarStore;
            _optionsStore = optionsStore;
            _linkCreator = linkCreator;
            _workspacesStore = workspacesStore;
            // May be null when no settings are stored; EnsureAppIsSignedOut checks for that before
            // using it.
            _cachedUserSettings = _userSettingStore.Get();
            _uiView = uiView;
        }

        /// <summary>
        /// Registers one handler per message type on the hub; until this runs, none of the handlers
        /// below receive anything.
        /// </summary>
        public void SubscribeToEvents()
        {
            _hub.Subscribe<ApplicationStateChangeEvent>(OnApplicationStateChange);
            _hub.Subscribe<SignOutButtonClickedEvent>(OnSignOutButtonClicked);
            _hub.Subscribe<SignInButtonClickedEvent>(OnSignInButtonClicked);
            _hub.Subscribe<UIQuitButtonClickedEvent>(OnQuitButtonClicked);
            _hub.Subscribe<ApplicationRestartEvent>(OnApplicationRestart);
            _hub.Subscribe<AuthenticationExceptionEvent>(OnAuthorisationException);
            _hub.Subscribe<UpdateFailedEvent>(OnUpdateFailed);
            _hub.Subscribe<ImpossibleToCompleteCommandBecauseOfBrokenConnectionEvent>(OnConnectionProblem);
            _hub.Subscribe<ImpossibleToCompleteCommandBecauseOfServerProblemEvent>(OnServerProblem);
            _hub.Subscribe<ApplicationStartedEvent>(OnApplicationStart);
            _hub.Subscribe<NetworkAvailableEvent>(OnNetworkAvailable);
            _hub.Subscribe<NetworkUnAvailableEvent>(OnNetworkUnAvailable);
            _hub.Subscribe<UserLoggedInEvent>(OnUserLoggedIn);
            _hub.Subscribe<OfflineDocumentsRemovedEvent>(OnOfflineFilesRemoved);
            _hub.Subscribe<ApiSaturationEvent>(OnApiSaturation);
            _hub.Subscribe<ApiSaturationResetTimeOverEvent>(OnApiSaturationReset);
            _hub.Subscribe<UIShowOnStartupMessageEvent>(OnUIOnStartupMessageEvent);
            _hub.Subscribe<MisconfiguredApplicationEvent>(OnMisconfiguredAppEvent);
            _hub.Subscribe<OfflineDocumentOnDiskDownloadedEvent>(OnOfflineDocumentOnDiskDownloaded);
            _hub.Subscribe<ApplicationFocusedEvent>(OnApplicationFocused);
            _hub.Subscribe<UIOpenVelnelorWebEvent>(OnOpenVelnelorWeb);
            _hub.Subscribe<UploadButtonClickedEvent>(OnUploadButtonClickedEvent);
            _hub.Subscribe<OpenButtonClickedEvent>(OnOpenButtonClickedEvent);
            _hub.Subscribe<ClientForbiddenEvent>(OnClientForbiddenEvent);
            _hub.Subscribe<BrowserRefreshEvent>(OnBrowserRefresh);
        }

        /// <summary>
        /// Starting at MinValue makes the first forbidden event always pass the 5-second check.
        /// </summary>
        private DateTime _previousOnClientForbiddenEvent = DateTime.MinValue;

        private void OnClientForbiddenEvent(ClientForbiddenEvent obj)
        {
            //Sometimes ClientForbidden comes in twice
            //so lets only run this once
            if (DateTime.Now.Subtract(_previousOnClientForbiddenEvent).TotalMilliseconds < 5000)
            {
                return;
            }
            // The timestamp only moves when an event is handled, so the window counts from the
            // last handled event. For events at 0s, 3s and 6s, the 0s one runs, 3s is dropped
            // (3000 < 5000), and 6s runs (6000 ms after the last handled one).
            _previousOnClientForbiddenEvent = DateTime.Now;

            _log.LogDebug("Forbidden Event Received");
            // Signs out with the default full data clean before the dialog appears, so the app is
            // already signed out while the user reads the message.
            EnsureAppIsSignedOut();

            // Swaps the generic "This app" wording for the product name; a description mentioning
            // a revoked grant is replaced below by a fixed sign-in-again message.
            var desc = obj.Description.Replace("This app", "Jalroro Collaboration Portal Desktop");

            if (obj.Description.IndexOf("grant access is revoked") >= 0)
            {
                desc = "You've been signed out of Jalroro Collaboration Portal Desktop. Please sign in again to continue.";
            }

            _modalDialogDisplayer.ShowOkDialog(new ModalDialogOneButton("You've Been Signed Out", desc));
        }

        // This is a re-entrancy guard to prevent the Upload Files dialog from being opened more than once.
        private int _isUploadFileDialogOpen = 0;

        private void OnUploadButtonClickedEvent(UploadButtonClickedEvent obj)
        {
            // Exchange writes 1 and returns the old value, so only the caller that saw 0
            // continues. The flag goes back to 0 only in the finally of
            // ShowUploadFileDialogAndPublish, so every path past this check must end up running
            // that method.
            if (Interlocked.Exchange(ref _isUploadFileDialogOpen, 1) == 1)
            {
                _log.LogDebug("Upload file dialog request ignored because a dialog is already open");
                return;
            }

            // Posting to the captured context runs the dialog later on that context's thread and
            // lets this handler return at once instead of blocking the publisher.
            var synchronizationContext = SynchronizationContext.Current; // capture context from the subscriber
            if (synchronizationContext != null)
            {
                synchronizationContext.Post(_ => ShowUploadFileDialogAndPublish(), null);
                return;
            }

            // Fallback if no context is available (e.g., background thread).
            _log.LogWarning("No SynchronizationContext available; deferring upload file dialog to thread pool");
            // The dialog then runs on a pool thread; the guard is still released by the same
            // finally block.
            Task.Run(ShowUploadFileDialogAndPublish);
            return;
        }

        /// <summary>
        /// Shows the file picker and, if a file was chosen, asks for the browse dialog for that
        /// path. Each step has its own catch so a failure is logged rather than thrown. The outer
        /// finally always releases the upload guard, whether the picker failed, was cancelled or
        /// the publish threw.
        /// </summary>
        private void ShowUploadFileDialogAndPublish()
        {
            try
            {
                string selectedFilePath;
                try
                {
                    selectedFilePath = _modalDialogDisplayer.ShowOpenFileDialog();
                }
                catch (System.Exception ex)
                {
                    _log.LogError(ex, "Failed to show open file dialog for upload");
                    return;
                }
                // A null, empty or whitespace path is treated as no selection, and nothing is
                // published.
                if (!string.IsNullOrWhiteSpace(selectedFilePath))
                {
                    try
                    {
                        _hub.Publish(new ShowVelnelorBrowseDialogEvent(selectedFilePath));
                    }
                    catch (System.Exception ex)
                    {
                        _log.LogError(ex, "Failed to publish upload browse dialog event for file: {FilePath}", selectedFilePath);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _isUploadFileDialogOpen, 0);
            }
        }

        private void OnOpenButtonClickedEvent(OpenButtonClickedEvent obj)
        {
            _log.LogDebug("Open button clicked - publishing ShowOpenDialogEvent");
            _hub.Publish(new ShowOpenDialogEvent());
        }

        private void OnOpenVelnelorWeb(UIOpenVelnelorWebEvent obj)
        {
            // Builds the dashboard address through the link creator and hands it to the URL
            // opener.
            _urlOpener.Open(_linkCreator.CreateDashboardUri());
        }

        private void OnMisconfiguredAppEvent(MisconfiguredApplicationEvent obj)
        {
            // The reason is appended after a banner of hash lines, with a null reason written as
            // empty; termination follows right after logging.
            string logMessage = $"{Environment.NewLine}{"##############################################################################"}{Environment.NewLine}TERMINATING application. The app is  incorrectly. Please contact Velnelor Support{Environment.NewLine}{"##############################################################################"}{Environment.NewLine}{obj.Reason ?? ""}";
            _log.LogWarning(logMessage);
            _terminator.Terminate();
        }

        private void OnApiSaturation(ApiSaturationEvent obj)
        {
            _apiPushConnectionFacade.Disconnect(); // disconnect push while we are saturated.
        }

        private void OnApiSaturationReset(ApiSaturationResetTimeOverEvent obj)
        {
            _apiPushConnectionFacade.Reconnect(null); // reconnect push as we are not saturated.
            _commandProcessor.Send(new RefreshRecentListCommand()); // reprocess all command events back in recent list, as they will be out of sync.
        }

        private void OnOfflineFilesRemoved(OfflineDocumentsRemovedEvent obj)
        {
            // Maps each removed offline document to its DocumentSelfLink and stops push updates
            // for those links; the Select is lazy, so the mapping runs when the facade enumerates
            // it.
            _apiPushConnectionFacade.UnSubscribeDocumentUpdateFor(obj.RemovedOfflineFiles.Select(of => of.DocumentSelfLink));
        }

        private void OnOfflineDocumentOnDiskDownloaded(OfflineDocumentOnDiskDownloadedEvent obj)
        {

        }

        private void OnNetworkUnAvailable(NetworkUnAvailableEvent obj)
        {
            _log.LogDebug("Network unavailable");
            // The network monitor is told about the disconnection only when the event came from a
            // failed API call; otherwise only the pause below happens.
            if (obj.IsFromApiCallNotNetworkCheck)
            {
                _networkMonitor.SetDisconnectedStatusFromApi();
            }

            // Pausing the command processor keeps queued commands from running while offline;
            // OnNetworkAvailable unpauses it.
            _commandProcessor.Pause();
        }

        private void OnNetworkAvailable(NetworkAvailableEvent obj)
        {
            _log.LogInformation("Reconnect Push connection as the network has become available");

            // Unpausing comes before the reconnect and the refresh commands sent below.
            _commandProcessor.UnPause();

            _apiPushConnectionFacade.Reconnect(null);

            // Settings are read fresh here rather than from _cachedUserSettings, so the checks
            // follow the current sign-in state.
            var offlineSelfLink = _userSettingStore.Get()?.OfflineLink;
            if (offlineSelfLink != null)
            {
                _log.LogInformation("Sending RefreshAllOfflineDocumentsCommand after network reconnect");
                _commandProcessor.Send(new RefreshAllOfflineDocumentsCommand(offlineSelfLink, false));
            }
            else
            {
                _log.LogDebug("Skipping offline refresh on reconnect — no offline link available");
            }

            if (_userSettingStore.Get()?.SelfLink != null)
            {
                _log.LogInformation("Sending RefreshRecentListCommand (RefreshExistingItems=false) after network reconnect");
                // RefreshExistingItems = false asks for a lighter refresh now; the full one is
                // deferred through _refreshFullRecentList.
                _commandProcessor.Send(new RefreshRecentListCommand { RefreshExistingItems = false });
            }
            else
            {
                _log.LogDebug("Skipping RefreshRecentListCommand on reconnect — user not logged in");
            }

            // Set even when no user is signed in, so the next focus event still sends a full
            // RefreshRecentListCommand.
            _refreshFullRecentList = true;

            _log.LogDebug("Reconnect Push connection completed");
        }

        private void OnApplicationFocused(ApplicationFocusedEvent obj)
        {
            // The flag is cleared before sending, so each reconnect yields at most one full
            // refresh, and later focus events do nothing until the network comes back again.
            if (_refreshFullRecentList)
            {
                _log.LogDebug("Application in focus. Fetching full refresh list after reconnect.");
                _refreshFullRecentList = false;
                _commandProcessor.Send(new RefreshRecentListCommand());
            }
        }

        private void OnUIOnStartupMessageEvent(UIShowOnStartupMessageEvent evt)
        {
            // Both answers write ShowUIOnStartUp to the option settings and publish the same
            // choice in an UpdateUIOnStartUpEvent, so listeners and stored options agree.
            _modalDialogDisplayer.ShowYesNoDialog(
                new ShowOnStartupQuestionDialog(),
                new GenericAction(() =>
                {
                    _log.LogDebug("User selected to show velnelor ui on startup.");
                    _optionsStore.OptionSettings.ShowUIOnStartUp = true;
                    _hub.Publish(new UpdateUIOnStartUpEvent(true));
                    return;
                }),
                new GenericAction(() =>
                {
                    _log.LogDebug("User selected not to show velnelor ui on startup.");
                    _optionsStore.OptionSettings.ShowUIOnStartUp = false;
                    _hub.Publish(new UpdateUIOnStartUpEvent(false));
                    return;
                }));
        }

        private void OnUpdateFailed(UpdateFailedEvent obj)
        {
            var autoUpdateFailedException = obj.Exception;

            // Joins the failure kind, message and inner exception into one line; a null
            // InnerException adds nothing after "Exception-" in string concatenation.
            _log.LogError("Update Failed:" + autoUpdateFailedException.Failure.ToString() + " Message " + autoUpdateFailedException.Message + "Exception-" + autoUpdateFailedException.InnerException);
        }

        private void OnApplicationStart(ApplicationStartedEvent evt)
        {
            _log.LogInformation("onapplicationstart. Change icon to connected");
            // Whatever state arrives is applied to the status presenter; only NotLoggedIn also
            // triggers the sign-in page via UISignOutEvent.
            _connectionStatusPresenter.ApplyApplicationStatus(evt.Content);
            if (evt.Content == ApplicationState.NotLoggedIn)
            {
                _log.LogInformation("User not logged in - showing sign-in page");
                _hub.Publish(new UISignOutEvent());
            }
        }

        private void OnUserLoggedIn(UserLoggedInEvent obj)
        {
            // Sets the status to LoggedIn directly, then queues the first-use and web-links
            // commands in that order.
            _connectionStatusPresenter.ApplyApplicationStatus(ApplicationState.LoggedIn);
            _commandProcessor.Send(new MarketingFirstUseCommand());
            _commandProcessor.Send(new RefreshWebLinksCommand());
        }

        private void OnApplicationStateChange(ApplicationStateChangeEvent evt)
        {
            // Every state reaches the presenter, including the NotLoggedIn published by
            // EnsureAppIsSignedOut; the rest only runs for LoggedIn.
            _connectionStatusPresenter.ApplyApplicationStatus(evt.Content);
            if (evt.Content == ApplicationState.LoggedIn)
            {
                _hub.Publish(new UISignInEvent());

                _offlineFilesChecker.CheckOfflineItems();

                // When the change comes from a reconnection, the recent-list refresh is skipped
                // here.
                if (!evt.Reconnecting)
                {
                    _commandProcessor.Send(new RefreshRecentListCommand());
                }
                // The running assembly's version is the baseline the updater compares against, and
                // the download is started asynchronously.
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                _autoUpdater.DownloadUpgradeIfAvailable(version, useAsync: true);
            }
        }

        private void OnSignOutButtonClicked(SignOutButtonClickedEvent obj)
        {
            // The sign-out warning appears only when the metadata store has entries; declining
            // returns with nothing changed.
            if (!_metaDataStore.IsMetadataStoreEmpty())
            {
                _log.LogInformation("Showing msg box and clearing meta data if ok");
                if (!_modalDialogDisplayer.ConfirmUserWantsToExitAfterWarning(
                        new WarningSignOutModalDialog("Signing out", "Signing out will stop your changes being saved to Jalroro Collaboration Portal.")))
                    return;
            }

            // UI and logout events go out and the server logout is requested before the local
            // teardown in EnsureAppIsSignedOut.
            _hub.Publish(new UISigningOutEvent());
            _hub.Publish(new UserLoggedOutEvent());
            _apiFacade.LogoutUser();
            EnsureAppIsSignedOut();
        }

        private void OnAuthorisationException(AuthenticationExceptionEvent obj)
        {
            // WasGrantRevoked becomes cleanData, so local user data is wiped only when the grant
            // was revoked; settings and workspaces are cleared in both cases.
            EnsureAppIsSignedOut(obj.WasGrantRevoked);
        }

        private void OnConnectionProblem(ImpossibleToCompleteCommandBecauseOfBrokenConnectionEvent obj)
        {
            // Hands the failed command back to the processor with the connection reason and false;
            // OnServerProblem does the same with the server reason.
            _commandProcessor.Compensate(obj.Content, CommandFailureReason.ConnectionProblem, false);
        }

        private void OnServerProblem(ImpossibleToCompleteCommandBecauseOfServerProblemEvent obj)
        {
            _commandProcessor.Compensate(obj.Content, CommandFailureReason.ServerProblem, false);
        }

        /// <summary>
        /// cleanData defaults to true, so callers passing nothing get a full wipe. The order is:
        /// restart the processor, show signed-out UI, optionally clean data, clear settings and
        /// workspaces, clear the avatar, disconnect push, then announce NotLoggedIn.
        /// </summary>
        private void EnsureAppIsSignedOut(bool cleanData=true)
        {
            _commandProcessor.StopAndRestart();
            _hub.Publish(new UISignOutEvent());
            _log.LogInformation("Ensuring SignedOut clean:" + cleanData.ToString());

            if (cleanData)
            {
                _userDataCleaner.CleanAllData();
            }

            _userSettingStore.Clear();
            _workspacesStore.Clear();

            // Uses the user captured in the constructor; when no user existed then, no avatar is
            // cleared.
            if (_cachedUserSettings != null && _cachedUserSettings.SelfLink != null)
                _avatarStore.ClearAvatarFor(_cachedUserSettings.SelfLink);

            //must do an ensure disconnect here as we don't want connected on icon if disconnect.
            _apiPushConnectionFacade.Disconnect();
            // OnApplicationStateChange in this class receives this too and applies NotLoggedIn to
            // the status presenter.
            _hub.Publish(new ApplicationStateChangeEvent(this, ApplicationState.NotLoggedIn));
        }

        private void OnSignInButtonClicked(SignInButtonClickedEvent obj)
        {
            _loginViewPresenter.OpenSignInPage();
        }

        private void OnApplicationRestart(ApplicationRestartEvent obj)
        {
            // Restarting is left entirely to the terminator.
            _terminator.Restart();
        }
        private void OnQuitButtonClicked(UIQuitButtonClickedEvent obj)
        {
            // Unlike sign-out, this warning is always shown; only a confirmed exit publishes
            // ApplicationExitingEvent.
            var exitPreferred = _modalDialogDisplayer.ConfirmUserWantsToExitAfterWarning(
                new WarningQuitModalDialog("Closing Jalroro Collaboration Portal", "Closing this application will stop your changes being saved to Jalroro Collaboration Portal."));

            if (!exitPreferred) return;

            _hub.Publish(new ApplicationExitingEvent());
        }

        private void OnBrowserRefresh(BrowserRefreshEvent obj)
        {
            // Reloads the page shown by the UI view.
            _uiView.ReloadPage();
        }

        private readonly IUserSettingStore _userSettingStore;
        private readonly IUrlOpener _urlOpener;

        private readonly IMessageHub _hub;
        private readonly ICommandProcessor _commandProcessor;
        private readonly ITerminator _terminator;
        private readonly ILogger _log;
        private readonly IModalDialogDisplayer _modalDialogDisplayer;
        private readonly IMetaDataStore _metaDataStore;
        private readonly IUserDataCleaner _userDataCleaner;
        private readonly IContextMenuPresenter _contextmenuPresenter;
        private readonly IConnectionStatusPresenter _connectionStatusPresenter;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IOfflineChecker _offlineFilesChecker;
        private readonly IAutoUpdater _autoUpdater;
        private readonly IVelnelorApiPushFacade _apiPushConnectionFacade;
        private readonly IVelnelorApiFacade _apiFacade;
        private readonly ILoginViewPresenter _loginViewPresenter;
        private readonly IStoreAvatar _avatarStore;
        private readonly IStoreOptions _optionsStore;
        private readonly ILinkCreator _linkCreator;
        private readonly IWorkspacesStore _workspacesStore;
        private readonly IUIView _uiView;
        /// <summary>
        /// Set once in the constructor and never refreshed, so later sign-ins do not change it.
        /// </summary>
        private readonly Velnelor.Desktop.Common.Model.User _cachedUserSettings;
        /// <summary>
        /// False by default; OnNetworkAvailable sets it and OnApplicationFocused clears it when it
        /// sends the full refresh.
        /// </summary>
        private bool _refreshFullRecentList;
    }
}
