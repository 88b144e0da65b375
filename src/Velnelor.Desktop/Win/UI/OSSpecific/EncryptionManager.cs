using System.Security.Cryptography;
using System.Text;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Encrypts text for the current Windows user (DPAPI): only the same user on the same machine can
/// decrypt it.
/// </summary>
public class EncryptionManager : IEncryptionManager
{
    public byte[] Encrypt(string data)
    {
        return ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser);
    }

    public string Decrypt(byte[] data)
    {
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
    }
}
