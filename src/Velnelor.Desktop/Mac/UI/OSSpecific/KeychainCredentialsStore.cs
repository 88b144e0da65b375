// Keeps the signed-in user's tokens in the keychain, as a generic password item whose service is the
// configuration's MacKeychainId.
using Foundation;
using Security;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

public class KeychainCredentialsStore : ICredentialsStore
{
    private readonly string _service;
    private readonly object _lock = new object();

    public KeychainCredentialsStore(IConfiguration configuration)
    {
        _service = configuration.MacKeychainId;
    }

    private SecRecord Item() => new SecRecord(SecKind.GenericPassword) { Service = _service };

    /// <summary>
    /// Replaces the item.
    /// </summary>
    public void SaveCredentials(Credentials credentials)
    {
        lock (_lock)
        {
            SecKeyChain.Remove(Item());
            var item = Item();
            item.ValueData = NSData.FromString(credentials.ToJson());
            SecKeyChain.Add(item);
        }
    }

    /// <summary>
    /// Null when nothing is stored.
    /// </summary>
    public Credentials GetStoredCredentials()
    {
        lock (_lock)
        {
            var item = SecKeyChain.QueryAsRecord(Item(), out var status);
            return status == SecStatusCode.Success ? item.ValueData.ToString().FromJson<Credentials>() : null;
        }
    }

    public void DeleteCredentials()
    {
        lock (_lock)
        {
            SecKeyChain.Remove(Item());
        }
    }
}
