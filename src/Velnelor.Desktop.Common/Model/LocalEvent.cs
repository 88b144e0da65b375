using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A change to a local file tied to its document, queued for upload. Two events with the same
    /// values are equal.
    /// </summary>
    public class LocalEvent : IEquatable<LocalEvent>
    {
        public LocalEvent()
        {
        }

        /// <summary>
        /// A pending event for a watched change; the document link comes from the file's metadata,
        /// which may be null for a file that is no longer tracked.
        /// </summary>
        public LocalEvent(FileSystemEvent fileSystemEvent, DesktopFile metadata)
        {
            ChangeDateTime = fileSystemEvent.ChangeDateTime;
            ChangeType = fileSystemEvent.ChangeType;
            FilePath = fileSystemEvent.FilePath;
            SelfLink = metadata?.SelfLink;
            ProcessingStatus = LocalEventProcessingStatus.Pending;
        }

        public DateTime ChangeDateTime { get; set; }
        public FileSystemEventType ChangeType { get; set; }
        public string FilePath { get; set; }
        public LocalEventProcessingStatus ProcessingStatus { get; set; }
        public Uri SelfLink { get; set; }
        public int StoreRowId { get; set; }

        /// <summary>
        /// Records that the client itself wrote the file, so the changes it causes are not uploaded.
        /// </summary>
        public static LocalEvent DownloadEvent(string filePath, Uri selfLink)
        {
            return new LocalEvent
            {
                ChangeDateTime = DateTime.UtcNow,
                ChangeType = FileSystemEventType.Downloaded,
                FilePath = filePath,
                SelfLink = selfLink,
                ProcessingStatus = LocalEventProcessingStatus.Complete
            };
        }

        public bool Equals(LocalEvent other)
        {
            return other is not null && ChangeDateTime == other.ChangeDateTime && ChangeType == other.ChangeType &&
                   FilePath == other.FilePath && ProcessingStatus == other.ProcessingStatus &&
                   SelfLink == other.SelfLink && StoreRowId == other.StoreRowId;
        }

        public override bool Equals(object obj) => Equals(obj as LocalEvent);

        public override int GetHashCode() => HashCode.Combine(ChangeDateTime, ChangeType, FilePath, ProcessingStatus, SelfLink, StoreRowId);
    }
}
