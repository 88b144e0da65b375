/*
 * One version in VersionHistory.Versions; within this namespace, Version means this class rather
 * than System.Version.
 */
using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// One entry of a document's version history.
    /// </summary>
    public class Version
    {
        public Uri SelfLink { get; set; }
        public int VersionNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Actor UpdatedBy { get; set; }
    }
}
