/*
 * Converts a Workspace between its model, with Uri links, and the stored row, with string links.
 */
namespace Velnelor.Desktop.Data.Mappers;

using global::Velnelor.Desktop.Common.Model;
using global::Velnelor.Desktop.Data.Entities;

public static class WorkspaceMapper
{
    /// <summary>
    /// AbsoluteUri needs both links to be non-null absolute Uris; a relative Uri makes it throw
    /// InvalidOperationException.
    /// </summary>
    public static WorkspaceData Map(this Workspace workspace)
    {
        return new WorkspaceData
        {
            SelfLink = workspace.SelfLink.AbsoluteUri,
            Type = workspace.Type,
            Title = workspace.Title,
            DocumentLibraryLink = workspace.DocumentLibraryLink.AbsoluteUri
        };
    }

    /// <summary>
    /// Both stored strings must be absolute URIs; unlike the private overload in UserMapper, there
    /// is no null check here.
    /// </summary>
    public static Workspace Map(this WorkspaceData workspace)
    {
        return new Workspace
        {
            SelfLink = new System.Uri(workspace.SelfLink),
            Type = workspace.Type,
            Title = workspace.Title,
            DocumentLibraryLink = new System.Uri(workspace.DocumentLibraryLink)
        };
    }
}
