using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

/// <summary>
///     Base class for concrete files updated so that we can DRY up the code for this.
/// </summary>
public class UploadEventBase : ITinyMessage
{
    /// <summary>
    /// Protected constructor, so only derived upload events build this; the four values are fixed
    /// after construction.
    /// </summary>
    protected UploadEventBase(string fileName, long fileSize, string fileExtension, Uri selfLink)
    {
        FileName = fileName;
        FileSize = fileSize;
        FileExtension = fileExtension;
        DocumentSelfLink = selfLink;
    }

    public string FileName { get; private set; }

    public long FileSize { get; private set; }

    public string FileExtension { get; private set; }

    public Uri DocumentSelfLink { get; private set; }

    /// <summary>
    /// No constructor here sets Sender, so it is null for every upload event.
    /// </summary>
    public object Sender { get; private set; }
}
