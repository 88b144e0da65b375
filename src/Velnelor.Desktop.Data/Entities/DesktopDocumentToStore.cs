/*
 * Maps a downloaded document's local copy to a SQLite row. The second constructor copies the
 * fields from a DesktopFile. It turns the link values into strings and the write date into a long
 * Unix timestamp, since those types are not stored as they are. The composite unique index DDId
 * allows one row per SelfLink, Version and read-only mode. The separate unique FilePath index
 * stops two rows from sharing a local path.
 */
using System;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Model;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class DesktopDocumentToStore
    {
        /// <summary>
        /// sqlite-net needs a parameterless constructor to create instances when it reads rows
        /// back.
        /// </summary>
        public DesktopDocumentToStore()
        {
        }

        public DesktopDocumentToStore(DesktopFile file)
        {
            Version = file.Version;
            Title = file.Title;
            ContentFileName = file.ContentFileName;
            SizeInBytesInVelnelor = file.SizeInBytesInVelnelor;
            FilePath = file.FilePath;
            // FolderPath comes from an extension method on the file, not from a property.
            FolderPath = file.FolderPath();
            FileName = file.FileName;
            ContentHash = file.ContentHash;
            SizeInBytesOnDiskOnDownload = file.SizeInBytesOnDiskOnDownload;
            WebLink = file.DocumentWebLink.ToNullableString();
            SelfLink = file.SelfLink.ToNullableString();
            LastModeOfOpenWasReadOnly = file.LastModeOfOpenWasReadOnly;
            // The value is stored as a long, so the Utc suffix on the column is the only record of
            // its time basis.
            DateWrittenToDiskOnDownloadUtc = file.DateWrittenToDiskOnDownload.ToUnixTimeStamp();
        }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [MaxLength(255)]
        [Indexed(Name = "DDId", Order = 1, Unique = true)]
        public string SelfLink { get; set; }

        /// <summary>
        /// Because Version is part of DDId, one document can keep a separate row for each version.
        /// Inserting the same SelfLink, Version and mode twice breaks the unique constraint.
        /// </summary>
        [Indexed(Name = "DDId", Order = 2, Unique = true)]
        public int Version { get; set; }

        [Indexed(Name = "DDId", Order = 3, Unique = true)]
        public bool LastModeOfOpenWasReadOnly { get; set; }

        [MaxLength(255)]
        public string Title { get; set; }

        [MaxLength(255)]
        public string FileName { get; set; }

        [MaxLength(255)]
        public string FolderPath { get; set; }

        /// <summary>
        /// This is a unique index of its own, separate from DDId, so it applies even when the
        /// SelfLink values differ.
        /// </summary>
        [Indexed(Name = "FilePath", Order = 1, Unique = true)]
        [MaxLength(255)]
        public string FilePath { get; set; }
        
        [MaxLength(255)]
        public string ContentHash { get; set; }
        
        public long SizeInBytesOnDiskOnDownload { get; set; }
        
        public long DateWrittenToDiskOnDownloadUtc { get; set; }
        
        /// <summary>
        /// The DesktopFile constructor does not set this, so it stays null on rows built that way.
        /// </summary>
        [MaxLength(255)]
        public string ContentLink { get; set; }
        
        [MaxLength(255)]
        public string WebLink { get; set; }
        
        public long SizeInBytesInVelnelor { get; set; }
        
        [MaxLength(255)]
        public string ContentFileName { get; set; }
    }
}
