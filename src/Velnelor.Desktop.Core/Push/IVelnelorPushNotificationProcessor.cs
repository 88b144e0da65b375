/*
 * Processes a raw push notification string against the current content subscriptions, and handles
 * reconnects with the offline link, the partial self link and the exception that triggered them.
 */
using Velnelor.Desktop.Core.Push.Models;
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.Push
{
    public interface IVelnelorPushNotificationProcessor
    {
        void Process(string pushNotification, IEnumerable<PushSubscriptionMessageItem> currentContentSubscriptions, string userGetPartialSelfLink);
        void ProcessPushReconnect(Uri userOfflineLink, string userGetPartialSelfLink, Exception exception);
    }
}
