/*
 * Keeps a menu bar status item in step with the connection state and the context menu, and posts
 * user notifications. The IconState setter and RefreshContextMenuItems only record state and call
 * UpdateStatusItem. UpdateStatusItem applies the title and menu on the main thread, and does
 * nothing until Show has created the status item. State set before Show is therefore applied when
 * Show runs. Traffic animation saves the current state, and stopping it restores that state.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Microsoft.Extensions.Logging;
using UserNotifications;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// A status item in the menu bar whose title shows the connection state (there are no icon images)
/// and whose menu holds the context-menu items; notifications go to the user notification centre.
/// A notification click only brings the app forward: its click action is not run.
/// </summary>
public class NotificationView : INotificationView
{
    private const string StatusTitle = "Velnelor";

    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<NotificationView>();
    private NSStatusItem _statusItem;
    private NSMenu _menu = new NSMenu();
    private IconState _iconState;
    /// <summary>
    /// The state shown before traffic started, which StopNetworkTrafficAnimation restores.
    /// </summary>
    private IconState _lastIconState;

    public IconState IconState
    {
        get => _iconState;
        private set
        {
            _iconState = value;
            _log.LogDebug("Setting {0}", value);
            UpdateStatusItem();
        }
    }

    public void StartNetworkTrafficAnimation()
    {
        // Returning here keeps a second Start from saving DownloadUploadTraffic as the state to
        // restore.
        if (IconState == IconState.DownloadUploadTraffic)
        {
            return;
        }
        // Stop puts this state back.
        _lastIconState = IconState;
        IconState = IconState.DownloadUploadTraffic;
    }

    public void StopNetworkTrafficAnimation()
    {
        // This only restores while traffic is showing. For example, Start, then
        // DisplayStatusIconConnected, then Stop leaves Connected in place.
        if (IconState == IconState.DownloadUploadTraffic)
        {
            IconState = _lastIconState;
        }
    }

    public void DisplayStatusIconConnected()
    {
        IconState = IconState.Connected;
    }

    public void DisplayStatusIconForDisconnected()
    {
        IconState = IconState.Disconnected;
    }

    /// <summary>
    /// Rebuilds the menu; items whose Visible is false are left out.
    /// </summary>
    public void RefreshContextMenuItems(List<ContextMenuItem> menuItems)
    {
        // With AutoEnablesItems false, each item keeps the Enabled value set here and AppKit does
        // not change it.
        var menu = new NSMenu { AutoEnablesItems = false };
        foreach (var item in menuItems)
        {
            if (!item.Visible)
            {
                continue;
            }
            if (item is ContextMenuItem.ContextMenuItemSeperator)
            {
                menu.AddItem(NSMenuItem.SeparatorItem);
                continue;
            }
            var menuItem = new NSMenuItem(item.Caption) { Enabled = item.Enabled };
            menuItem.Activated += item.Click;
            menu.AddItem(menuItem);
        }
        // The menu is stored even before Show, so UpdateStatusItem attaches it once the status
        // item exists.
        _menu = menu;
        UpdateStatusItem();
    }

    public void DisplayNotification(string title, string message, ClickAction actionOnClick, NotificationType notificationType = NotificationType.General)
    {
        _log.LogInformation(title + ":" + message);
        var content = new UNMutableNotificationContent { Title = title, Body = message };
        // A new GUID for each request keeps every notification separate. A null trigger delivers
        // the notification at once.
        var request = UNNotificationRequest.FromIdentifier(Guid.NewGuid().ToString(), content, null);
        UNUserNotificationCenter.Current.AddNotificationRequest(request, error =>
        {
            if (error != null)
            {
                // Failures are only logged, and the caller is not told.
                _log.LogError("Notification failed: {Error}", error.LocalizedDescription);
            }
        });
    }

    public void Show()
    {
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            // ??= stops a second Show from creating another status item.
            _statusItem ??= NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Variable);
        });
        UpdateStatusItem();
    }

    public void Dispose()
    {
        // Clearing the field makes a second Dispose do nothing, and later updates are skipped
        // until Show runs again.
        if (_statusItem != null)
        {
            NSStatusBar.SystemStatusBar.RemoveStatusItem(_statusItem);
            _statusItem = null;
        }
    }

    private void UpdateStatusItem()
    {
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            if (_statusItem == null)
            {
                return;
            }
            // Disconnected adds "(offline)", traffic adds an up-down arrow, and every other state
            // shows the plain name.
            _statusItem.Button.Title = _iconState switch
            {
                IconState.Disconnected => StatusTitle + " (offline)",
                IconState.DownloadUploadTraffic => StatusTitle + " \u21C5",
                _ => StatusTitle
            };
            _statusItem.Menu = _menu;
        });
    }
}
