/*
 * Keeps analytics events in a SQLite-backed store at the configured analytics path, and uses
 * AnalyticsEventMapper to convert between the domain AnalyticsEvent and the stored
 * AnalyticsEventData row. Writes map an event and insert it. Reads map every stored row and delete
 * any row that cannot be mapped, so the other events can still be returned.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Mappers;
using Velnelor.Desktop.Data.SQLite;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data;

public class AnalyticStore : SqlLiteStoreBase<AnalyticsEventData>, IAnalyticStore
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<AnalyticStore>();

    public AnalyticStore(IConfiguration configuration) : base(configuration.AnalyticsStorePath)
    {
        // The schema must be initialised before any All, Insert or Delete call runs against the
        // database file.
        InitialiseSqlSchema();
    }

    public IEnumerable<AnalyticsEvent> GetEvents()
    {
        // Every stored row is loaded before mapping, so the cost grows with the number of unsent
        // events.
        var all = All();
        var events = new List<AnalyticsEvent>();
        // WARN - this allows us to continue handling the potential issue of only an
        // event fails mapping to its correct type, the rest are still returned
        // This will prevent loss of yet to be sent events
        foreach (var eventData in all)
        {
            try
            {
                var mapped = AnalyticsEventMapper.Map(eventData);
                events.Add(mapped);
            }
            catch (ArgumentException)
            {
                // Only ArgumentException from the mapper is handled here; any other exception ends
                // the whole read with no result.
                _log.LogWarning("Cannot map event: {0} -Skipping event", eventData.EventType);
                // The unmappable row is deleted, so later reads do not keep failing on it and it
                // is not counted again.
                RemoveEventById(eventData.EventId);
                _log.LogWarning("Removed event: {0} id: {1}", eventData.EventType, eventData.EventId);
            }
        }

        return events;
    }

    public void SaveEvent(AnalyticsEvent analyticEvent)
    {
        var eventToStore = AnalyticsEventMapper.Map(analyticEvent);
        Insert(eventToStore);
    }

    public void RemoveEventById(int storedEventId)
    {
        DeleteByKey(storedEventId);
    }

    public void RemoveAll()
    {
        DeleteAll();
    }

    /// <summary>
    /// Overload that builds the event itself: DocumentUri stays null unless a link is given,
    /// EventData defaults to an empty string, and the timestamp is always UTC now.
    /// </summary>
    public void SaveEvent(AnalyticEventType eventType, User user, Uri documentSelfLink = null, string json = "")
    {
        var eventToStore = new AnalyticsEvent()
                           {
                               UserId = user.GetPartialSelfUri,
                               DocumentUri = documentSelfLink,
                               EventType = eventType,
                               EventData = json,
                               EventDateTime = DateTime.UtcNow
                           };

        SaveEvent(eventToStore);
    }
}
