/*
 * Turns messages published on the hub into analytics records kept in the analytic store. The
 * constructor subscribes one handler per message type, so recording starts as soon as the object
 * is built and needs no further call. Most handlers go through SaveAnalyticEvent, which hands the
 * store the user object, an optional document link and a JSON payload. The login, logout, exit,
 * sign-in, onboarding and download-error handlers instead build an AnalyticsEvent themselves, with
 * the user's partial URI and the current UTC time. Both paths read the user through the lazily
 * cached UserSettings property, and only the logout handler pushes stored events out through the
 * analytics sender.
 */
using System;
using System.Runtime.CompilerServices;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.TimedComponents;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.EventSubscribers;

public class AnalyticsEventSubscriber : IAnalyticsEventSubscriber
{
    private readonly IAnalyticStore _analyticStore;

    /// <summary>
    /// Filled on first read by UserSettings; while the settings store has no user it stays null, so
    /// each read asks the store again until one appears.
    /// </summary>
    private User? _cachedUserSettings;

    private readonly ISendAnalytics _analyticsSender;

    private readonly IUserSettingStore _userSettingStore;

    private readonly ILogger _log;

    private User? UserSettings
    {
        get
        {
            // Once a non-null user has been read, later reads reuse it without asking the store
            // again.
            if (_cachedUserSettings is null)
            {
                _cachedUserSettings = _userSettingStore.Get();
            }

            return _cachedUserSettings;
        }
    }

    public AnalyticsEventSubscriber(IMessageHub hub, IAnalyticStore analyticStore, IVelnelorDesktopLogger logger, ISendAnalytics analyticsSender, IUserSettingStore userSettingStore)
    {
        _analyticStore = analyticStore;
        _analyticsSender = analyticsSender;
        _userSettingStore = userSettingStore;
        _log = logger.GetLog<AnalyticsEventSubscriber>();
        hub.Subscribe<DocumentSearchEvent>(OnDocumentSearchEvent);
        hub.Subscribe<OpenWorkspaceEvent>(OnOpenWorkspaceLink);
        hub.Subscribe<CreateWorkspaceEvent>(OnCreateWorkspaceLink);
        hub.Subscribe<FileOpenedEvent>(OnFileOpenedEvent);
        hub.Subscribe<DocumentUnLockedEvent>(OnFileUnLockedEvent);
        hub.Subscribe<DocumentLockedEvent>(OnFileLockedEvent);
        hub.Subscribe<DocumentRemovedOfflineEvent>(OnDocumentRemovedOffline);
        hub.Subscribe<UIOpenVelnelorWebEvent>(OnOpenVelnelorWeb);
        hub.Subscribe<UploadFailedBecauseDeletedEvent>(OnUploadFailedBecauseDeleted);
        hub.Subscribe<UploadFailedBecauseOfPermissionsEvent>(OnUploadFailedBecauseOfPermissions);
        // Overload resolution picks the OnUploadFailedBecauseDeleted overload that takes
        // UploadFailedForUnknownReasonEvent, so these messages are recorded as
        // DesktopUploadFailedForUnknownReason, not as a deletion.
        hub.Subscribe<UploadFailedForUnknownReasonEvent>(OnUploadFailedBecauseDeleted);
        hub.Subscribe<UploadFailedBecauseLockedEvent>(OnUploadFailedBecauseLocked);
        hub.Subscribe<UploadVersionSucceededEvent>(OnUploadVersionSucceeded);
        hub.Subscribe<UploadVersionStartedEvent>(OnUploadVersionStarted);
        // Recorded under the same DesktopUploadFailedBecauseLocked type as
        // UploadFailedBecauseLockedEvent, so the two messages share one event type in the stored
        // records.
        hub.Subscribe<UploadNewVersionFailedBecauseLockedEvent>(OnUploadNewVersionFailedBecauseLocked);
        hub.Subscribe<SaveDetectedWhilstNetworkUnavailable>(OnSaveWhilstDisconnected);
        hub.Subscribe<FailedToOpenDocumentEvent>(OnFailedToOpenDocument);
        hub.Subscribe<DocumentDownloadUnknownErrorEvent>(OnDownloadUnknownException);
        hub.Subscribe<UIOpenEvent>(OnUiOpenEvent);
        hub.Subscribe<UISignInEvent>(OnUISignIn);
        hub.Subscribe<UserLoggedInEvent>(OnUserLoggedIn);
        hub.Subscribe<UserLoggedOutEvent>(OnUserLoggedOut);
        hub.Subscribe<ApplicationExitingEvent>(OnApplicationExiting);
        hub.Subscribe<UIShowOnboardingEvent>(OnUIShowOnboardingEvent);
        hub.Subscribe<UIOnboardingDoneEvent>(OnOnboardingDoneEvent);
    }

