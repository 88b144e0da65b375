/*
 * Wraps a single SignalR hub connection for push updates: Connect tears down any earlier
 * connection, builds a new one, wires the Receive handler and the Closed callback, then starts it
 * and reports each status change through connectAction. Subscribe and unsubscribe requests reuse
 * that connection through Send, which drops the message when the hub is not connected.
 * _hubConnection is only read or swapped under _lock, so Status, Send and Dispose always see
 * either the current connection or none. _accessToken is shared with the token provider, so a
 * token passed to any public method is what the client gets on its next token request.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.Push.Models;

namespace Velnelor.Desktop.Core.Push
{
    /// <summary>
    /// One SignalR hub connection at a time. The access token goes through the client's
    /// AccessTokenProvider; subscriptions go to the hub methods Subscribe and Unsubscribe as one
    /// PushSubscriptionMessage JSON string, and the server calls Receive with one PushPublishMessage
    /// JSON string. Dispose drops the current hub connection; a later Connect builds a new one.
    /// </summary>
    public class VelnelorPushConnection : IVelnelorPushConnection
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<VelnelorPushConnection>();
        private readonly object _lock = new object();
        private HubConnection? _hubConnection;
        /// <summary>
        /// Volatile because it is written by the public methods and read by the token provider
        /// lambda on whatever thread the SignalR client uses.
        /// </summary>
        private volatile string _accessToken;

        public VelnelorPushConnectionStatus Status
        {
            get
            {
                lock (_lock)
                {
                    // No connection, before the first Connect or after Dispose, reads as
                    // Disconnected.
                    return _hubConnection?.State.ToVelnelorPushState() ?? VelnelorPushConnectionStatus.Disconnected;
                }
            }
        }

        public async Task Connect(Uri pushLink, string accessToken, Action<string> receiveAction, Action disconnectAction,
            Action<Exception> errorAction, Func<string> tokenExpiredAction, Action<VelnelorPushConnectionStatus> connectAction)
        {
            // Disposing first keeps one live connection; the old connection's Closed handler then
            // finds it is no longer current and stays silent.
            Dispose();
            _accessToken = accessToken;
            var hubConnection = new HubConnectionBuilder()
                .WithUrl(pushLink, options => options.AccessTokenProvider = () => Task.FromResult<string?>(_accessToken))
                .Build();
            hubConnection.On<string>("Receive", receiveAction);
            hubConnection.Closed += exception =>
            {
                // A connection that was replaced or disposed reports nothing.
                lock (_lock)
                {
                    // Dispose clears _hubConnection before disposing, so a close it causes fails
                    // this check and raises no callbacks.
                    if (!ReferenceEquals(hubConnection, _hubConnection))
                        return Task.CompletedTask;
                }
                connectAction(VelnelorPushConnectionStatus.Disconnected);
                if (exception == null)
                    disconnectAction();
                else
                    errorAction(exception);
                return Task.CompletedTask;
            };
            lock (_lock)
            {
                // Stored before StartAsync, so a Closed event during start is still treated as the
                // current connection.
                _hubConnection = hubConnection;
            }

            _log.LogDebug("Connecting push to {0}", pushLink);
            connectAction(VelnelorPushConnectionStatus.Connecting);
            try
            {
                await hubConnection.StartAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The hub refused the token at negotiation; start once more with a fresh one.
                _log.LogInformation("Push connection refused the access token, retrying with a new one");
                _accessToken = tokenExpiredAction();
                await hubConnection.StartAsync().ConfigureAwait(false);
            }
            // Reports the state after start, normally Connected, instead of assuming success.
            connectAction(hubConnection.State.ToVelnelorPushState());
        }

        public void SubscribeToUpdatesFor(IEnumerable<PushSubscriptionMessageItem> objects, string accessToken)
        {
            // Stored even when Send drops the message, so the newest token is used at the next
            // token request.
            _accessToken = accessToken;
            Send("Subscribe", new PushSubscriptionMessage(objects).ToJson());
        }

        public void UnsubscribeFromUpdatesFor(IEnumerable<PushSubscriptionMessageItem> objects, string accessToken)
        {
            _accessToken = accessToken;
            // Same shape as PushSubscriptionMessage, whose requestType is fixed to "subscribe".
            Send("Unsubscribe", new { requestType = "unsubscribe", objects }.ToJson());
        }

        public void Dispose()
        {
            HubConnection? hubConnection;
            lock (_lock)
            {
                // Swapped out under the lock but disposed outside it, so the Closed handler, which
                // takes the same lock, never waits on this call.
                hubConnection = _hubConnection;
                _hubConnection = null;
            }
            if (hubConnection == null)
                return;

            try
            {
                hubConnection.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // Disposal errors are logged and swallowed, so Connect can always call Dispose
                // first.
                _log.LogWarning(e, "Closing the push connection failed");
            }
        }

        private void Send(string hubMethod, string message)
        {
            HubConnection? hubConnection;
            lock (_lock)
            {
                hubConnection = _hubConnection;
            }
            // Covers null and every state other than Connected, such as Connecting; the message is
            // dropped, not queued.
            if (hubConnection?.State != HubConnectionState.Connected)
            {
                _log.LogDebug("Push not connected, {0} not sent: {1}", hubMethod, message);
                return;
            }

            try
            {
                _log.LogDebug("Push {0}: {1}", hubMethod, message);
                // Blocks until the hub accepts the message; a failure is logged and not passed to
                // the caller.
                hubConnection.SendAsync(hubMethod, message).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log.LogWarning(e, "Push {0} failed", hubMethod);
            }
        }
    }
}
