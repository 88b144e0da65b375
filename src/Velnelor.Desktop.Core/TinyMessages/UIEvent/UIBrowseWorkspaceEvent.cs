/*
 * TinyMessenger message carrying one file path, given at construction and publicly settable.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages.UIEvent;

public class UIBrowseWorkspaceEvent : ITinyMessage
{
    public UIBrowseWorkspaceEvent(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; set; }
    public object Sender { get; private set; }
}
