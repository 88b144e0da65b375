/*
 * Stores, checks, refreshes and removes user credentials, and can exchange an authentication code
 * for credentials that it then saves.
 */
namespace Velnelor.Desktop.Client
{
    using Velnelor.Desktop.Common.Abstractions;

    /// <summary>
    /// wraps our current credentials manager
    /// </summary>
    public interface ICredentialsManager
    {
        bool IsAuthenticated();
        void SaveCredentials(Credentials credentials);
        Credentials GetStoredCredentials();
        void RefreshCredentials();
        void RemoveCredentials();
        void GetCredentialsForCodeAndSave(string authenticationCode);
    }
}
