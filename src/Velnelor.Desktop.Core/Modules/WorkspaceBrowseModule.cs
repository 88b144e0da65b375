using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.ViewModels;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;
using WorkspaceViewModel = Velnelor.Desktop.Core.ViewModels.WorkspaceViewModel;

namespace Velnelor.Desktop.Core.Modules;

public class WorkspaceBrowseModule : IWorkspaceBrowseModule
{
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly IUserSettingStore _userSettingStore;
    private readonly IStoreAvatar _avatarStore;
    private IGetResponse<DocumentLibraryResponse> _nextResponse;
    private readonly ILogger _logger = VelnelorDesktopLogger.GetALog<WorkspaceBrowseModule>();
    private readonly IUserModule _userModule;


    public WorkspaceBrowseModule(IVelnelorApiFacade apiFacade, IUserSettingStore userSettingStore,
        IMessageHub messengerHub, IStoreAvatar avatarStore, IUserModule userModule)
    {
        _apiFacade = apiFacade;
        _userSettingStore = userSettingStore;
        _avatarStore = avatarStore;
        _userModule = userModule;

        messengerHub.Subscribe<TinyMessages.NetworkAvailableEvent>(OnNetworkAvailabilityChanged);
    }

    public IEnumerable<WorkspaceViewModel> GetWorkspaces()
    {
        _logger.Trace("Getting workspaces");
        // Throws if no user is stored yet, since Get's result is dereferenced directly.
        var userUri = _userSettingStore.Get().SelfLink;
        var user = _userModule.GetUser(userUri);
        if (user?.Workspaces == null)
        {
            return new List<WorkspaceViewModel>();
        }

        // Ordering is lazy and runs when the caller enumerates; SemiNumericComparer sorts titles
        // by their numeric parts.
        return (user.Workspaces.Select(Mappers.Map)).OrderBy(w => w.Title, new SemiNumericComparer());
    }

    public FolderContentViewModel GetPagedFolderContents(Uri folderUri)
    {
        _logger.TraceFormat("Getting paged folder contents for {0}", folderUri);
        
        // Handle paging and caching
        var folderUriString = folderUri.ToString();
        // A root request always restarts paging from the first page and the first page, sorted by
        // title.
        if (folderUriString.EndsWith("/folders/root"))
        {
            // We need to convert this to the paged folder up link
            folderUri = new Uri(folderUriString.Replace("/folders/root", "/pagedfolders/root?orderby=title"));

            // If we are on the first page, always refresh any history
            _nextResponse = null;
            _logger.Trace("Root query. Resetting page cache");
        }

        // The cache holds the page fetched ahead by the last call; it is dropped when its self
        // link names another folder. If that page has no self link, it is kept and served anyway.
        if (_nextResponse != null)
        {
            var dlSelfLink = _nextResponse.Entity.Links.WithRel("self");
            if (dlSelfLink != null && dlSelfLink.Href != folderUri)
            {
                _nextResponse = null;
                _logger.Trace("Different folder query. Resetting page cache");
            }
        }

        IGetResponse<DocumentLibraryResponse> response;
        if (_nextResponse == null)
        {
            response = _apiFacade.Get<DocumentLibraryResponse>(folderUri);
        }
        else
        {
            response = _nextResponse;
        }

        // Grab the "next" link
        var nextLink = response.Entity.Collection.Links.WithRel("next");
        // Fetching one page ahead is how the last page is found: two requests per call.
        if (nextLink != null)
        {
            // Make a ahead call to see if the next page has anything in it
            var nextResponse = _apiFacade.Get<DocumentLibraryResponse>(nextLink.Href);
            if ((nextResponse.Entity.Collection.Items?.Length ?? 0) == 0)
            {
                // If the next page is empty, we hit the last page, so remove the next link
                // to ensure the UI does not show the 'load more' button
                _logger.Trace("Last page");
                // Dropping "next" from the page being returned hides "load more" in the UI.
                response.Entity.Collection.Links = response.Entity.Collection.Links.Where(velnelorLink => velnelorLink.Rel != "next")
                    .ToArray();
            }
            else
            {
                // if the next page has items, add it to the cache response object to use it next call
                // The current flow is to ask for this the next time this Paged query is called, see above
                _logger.Trace("More pages to get");
                // The page fetched ahead becomes the response for the next call on this folder.
                // When the page ahead is empty the cache is left as it was.
                _nextResponse = nextResponse;
            }
        }

        // Since a folder is also a Document Library, the existing mapper works v nicely
        return Mappers.Map(response.Entity, _avatarStore);
    }

    public void ClearCache()
    {
        _nextResponse = null;
    }

    /// <summary>
    /// Any network change invalidates the page cache, so the next call fetches fresh.
    /// </summary>
    private void OnNetworkAvailabilityChanged(TinyMessages.NetworkAvailableEvent obj)
    {
        _nextResponse = null;
    }
}
