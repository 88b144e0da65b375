/*
 * Saves, reads back and deletes one stored set of user credentials.
 */
namespace Velnelor.Desktop.Common.Abstractions
{
    public interface ICredentialsStore
    {
        void SaveCredentials(Credentials credentials);
        Credentials GetStoredCredentials();
        void DeleteCredentials();
    }
}
