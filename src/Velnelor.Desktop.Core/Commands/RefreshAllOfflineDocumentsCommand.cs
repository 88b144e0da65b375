/*
 * Command holding an offline list Uri and a flag about sending all push subscriptions together on
 * connect; both properties are get-only, so values are fixed once constructed.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class RefreshAllOfflineDocumentsCommand : Command
{
    public RefreshAllOfflineDocumentsCommand(Uri offlineLink, Boolean sendAllPushSubscriptionsTogetherOnConnect)
    {
        // The offlineLink parameter is stored as OfflineListUri.
        OfflineListUri = offlineLink;
        SendAllPushSubscriptionsTogetherOnConnect = sendAllPushSubscriptionsTogetherOnConnect;
    }

    public Uri OfflineListUri { get; }
    public Boolean SendAllPushSubscriptionsTogetherOnConnect { get; }
}
