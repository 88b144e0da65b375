/*
 * Turns a string into encrypted bytes, and decrypts bytes back to a string.
 */
namespace Velnelor.Desktop.Win.UI.OSSpecific;

public interface IEncryptionManager
{
    byte[] Encrypt (string data);
    string Decrypt (byte [] data);
}
