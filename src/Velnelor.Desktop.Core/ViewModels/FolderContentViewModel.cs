/*
 * Describes one page of a folder's contents: its subfolders and documents, plus links to itself,
 * to the first, next and previous pages, and to document creation. Each folder item always uses
 * the fixed "folder-icon" class.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
    public class FolderContentViewModel
    {
        public string ParentFolder { get; set; }
        public FolderViewModel[] Folders { get; set; }
        public DocumentViewModel[] Documents { get; set; }

        public string DisplayName { get; set; }

        public string SelfUri { get; set; }

        public string FirstUri { get; set; }

        public string NextUri { get; set; }

        public string PreviousUri { get; set; }

        public string CreateDocumentUri { get; set; }
    }

    public class FolderViewModel
    {
        public string Title { get; set; }

        public string SelfUri { get; set; }

        public string FileIconClass { get { return "folder-icon"; } }

        public string ItemType { get; set; }
    }
}
