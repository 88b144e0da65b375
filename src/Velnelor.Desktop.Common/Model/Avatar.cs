using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A user's picture downloaded to disk; IdentityInStore is the id of its row in the avatar store.
    /// </summary>
    public class Avatar
    {
        public Uri SelfLink { get; set; }
        public Uri UserSelfLink { get; set; }
        public string FilePath { get; set; }
        public int IdentityInStore { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime DateDownloadedUtc { get; set; }
    }
}
