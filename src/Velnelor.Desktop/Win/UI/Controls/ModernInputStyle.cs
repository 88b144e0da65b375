namespace Velnelor.Desktop.Win.UI.Controls;
/// <summary>
/// Specifies the style of input field.
/// </summary>
public enum ModernInputStyle
{
    /// <summary>
    /// Outlined is zero, so an unset style field defaults to it.
    /// </summary>
    Outlined,
    Filled,
    Standard
}
