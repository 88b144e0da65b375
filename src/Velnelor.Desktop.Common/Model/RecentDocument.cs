/*
 * One entry in RecentList.Documents; OpenedAt records when it was opened, and the workspace is
 * kept only as its title rather than a Workspace.
 */
using System;

namespace Velnelor.Desktop.Common.Model
{
    public class RecentDocument
    {
        public Uri SelfLink { get; set; }
        public Uri WebLink { get; set; }
        public Uri DeleteLink { get; set; }
        public string Title { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public string FileName { get; set; }
        public string WorkspaceTitle { get; set; }
        public long FileSize { get; set; }
        public DateTime OpenedAt { get; set; }
    }
}
