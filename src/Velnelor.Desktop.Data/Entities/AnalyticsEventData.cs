/*
 * Defines one SQLite table row for an analytics event, whose integer key the database assigns on
 * insert.
 */
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class AnalyticsEventData
    {
        /// <summary>
        /// SQLite supplies this value when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int EventId { get; set; }
        [MaxLength(255)]
        public string UserUri { get; set; }
        [MaxLength(255)]
        public string EventType { get; set; }
        public string EventData { get; set; }
        public long Timestamp { get; set; }
        [MaxLength(255)]
        public string DocumentUri { get; set; }
    }
}
