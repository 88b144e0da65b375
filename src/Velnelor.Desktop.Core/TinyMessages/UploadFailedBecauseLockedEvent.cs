using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     This event for an upload failing due to the file being locked.
/// </summary>
public class UploadFailedBecauseLockedEvent : UploadEventBase
{
    public UploadFailedBecauseLockedEvent(string fileName, long fileSize, string fileExtension, Uri selfLink)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
    }

    /// <summary>
    /// Takes FileSize from SizeInBytesInVelnelor, matching the other upload failure events.
    /// </summary>
    public UploadFailedBecauseLockedEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink)
    {
    }
}
