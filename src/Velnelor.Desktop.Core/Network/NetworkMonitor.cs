/*
 * Tracks whether the service is reachable as Available, PartiallyAvailable or Unavailable and
 * announces changes on the message hub. CheckNetworkAndRaiseEventIfNeeded pings through
 * IVelnelorPinger and changes the status only when the result differs from the current status. On
 * such a change it publishes NetworkAvailableEvent or NetworkUnAvailableEvent. Reconnect jitter
 * events from the hub toggle IsReconnecting, and the status and the reconnect flag each sit behind
 * their own lock.
 */
using Velnelor.Desktop.Common.Communication.Network;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Network;

public class NetworkMonitor : NetworkMonitorBase, INetworkMonitor
{
    private readonly object _lockStatus = new();
    private readonly object _lockJitter = new();
    private readonly IMessageHub _messengerHub;
    private readonly IVelnelorPinger _pinger;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<NetworkMonitor>();
    private NetworkStatus _status = NetworkStatus.Available;
    private bool _isReconnecting;

    public NetworkMonitor(IMessageHub messengerHub, IVelnelorPinger pinger)
    {
        _messengerHub = messengerHub;
        _pinger = pinger;
        // Subscribing in the constructor means IsReconnecting follows jitter events from the
        // moment the monitor exists.
        _messengerHub.Subscribe<JitterStartedEvent>(OnJitterStarted);
        _messengerHub.Subscribe<JitterEndedEvent>(OnJitterEnded);
    }

    public NetworkStatus Status
    {
        get
        {
            lock (_lockStatus)
            {
                return _status;
            }
        }
        protected set
        {
            lock (_lockStatus)
            {
                _status = value;
            }
        }
    }

    public virtual void CheckNetworkAndRaiseEventIfNeeded()
    {
        var isVelnelorAccessible = _pinger.IsVelnelorAccessible();
        var oldStatus = Status;

        // This calls the base update directly, because the override would set PartiallyAvailable
        // instead of Available for a true argument.
        if (isVelnelorAccessible && oldStatus != NetworkStatus.Available)
        {
            Status = NetworkStatus.Available;
            base.UpdateNetworkState(true);
            _messengerHub.PublishAsync(new NetworkAvailableEvent(this, DateTime.UtcNow));
        }
        else if (!isVelnelorAccessible && oldStatus != NetworkStatus.Unavailable)
        {
            // This goes through the override, which sets Unavailable, informs the base class and
            // publishes the unavailable event.
            UpdateNetworkState(false);
        }
    }

    public bool IsReconnecting
    {
        get
        {
            lock (_lockJitter)
            {
                return _isReconnecting;
            }
        }
        protected set
        {
            lock (_lockJitter)
            {
                _isReconnecting = value;
            }
        }
    }

    public virtual void SetDisconnectedStatusFromApi()
    {
        _log.LogDebug("Changing the connectivity status to disconnected from Api");
        // Only the status changes here; no event is published and the base network state is left
        // as it was.
        Status = NetworkStatus.PartiallyAvailable;
    }

    protected override void UpdateNetworkState(bool available)
    {
        // A true argument reaching the override records only a partial connection; a full
        // Available status comes from the ping check above.
        if (available)
        {
            _log.LogDebug("Changing the connectivity status to partial connection");
            Status = NetworkStatus.PartiallyAvailable;
        }
        else
        {
            Status = NetworkStatus.Unavailable;
            base.UpdateNetworkState(false);
            _messengerHub.PublishAsync(new NetworkUnAvailableEvent(this, DateTime.UtcNow));
        }
    }

    private void OnJitterStarted(JitterStartedEvent obj)
    {
        // Only reconnect jitter affects the flag; other delay types are ignored.
        if (obj.JitterType == Jitter.JitterDelayTypes.Reconnect)
        {
            IsReconnecting = true;
        }
    }

    private void OnJitterEnded(JitterEndedEvent obj)
    {
        if (obj.JitterTypes == Jitter.JitterDelayTypes.Reconnect)
        {
            IsReconnecting = false;
        }
    }
}
