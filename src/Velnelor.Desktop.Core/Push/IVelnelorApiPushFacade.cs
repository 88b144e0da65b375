/*
 * Push facade over document and user subscriptions: Connect takes the user's push and offline
 * links plus a partial self link, Reconnect receives an exception, and Status reports the
 * connection state.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Core.Push.Models;

namespace Velnelor.Desktop.Core.Push
{
    public interface IVelnelorApiPushFacade
    {
        VelnelorPushConnectionStatus Status { get; }
        bool SendAllPushSubscriptionsTogetherOnConnect { get; set; }
        void SubscribeDocumentUpdateFor(Uri selfLink);
        void SubscribeUserUpdateFor(Uri selfLink);
        /// <summary>
        /// Takes a batch of links, unlike the two single-link subscribe calls.
        /// </summary>
        void UnSubscribeDocumentUpdateFor(IEnumerable<Uri> selfLink);
        void Reconnect(Exception exception);
        void Disconnect();
        void Connect(Uri userPushLink, Uri userOfflineLink, string userGetPartialSelfLink);
    }
}
