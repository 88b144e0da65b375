/*
 * Contract that builds URIs for the dashboard, search, workspaces, workspace creation and
 * documents; the workspace argument for a document is optional.
 */
using System;

namespace Velnelor.Desktop.Core.CommandHandlers.Modules;

public interface ILinkCreator
{
    Uri CreateDashboardUri();
    
    Uri CreateSearchUri(string searchTerm);

    Uri CreateWorkspaceUri(string selfUri);

    Uri CreateWorkspaceCreationUri();

    Uri CreateDocumentUri(string documentApiUri, string workspaceApiUri = null);
}
