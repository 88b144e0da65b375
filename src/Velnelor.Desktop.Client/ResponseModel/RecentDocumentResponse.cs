/*
 * Describes one recent-document entry: title, workspace title, content type, extension, type,
 * links and the UTC time it was added.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class RecentDocumentResponse
    {
        public LinkResponse[] Links { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string WorkspaceTitle { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public DateTime DateAddedUtc { get; set; }
    }
}
