/*
 * Disposable push connection: Connect takes the push link, an access token, and callbacks for
 * received messages, disconnects, errors, expired tokens and status changes.
 */
using Velnelor.Desktop.Core.Push.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Push
{
    public interface IVelnelorPushConnection : IDisposable
    {
        VelnelorPushConnectionStatus Status { get; }
        /// <summary>
        /// tokenExpiredAction is a Func returning string, the only callback that hands a value back
        /// to the connection.
        /// </summary>
        Task Connect(Uri pushLink, string accessToken, Action<string> receiveAction, Action disconnectAction,
           Action<Exception> errorAction, Func<string> tokenExpiredAction, Action<VelnelorPushConnectionStatus> connectAction);
        void SubscribeToUpdatesFor(IEnumerable<PushSubscriptionMessageItem> objects, string accessToken);
        /// <summary>
        /// Counterpart of SubscribeToUpdatesFor; the facade calls it from UnSubscribeDocumentUpdateFor.
        /// </summary>
        void UnsubscribeFromUpdatesFor(IEnumerable<PushSubscriptionMessageItem> objects, string accessToken);
    }
}
