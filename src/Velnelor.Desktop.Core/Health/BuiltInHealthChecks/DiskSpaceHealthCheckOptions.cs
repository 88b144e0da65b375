namespace Velnelor.Desktop.Core.Health.BuiltInHealthChecks;

/// <summary>
/// Configuration options for DiskSpaceHealthCheck.
/// </summary>
public class DiskSpaceHealthCheckOptions
{
    /// <summary>
    /// Gets or sets the paths to monitor for disk space.
    /// </summary>
    /// <remarks>
    /// If empty, uses default paths (application directory, temp, user profile).
    /// </remarks>
    public string[] PathsToCheck { get; set; }

    /// <summary>
    /// Gets or sets the warning threshold for free space percentage.
    /// </summary>
    /// <remarks>
    /// Default is 15% free space triggers a warning.
    /// </remarks>
    public double WarningFreeSpacePercentage { get; set; } = 15.0;

    /// <summary>
    /// Gets or sets the critical threshold for free space percentage.
    /// </summary>
    /// <remarks>
    /// Default is 5% free space triggers critical alert.
    /// </remarks>
    public double CriticalFreeSpacePercentage { get; set; } = 5.0;

    /// <summary>
    /// Gets or sets the minimum absolute free space required in GB.
    /// </summary>
    /// <remarks>
    /// Default is 1GB minimum free space.
    /// </remarks>
    public double MinimumFreeSpaceGB { get; set; } = 1.0;
}
