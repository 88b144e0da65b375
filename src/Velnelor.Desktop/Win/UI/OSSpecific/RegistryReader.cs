using Microsoft.Win32;
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Reads a per-application value (e.g. ClientId, RedirectUri) left by an installer or an
/// administrator under Software\Velnelor\&lt;application type&gt;: the user's key first, then the
/// machine's. Null when neither holds it.
/// </summary>
public class RegistryReader : IRegistryReader
{
    public string GetValue(ApplicationTypes appType, string keyName)
    {
        var subKeyName = $@"Software\Velnelor\{appType}";
        foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine })
        {
            using var key = root.OpenSubKey(subKeyName);
            if (key?.GetValue(keyName) is string value)
            {
                return value;
            }
        }

        return null;
    }
}
