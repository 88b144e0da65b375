using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     This event for an upload of a new version failing due to the document being locked.
/// </summary>
public class UploadNewVersionFailedBecauseLockedEvent : UploadEventBase
{
    public UploadNewVersionFailedBecauseLockedEvent(string fileName, long fileSize, string fileExtension, Uri selfLink)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
    }

    /// <summary>
    /// Same mapping as the other upload events: name, Velnelor size, extension and self link.
    /// </summary>
    public UploadNewVersionFailedBecauseLockedEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink)
    {
    }
}
