/*
 * The four notification kinds, from information through to error.
 */
namespace Velnelor.Desktop.Win.UI.Controls;
public enum ModernNotificationType
{
    Information,
    Success,
    Warning,
    Error
}
