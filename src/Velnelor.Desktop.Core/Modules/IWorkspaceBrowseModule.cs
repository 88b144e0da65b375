/*
 * Lists workspace view models, returns paged contents for a folder Uri, and clears a cache.
 */
using Velnelor.Desktop.Core.ViewModels;
using System;
using System.Collections.Generic;


namespace Velnelor.Desktop.Core.Modules
{
    public interface IWorkspaceBrowseModule
    {
        IEnumerable<WorkspaceViewModel> GetWorkspaces();
        FolderContentViewModel GetPagedFolderContents(Uri folderUri);
        void ClearCache();
    }
}
