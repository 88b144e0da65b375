/*
 * Holds the current user settings in memory, backed by a JSON file at the configured path. Get
 * returns the cached user when it has a SelfLink, and otherwise loads the file under the lock.
 * Every update changes the cached user, writes the whole object to the file, and stores it back,
 * all under one lock. Clear removes both the file and the cache, and an unreadable file is cleared
 * the same way.
 */
using System;
using System.IO;
using System.Text;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Mappers;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data;

public class UserSettingStore : IUserSettingStore
{
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private readonly string _settingsPath;
    /// <summary>
    /// Guards _currentUserSetting and the file writes made through SaveDesktopUser.
    /// </summary>
    private readonly object _lock = new();
    private readonly ILogger _log;

    private User _currentUserSetting;

    public UserSettingStore(IConfiguration configuration, IFileSystemWrapper fileSystemWrapper)
    {
        _fileSystemWrapper = fileSystemWrapper;
        _settingsPath = configuration.UserSettingsPath;
        _log = VelnelorDesktopLogger.GetALog<UserSettingStore>();
    }

    public User CurrentUserSetting
    {
        get { lock (_lock) return _currentUserSetting; }
        set { lock (_lock) _currentUserSetting = value; }
    }

    /// <summary>
    /// Reads the field without the lock; with no cached user, the result is false.
    /// </summary>
    public bool HasSeenLoginScreen => _currentUserSetting is { HasSeenLoginScreen: true };

    public User Get()
    {
        var currentUser = CurrentUserSetting;

        // A cached user without a SelfLink counts as not loaded: if the file exists it replaces
        // that user, and if not, null is returned.
        if (currentUser is { SelfLink: not null })
        {
            _log.LogDebug("Get called - cache found user: {0}", currentUser.SelfLink);
            return currentUser;
        }

        _log.LogDebug("Get called - cache empty");

        // Read and cached under the save lock, so a save made meanwhile is not replaced in the
        // cache by the file as it was before.
        lock (_lock)
        {
            // Checks again after taking the lock, since another thread may have loaded or saved
            // meanwhile.
            if (_currentUserSetting is { SelfLink: not null })
            {
                return _currentUserSetting;
            }

            if (!File.Exists(_settingsPath))
            {
                return null;
            }

            _currentUserSetting = GetUserSettings();
            return _currentUserSetting;
        }
    }

    public void Clear()
    {
        _log.LogDebug("Clearing");

        if (File.Exists(_settingsPath))
        {
            File.Delete(_settingsPath);
        }

        // Goes through the property, so only the cache reset is locked, not the file deletion.
        CurrentUserSetting = null;
    }

    public User Save(User user)
    {
        lock (_lock)
        {
            // Both the argument and the cached value are the same object that SaveDesktopUser
            // returns.
            _currentUserSetting = SaveDesktopUser(user);
            return user;
        }
    }

    public string GetLastUserBrowsedLocation()
    {
        // Requires a cached user; with none loaded, this throws NullReferenceException.
        return _currentUserSetting.LastBrowsedLocation;
    }

    public void UpdateLastUserBrowsedLocation(string browsedLocation)
    {
        lock (_lock)
        {
            // Like the other update methods, this needs a loaded user and changes the cached
            // object in place before the file is written.
            var user = _currentUserSetting;

            user.LastBrowsedLocation = browsedLocation;

            _currentUserSetting = SaveDesktopUser(user);
        }
    }

    public User UpdateOfflineModifiedSince(DateTime? lastModifiedDate)
    {
        lock (_lock)
        {
            var user = _currentUserSetting;

            user.OfflineLastModifiedDate = lastModifiedDate;

            _currentUserSetting = SaveDesktopUser(user);
            return _currentUserSetting;
        }
    }

    public User UpdateRecentModifiedSince(DateTime? lastModifiedDate)
    {
        lock (_lock)
        {
            var user = _currentUserSetting;

            user.RecentLastModifiedDate = lastModifiedDate;

            _currentUserSetting = SaveDesktopUser(user);
            return _currentUserSetting;
        }
    }

    public User UpdateUserModifiedSince(DateTime? lastModifiedDate)
    {
        lock (_lock)
        {
            var user = _currentUserSetting;

            user.UserLastModifiedDate = lastModifiedDate;

            _currentUserSetting = SaveDesktopUser(user);
            return _currentUserSetting;
        }
    }

    public void SetHasSeenLoginScreen()
    {
        lock (_lock)
        {
            // The only update that creates a user when none is cached, so it works before any
            // login.
            var user = _currentUserSetting ?? new User();

            user.HasSeenLoginScreen = true;

            _currentUserSetting = SaveDesktopUser(user);
        }
    }

    private User SaveDesktopUser(User user)
    {
        _log.LogDebug($"Saving user " + user.SelfLink);
        // Writes the whole user, replacing the file's previous contents.
        _fileSystemWrapper.WriteAllText(_settingsPath, user.ToJson());
        return user;
    }

    private User GetUserSettings()
    {
        try
        {
            User user;

            using (FileStream stream = new FileStream(_settingsPath, FileMode.Open, FileAccess.Read))
            using (TextReader reader = new StreamReader(stream, new UTF8Encoding()))
            {
                // Deserialises the file as DesktopUser and maps it to User.
                user = reader.ReadToEnd().FromJson<DesktopUser>().Map();
            }

            return user;
        }
        catch (Exception)
        {
            // Any read or parse failure deletes the file and clears the cache; since Monitor locks
            // are reentrant, calling Clear while Get holds _lock does not deadlock.
            Clear();
            return null;
        }
    }
}
