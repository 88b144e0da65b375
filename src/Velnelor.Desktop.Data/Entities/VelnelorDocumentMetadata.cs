/*
 * Obsolete SQLite row for a downloaded document, used to carry old data into newer entity types.
 * Each of its two Migrated properties builds a new object on every read. MigratedDocument maps the
 * server-side fields into a VelnelorDocumentToStore, and MigratedDesktopDocument maps the
 * local-file fields into a DesktopDocumentToStore. Dates held here as strings become long Unix
 * stamps in the new types. A stamp stays 0 when its source string is blank or, for the download
 * date, when the conversion yields no value. FileName fills both Title and ContentFileName.
 */
using System;
using Velnelor.Desktop.Common.Extensions;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    [Obsolete]
    public class VelnelorDocumentMetadata
    {
        /// <summary>
        /// SelfLink is the primary key, so each document link has at most one row; it is copied
        /// unchanged into both migrated objects.
        /// </summary>
        [PrimaryKey, MaxLength(255)]
        public string SelfLink { get; set; }
        public int Version { get; set; }

        [MaxLength(255)]
        public string FileName { get; set; }
        [MaxLength(255)]
        public string FolderPath { get; set; }

        /// <summary>
        /// FilePath is indexed, and only the desktop document receives it.
        /// </summary>
        [MaxLength(255), Indexed]
        public string FilePath { get; set; }

        [MaxLength(255)]
        public string ContentLink { get; set; }
        public string ContentType { get; set; }

        [MaxLength(255)]
        public string CreateVersionLink { get; set; }
        [MaxLength(255)]
        public string WebLink { get; set; }

        public bool ReadOnly { get; set; }

        [MaxLength(255)]
        public string LockCreateLink { get; set; }
        [MaxLength(255)]
        public string LockedLink { get; set; }
        [MaxLength(255)]
        public string LockOwnerSelfLink { get; set; }
        [MaxLength(255)]
        public string LockOwnerName { get; set; }


        public long SizeInBytesInVelnelor { get; set; }
        /// <summary>
        /// Dates are kept as strings here. The migration getters turn DateLastUpdatedInVelnelorUtc,
        /// LastModifiedDate and DateWrittenToDiskOnDownloadUtc into Unix stamps.
        /// </summary>
        [MaxLength(255)]
        public string DateLastUpdatedInVelnelorUtc { get; set; }
        [MaxLength(255)]
        public string ContentHash { get; set; }
        public long SizeInBytesOnDiskOnDownload { get; set; }

        [MaxLength(255)]
        public string DateWrittenToDiskOnDownloadUtc { get; set; }

        [MaxLength(255)]
        public string VersionHistoryLink { get; set; }

        [MaxLength(255)]
        public string OwnerLink { get; set; }

        [MaxLength(255)]
        public string WorkspaceLink { get; set; }

        public bool IsAvailableOffline { get; set; }

        /// <summary>
        /// Neither getter reads this; the desktop copy's LastModeOfOpenWasReadOnly is taken from
        /// ReadOnly instead.
        /// </summary>
        public bool LastModeOfOpenWasReadOnly { get; set; }

        [MaxLength(255)]
        public string LastModifiedDate { get; set; }

        public VelnelorDocumentToStore MigratedDocument
        {
            get
            {
                var doc = this;
                var identityLockedLink = string.Empty;
                var identityLockOwnerSelfLink = string.Empty;
                var identityLockOwnerName = string.Empty;
                long dateLastUpdatedUnixStamp = 0;
                long lastModifiedDateUnixStamp = 0;

                // Lock details are copied only when LockedLink is non-blank. Otherwise all three
                // lock fields become empty strings, so an owner name or link stored without a lock
                // link is dropped.
                if (!string.IsNullOrWhiteSpace(doc.LockedLink))
                {
                    identityLockedLink = doc.LockedLink;
                    identityLockOwnerSelfLink = doc.LockOwnerSelfLink;
                    identityLockOwnerName = doc.LockOwnerName;
                }

                if (!string.IsNullOrWhiteSpace(doc.DateLastUpdatedInVelnelorUtc))
                {
                    // A blank date skips the conversion and leaves the stamp at 0 instead of
                    // passing whitespace to ToUtcDateTime.
                    dateLastUpdatedUnixStamp = doc.DateLastUpdatedInVelnelorUtc.ToUtcDateTime().ToUnixTimeStamp();
                }

                if (!string.IsNullOrWhiteSpace(doc.LastModifiedDate))
                {
                    lastModifiedDateUnixStamp = doc.LastModifiedDate.ToUtcDateTime().ToUnixTimeStamp();
                }

                // Size comes from SizeInBytesInVelnelor. Disk-side fields such as FilePath,
                // FolderPath, ContentHash and the on-disk size are not part of this object.
                var velnelorDoc = new VelnelorDocumentToStore
                {
                    SelfLink = SelfLink,
                    Version = Version,
                    Title = FileName,
                    ContentFileName = FileName,
                    ContentLink = doc.ContentLink,
                    ContentType = doc.ContentType,
                    CreateVersionLink = doc.CreateVersionLink,
                    WebLink = doc.WebLink,
                    LockCreateLink = doc.LockCreateLink,
                    LockedLink = identityLockedLink,
                    LockOwnerSelfLink = identityLockOwnerSelfLink,
                    LockOwnerName = identityLockOwnerName,
                    Size = doc.SizeInBytesInVelnelor,
                    LastModifiedDate = lastModifiedDateUnixStamp,
                    DateLastUpdatedInVelnelorUtc = dateLastUpdatedUnixStamp,
                    VersionHistoryLink = doc.VersionHistoryLink,
                    OwnerLink = doc.OwnerLink,
                    WorkspaceLink = doc.WorkspaceLink
                };

                return velnelorDoc;
            }
        }

        public DesktopDocumentToStore MigratedDesktopDocument
        {
            get
            {
                var doc = this;

                long unixDateStampValue = 0;
                // The nullable conversion is evaluated twice, once to check and once to read; when
                // it has no value, the stamp stays 0.
                if (doc.DateWrittenToDiskOnDownloadUtc.ToDateTimeFromNullable().HasValue)
                    unixDateStampValue = doc.DateWrittenToDiskOnDownloadUtc.ToDateTimeFromNullable().Value.ToUnixTimeStamp();

                // ReadOnly, not this type's own LastModeOfOpenWasReadOnly, supplies the desktop
                // flag. Both the on-disk size and the server size are copied.
                var desktopDoc = new DesktopDocumentToStore
                {
                    WebLink = doc.WebLink,
                    ContentLink = doc.ContentLink,
                    ContentHash = doc.ContentHash,
                    FileName = doc.FileName,
                    ContentFileName = doc.FileName,
                    FilePath = doc.FilePath,
                    FolderPath = doc.FolderPath,
                    LastModeOfOpenWasReadOnly = doc.ReadOnly,
                    DateWrittenToDiskOnDownloadUtc = unixDateStampValue,
                    SizeInBytesOnDiskOnDownload = doc.SizeInBytesOnDiskOnDownload,
                    SizeInBytesInVelnelor = doc.SizeInBytesInVelnelor,
                    SelfLink = doc.SelfLink,
                    Title = doc.FileName,
                    Version = doc.Version
                };

                return desktopDoc;
            }
        }
    }
}
