/*
 * Keeps the tray status icon in step with connectivity and API saturation. The constructor
 * subscribes five handlers, and each one calls a single presenter method. Only the
 * application-start handler reads the network monitor, to choose the first icon. After that, the
 * network-available, network-unavailable and saturation events switch the icon, so the icon shown
 * is whichever matching event arrived last.
 */
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI.Presenters;


namespace Velnelor.Desktop.Core.EventSubscribers;

/// <summary>
///     Subscribes to certain messages so that it can each give a meaningful status icon if something goes wrong.
/// </summary>
public class StatusEventSubscriber : IStatusEventSubscriber
{
    private readonly IMessageHub _hub;
    private readonly INetworkMonitor _networkMonitor;
    private readonly IStatusIconPresenter _statusIconPresenter;

    public StatusEventSubscriber(IMessageHub hub, IStatusIconPresenter statusIconPresenter,
        INetworkMonitor networkMonitor)
    {
        _hub = hub;
        _statusIconPresenter = statusIconPresenter;
        _networkMonitor = networkMonitor;
        _hub.Subscribe<ApiSaturationEvent>(OnApiSaturation);
        _hub.Subscribe<ApiSaturationResetTimeOverEvent>(OnApiSaturationReset);
        _hub.Subscribe<NetworkUnAvailableEvent>(OnNetworkUnAvailable);
        _hub.Subscribe<NetworkAvailableEvent>(OnNetworkAvailable);
        _hub.Subscribe<ApplicationStartedEvent>(OnApplicationStart);
    }

    /// <summary>
    /// NotificationEventSubscriber also receives this event, so saturation both changes the icon
    /// and raises a toast.
    /// </summary>
    private void OnApiSaturation(ApiSaturationEvent obj)
    {
        _statusIconPresenter.ShowSaturatedStatus();
    }


    private void OnApiSaturationReset(ApiSaturationResetTimeOverEvent obj)
    {
        _statusIconPresenter.ShowSaturatedResetStatus();
    }


    private void OnNetworkUnAvailable(NetworkUnAvailableEvent obj)
    {
        _statusIconPresenter.ShowDisconnectedStatus();
    }


    private void OnNetworkAvailable(NetworkAvailableEvent obj)
    {
        _statusIconPresenter.ShowStatusIconConnected();
    }

    /// <summary>
    /// Sets the first icon from the network monitor's current state, because no network event may
    /// arrive until connectivity changes.
    /// </summary>
    private void OnApplicationStart(ApplicationStartedEvent evt)
    {
        if (_networkMonitor.IsNetworkAvailable)
            _statusIconPresenter.ShowStatusIconConnected();
        else
            _statusIconPresenter.ShowDisconnectedStatus();
    }
}
