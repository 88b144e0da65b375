using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     This event for an upload failing due to the file being deleted.
/// </summary>
public class UploadFailedBecauseDeletedEvent : UploadEventBase
{
    public UploadFailedBecauseDeletedEvent(string fileName, long fileSize, string fileExtension, Uri selfLink)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
    }

    /// <summary>
    /// Builds the event from metadata; FileSize is the size held in Velnelor, not the size on disk.
    /// </summary>
    public UploadFailedBecauseDeletedEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink)
    {
    }
}
