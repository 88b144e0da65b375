using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A usage event kept until it is sent to analytics.
    /// </summary>
    public class AnalyticsEvent
    {
        public AnalyticEventType EventType { get; set; }
        public DateTime EventDateTime { get; set; }
        public Uri DocumentUri { get; set; }
        public string EventData { get; set; }
        public string UserId { get; set; }
        public int StoredEventId { get; set; }
    }
}
