using System;

namespace Velnelor.Desktop.Win.UI.Theming;

/// <summary>
/// Raised by IThemeService.ThemeChanged with the theme before and after the change.
/// </summary>
public class ThemeChangedEventArgs : EventArgs
{
    public ThemeChangedEventArgs(AppTheme oldTheme, AppTheme newTheme)
    {
        OldTheme = oldTheme;
        NewTheme = newTheme;
    }

    public AppTheme OldTheme { get; }
    public AppTheme NewTheme { get; }
}
