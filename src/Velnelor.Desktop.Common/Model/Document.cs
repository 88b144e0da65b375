/*
 * Plain data for one server document; its links and nested objects may be null. DocumentExtension
 * reads a present CreateVersionLink as permission to write and a non-null Lock as locked.
 */
using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A document on the Velnelor server: its metadata and the links the server offers for it.
    /// </summary>
    public class Document
    {
        public Uri SelfLink { get; set; }
        public Uri ApprovalsLink { get; set; }
        public Uri AuditTrailLink { get; set; }
        public Uri CommentsLink { get; set; }
        public Uri ContentLink { get; set; }
        /// <summary>
        /// Null when the user may not save a new version; IsFileWritable depends on this.
        /// </summary>
        public Uri CreateVersionLink { get; set; }
        public Uri DeleteLink { get; set; }
        public Uri DocumentWebLink { get; set; }
        public Uri LockCreateLink { get; set; }
        public Uri MoveLink { get; set; }
        public Uri OfflineLink { get; set; }
        public Uri ParentLink { get; set; }
        public Uri PermissionsLink { get; set; }
        public Uri PreviewLink { get; set; }
        public Uri ShareLink { get; set; }
        public Uri UploadLink { get; set; }
        public Uri VersionHistoryLink { get; set; }
        public Uri ViewedLink { get; set; }
        public int Version { get; set; }
        public int Views { get; set; }
        public int CommentCount { get; set; }
        public long Size { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public string ProcessingStatus { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public string ParentTitle { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Nullable, unlike Created and Updated, so a missing value is distinct from a default
        /// date.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }
        public Thumbnail SmallThumbnail { get; set; }
        public Thumbnail MediumThumbnail { get; set; }
        public Thumbnail LargeThumbnail { get; set; }
        /// <summary>
        /// Null means the document is not locked; Lock.DeleteLink serves as the unlock link.
        /// </summary>
        public Lock Lock { get; set; }
        public Actor Owner { get; set; }
        public Actor UpdatedBy { get; set; }
        public Workspace Workspace { get; set; }
    }
}
