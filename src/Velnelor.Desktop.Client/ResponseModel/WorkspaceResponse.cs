/*
 * Holds a workspace's type, title, links and a list of name-value settings.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class WorkspaceResponse
    {
        public LinkResponse[] Links { get; set; }
        public WorkspaceSettingResponse[] Settings { get; set; }

        public string Type { get; set; }
        public string Title { get; set; }
    }
}