    /// <summary>
    /// Shared path for handlers whose payload comes from Mapper; it passes the cached user object
    /// itself to the store, and a null link for events not tied to a document.
    /// </summary>
    private void SaveAnalyticEvent(Uri? documentSelfLink, AnalyticEventType eventType, string json)
    {
        _analyticStore.SaveEvent(eventType, UserSettings, documentSelfLink, json);
    }

    /// <summary>
    /// Returns the cached user's partial self URI, or an empty string when no user is stored yet; a
    /// blank result is logged as a warning but still returned, so the event is saved without a
    /// usable user id.
    /// </summary>
    private string GetUserPartialUri()
    {
        var result = UserSettings is not null ? UserSettings.GetPartialSelfUri : string.Empty;

        if (string.IsNullOrWhiteSpace(result))
        {
            _log.LogWarning("Empty partial uri found");
        }

        return result;
    }

    private void OnDocumentSearchEvent(DocumentSearchEvent obj) => SaveAnalyticEvent(null, AnalyticEventType.InContextSearchStarted, Mapper.JsonForAction(obj.ActionedFrom));

    private void OnOpenWorkspaceLink(OpenWorkspaceEvent obj) => SaveAnalyticEvent(null, AnalyticEventType.DesktopLaunchWorkspace, Mapper.JsonForAction(obj.ActionedFrom));

    private void OnCreateWorkspaceLink(CreateWorkspaceEvent obj) => SaveAnalyticEvent(null, AnalyticEventType.DesktopLaunchCreateWorkspace, string.Empty);

    private void OnFileOpenedEvent(FileOpenedEvent obj) => SaveAnalyticEvent(obj.DocumentUri, AnalyticEventType.FileOpened, Mapper.JsonForAction(obj.ActionedFrom));

    private void OnFileUnLockedEvent(DocumentUnLockedEvent obj) => SaveAnalyticEvent(obj.DocumentUri, AnalyticEventType.FileUnlockAttempted, Mapper.JsonForAction(obj.ActionedFrom));

    private void OnFileLockedEvent(DocumentLockedEvent obj) => SaveAnalyticEvent(obj.DocumentUri, AnalyticEventType.FileLockAttempted, Mapper.JsonForAction(obj.ActionedFrom));

    private void OnDocumentRemovedOffline(DocumentRemovedOfflineEvent obj) => SaveAnalyticEvent(obj.DocumentUri, AnalyticEventType.FileRemovedBookmark, Mapper.JsonForAction(obj.ActionedFrom));

    private void OnOpenVelnelorWeb(UIOpenVelnelorWebEvent obj) => SaveAnalyticEvent(null, AnalyticEventType.OpenVelnelorWeb, string.Empty);

