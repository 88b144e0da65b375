/*
 * Stores a server-side document version as a wide SQLite row. The row holds its title, size,
 * dates, counts and a set of action links as strings: content, upload, lock and unlock, version
 * history, comments, permissions, sharing, thumbnails and more. Id is an auto-increment surrogate
 * key. The composite unique index HDId allows only one row per SelfLink and Version, so each
 * version of a document is kept once. Unlike the desktop row, the read-only mode is not part of
 * this key.
 */
using System;
using System.Security.Cryptography;
using Velnelor.Desktop.Common.Model;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class VelnelorDocumentToStore
    {
        /// <summary>
        /// Id is only a row identifier; the document itself is identified by the HDId pair.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        [MaxLength(255)]
        [Indexed(Name = "HDId", Order = 1, Unique = true)]
        public string SelfLink { get; set; }
        
        /// <summary>
        /// Inserting a second row with the same SelfLink and Version breaks the HDId unique
        /// constraint.
        /// </summary>
        [Indexed(Name = "HDId", Order = 2, Unique = true)]
        public int Version { get; set; }

        [MaxLength(255)] 
        public string Title { get; set; }

        [MaxLength(255)]
        public string ContentLink { get; set; }

        [MaxLength(255)] 
        public string UploadLink { get; set; }

        [MaxLength(255)]
        public string ContentType { get; set; }

        [MaxLength(255)]
        public string CreateVersionLink { get; set; }

        [MaxLength(255)]
        public string WebLink { get; set; }

        /// <summary>
        /// The lock fields describe who holds a lock: owner link, name and avatar. They also give
        /// the links used to create, check and release the lock.
        /// </summary>
        [MaxLength(255)]
        public string LockCreateLink { get; set; }

        [MaxLength(255)]
        public string LockedLink { get; set; }

        [MaxLength(255)]
        public string LockOwnerSelfLink { get; set; }

        [MaxLength(255)]
        public string LockOwnerName { get; set; }

        [MaxLength(255)]
        public string UnlockLink { get; set; }
        
        /// <summary>
        /// Size is held as a long, so sizes above 2 GB fit.
        /// </summary>
        public long Size { get; set; }

        [MaxLength(255)]
        public string VersionHistoryLink { get; set; }

        [MaxLength(255)]
        public string OwnerLink { get; set; }

        [MaxLength(255)]
        public string WorkspaceLink { get; set; }

        [MaxLength(255)]
        public string ContentFileName { get; set; }
        
        /// <summary>
        /// The server's update and create times are stored as long values with a Utc suffix, not as
        /// DateTime.
        /// </summary>
        public long DateLastUpdatedInVelnelorUtc { get; set; }
        
        /// <summary>
        /// Also a long, but it has no Utc suffix, so its time basis is not stated here.
        /// </summary>
        public long LastModifiedDate { get; set; }

        [MaxLength(255)]
        public string ProcessingStatus { get; set; }
        
        /// <summary>
        /// Views and CommentCount are plain integer counters taken from the server data.
        /// </summary>
        public int Views { get; set; }

        [MaxLength(255)]
        public string CommentsLink { get; set; }

        [MaxLength(255)]
        public string PermissionsLink { get; set; }

        [MaxLength(255)]
        public string ShareLink { get; set; }

        [MaxLength(255)]
        public string AuditTrailLink { get; set; }

        [MaxLength(255)]
        public string PreviewLink { get; set; }

        [MaxLength(255)]
        public string ParentLink { get; set; }

        [MaxLength(255)]
        public string DeleteLink { get; set; }

        [MaxLength(255)]
        public string MoveLink { get; set; }

        [MaxLength(255)]
        public string ApprovalsLink { get; set; }

        [MaxLength(255)]
        public string OwnerDisplayName { get; set; }

        [MaxLength(255)]
        public string OwnerAvatarLink { get; set; }

        /// <summary>
        /// The UpdatedBy fields record the user who last changed the document: link, display name
        /// and avatar.
        /// </summary>
        [MaxLength(255)]
        public string UpdatedBySelfLink { get; set; }

        [MaxLength(255)]
        public string UpdatedByDisplayName { get; set; }

        [MaxLength(255)]
        public string UpdatedByAvatarLink { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }
        
        public int CommentCount { get; set; }

        /// <summary>
        /// There is one thumbnail link per size.
        /// </summary>
        [MaxLength(255)]
        public string ThumbnailsLargeLink { get; set; }

        [MaxLength(255)]
        public string ThumbnailsMediumLink { get; set; }

        [MaxLength(255)]
        public string ThumbnailsSmallLink { get; set; }
        
        public long DateCreatedInVelnelorUtc { get; set; }

        [MaxLength(255)]
        public string LockOwnerAvatarLink { get; set; }

        [MaxLength(255)]
        public string WorkspaceTitle { get; set; }

        [MaxLength(255)]
        public string ParentTitle { get; set; }

        [MaxLength(255)] 
        public string OfflineLink { get; set; }

        [MaxLength(255)]
        public string ViewedLink { get; set; }

        /// <summary>
        /// Extension is the only string column here without a MaxLength attribute.
        /// </summary>
        public string Extension  { get; set; }
    }
}
