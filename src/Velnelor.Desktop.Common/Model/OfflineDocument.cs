using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A document the user keeps offline (a bookmark); SelfLink is the offline item, not the document.
    /// </summary>
    public class OfflineDocument
    {
        public Uri SelfLink { get; set; }
        public Uri DocumentSelfLink { get; set; }
        public Uri WebLink { get; set; }
        public Uri DeleteLink { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public bool Available { get; set; }
    }
}
