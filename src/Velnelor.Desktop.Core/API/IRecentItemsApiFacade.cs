using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using System;

namespace Velnelor.Desktop.Core.API;

/// <summary>
/// Reads and adds entries in the user's recent items on the server.
/// </summary>
public interface IRecentItemsApiFacade
{
    /// <summary>
    /// Adds a new recent item to list.
    /// </summary>
    /// <param name="documentSelfLink"></param>
    /// <returns></returns>
    bool AddToRecents(Uri documentSelfLink);

    /// <summary>
    /// Posts one recent item together with its display details.
    /// </summary>
    RestOperationResponse Post(
            Uri documentUri,
            string title,
            string contentType,
            string workspaceTitle,
            string extension);


    /// <summary>
    /// Returns the list of document items in the users recents.
    /// </summary>
    /// <returns></returns>
    ApiResponse<RecentListResponse> Get();
}
