/*
 * Handles macOS user-notification callbacks: every notification is allowed to display, and an
 * activated notification's UserInfo is checked for a "DocumentWebLink" entry that is opened as a
 * URI. Exceptions during activation are logged, not rethrown.
 */
using System;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Common.Logging;
using Foundation;
using log4net;

namespace Velnelor.Desktop.MacUI
{
    public class NotificationCenterDelegate : NSUserNotificationCenterDelegate
    {
        private ILog _logger;

        public NotificationCenterDelegate()
        {
            _logger = VelnelorDesktopLogger.GetALog<NotificationCenterDelegate>();
        }

        public override void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
            try
            {
                _logger.Debug("Activated Notification");

                // A notification without UserInfo carries no link, so only a warning with its
                // title is logged.
                if (notification.UserInfo == null)
                {
                    _logger.WarnFormat("Notification was clicked but we don't handle it. {0}", notification.Title);
                    return;
                }

                _logger.Debug("Activating notification for:" + notification.UserInfo.ToString());
                OpenLinkToDocumentIfPresent(notification.UserInfo);
            }
            catch (Exception e)
            {
                DesktopContainer.ResolveInstance<IVelnelorDesktopLogger>().GetLog<NotificationCenterDelegate>();
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returning true asks the center to show notifications even while the app is frontmost.
        /// </summary>
        public override bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
            return true;
        }

        private void OpenLinkToDocumentIfPresent(NSDictionary notificationData)
        {
            // An absent key means activation does nothing further.
            if (notificationData.ContainsKey(new NSString("DocumentWebLink")))
            {
                _logger.Debug("Opening document in the browser");
                // A value that isn't an NSString or a valid absolute URI throws here, and
                // DidActivateNotification's catch logs it.
                new OpenUriAction(new Uri((notificationData["DocumentWebLink"] as NSString).ToString())).Execute();
            }
        }
    }
}
