/*
 * Describes one library entry: its names, type, file extension and MIME type, its creation and
 * update times, and the workspace and lock it carries, along with its links.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    using System;

    public class DocumentLibraryItemResponse
    {
        public LinkResponse[] Links { get; set; }
        public string Title { get; set; }
        public string DisplayName { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Created { get; set; }
        public string Type { get; set; }
        public WorkspaceResponse Workspace { get; set; }
        public LockResponse Lock { get; set; }
        public string Extension { get; set; }
        public string MimeType { get; set; }

    }
}
