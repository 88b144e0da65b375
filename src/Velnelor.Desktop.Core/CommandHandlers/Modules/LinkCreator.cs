/*
 * Builds web URIs from templates held in ILinkStore. Fixed links are returned directly, search and
 * workspace links fill the template's first parameter, and document links are built from the
 * dashboard's origin plus IDs cut from API URIs.
 */
using System;
using System.Linq;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.CommandHandlers.Modules;

public class LinkCreator(ILinkStore linkStore) : ILinkCreator
{
    public Uri CreateDashboardUri()
    {
        return linkStore.Links.DashboardLink;
    }

    public Uri CreateSearchUri(string searchTerm)
    {
        var webLinkFormat = linkStore.Links.SearchLinkFormat;

        // Every occurrence of the first parameter's token is replaced with the search term exactly
        // as given.
        return new Uri(webLinkFormat.LinkFormat
            .Replace(webLinkFormat.Parameters.ElementAt(0).ToParameter(), searchTerm));
    }

    public Uri CreateWorkspaceUri(string selfUri)
    {
        var uri = new Uri(selfUri);
        // The workspace ID is the last path segment, so a selfUri ending in a slash yields the ID
        // with the slash kept, such as 42/.
        var lastSegment = uri.Segments.Last();

        var webLinkFormat = linkStore.Links.WorkspaceOverviewLinkFormat;

        return new Uri(webLinkFormat.LinkFormat
            .Replace(webLinkFormat.Parameters.ElementAt(0).ToParameter(), lastSegment));
    }

    public Uri CreateWorkspaceCreationUri()
    {
        return linkStore.Links.CreateWorkspaceLink;
    }

    public Uri CreateDocumentUri(string documentApiUri, string? workspaceApiUri = null)
    {
        var uri = new Uri(documentApiUri);
        var docId = uri.Segments.Last().TrimEnd('/');

        // Compute base origin from dashboard link
        var dashboard = linkStore.Links.DashboardLink;
        // Only the scheme and host are kept, so any port or path on the dashboard link is dropped.
        var baseOrigin = dashboard.Scheme + "://" + dashboard.Host;

        if (!string.IsNullOrEmpty(workspaceApiUri))
        {
            // Extract workspace ID from workspace API link
            var wsUri = new Uri(workspaceApiUri);
            var wsSegments = wsUri.AbsolutePath.Split('/');
            string? wsId = null;
            for (int i = 0; i < wsSegments.Length; i++)
            {
                // Takes the segment after the first workspaces segment:
                // /api/workspaces/42/documents gives 42. An empty or missing next segment falls
                // back to the plain document URI.
                if (wsSegments[i] == "workspaces" && i + 1 < wsSegments.Length)
                {
                    wsId = wsSegments[i + 1].TrimEnd('/');
                    break;
                }
            }

            if (!string.IsNullOrEmpty(wsId))
            {
                // Example: workspace 42 and document 99 give the origin followed by
                // /workspace/42/files/99.
                return new Uri($"{baseOrigin}/workspace/{wsId}/files/{docId}");
            }
        }

        return new Uri(baseOrigin + "/document/" + docId);
    }
}
