using System;
using System.Windows;

namespace Velnelor.Desktop.Win.UI.Controls;

/// <summary>
/// Toast window bound to ModernNotificationService.Instance.Notifications; it keeps itself in the
/// bottom right corner of the work area as its size follows the list.
/// </summary>
public partial class NotificationWindow : Window
{
    public NotificationWindow()
    {
        InitializeComponent();
        SizeChanged += (_, _) => PlaceInCorner();
    }

    private void PlaceInCorner()
    {
        var workArea = SystemParameters.WorkArea;
        Left = workArea.Right - ActualWidth - 16;
        Top = workArea.Bottom - ActualHeight - 16;
    }
}
