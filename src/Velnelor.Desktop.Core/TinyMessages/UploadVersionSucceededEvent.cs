/*
 * Upload event that adds a local file path and a document web link to the shared upload fields,
 * and unlike those fields both are publicly settable. The metadata constructor fills everything
 * from a DesktopFile, taking FileSize from SizeInBytesInVelnelor rather than the size on disk.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     This event signifies an upload of a new version succeeded.
/// </summary>
public class UploadVersionSucceededEvent : UploadEventBase
{
    public UploadVersionSucceededEvent(string fileName, long fileSize, string fileExtension, Uri selfLink,
        string filePath, Uri documentWebLink)
        : base(fileName, fileSize, fileExtension, selfLink)
    {
        FilePath = filePath;
        DocumentWebLink = documentWebLink;
    }

    public UploadVersionSucceededEvent(DesktopFile fileMetadata)
        : this(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor, fileMetadata.FileNameExtension(),
            fileMetadata.SelfLink, fileMetadata.FilePath, fileMetadata.DocumentWebLink)
    {
    }

    public Uri DocumentWebLink { get; set; }
    public string FilePath { get; set; }
}
