namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Interface for OS-specific services
/// </summary>
public interface IWindowsStartUp
{
    /// <summary>
    /// Initializes OS-specific services
    /// </summary>
    void StartSession (string [] args);
}
