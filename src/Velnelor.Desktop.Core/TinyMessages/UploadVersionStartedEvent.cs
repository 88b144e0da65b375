using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     Event for letting the TinyMessageHub know that an upload of a new version has started.
/// </summary>
public class UploadVersionStartedEvent : UploadEventBase
{
    public UploadVersionStartedEvent(string fileName, long fileSize, string fileExtension, Uri selfLink, string filePath)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
        FilePath = filePath;
    }

    /// <summary>
    /// Also carries the local FilePath, which the base event does not hold.
    /// </summary>
    public UploadVersionStartedEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink, fileMetadata.FilePath)
    {
    }

    public string FilePath { get; private set; }
}
