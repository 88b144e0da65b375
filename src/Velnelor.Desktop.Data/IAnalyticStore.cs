/*
 * Queues analytics events in a store and removes them one by one or all at once. The second
 * SaveEvent overload builds an event from a type and a user. It defaults to no document link and
 * an empty JSON string.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data
{
    public interface IAnalyticStore
    {
        IEnumerable<AnalyticsEvent> GetEvents();
        void SaveEvent(AnalyticsEvent analyticEvent);
        void RemoveEventById(int storedEventId);
        void RemoveAll();
        void SaveEvent(AnalyticEventType eventType, User user, Uri documentSelfLink = null, string json = "");
    }
}
