namespace Velnelor.Desktop.Win.UI.Theming;
/// <summary>
/// Enumeration of available themes
/// </summary>
public enum AppTheme
{
    Light,
    Dark,
    /// <summary>
    /// System follows the OS setting instead of fixing light or dark.
    /// </summary>
    System
}
/// <summary>
/// Enumeration of backdrop types (Windows 11 only)
/// </summary>
public enum BackdropType
{
    None,
    Mica,
    Acrylic,
    Tabbed
}
