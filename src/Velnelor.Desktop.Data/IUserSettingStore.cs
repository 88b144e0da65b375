/*
 * Declares storage for one User settings record, with the login-screen-seen flag, the last browsed
 * location and separate modified-since timestamps.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data;

public interface IUserSettingStore
{
    bool HasSeenLoginScreen { get; }
    User Get();
    void Clear();
    User Save(User settings);
    /// <summary>
    /// Like the two updates below, it accepts a null date and returns the resulting User.
    /// </summary>
    User UpdateOfflineModifiedSince(DateTime? lastModifiedDate);
    User UpdateRecentModifiedSince(DateTime? lastModifiedDate);
    User UpdateUserModifiedSince(DateTime? lastModifiedDate);
    void SetHasSeenLoginScreen();
    string GetLastUserBrowsedLocation();
    void UpdateLastUserBrowsedLocation(string browsedLocation);
}
