/*
 * Copies the stored DesktopUser into the User model field by field. Contacts and Workspaces are
 * mapped element by element through private overloads, and each list stays null when its source is
 * null.
 */
namespace Velnelor.Desktop.Data.Mappers;

using System;
using System.Linq;
using global::Velnelor.Desktop.Common.Model;
using global::Velnelor.Desktop.Data.Entities;

public static class UserMapper
{
    /// <summary>
    /// Select(Map) resolves to this class's own private overloads by element type. For workspaces,
    /// that is the WorkspaceData overload here, which can return null, rather than
    /// WorkspaceMapper.Map.
    /// </summary>
    public static User Map(this DesktopUser user) =>
        new User
        {
            SelfLink = user.SelfLink,
            GetPartialSelfUri = user.GetPartialSelfUri,
            AboutMe = user.AboutMe,
            ApprovalsLink = user.ApprovalsLink,
            AvatarLink = user.AvatarLink,
            CompanyName = user.CompanyName,
            CompanyRole = user.CompanyRole,
            Contacts = user.Contacts?.Select(Map).ToList(),
            DisplayName = user.DisplayName,
            FirstName = user.FirstName,
            HasSeenLoginScreen = user.HasSeenLoginScreen,
            LastBrowsedLocation = user.LastBrowsedLocation,
            NotificationsReceivedLink = user.NotificationsReceivedLink,
            NotificationsUnseenCountLink = user.NotificationsUnseenCountLink,
            OfflineLastModifiedDate = user.OfflineLastModifiedDate,
            OfflineLink = user.OfflineLink,
            PushLink = user.PushLink,
            RecentItemsLink = user.RecentItemsLink,
            RecentLastModifiedDate = user.RecentLastModifiedDate,
            RecommendationsLink = user.RecommendationsLink,
            Surname = user.Surname,
            TimeZone = user.TimeZone,
            TimeZoneOffset = user.TimeZoneOffset,
            UserLastModifiedDate = user.UserLastModifiedDate,
            Workspaces = user.Workspaces?.Select(Map).ToList()
        };

    static User.Contact Map(this DesktopUser.Contact contract) =>
        new User.Contact
        {
            Rel = contract.Rel,
            Value = contract.Value
        };

    /// <summary>
    /// A workspace with a null SelfLink maps to null. The list then holds a null entry in its place
    /// rather than leaving it out. DocumentLibraryLink goes through new Uri, so it must be a
    /// non-null absolute URI whenever SelfLink is set.
    /// </summary>
    static Workspace Map(this WorkspaceData workspace)
    {
        if (workspace.SelfLink == null)
        {
            return null;
        }
        return new Workspace
        {
            SelfLink = new Uri(workspace.SelfLink),
            Type = workspace.Type,
            Title = workspace.Title,
            DocumentLibraryLink = new Uri(workspace.DocumentLibraryLink),
        };
    }
}
