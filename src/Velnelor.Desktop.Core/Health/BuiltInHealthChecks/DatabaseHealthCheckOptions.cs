namespace Velnelor.Desktop.Core.Health.BuiltInHealthChecks;

/// <summary>
/// Configuration options for the DatabaseHealthCheck.
/// </summary>
public class DatabaseHealthCheckOptions
{
    /// <summary>
    /// Gets or sets the path to the database file.
    /// </summary>
    public string DatabasePath { get; set; }

    /// <summary>
    /// Gets or sets the database connection string (for network databases).
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the maximum allowed database size in MB.
    /// </summary>
    /// <remarks>
    /// Defaults to 1024 MB (1 GB).
    /// </remarks>
    public long MaxDatabaseSizeMB { get; set; } = 1024;

    /// <summary>
    /// Gets or sets the maximum number of acceptable issues before marking as unhealthy.
    /// </summary>
    /// <remarks>
    /// Defaults to 1.
    /// </remarks>
    public int MaxAcceptableIssues { get; set; } = 1;

    /// <summary>
    /// Gets or sets the timeout for database operations.
    /// </summary>
    /// <remarks>
    /// Defaults to 30 seconds.
    /// </remarks>
    public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromSeconds(30);
}
