/*
 * Decides whether a document's lock belongs to the stored user by comparing the absolute URIs of
 * the lock owner and the user.
 */
using System;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.Extensions;

public static class DocumentHelpers
{
    public static bool IsLockMyLock(this Document document, IUserSettingStore userSettingsStore)
    {
        if (!document.IsLocked())
        {
            return false;
        }

        // Settings are read only for locked documents, and a missing user then throws instead of
        // returning false.
        var userSetting = userSettingsStore.Get();
        if (userSetting is null)
        {
            throw new SystemException("Cannot check for user lock as no settings found - not Entry point called");
        }

        return document.Lock.Owner.SelfLink.AbsoluteUri == userSetting.SelfLink.AbsoluteUri;
    }
}
