namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Event arguments for configuration hot reload events.
/// </summary>
public class ConfigurationHotReloadEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the timestamp when the reload occurred.
    /// </summary>
    public DateTime ReloadedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the number of configuration keys that changed.
    /// </summary>
    public int ChangedKeysCount { get; set; }

    /// <summary>
    /// Gets or sets the duration of the reload operation.
    /// </summary>
    public TimeSpan ReloadDuration { get; set; }

    /// <summary>
    /// Gets or sets the configuration keys that changed.
    /// </summary>
    public string[] ChangedKeys { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the source that triggered the reload.
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the reload was successful.
    /// </summary>
    public bool WasSuccessful { get; set; }
}

/// <summary>
/// Event arguments for configuration hot reload error events.
/// </summary>
public class ConfigurationHotReloadErrorEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the timestamp when the error occurred.
    /// </summary>
    public DateTime ErrorAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the source that attempted the reload.
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the exception that caused the error.
    /// </summary>
    public Exception Exception { get; set; } = new Exception();

    /// <summary>
    /// Gets or sets the number of retry attempts made.
    /// </summary>
    public int RetryCount { get; set; }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;
}
