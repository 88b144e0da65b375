namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Event arguments for a change of the current configuration environment.
/// </summary>
public class EnvironmentChangedEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the environment before the change.
    /// </summary>
    public string PreviousEnvironment { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment after the change.
    /// </summary>
    public string CurrentEnvironment { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets why the environment changed.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
}
