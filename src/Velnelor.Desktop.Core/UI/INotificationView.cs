/*
 * Disposable notification area view: it exposes its IconState, toggles the traffic animation and
 * the connection icons, refreshes context menu items, and shows itself.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Core.UI
{
    public interface INotificationView : IDisposable
    {
        IconState IconState { get; }       
        void StartNetworkTrafficAnimation();
        void StopNetworkTrafficAnimation();
        void DisplayStatusIconConnected();
        void DisplayStatusIconForDisconnected();
        void RefreshContextMenuItems(List<ContextMenuItem> menuItems);
       
        /// <summary>
        /// Omitting notificationType yields General; the supplied ClickAction is attached to the
        /// notification.
        /// </summary>
        void DisplayNotification(string title, string message,
            ClickAction actionOnClick, NotificationType notificationType = NotificationType.General);
        void Show();
    }
}
