/*
 * Keeps OAuth credentials in the injected store and obtains new ones through the token facade,
 * either from an authentication code or by refreshing. A write lock shared by all instances
 * serializes refreshes, and a refresh is skipped when this instance refreshed within the last 60
 * seconds, so concurrent callers that hit an expired token cause a single token request. A
 * successful refresh publishes AccessTokenNewTokenEvent. A 403 from the token endpoint deletes the
 * stored credentials and publishes ClientForbiddenEvent. Refreshes start from direct calls or from
 * AccessTokenTokenExpiredEvent messages.
 */
using System;
using System.Threading;
using Velnelor.Desktop.Client.Events;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Messaging;

namespace Velnelor.Desktop.Client
{
    public class CredentialsManager : ICredentialsManager
    {
        private readonly IVelnelorApiTokenFacade _velnelorApiTokenFacade;
        private readonly ICredentialsStore _credentialsStore;
        private readonly IMessageHub _messageHub;
        /// <summary>
        /// MinValue lets the first refresh pass the 60-second check; the field is updated only
        /// after a successful refresh.
        /// </summary>
        private DateTime _lastUpdateToCredentials = DateTime.MinValue;
        private static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public CredentialsManager(IVelnelorApiTokenFacade velnelorApiTokenFacade, ICredentialsStore credentialsStore, IMessageHub messageHub)
        {
            _velnelorApiTokenFacade = velnelorApiTokenFacade;
            _credentialsStore = credentialsStore;
            _messageHub = messageHub;
            _messageHub.Subscribe<AccessTokenTokenExpiredEvent>(OnAccessTokenExpired);
        }

        /// <summary>
        /// True whenever credentials are stored, whatever their expiry.
        /// </summary>
        public bool IsAuthenticated()
        {
            return (GetStoredCredentials() != null);
        }

        public void SaveCredentials(Credentials credentials)
        {
            _credentialsStore.SaveCredentials(credentials);
        }

        public Credentials GetStoredCredentials()
        {
            return _credentialsStore.GetStoredCredentials();
        }

        public void RefreshCredentials()
        {
            try
            {
                // The return value is ignored; IsWriteLockHeld below tells whether the lock was
                // taken within 10 seconds.
                _lock.TryEnterWriteLock(TimeSpan.FromSeconds(10));

                // If the lock was not obtained, the method returns quietly without refreshing. For
                // example, a thread that waited while another refreshed finds
                // _lastUpdateToCredentials only seconds old and returns without a second token
                // request.
                if (!_lock.IsWriteLockHeld || (DateTime.Now.Subtract(_lastUpdateToCredentials).TotalSeconds < 60))
                {
                    return;
                }

                var credentials = _velnelorApiTokenFacade.Refresh(GetStoredCredentials().RefreshToken);
                SaveCredentials(credentials);
                _lastUpdateToCredentials = DateTime.Now;
                _messageHub.Publish(new AccessTokenNewTokenEvent(this, credentials.AccessToken));
            }
            catch (VelnelorForbiddenException exception)
            {
                // The forbidden exception is not rethrown, and IsAuthenticated turns false; other
                // exceptions propagate after the finally releases the lock.
                RemoveCredentials();
                _messageHub.Publish(new ClientForbiddenEvent(exception.Description));
            }
            finally
            {
                if (_lock.IsWriteLockHeld)
                {
                    _lock.ExitWriteLock();
                }
            }
        }

        public void RemoveCredentials()
        {
            _credentialsStore.DeleteCredentials();
        }

        public void GetCredentialsForCodeAndSave(string authenticationCode)
        {
            try
            {
                var credentials = _velnelorApiTokenFacade.GetCredentials(authenticationCode);
                SaveCredentials(credentials);
            }
            catch (VelnelorForbiddenException exception)
            {
                RemoveCredentials();
                _messageHub.Publish(new ClientForbiddenEvent(exception.Description));
            }
        }

        private void OnAccessTokenExpired(AccessTokenTokenExpiredEvent obj)
        {
            RefreshCredentials();
        }
    }
}
