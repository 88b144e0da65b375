using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     This event for an upload failing due to lack of permissions.
/// </summary>
public class UploadFailedBecauseOfPermissionsEvent : UploadEventBase
{
    /// <summary>
    /// Public route from file metadata; the raw-field constructor below is internal to this
    /// assembly.
    /// </summary>
    public UploadFailedBecauseOfPermissionsEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink)
    {
    }


    internal UploadFailedBecauseOfPermissionsEvent(string fileName, long fileSize, string fileExtension, Uri selfLink)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
    }
}
