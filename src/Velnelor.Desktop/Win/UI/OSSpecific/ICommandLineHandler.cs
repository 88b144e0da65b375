namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Interface for handling command line arguments (Windows-specific)
/// </summary>
public interface ICommandLineHandler
{
    /// <summary>
    /// Receives the raw argument array and reports the outcome as a bool.
    /// </summary>
    bool HandleCommandLine(string[] args);
}
