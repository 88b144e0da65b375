using System.Windows.Forms;
using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Win.UI.OSSpecific
{
    /// <summary>
    /// Maps Core's notification types to the tray balloon icons.
    /// </summary>
    public static class Mappers
    {
        public static ToolTipIcon Map(NotificationType notificationType)
        {
            return notificationType switch
            {
                NotificationType.Warning => ToolTipIcon.Warning,
                NotificationType.Error => ToolTipIcon.Error,
                // General and Information both show the information icon.
                _ => ToolTipIcon.Info
            };
        }
    }
}
