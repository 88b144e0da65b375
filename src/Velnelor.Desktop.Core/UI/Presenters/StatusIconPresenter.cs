/*
 * Drives the tray icon between connected, disconnected and traffic-animation states through the
 * notification view. A saturated flag makes a disconnected icon stick: while the flag is set,
 * requests to show the connected icon are ignored until ShowSaturatedResetStatus clears it.
 */
using System.Diagnostics.CodeAnalysis;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.UI.Traffic;

namespace Velnelor.Desktop.Core.UI.Presenters;

[ExcludeFromCodeCoverage]
public class StatusIconPresenter : IStatusIconPresenter
{
    private readonly INotificationView _notificationView;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<StatusIconPresenter>();
    /// <summary>
    /// Set by ShowSaturatedStatus and cleared only by ShowSaturatedResetStatus.
    /// </summary>
    private bool _disconnectedAsSaturated;

    public StatusIconPresenter(INotificationView notificationView)
    {
        _notificationView = notificationView;
    }

    public void ShowStatusIconConnected()
    {
        if (_disconnectedAsSaturated)
        {
            return;
        }

        _notificationView.DisplayStatusIconConnected();
    }

    public void ShowDisconnectedStatus()
    {
        _log.LogDebug("Showing discconnected status current: " + _notificationView.IconState);
        // Skipped when the icon is already Disconnected, so repeat calls do not stop the animation
        // and redraw the icon again.
        if (_notificationView.IconState != IconState.Disconnected)
        {
            _notificationView.StopNetworkTrafficAnimation();
            _notificationView.DisplayStatusIconForDisconnected();
        }
    }

    public void ShowIconForChangedTraffic(IEnumerable<DesktopDocumentForTraffic> newTrafficFiles)
    {
        _log.Trace("Showing traffic for items:" + newTrafficFiles.Count() + " currState:" +
                   _notificationView.IconState);
        if (newTrafficFiles.Any())
        {
            _log.Trace("traffic:" + string.Join(",", newTrafficFiles.Select(mi => mi.FileName).ToArray()));
            _log.Trace("Considering starting network traffic:" + _notificationView.IconState);
            // Animation starts only from the Connected state; a disconnected icon stays as it is
            // even when there is traffic.
            if (_notificationView.IconState == IconState.Connected)
            {
                _log.Trace("starting network traffic");
                _notificationView.StartNetworkTrafficAnimation();
            }
        }
        else if (_notificationView.IconState != IconState.Disconnected)
        {
            // With no traffic, the animation stops and the connected icon returns, unless the icon
            // shows Disconnected.
            _log.Trace("Clearing traffic");
            _notificationView.StopNetworkTrafficAnimation();
            _notificationView.DisplayStatusIconConnected();
        }
    }

    public void ShowSaturatedStatus()
    {
        _log.LogDebug("Showing saturated status current: " + _notificationView.IconState);
        // The flag is set before showing disconnected, so a later ShowStatusIconConnected cannot
        // undo it.
        _disconnectedAsSaturated = true;
        ShowDisconnectedStatus();
    }

    public void ShowSaturatedResetStatus()
    {
        _log.LogDebug("Showing reset saturated status current: " + _notificationView.IconState);
        _disconnectedAsSaturated = false;
        ShowStatusIconConnected();
    }
}
