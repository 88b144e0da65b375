using System.IO;
using System.Security.Cryptography;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Keeps the signed-in user's tokens across restarts in the configuration's CredentialFilePath, as
/// JSON encrypted for the Windows user. Reads the file once and then answers from memory.
/// </summary>
public class CredentialsStore : ICredentialsStore
{
    private readonly IEncryptionManager _encryptionManager;
    private readonly string _credentialFilePath;
    private readonly object _lock = new();
    private Credentials? _credentials;
    private bool _loaded;

    public CredentialsStore(IConfiguration configuration, IEncryptionManager encryptionManager)
    {
        _encryptionManager = encryptionManager;
        _credentialFilePath = configuration.CredentialFilePath;
    }

    public void SaveCredentials(Credentials credentials)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_credentialFilePath)!);
            File.WriteAllBytes(_credentialFilePath, _encryptionManager.Encrypt(credentials.ToJson()));
            _credentials = credentials;
            _loaded = true;
        }
    }

    /// <summary>
    /// Null when nothing is stored, or when the file cannot be decrypted (written by another
    /// Windows user or machine): the user then signs in again.
    /// </summary>
    public Credentials GetStoredCredentials()
    {
        lock (_lock)
        {
            if (!_loaded)
            {
                _credentials = ReadFile();
                _loaded = true;
            }

            return _credentials;
        }
    }

    public void DeleteCredentials()
    {
        lock (_lock)
        {
            if (File.Exists(_credentialFilePath))
            {
                File.Delete(_credentialFilePath);
            }
            _credentials = null;
            _loaded = true;
        }
    }

    private Credentials? ReadFile()
    {
        if (!File.Exists(_credentialFilePath))
        {
            return null;
        }

        try
        {
            return _encryptionManager.Decrypt(File.ReadAllBytes(_credentialFilePath)).FromJson<Credentials>();
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
