/*
 * Converts analytics events in both directions between the AnalyticsEvent model and the stored
 * AnalyticsEventData record. Event types are stored as enum names in text, times as Unix
 * timestamps and document links as nullable strings, each converted by shared extension methods.
 */
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using System;

namespace Velnelor.Desktop.Data.Mappers
{
    public static class AnalyticsEventMapper
    {
        public static AnalyticsEvent Map(this AnalyticsEventData analyticsEventRecord)
        {
            return new AnalyticsEvent
            {
                UserId = analyticsEventRecord.UserUri,
                EventType = analyticsEventRecord.EventType.ParseEnum<AnalyticEventType>(),
                EventData = analyticsEventRecord.EventData,
                EventDateTime = analyticsEventRecord.Timestamp.ToDateTime(),
                DocumentUri = analyticsEventRecord.DocumentUri.ToUriFromNullable(),
                StoredEventId = analyticsEventRecord.EventId,
            };
        }

        /// <summary>
        /// Calls the one-argument Map, then overwrites the DocumentUri it parsed from the record
        /// with the given link.
        /// </summary>
        public static AnalyticsEvent Map(this AnalyticsEventData analyticsEventRecord, Uri documentUri)
        {
            var analyticsEvent = analyticsEventRecord.Map();
            analyticsEvent.DocumentUri = documentUri;
            return analyticsEvent;
        }

        /// <summary>
        /// Reverses the record-to-model Map, but sets no EventId, so StoredEventId is not carried
        /// into the record.
        /// </summary>
        public static AnalyticsEventData Map(this AnalyticsEvent analyticsEvent)
        {
            return new AnalyticsEventData
            {
                EventType = analyticsEvent.EventType.ToString(),
                EventData = analyticsEvent.EventData,
                Timestamp = analyticsEvent.EventDateTime.ToUnixTimeStamp(),
                UserUri = analyticsEvent.UserId,
                DocumentUri = analyticsEvent.DocumentUri.ToNullableString()
            };
        }
    }
}
