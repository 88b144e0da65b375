/*
 * Four kinds, General 0 through Error 3; General is also INotificationView's default.
 */
namespace Velnelor.Desktop.Core.UI
{
    public enum NotificationType
    {
        General,
        Information,
        Warning,
        Error
    }
}
