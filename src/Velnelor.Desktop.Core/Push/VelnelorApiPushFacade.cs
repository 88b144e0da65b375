using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Jitter;
using Velnelor.Desktop.Core.Push.Models;

namespace Velnelor.Desktop.Core.Push
{
    /// <summary>
    /// Keeps the user's push subscriptions (documents and the user) and the links of the last
    /// Connect. Subscriptions are sent at once when connected and all again on every connect,
    /// together or one by one as SendAllPushSubscriptionsTogetherOnConnect says. Received messages
    /// go to the notification processor. The access token comes from the credentials manager.
    /// </summary>
    public class VelnelorApiPushFacade : IVelnelorApiPushFacade
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<VelnelorApiPushFacade>();
        private readonly IVelnelorPushConnection _connection;
        private readonly IVelnelorPushNotificationProcessor _notificationProcessor;
        private readonly ICredentialsManager _credentialsManager;
        private readonly ISleepJitteredDelay _jitteredDelay;
        private readonly object _connectLock = new object();
        private readonly Dictionary<string, PushSubscriptionMessageItem> _subscriptions = new Dictionary<string, PushSubscriptionMessageItem>();
        private Uri _pushLink;
        private Uri _offlineLink;
        private string _partialSelfLink;
        private int _reconnecting;

        public VelnelorApiPushFacade(IVelnelorPushConnection connection, IVelnelorPushNotificationProcessor notificationProcessor,
            ICredentialsManager credentialsManager, ISleepJitteredDelay jitteredDelay)
        {
            _connection = connection;
            _notificationProcessor = notificationProcessor;
            _credentialsManager = credentialsManager;
            _jitteredDelay = jitteredDelay;
        }

        public VelnelorPushConnectionStatus Status => _connection.Status;

        public bool SendAllPushSubscriptionsTogetherOnConnect { get; set; }

        private string AccessToken => _credentialsManager.GetStoredCredentials()?.AccessToken;

        public void SubscribeDocumentUpdateFor(Uri selfLink)
        {
            Subscribe(new DocumentUpdatedSubscriptionMessageItem(selfLink));
        }

        public void SubscribeUserUpdateFor(Uri selfLink)
        {
            Subscribe(new UserUpdatedSubscriptionMessageItem(selfLink));
        }

        public void UnSubscribeDocumentUpdateFor(IEnumerable<Uri> selfLink)
        {
            var removed = new List<PushSubscriptionMessageItem>();
            lock (_subscriptions)
            {
                foreach (var link in selfLink)
                {
                    if (_subscriptions.Remove(Key(new DocumentUpdatedSubscriptionMessageItem(link)), out var item))
                        removed.Add(item);
                }
            }
            if (removed.Count > 0 && Status == VelnelorPushConnectionStatus.Connected)
                _connection.UnsubscribeFromUpdatesFor(removed, AccessToken);
        }

        /// <summary>
        /// Connecting again to the link already connected does nothing, so the offline refresh that
        /// follows a reconnect does not connect twice. A failure is logged; the next Reconnect
        /// tries again.
        /// </summary>
        public void Connect(Uri userPushLink, Uri userOfflineLink, string userGetPartialSelfLink)
        {
            lock (_connectLock)
            {
                var alreadyConnected = Status == VelnelorPushConnectionStatus.Connected && userPushLink == _pushLink;
                if (_partialSelfLink != null && _partialSelfLink != userGetPartialSelfLink)
                {
                    // Another user signed in: the previous user's subscriptions are not theirs.
                    lock (_subscriptions)
                    {
                        _subscriptions.Clear();
                    }
                }
                _pushLink = userPushLink;
                _offlineLink = userOfflineLink;
                _partialSelfLink = userGetPartialSelfLink;
                if (alreadyConnected)
                    return;

                var accessToken = AccessToken;
                if (accessToken == null)
                {
                    _log.LogInformation("Not connecting push to {0}: no stored credentials", userPushLink);
                    return;
                }

                try
                {
                    _connection.Connect(userPushLink, accessToken, OnReceive, OnDisconnected, OnError, OnTokenExpired, OnStatus)
                        .GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Push connection to {0} failed", userPushLink);
                }
            }
        }

        /// <summary>
        /// Drops the connection and, in the background, has the processor refresh the offline
        /// documents, whose handler connects again. A connection that was already lost waits a
        /// jittered delay first, so clients do not all return at once. Nothing happens before the
        /// first Connect, when signed out, or while a reconnect is under way.
        /// </summary>
        public void Reconnect(Exception exception)
        {
            if (_pushLink == null || !_credentialsManager.IsAuthenticated())
                return;
            if (Interlocked.Exchange(ref _reconnecting, 1) == 1)
                return;

            Task.Run(() =>
            {
                try
                {
                    _log.LogInformation("Reconnecting push, hasError {0}", exception != null);
                    var wasConnected = Status == VelnelorPushConnectionStatus.Connected;
                    _connection.Dispose();
                    if (!wasConnected)
                        _jitteredDelay.InvokeDelayFor(JitterDelayTypes.Reconnect);
                    _notificationProcessor.ProcessPushReconnect(_offlineLink, _partialSelfLink, exception);
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Push reconnect failed");
                }
                finally
                {
                    Interlocked.Exchange(ref _reconnecting, 0);
                }
            });
        }

        /// <summary>
        /// Keeps the links and subscriptions, so a later Reconnect restores the same push.
        /// </summary>
        public void Disconnect()
        {
            _log.LogDebug("Disconnecting push");
            _connection.Dispose();
        }

        private void Subscribe(PushSubscriptionMessageItem item)
        {
            bool added;
            lock (_subscriptions)
            {
                added = _subscriptions.TryAdd(Key(item), item);
            }
            // One not connected yet is sent with the others on connect.
            if (added && Status == VelnelorPushConnectionStatus.Connected)
                _connection.SubscribeToUpdatesFor(new[] { item }, AccessToken);
        }

        private List<PushSubscriptionMessageItem> CurrentSubscriptions()
        {
            lock (_subscriptions)
            {
                return _subscriptions.Values.ToList();
            }
        }

        private void OnStatus(VelnelorPushConnectionStatus status)
        {
            _log.LogDebug("Push connection status {0}", status);
            if (status != VelnelorPushConnectionStatus.Connected)
                return;

            var subscriptions = CurrentSubscriptions();
            if (subscriptions.Count == 0)
                return;
            var accessToken = AccessToken;
            if (SendAllPushSubscriptionsTogetherOnConnect)
            {
                _connection.SubscribeToUpdatesFor(subscriptions, accessToken);
                return;
            }
            foreach (var subscription in subscriptions)
                _connection.SubscribeToUpdatesFor(new[] { subscription }, accessToken);
        }

        private void OnReceive(string message)
        {
            try
            {
                _notificationProcessor.Process(message, CurrentSubscriptions(), _partialSelfLink);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to process push message {0}", message);
            }
        }

        private void OnDisconnected()
        {
            _log.LogInformation("Push connection closed");
        }

        private void OnError(Exception exception)
        {
            _log.LogWarning(exception, "Push connection lost");
            Reconnect(exception);
        }

        private string OnTokenExpired()
        {
            _credentialsManager.RefreshCredentials();
            return AccessToken;
        }

        private static string Key(PushSubscriptionMessageItem item)
        {
            return item.subscriptionType + " " + item.subscriptionId.AbsoluteUri;
        }
    }
}
