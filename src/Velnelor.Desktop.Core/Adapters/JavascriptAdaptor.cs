/*
 * Gives script in a hosted UI page a COM-visible bridge for reading application data as JSON
 * strings and for triggering actions. The read methods pull from the metadata reader, workspace
 * stores, user settings and presenters and serialise the result with ToJson. Most of them run
 * inside RunInErrorTrap, which logs and rethrows. Actions arrive through RunCommand as an
 * operation name plus two strings, and ConsumeCommand maps each name to a command sent through the
 * command processor, an event published on the message hub, or a URL opened externally. Folder
 * loading can also run on a background task that reports back through a hub event tagged with a
 * request id.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Extensions;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Events;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Core.ViewModels;
using Velnelor.Desktop.Data;
using File = System.IO.File;

namespace Velnelor.Desktop.Core.Adapters
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    // ReSharper disable once RedundantExtendsListEntry
    public class JavascriptAdaptor : IJavascriptAdaptor
    {
        /// <summary>
        /// Script-side name for this object. Because it is a const, its value is copied into any
        /// assembly that references it, so a change needs those callers rebuilt as well.
        /// </summary>
        public const string JsObjectName = "uiFacade";

        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<JavascriptAdaptor>();

        private readonly IMetaDataViewModelReader _metaDataStoreReader;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IUrlOpener _urlOpener;
        private readonly IOpenFile _openFile;
        private readonly IAboutPresenter _aboutPresenter;
        private readonly ILoginViewPresenter _loginViewPresenter;
        private readonly IMessageHub _messageHub;
        private readonly IStoreOptions _optionsStore;
        private readonly ILinkCreator _linkCreator;
        private readonly IWorkspacesStore _workspacesStore;
        private readonly IWorkspaceBrowseModule _workspaceBrowseModule;
        private readonly IUserSettingStore _userSettingStore;
        private readonly ISettingsModule _settingsModule;
        /// <summary>
        /// Read once from the debug provider at construction, so IsDebug never sees later changes
        /// in the provider.
        /// </summary>
        private readonly bool _debugEnabled;
        /// <summary>
        /// Rebuilt on every GetAboutData call and holds only the model from the most recent call.
        /// </summary>
        private AboutViewModel _model;
        /// <summary>
        /// Rebuilt on every GetVersionEnvironmentData call and holds only the latest model.
        /// </summary>
        private VersionEnvironmentViewModel _signInModel;

        /// <summary>
        /// Only debugProvider is used immediately, so it must be non-null here. Every other
        /// dependency is stored and dereferenced only when a method that needs it runs.
        /// </summary>
        public JavascriptAdaptor(IMetaDataViewModelReader metaDataStoreReader, ICommandProcessor commandProcessor, IUrlOpener urlOpener,
            IOpenFile openFile, IAboutPresenter aboutPresenter, ILoginViewPresenter loginViewPresenter,
            IMessageHub messageHub, IDebugProvider debugProvider, IStoreOptions optionsStore, ILinkCreator linkCreator, IWorkspacesStore workspacesStore, IWorkspaceBrowseModule workspaceBrowseModule, IUserSettingStore userSettingStore, ISettingsModule settingsModule)
        {
            _metaDataStoreReader = metaDataStoreReader;
            _commandProcessor = commandProcessor;
            _urlOpener = urlOpener;
            _openFile = openFile;
            _aboutPresenter = aboutPresenter;
            _loginViewPresenter = loginViewPresenter;
            _messageHub = messageHub;
            _optionsStore = optionsStore;
            _linkCreator = linkCreator;
            _workspacesStore = workspacesStore;
            _workspaceBrowseModule = workspaceBrowseModule;
            _userSettingStore = userSettingStore;
            _settingsModule = settingsModule;
            _debugEnabled = debugProvider.IsDebugEnabled;
        }

        public bool IsDebug() => _debugEnabled;

        /// <summary>
        /// Signals readiness by publishing UIReadyEvent. The PublishAsync result is not awaited, so
        /// this returns without waiting on subscribers.
        /// </summary>
        public void PageReady()
        {
            _log.LogDebug("Page ready at {0}", DateTime.Now.ToLongTimeString());
            _messageHub.PublishAsync(new UIReadyEvent());
        }

        /// <summary>
        /// Returns a serialised SearchResultViewModel holding the matching workspaces and
        /// documents. A null searchTerm throws at ToLower, and RunInErrorTrap logs that exception
        /// and rethrows it. Example: "finance" matches a workspace titled "Finance Q3", and also a
        /// document whose Owner is "Finance Team" even if its title does not match.
        /// </summary>
        public string Search(string searchTerm)
        {
            _log.LogDebug("Search for term : {0}", searchTerm);

            return RunInErrorTrap(() =>
            {
                var searchWord = searchTerm.ToLower();

                // Both queries are deferred and run only when the result arrays are filled just
                // below. Workspaces match on title alone, while documents also match on the fields
                // checked in DocumentSearch. With no documents stored (AllDocumentsModel is then
                // null) only workspaces can match.
                var workspaces = _workspacesStore.ReadAll().Where(w => w.Title.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase));
                var documentResults = (_metaDataStoreReader.AllDocumentsModel?.Documents ?? []).Where(x => DocumentSearch(x, searchWord));

                var searchResult = new SearchResultViewModel();
                // Spreading into arrays forces both deferred queries here. Any exception from the
                // stores or from DocumentSearch therefore surfaces at this point rather than at
                // the Where calls.
                searchResult.Workspaces = [.. workspaces];
                searchResult.Documents = [.. documentResults];

                return searchResult.ToJson();
            });
        }

        /// <summary>
        /// A null result from the reader becomes "[]", so the script always receives a JSON array.
        /// Otherwise the sequence is materialised once into a list, so the count, the sample
        /// logging and the serialisation all see the same items.
        /// </summary>
        public string GetRecents()
        {
            _log.LogDebug("Getting Recents");

            return RunInErrorTrap(() =>
            {
                var recents = _metaDataStoreReader.GetRecents();
                if (recents == null)
                {
                    return "[]";
                }

                var list = recents.ToList();

                _log.LogDebug($"GetRecents returning {list.Count} documents");
                // Debug: log a few docs so we can verify avatar fields are populated
                foreach (var item in list.Take(3))
                {
                    _log.LogDebug($"Doc: {item.Title} | AvatarLink: {item.LastUpdatedAvatarLink ?? "(null)"} | AvatarPath: {item.LastUpdatedAvatarPath ?? "(null)"} | Icon: {item.FileIconClass}");
                }

                return list.ToJson();
            });
        }

        /// <summary>
        /// Follows the same pattern as GetRecents: a null result from the reader yields "[]", and
        /// otherwise the list is logged and then serialised.
        /// </summary>
        public string GetBookmarks()
        {
            _log.LogDebug("Getting bookmarks");

            return RunInErrorTrap(() =>
            {
                _log.LogDebug("GetBookmarks: Calling _metaDataStoreReader.GetBookmarks()");
                var bookmarks = _metaDataStoreReader.GetBookmarks();
                if (bookmarks == null)
                {
                    _log.LogDebug("GetBookmarks: No bookmarks returned (null)");
                    return "[]";
                }

                var list = bookmarks.ToList();
                _log.LogDebug("GetBookmarks: Found {0} bookmarks", list.Count);
                
                // Every bookmark is logged here, so debug output grows with the number of
                // bookmarks.
                foreach (var doc in list)
                {
                    _log.LogDebug("GetBookmarks: - {0} ({1})", doc.Title, doc.SelfUri);
                }

                return list.ToJson();
            });
        }

        /// <summary>
        /// Builds an anonymous diagnostic object from the stored user setting. Each field tolerates
        /// a missing user: with no setting, userFound is false, the links and the date serialise as
        /// null, and diagnostic reports that there is no OfflineLink.
        /// </summary>
        public string GetBookmarkDebugInfo()
        {
            _log.LogDebug("GetBookmarkDebugInfo: Gathering debug info");

            return RunInErrorTrap(() =>
            {
                var userSetting = _userSettingStore.Get();

                var debugInfo = new
                {
                    userFound = userSetting != null,
                    selfLink = userSetting?.SelfLink?.AbsoluteUri,
                    offlineLink = userSetting?.OfflineLink?.AbsoluteUri,
                    lastRun = userSetting?.OfflineLastModifiedDate?.ToString("o"),
                    diagnostic = userSetting?.OfflineLink == null 
                        ? "User has no OfflineLink - bookmarks sync not available"
                        : "User has OfflineLink - bookmarks should sync"
                };

                _log.LogDebug("GetBookmarkDebugInfo: User has OfflineLink: {0}", userSetting?.OfflineLink != null);
                _log.LogDebug("GetBookmarkDebugInfo: OfflineLink = {0}", userSetting?.OfflineLink?.AbsoluteUri ?? "(null)");

                return debugInfo.ToJson();
            });
        }

        /// <summary>
        /// Script-facing counterpart of the refreshBookmarks operation in ConsumeCommand, with the
        /// same guard. Instead of only logging, it reports the outcome as a JSON object with
        /// success and message fields.
        /// </summary>
        public string RefreshBookmarks()
        {
            _log.LogDebug("RefreshBookmarks: Manual refresh requested");

            return RunInErrorTrap(() =>
            {
                var userSetting = _userSettingStore.Get();
                // The refresh command needs the user's OfflineLink as its target. Without a stored
                // setting or without that link, nothing is sent and success is false.
                if (userSetting?.OfflineLink == null)
                {
                    _log.LogWarning("RefreshBookmarks: Cannot refresh - user has no OfflineLink");
                    return new { success = false, message = "User has no OfflineLink" }.ToJson();
                }

                _log.LogDebug("RefreshBookmarks: Sending RefreshAllOfflineDocumentsCommand with link {0}", userSetting.OfflineLink);
                // The refreshBookmarks operation passes the same false flag, so both paths issue
                // an identical command.
                _commandProcessor.Send(new RefreshAllOfflineDocumentsCommand(userSetting.OfflineLink, false));
                
                return new { success = true, message = "Refresh command sent" }.ToJson();
            });
        }

        /// <summary>
        /// Serialises every workspace from the store. A null result yields the empty object "{}"
        /// rather than an array.
        /// </summary>
        public string GetAllWorkspaces()
        {
            _log.LogDebug("Getting All Workspaces");

            return RunInErrorTrap(() =>
            {
                var workspaces = _workspacesStore.ReadAll();

                if (workspaces == null)
                    return "{}";

                var list = workspaces.ToList();
                return list.ToJson();
            });
        }

        /// <summary>
        /// selfLink must be an absolute URI string, because new Uri throws on null or malformed
        /// input and RunInErrorTrap logs and rethrows that exception. A document that is not found
        /// returns "{}".
        /// </summary>
        public string GetDocument(string selfLink)
        {
            _log.LogDebug("Getting Document {0}", selfLink);

            return RunInErrorTrap(() =>
            {
                var document = _metaDataStoreReader.GetDocument(new Uri(selfLink));

                if (document == null)
                    return "{}";

                return document.ToJson();
            });
        }

        /// <summary>
        /// Failures here are not rethrown. The exception is logged and turned into a JSON object
        /// with error set to true and a message from FolderLoadErrorMapper, so the script has to
        /// check the error flag. An empty workspace list serialises as "[]".
        /// </summary>
        public string GetWorkspacesForBrowse()
        {
            _log.LogDebug("Getting workspaces for browse");
            try
            {
                var workspaces = _workspaceBrowseModule.GetWorkspaces();
                return workspaces.Any() ? workspaces.ToJson() : "[]";
            }
            catch (Exception exception)
            {
                VelnelorDesktopLogger.LogException(_log, exception);
                return new { error = true, errorMessage = FolderLoadErrorMapper.GetWorkspacesListErrorMessage(exception) }.ToJson();
            }
        }

        /// <summary>
        /// Synchronous folder load with the same catch-and-report contract as
        /// GetWorkspacesForBrowse. An invalid folderUri also lands in the catch, because new Uri is
        /// inside the try. The loadFolderContents operation does the same work on a background
        /// task.
        /// </summary>
        public string GetFolderContents(string folderUri)
        {
            _log.LogDebug("Getting content for folder {0}", folderUri);

            try
            {
                return _workspaceBrowseModule.GetPagedFolderContents(new Uri(folderUri)).ToJson();
            }
            catch (Exception exception)
            {
                VelnelorDesktopLogger.LogException(_log, exception);
                return new { error = true, errorMessage = FolderLoadErrorMapper.GetFolderContentsErrorMessage(exception, folderUri) }.ToJson();
            }
        }

        public string GetUserData()
        {
            _log.LogDebug("Getting user data.");

            return RunInErrorTrap(() =>
            {
                var user = _metaDataStoreReader.UserModel;
                if (user == null)
                {
                    _log.LogWarning("GetUserData: UserModel is null - user may not be logged in or data not yet loaded");
                    var storedUser = _userSettingStore.Get();
                    if (storedUser != null)
                    {
                        _log.LogWarning("GetUserData: Stored user exists (SelfLink={0}, DisplayName={1}) but UserModel is null",
                            storedUser.SelfLink?.AbsoluteUri ?? "null",
                            storedUser.DisplayName ?? "null");
                    }
                    return "{}";
                }

                _log.LogDebug("GetUserData: Returning user {0}", user.DisplayName);
                return user.ToJson();
            });
        }

        /// <summary>
        /// Not wrapped in RunInErrorTrap, so any exception from the settings store reaches the
        /// caller without being logged here. The saveBrowseLocation operation writes the value that
        /// this method reads.
        /// </summary>
        public string GetLastBrowsedLocation()
        {
            _log.LogDebug("Getting last browse location");
            return _userSettingStore.GetLastUserBrowsedLocation();
        }

        /// <summary>
        /// Serialises whatever the settings module returns. Failures are logged and rethrown by
        /// RunInErrorTrap.
        /// </summary>
        public string GetSettingsModel()
        {
            _log.LogDebug("Getting settings");

            return RunInErrorTrap(() =>
            {
                return _settingsModule.GetSettings().ToJson();
            });
        }

        /// <summary>
        /// A fresh AboutViewModel is created on each call and filled by the presenter before
        /// serialising, so no values carry over from earlier calls.
        /// </summary>
        public string GetAboutData()
        {
            _log.LogDebug("Getting about information");
            return RunInErrorTrap(() =>
            {
                _model = new AboutViewModel();
                _aboutPresenter.DecorateModel(_model);

                var jsonModel = _model.ToJson();

                return jsonModel;
            });
        }

        /// <summary>
        /// Same build-decorate-serialise pattern as GetAboutData, using the login view presenter
        /// and _signInModel.
        /// </summary>
        public string GetVersionEnvironmentData()
        {
            _log.LogDebug("Getting version/environment information");
            return RunInErrorTrap(() =>
            {
                _signInModel = new VersionEnvironmentViewModel();
                _loginViewPresenter.DecorateModel(_signInModel);

                var jsonModel = _signInModel.ToJson();

                return jsonModel;
            });
        }

        /// <summary>
        /// Entry point for script-initiated actions. The empty string is discarded; RunInErrorTrap
        /// is used only to log and rethrow, so a failing operation still throws back to the script
        /// caller.
        /// </summary>
        public void RunCommand(string operation, string uri, string actionedFrom)
        {
            RunInErrorTrap(() =>
            {
                // uri and actionedFrom become the params array, so inside ConsumeCommand args
                // always has two entries. args[0] is uri and args[1] is actionedFrom, even for
                // operations that use those slots for other data.
                ConsumeCommand(operation, uri, actionedFrom);

                return string.Empty;
            });
        }

        /// <summary>
        /// Dispatches an operation name to one action. A name that matches no case does nothing
        /// beyond the two debug log lines. Handlers that build a Uri throw UriFormatException or
        /// ArgumentNullException on bad input, and the exception propagates to RunCommand.
        /// </summary>
        private void ConsumeCommand(string operation, params string[] args)
        {
            // uri stays empty only when args is empty. Calls from RunCommand always set it from
            // args[0], which may itself be null.
            var uri = string.Empty;
            if (args.Length > 0)
            {
                uri = args[0];
            }

            var log = VelnelorDesktopLogger.GetALog<JavascriptAdaptor>();
            log.LogDebug("Run Command " + operation + " uri:" + uri);
            switch (operation)
            {
                // open file
                case "openLocal":
                    // The script sends the local path percent-encoded, and it is decoded here
                    // before opening. For example, "C:%5CDocs%5Ca%20b.docx" becomes "C:\Docs\a
                    // b.docx".
                    _openFile.OpenFile(Uri.UnescapeDataString(uri));
                    break;

                // open web page
                case "openWeb":
                    _urlOpener.Open(new Uri(uri));
                    break;

                // open document on web using API document self link
                case "openDocumentOnWeb":
                    OpenDocumentOnWeb(uri);
                    break;

                // search
                case "openSearch":
                    // The event carries an empty string rather than the term. The term itself goes
                    // only into the search URI built by the link creator.
                    _messageHub.PublishAsync(new DocumentSearchEvent(string.Empty));
                    _urlOpener.Open(_linkCreator.CreateSearchUri(uri));
                    break;

                // open the explorer Website
                case "openDashboard":
                    _messageHub.Publish(new UIOpenVelnelorWebEvent());
                    break;

                // open the workspace API link
                case "openWorkspaceLink":
                    // The event receives args[1], the actionedFrom argument, while the opened URI
                    // is built from args[0].
                    _messageHub.PublishAsync(new OpenWorkspaceEvent(args[1]));
                    var workspaceUri = _linkCreator.CreateWorkspaceUri(uri);
                    _urlOpener.Open(workspaceUri);
                    break;

                // open create workspace
                case "openCreateWorkspaceLink":
                    _messageHub.PublishAsync(new CreateWorkspaceEvent());
                    _urlOpener.Open(_linkCreator.CreateWorkspaceCreationUri());
                    break;

                // open a file read only
                case "openRead":
                    // true marks a read-only open, and openEdit below passes false. The
                    // actionedFrom value is stored in the command's Bag under
                    // BagPropertyName.ActionedFrom.
                    var readCommand = new OpenDocumentCommand(new Uri(uri), true);
                    readCommand.Bag.Add(BagPropertyName.ActionedFrom, args[1]);
                    _commandProcessor.Send(readCommand);
                    break;

                // open a offline file read only
                case "openReadOffline":
                    // The offline variants send no command. They publish OfflineFileClickedEvent
                    // with the raw uri string and a read-only flag, true here and false for
                    // openEditOffline.
                    _messageHub.Publish(new OfflineFileClickedEvent(uri, true));
                    break;

                // open (or more correctly checkout) a file
                case "openEdit":
                    var command = new OpenDocumentCommand(new Uri(uri), false);
                    command.Bag.Add(BagPropertyName.ActionedFrom, args[1]);
                    _commandProcessor.Send(command);
                    break;

                // open a offline file
                case "openEditOffline":
                    _messageHub.Publish(new OfflineFileClickedEvent(uri, false));
                    break;

                // shut the app down
                case "runQuit":
                    _messageHub.PublishAsync(new UIQuitButtonClickedEvent());
                    break;

                // restart the app
                case "runRestart":
                    _messageHub.PublishAsync(new ApplicationRestartEvent());
                    break;

                // sign in user
                case "runSignIn":
                    _messageHub.PublishAsync(new SignInButtonClickedEvent());
                    break;

                // sign out user
                case "runSignOut":
                    _messageHub.PublishAsync(new SignOutButtonClickedEvent());
                    break;

                // send a lock api call
                case "sendLock":
                    // Lock, unlock, add-offline, remove-offline and remove-recent all follow one
                    // shape: build a command from the uri, tag it with actionedFrom through
                    // AddActionedFrom, then send it.
                    var lockCommand = new DocumentLockCommand(new Uri(uri));
                    AddActionedFrom(args, lockCommand);
                    _commandProcessor.Send(lockCommand);
                    break;

                // send an unlock api call
                case "sendUnLock":
                    var unlockCommand = new DocumentUnLockCommand(new Uri(uri));
                    AddActionedFrom(args, unlockCommand);
                    _commandProcessor.Send(unlockCommand);
                    break;

                // send an add offline API call
                case "sendOfflineAdd":
                    var offlineAddCommand = new DocumentAddOfflineCommand(new Uri(uri));
                    AddActionedFrom(args, offlineAddCommand);
                    _commandProcessor.Send(offlineAddCommand);
                    break;

                // send an remove offline API call
                case "sendOfflineRemove":
                    var offlineRemoveCommand = new DocumentRemoveOfflineCommand(new Uri(uri));
                    AddActionedFrom(args, offlineRemoveCommand);
                    _commandProcessor.Send(offlineRemoveCommand);
                    break;
                // send a remove from Recent list
                case "sendRecentRemove":
                    var recentRemoveCommand = new DocumentRemoveRecentCommand(new Uri(uri), null);
                    AddActionedFrom(args, recentRemoveCommand);
                    _commandProcessor.Send(recentRemoveCommand);
                    break;
                // Here the uri slot carries the flag. bool.Parse accepts "true" or "false" in any
                // case with surrounding whitespace and throws FormatException on anything else.
                // The option is set before the event is published, so handlers already see the new
                // value.
                case "showUiOnStartUp":
                    var state = bool.Parse(args[0]);
                    _optionsStore.OptionSettings.ShowUIOnStartUp = state;
                    _messageHub.Publish(new UpdateUIOnStartUpEvent(state));
                    break;

                case "refreshWorkspaces":
                    _commandProcessor.Send(new RefreshWorkspacesCommand());
                    break;

                case "showUploadFileSelection":
                    _messageHub.Publish(new UploadButtonClickedEvent());
                    break;
                case "showOpenDialog":
                    _log.LogDebug("showOpenDialog: Publishing OpenButtonClickedEvent");
                    _messageHub.Publish(new OpenButtonClickedEvent());
                    break;

                // Clears the browse module's cache, then stores args[0] as the location that
                // GetLastBrowsedLocation later returns.
                case "saveBrowseLocation":
                    var location = args[0];
                    _workspaceBrowseModule.ClearCache();
                    _userSettingStore.UpdateLastUserBrowsedLocation(location);
                    break;
                // actionedFrom carries the request id in this case. The "" fallback applies only
                // when args has a single entry, which calls through RunCommand never produce.
                case "loadFolderContents":
                    // Async folder loading with request ID
                    var folderUri = args[0];
                    var requestId = args.Length > 1 ? args[1] : "";
                    _log.LogDebug("loadFolderContents: Loading folder {0} with requestId {1}", folderUri, requestId);
                    // The load runs on a thread-pool task whose Task is discarded, so RunCommand
                    // returns at once and no exception escapes the task. The result, or the mapped
                    // error message, is published as UIFolderContentsLoadedEvent tagged with
                    // requestId, which lets a receiver match replies to requests when several
                    // loads overlap.
                    _ = System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            var content = _workspaceBrowseModule.GetPagedFolderContents(new Uri(folderUri));
                            var jsonContent = content.ToJson();
                            // Null Folders or Documents arrays are logged as zero counts.
                            _log.LogDebug("loadFolderContents: Loaded {0} folders, {1} documents", content.Folders?.Length ?? 0, content.Documents?.Length ?? 0);
                            _messageHub.Publish(new UIFolderContentsLoadedEvent(requestId, jsonContent, null));
                        }
                        catch (Exception exception)
                        {
                            var errorMessage = FolderLoadErrorMapper.GetFolderContentsErrorMessage(exception, folderUri);
                            _log.LogError("loadFolderContents: Error loading folder {0}: {1}", folderUri, errorMessage);
                            // On success the error argument is null, and on failure the content
                            // argument is null.
                            _messageHub.Publish(new UIFolderContentsLoadedEvent(requestId, null, errorMessage));
                        }
                    });
                    break;

                case "onboardingDone":
                    _messageHub.PublishAsync(new UIOnboardingDoneEvent());
                    break;

                case "refreshRecentList":
                    _commandProcessor.Send(new RefreshRecentListCommand { RefreshExistingItems = false });
                    break;

                // Same guard and command as RefreshBookmarks, but the outcome is only logged.
                case "refreshBookmarks":
                    _log.LogDebug("refreshBookmarks: Manual refresh requested via runCommand");
                    var bookmarkUserSetting = _userSettingStore.Get();
                    if (bookmarkUserSetting?.OfflineLink != null)
                    {
                        _log.LogDebug("refreshBookmarks: Sending RefreshAllOfflineDocumentsCommand with link {0}", bookmarkUserSetting.OfflineLink);
                        _commandProcessor.Send(new RefreshAllOfflineDocumentsCommand(bookmarkUserSetting.OfflineLink, false));
                    }
                    else
                    {
                        _log.LogWarning("refreshBookmarks: Cannot refresh - user has no OfflineLink");
                    }
                    break;

                // Only logs the OfflineLink state. Unlike GetBookmarkDebugInfo, nothing is
                // returned to the script.
                case "getBookmarkDebugInfo":
                    _log.LogDebug("getBookmarkDebugInfo: Requested via runCommand");
                    var debugUserSetting = _userSettingStore.Get();
                    _log.LogDebug("getBookmarkDebugInfo: User has OfflineLink: {0}", debugUserSetting?.OfflineLink != null);
                    _log.LogDebug("getBookmarkDebugInfo: OfflineLink = {0}", debugUserSetting?.OfflineLink?.AbsoluteUri ?? "(null)");
                    break;

                // args[0] carries a JSON-serialised UIUploadCommand rather than a URI. The upload
                // is skipped without notice when parsing yields null or the title is blank.
                // createDocumentLink must be an absolute URI, or new Uri throws.
                case "uploadDocument":
                    var upload = args[0].FromJson<UIUploadCommand>();
                    if (upload != null && !string.IsNullOrWhiteSpace(upload.title))
                    {
                        var commandUpload = new CreateDocumentCommand(new Uri(upload.createDocumentLink), upload.filePath, upload.title, upload.extension);
                        _commandProcessor.Send(commandUpload);
                    }
                    break;
            }

            log.LogDebug("Run Command RETURN " + operation + " uri:" + uri);
        }
        #region Local methods

        /// <summary>
        /// Requires args to have at least two entries, which always holds for calls that come
        /// through RunCommand.
        /// </summary>
        private void AddActionedFrom(string[] args, Command command)
        {
            var actionedFrom = args[1];
            command.Bag.Add(BagPropertyName.ActionedFrom, actionedFrom);
        }

        /// <summary>
        /// Runs the function and returns its string. Any exception is logged and rethrown with a
        /// bare throw, so the original stack trace is kept and callers still see the failure.
        /// </summary>
        private string RunInErrorTrap(Func<string> function)
        {
            try
            {
                return function();
            }
            catch (Exception ex)
            {
                VelnelorDesktopLogger.LogException(_log, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true when searchWord occurs, ignoring case under the current culture, in the
        /// title or in any of the extension, content file name, author, owner or lock owner name.
        /// Title is read without a null check, while the other fields are skipped when they are
        /// null or empty. Example: "pdf" matches a document titled "Plan" whose Extension is "PDF".
        /// </summary>
        private static bool DocumentSearch(DocumentViewModel document, string searchWord)
        {
            if (document.Title.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase) ||
                (!string.IsNullOrEmpty(document.Extension) &&
                 document.Extension.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase)) ||
                (!string.IsNullOrEmpty(document.ContentFileName) &&
                 document.ContentFileName.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase)) ||
                (!string.IsNullOrEmpty(document.Author) &&
                 document.Author.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase)) ||
                (!string.IsNullOrEmpty(document.Owner) &&
                 document.Owner.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase)) ||
                (!string.IsNullOrEmpty(document.LockOwnerName) &&
                 document.LockOwnerName.Contains(searchWord, StringComparison.CurrentCultureIgnoreCase)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens a document on the web using its API document self link
        /// This looks up the document in the meta data store to get its web link, or constructs the web URL
        /// </summary>
        private void OpenDocumentOnWeb(string documentApiUri)
        {
            // Tries three sources in order: the stored document's WebLink, then a URL built by the
            // link creator from the API link, then, on any exception, the API link itself.
            try
            {
                _log.LogDebug("OpenDocumentOnWeb: {0}", documentApiUri);

                // Try to find the document in the meta data store
                var document = _metaDataStoreReader.GetDocument(new Uri(documentApiUri));
                
                // A document missing from the store and a stored document without a WebLink both
                // fall through to URL construction.
                if (document != null && !string.IsNullOrEmpty(document.WebLink))
                {
                    _log.LogDebug("OpenDocumentOnWeb: Found WebLink in local storage: {0}", document.WebLink);
                    _urlOpener.Open(new Uri(document.WebLink));
                    return;
                }

                // If not in local storage, construct the URL from the API link
                _log.LogDebug("OpenDocumentOnWeb: Document not in local storage, constructing URL");
                var webUrl = _linkCreator.CreateDocumentUri(documentApiUri, null);
                _log.LogDebug("OpenDocumentOnWeb: Constructed URL: {0}", webUrl.AbsoluteUri);
                _urlOpener.Open(webUrl);
            }
            catch (Exception exception)
            {
                // If documentApiUri is not a valid URI, the fallback's new Uri throws again
                // outside this catch, and that exception reaches RunInErrorTrap.
                _log.LogError("OpenDocumentOnWeb: Error opening document on web: {0}", exception.Message);
                // Fallback: try to open using the API link directly
                _urlOpener.Open(new Uri(documentApiUri));
            }
        }
        #endregion
    }
}
