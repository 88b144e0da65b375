using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A user's picture downloaded to disk; IsInStore is 1 once the file has been saved.
    /// </summary>
    public class Avatar
    {
        public Uri SelfLink { get; set; }
        public Uri UserSelfLink { get; set; }
        public string FilePath { get; set; }
        public int IsInStore { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime DateDownloadedUtc { get; set; }
    }
}
