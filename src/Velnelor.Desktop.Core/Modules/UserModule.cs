using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Events;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Modules;

public class UserModule : IUserModule
{
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly IUserSettingStore _userSettingStore;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<UserModule>();
    private readonly IMessageHub _tinyMessengerHub;
    private readonly IWorkspacesStore _workspacesStore;

    public UserModule(IVelnelorApiFacade apiFacade, IUserSettingStore userSettingStore, IMessageHub tinyMessengerHub, IWorkspacesStore workspacesStore)
    {
        _apiFacade = apiFacade;
        _userSettingStore = userSettingStore;
        _tinyMessengerHub = tinyMessengerHub;
        _workspacesStore = workspacesStore;
    }

    public Uri GetEntry()
    {
        _log.LogDebug("Calling Entry command");
        RestOperationResponse entryResponse = _apiFacade.Entry();
        _log.LogDebug("Calling User api call for {0}", entryResponse.Location);
        return new Uri(entryResponse.Location);
    }

    public User GetUser(Uri userUri)
    {
        var existingUser = _userSettingStore.Get();

        // Passes the stored modified date so the server can skip an unchanged user; a null result
        // then falls through to the stored user.
        var response = _apiFacade.Get<UserResponse>(userUri, existingUser?.UserLastModifiedDate);
        if (response != null)
        {
            // HRD-69381 - This model is setup to be used for ALL of the logged in users 
            // Mapping the response will return a NEW user even if they are the same user
            // and therefore lose anything that was set on that user object by the 
            // application session. To fix this, mapping properties that need to be
            // maintain for the session here
            var m = Mapper.Map(response.Entity);
            // Copies the session-held fields onto the freshly mapped user so saving does not wipe
            // them.
            if (existingUser != null)
            {
                m.LastBrowsedLocation = existingUser.LastBrowsedLocation;
                m.OfflineLastModifiedDate = existingUser.OfflineLastModifiedDate;
                m.RecentLastModifiedDate = existingUser.RecentLastModifiedDate;
                m.UserLastModifiedDate = existingUser.UserLastModifiedDate;
                m.HasSeenLoginScreen = existingUser.HasSeenLoginScreen;
            }

            // Store user and update the metadata
            m = _userSettingStore.Save(m);
            // The modified date is set after Save, so a new date is only recorded once the user
            // itself has been stored.
            _userSettingStore.UpdateUserModifiedSince(response.Response.LastModifiedDate);

            // Update the workspaces
            SaveWorkspaces(m.Workspaces);

            _tinyMessengerHub.Publish(new UIUserUpdatedEvent());

            _log.LogDebug("Saved user");
            return m;
        }

        // If we could not get the user from the API, return the stored user.
        _log.LogError("Could not GetUser from API, so user has NOT BEEN saved.");
        // Can be null when nothing was stored and the API gave no user.
        return existingUser;
    }

    private void SaveWorkspaces(IEnumerable<Workspace> workspaces)
    {
        _log.LogDebug("Start saving the workspaces");

        // Refresh runs before the event, so subscribers read the new workspaces.
        _workspacesStore.Refresh(workspaces);

        // Publish to say the workspaces have been updated.
        _tinyMessengerHub.Publish(new WorkspacesUpdatedEvent());

        _log.LogDebug("Saved the user's workspaces. Count: {0}", workspaces.Count());
    }
}
