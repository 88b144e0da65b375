/*
 * View model for a workspace; the icon class and item type are fixed strings, the rest is set by
 * callers.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
    public class WorkspaceViewModel
    {
        public string FileIconClass => "workspace-icon";

        public string Title { get; set; }
        public string DocumentLibraryUri { get; set; }
        public string ItemType { get { return "workspace"; }}
    }
}
