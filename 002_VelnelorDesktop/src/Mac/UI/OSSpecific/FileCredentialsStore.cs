// Keeps the signed-in user's tokens in a plain JSON file at the configuration's CredentialFilePath,
// readable and writable by the user alone (mode 0600). It is not encrypted: it stands in for the Mac
// keychain item the configuration names (MacKeychainId), for which there is no API here; the same file
// works on a Mac.
using System.IO;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

public class FileCredentialsStore : ICredentialsStore
{
    private readonly string _path;
    private readonly object _lock = new object();

    public FileCredentialsStore(IConfiguration configuration)
    {
        _path = configuration.CredentialFilePath;
    }

    public void SaveCredentials(Credentials credentials)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // Emptied and made user-only before the tokens are written, so others never read them.
            File.WriteAllText(_path, string.Empty);
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            File.WriteAllText(_path, credentials.ToJson());
        }
    }

    /// <summary>
    /// Null when nothing is stored.
    /// </summary>
    public Credentials GetStoredCredentials()
    {
        lock (_lock)
        {
            return File.Exists(_path) ? File.ReadAllText(_path).FromJson<Credentials>() : null;
        }
    }

    public void DeleteCredentials()
    {
        lock (_lock)
        {
            File.Delete(_path);
        }
    }
}
