/*
 * Holds one stored analytics event together with the flat string properties sent with it. These
 * are the user identifier with the environment appended and the client platform. When a document
 * is given, they also include its workspace and document ids, extension, size, read-only flag and
 * ownership. The public constructor derives these values from the event, the settings store and
 * the document; the private one copies an existing instance under a new event name.
 * CreateNewGenericEventFrom uses that copy to emit an extra, generically named event for some
 * event types.
 */
using System;
using System.Globalization;
using System.Linq;
using Velnelor.Desktop.Common.Json;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Extensions;

namespace Velnelor.Desktop.Core.AnalyticEvents;

public class AnalyticEventDecorated
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<AnalyticEventDecorated>();
    public const string GenericFileVersionString = "File - New Version";
    public AnalyticEventDecorated(AnalyticsEvent ae, string environmentDescription, string clientDescription, IUserSettingStore userSettings, Document document)
    {
        StoredEventId = ae.StoredEventId;
        EventType = ae.EventType;
        EventTypeDescription = ae.EventType.ToDescription(); 
        EventData = ae.EventData;
        EventDateTime = ae.EventDateTime;
        
        // collect data for analytics properties
        environment = environmentDescription; 
        // The environment is appended to the user id, so the same user in two environments yields
        // two different identifiers; IsForUser matches with Contains rather than equality for this
        // reason.
        identifier = ae.UserId.GetIdFromPartialUriString() + environment;
        client = clientDescription;
        platform = AnalyticEventToSend.AnalyticFieldPlatform; // will always be desktop at the moment
        _log.LogDebug("Decorating event {event} occured at {time} hasDoc {hasDoc} docId {docId}", EventTypeDescription,EventDateTime,document!=null,ae.DocumentUri?.AbsoluteUri);
        // Without a document, every document field stays null and is later left out of the sent
        // properties.
        if (document == null) return;
        workspaceId =  document.Workspace?.SelfLink.GetIdFromUri();
        documentId = document.SelfLink.GetIdFromUri();
        fileExtension = document.Extension?.ToLower();
        // Invariant culture keeps the number free of locale-specific separators.
        fileSize = document.Size.ToString(CultureInfo.InvariantCulture);
        // Stored as lowercase text, "true" or "false", because every analytics property here is a
        // string; isOwnFile below is lowercased the same way.
        readOnly = (!document.IsFileWritable()).ToString().ToLower();
        isOwnFile = IsOwnerMe(document, userSettings).ToString().ToLower();
    }

    // used for creating an extra event like file version for syncs
    private AnalyticEventDecorated(AnalyticEventDecorated analyticEvent, string newEventDesc)
    {
        StoredEventId = analyticEvent.StoredEventId;
        EventTypeDescription = newEventDesc;
        EventData = analyticEvent.EventData;
        EventDateTime = analyticEvent.EventDateTime;
        
        //copy analytic properties
        environment = analyticEvent.environment;
        identifier = analyticEvent.identifier;
        client = analyticEvent.client;
        platform = analyticEvent.platform; // will always be desktop at the moment
        workspaceId = analyticEvent.workspaceId;
        documentId = analyticEvent.documentId;
        fileExtension = analyticEvent.fileExtension;
        fileSize = analyticEvent.fileSize;
        readOnly = analyticEvent.readOnly;
        isOwnFile = analyticEvent.isOwnFile;
    }

    /// <summary>
    /// Compares owner and current user by the absolute text of their self links. It throws when the
    /// settings store returns no user; the decorator catches that, logs it and drops the event.
    /// </summary>
    private bool IsOwnerMe(Document document, IUserSettingStore userSettingsStore)
    {
        var user = userSettingsStore.Get();
        if (user == null) throw new SystemException("Cannot check for user lock as no settings found - not Entry point called");
        return document.Owner.SelfLink.AbsoluteUri == user.SelfLink.AbsoluteUri;
    }

    public string EventTypeDescription { get; private set; }
    public string EventData { get; private set; }
    public DateTime EventDateTime { get; private set; }
    public int StoredEventId { get; private set; }
    public string identifier { get; private set; }
    public string environment { get; private set; }
    public string platform { get; private set; }
    public string client { get; private set; }
    public string documentId { get; private set; }
    public string workspaceId { get; private set; }
    public string fileExtension { get; private set; }
    public string fileSize { get; private set; }
    public string readOnly { get; private set; }
    public string isOwnFile { get; set; }
    private AnalyticEventType EventType { get; set; }
    
    /// <summary>
    /// Returns null for event types that have no generic counterpart, so callers must check the
    /// result before adding it.
    /// </summary>
    public static AnalyticEventDecorated CreateNewGenericEventFrom(AnalyticEventDecorated analyticEvent)
    {
        var genericEventDescription = GetGenericEventDescriptionForEvent(analyticEvent.EventType);
        return string.IsNullOrWhiteSpace(genericEventDescription) ? null : new AnalyticEventDecorated(analyticEvent,genericEventDescription);
    }
    public bool IsForUser(string userIdString) => identifier.Contains(userIdString);

    /// <summary>
    /// Only a successful new-version upload maps to a generic name; every other type gives null.
    /// </summary>
    private static string GetGenericEventDescriptionForEvent(AnalyticEventType eventDescription)
    {
        return eventDescription switch
        {
            AnalyticEventType.DesktopUploadNewVersionSucceeded => GenericFileVersionString,
            _ => null
        };
    }
}
