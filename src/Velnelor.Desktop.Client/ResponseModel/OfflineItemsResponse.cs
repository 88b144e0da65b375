/*
 * Models an offline item list with a MaxItems count; each item has a type, links, an availability
 * value and a target document.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class OfflineItemsResponse
    {
        public IList<LinkResponse> Links { get; set; }

        public IList<OfflineItemResponse> Items { get; set; }

        public int MaxItems { get; set; }
    }

    public class OfflineItemResponse
    {
        public string Type { get; set; }

        public LinkResponse[] Links { get; set; }

        public OfflineFileAvailableResponse Available { get; set; }

        public OfflineItemTargetResponse Target { get; set; }
    }

    public class OfflineItemTargetResponse
    {
        public DocumentResponse Document { get; set; }
    }

    public class OfflineFileAvailableResponse
    {
        /// <summary>
        /// Typed as object so the JSON "value" field binds whatever kind of value it holds.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("value")]
        public object ValueRaw { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Value
        {
            // Reading gives ValueRaw's text, or null when ValueRaw is null; writing stores the
            // string, and JsonIgnore keeps Value itself out of the JSON.
            get => ValueRaw?.ToString();
            set => ValueRaw = value;
        }
    }
}
