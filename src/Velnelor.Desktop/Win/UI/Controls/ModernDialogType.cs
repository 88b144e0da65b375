namespace Velnelor.Desktop.Win.UI.Controls;
/// <summary>
/// Specifies style of the dialog.
/// </summary>
public enum ModernDialogType
{
    Information,
    Warning,
    Error,
    Success,
    Question,
    Custom
}
/// <summary>
/// Result returned from dialog.
/// </summary>
public enum ModernDialogResult
{
    /// <summary>
    /// None is zero, so an unset result differs from both button choices.
    /// </summary>
    None,
    Primary,
    Secondary
}
