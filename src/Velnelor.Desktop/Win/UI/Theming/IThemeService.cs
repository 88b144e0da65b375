using System;

namespace Velnelor.Desktop.Win.UI.Theming;

/// <summary>
/// Interface for theme management service
/// </summary>
public interface IThemeService
{
    /// <summary>
    /// Gets the currently active theme
    /// </summary>
    AppTheme CurrentTheme { get; }

    /// <summary>
    /// Event raised when theme changes
    /// </summary>
    event EventHandler<ThemeChangedEventArgs>? ThemeChanged;

    /// <summary>
    /// Sets the application theme
    /// </summary>
    /// <param name="theme">The theme to apply</param>
    void SetTheme(AppTheme theme);

    /// <summary>
    /// Toggles between light and dark themes
    /// </summary>
    void ToggleTheme();

    /// <summary>
    /// Applies the current system theme to the application
    /// </summary>
    void ApplySystemTheme();

    /// <summary>
    /// Detects the current system theme
    /// </summary>
    /// <returns>The detected system theme</returns>
    AppTheme GetSystemTheme();

    /// <summary>
    /// Applies the specified backdrop type to the window
    /// </summary>
    /// <param name="window">Window to apply backdrop to</param>
    /// <param name="backdropType">Type of backdrop to apply</param>
    void ApplyBackdrop(System.Windows.Window window, BackdropType backdropType);
}