    /// <summary>
    /// The upload handlers all record the document link plus the message's file size and extension;
    /// only the event type differs between them.
    /// </summary>
    private void OnUploadVersionStarted(UploadVersionStartedEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadNewVersionStarted, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnUploadVersionSucceeded(UploadVersionSucceededEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadNewVersionSucceeded, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnUploadFailedBecauseLocked(UploadFailedBecauseLockedEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadFailedBecauseLocked, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnUploadNewVersionFailedBecauseLocked(UploadNewVersionFailedBecauseLockedEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadFailedBecauseLocked, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnUploadFailedBecauseOfPermissions(UploadFailedBecauseOfPermissionsEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadFailedBecauseOfPermissions, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnUploadFailedBecauseDeleted(UploadFailedBecauseDeletedEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadFailedBecauseDeleted, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnUploadFailedBecauseDeleted(UploadFailedForUnknownReasonEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopUploadFailedForUnknownReason, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    private void OnFailedToOpenDocument(FailedToOpenDocumentEvent evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DocumentFailToOpen, Mapper.JsonForFileExtension(evt.Extension));

    private void OnSaveWhilstDisconnected(SaveDetectedWhilstNetworkUnavailable evt) => SaveAnalyticEvent(evt.DocumentSelfLink, AnalyticEventType.DesktopOfflineSave, Mapper.JsonForFileSizeExtension(evt.FileSize, evt.FileExtension));

    /// <summary>
    /// Builds the record directly with EventData left null, as OnUISignIn does, while the other
    /// direct builders use an empty string.
    /// </summary>
    private void OnDownloadUnknownException(DocumentDownloadUnknownErrorEvent evt)
    {
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            DocumentUri = evt.DocumentUri,
            EventType = AnalyticEventType.DesktopDownloadFailed,
            EventData = null,
            EventDateTime = DateTime.UtcNow
        };

        _analyticStore.SaveEvent(analyticsEvent);
    }

    /// <summary>
    /// The event type is taken from the message, so this one subscription covers every event type a
    /// UIOpenEvent sender sets.
    /// </summary>
    private void OnUiOpenEvent(UIOpenEvent obj) => SaveAnalyticEvent(obj.SelfLink, obj.EventType, Mapper.JsonForFileSizeExtension(obj.FileSize, obj.FileExtension));

    private void OnUserLoggedIn(UserLoggedInEvent obj)
    {
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            EventType = AnalyticEventType.DesktopUserLogin,
            EventData = string.Empty,
            EventDateTime = DateTime.UtcNow
        };

        _analyticStore.SaveEvent(analyticsEvent);
    }

    private void OnUserLoggedOut(UserLoggedOutEvent obj)
    {
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            EventType = AnalyticEventType.DesktopSignOutClicked,
            EventData = string.Empty, 
            EventDateTime = DateTime.UtcNow
        };

        // Saving before Send puts the logout record into the store before the sender runs.
        _analyticStore.SaveEvent(analyticsEvent);

        // Force logout send
        _analyticsSender.Send();
    }

    /// <summary>
    /// Only stores the quit record; no send is forced here, unlike on logout.
    /// </summary>
    public void OnApplicationExiting(ApplicationExitingEvent obj)
    {
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            EventType = AnalyticEventType.DesktopQuitClicked,
            EventData = string.Empty,
            EventDateTime = DateTime.UtcNow
        };

        _analyticStore.SaveEvent(analyticsEvent);
    }

    /// <summary>
    /// Record that a user attempted to sign in
    /// </summary>
    public void OnUISignIn(UISignInEvent obj)
    {
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            EventType = AnalyticEventType.UISignAttempt,
            EventData = null,
            EventDateTime = DateTime.UtcNow
        };

        _analyticStore.SaveEvent(analyticsEvent);
    }

    private void OnUIShowOnboardingEvent(UIShowOnboardingEvent obj)
    {
        // The payload is a JSON object with a single AppVersion property, built from the version
        // the message carries.
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            EventType = AnalyticEventType.DesktopOnboardingShown,
            EventData = new { AppVersion = obj.CurrentVersion.ToString() }.ToJson(),
            EventDateTime = DateTime.UtcNow
        };

        _analyticStore.SaveEvent(analyticsEvent);
    }

    private void OnOnboardingDoneEvent(UIOnboardingDoneEvent obj)
    {
        var analyticsEvent = new AnalyticsEvent
        {
            UserId = GetUserPartialUri(),
            EventType = AnalyticEventType.DesktopOnboardingCompleted,
            EventData = string.Empty,
            EventDateTime = DateTime.UtcNow
        };

        _analyticStore.SaveEvent(analyticsEvent);
    }
}
