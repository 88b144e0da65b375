namespace Velnelor.Desktop.Core.UI.Events;

/// <summary>
/// Event raised when folder contents have been loaded from Velnelor.
/// </summary>
public class UIFolderContentsLoadedEvent : ITinyMessage
{
    public UIFolderContentsLoadedEvent(string requestId, string folderContentsJson, string? error)
    {
        RequestId = requestId;
        FolderContentsJson = folderContentsJson;
        Error = error;
    }

    public string RequestId { get; private set; }
    public string FolderContentsJson { get; private set; }
    public string? Error { get; private set; }
    /// <summary>
    /// Success depends only on Error being null. An empty error string still counts as a failure.
    /// </summary>
    public bool IsSuccess => Error == null;
    /// <summary>
    /// No constructor sets this, so it stays null.
    /// </summary>
    public object? Sender { get; private set; }
}
