using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     This event for an upload failing due to for any other reason.
/// </summary>
public class UploadFailedForUnknownReasonEvent : UploadEventBase
{
    /// <summary>
    /// Public route from file metadata; the raw-field constructor below is internal, so outside
    /// code must pass a DesktopFile.
    /// </summary>
    public UploadFailedForUnknownReasonEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink)
    {
    }


    internal UploadFailedForUnknownReasonEvent(string fileName, long fileSize, string fileExtension, Uri selfLink)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
    }
}
