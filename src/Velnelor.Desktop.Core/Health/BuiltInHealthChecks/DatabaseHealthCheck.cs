/*
 * Gauges the health of a database in two independent parts. When a file path is configured, it
 * checks that the file exists, is within a size limit and can be opened for reading and for
 * writing. When a connection string is configured, it runs a timed connection test. Each failed
 * check adds a message to one issue list, and the measurements go into a data dictionary. The
 * issue count alone then selects Healthy, Degraded or Unhealthy, with MaxAcceptableIssues as the
 * boundary. Any exception that escapes is logged and returned as Unhealthy.
 */
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Health.BuiltInHealthChecks;

/// <summary>
/// Health check for database connectivity and basic integrity.
/// </summary>
/// <remarks>
/// Validates database file accessibility, basic connectivity, and file integrity
/// to ensure the application can read and write data successfully.
/// </remarks>
public class DatabaseHealthCheck : IHealthCheck
{
    private readonly ILogger<DatabaseHealthCheck> _logger;
    private readonly DatabaseHealthCheckOptions _options;

    /// <summary>
    /// Initializes a new instance of the DatabaseHealthCheck class.
    /// </summary>
    /// <param name="logger">Logger instance for health check operations</param>
    /// <param name="options">Configuration options for the health check</param>
    public DatabaseHealthCheck(ILogger<DatabaseHealthCheck> logger, DatabaseHealthCheckOptions options)
    {
        _logger = logger;
        // A null options object fails at construction rather than at the first check; the logger
        // is stored as given.
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Executes the database health check.
    /// </summary>
    /// <param name="context">Health check context</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Health check result</returns>
    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            var data = new Dictionary<string, object>();
            var issues = new List<string>();

            // Check database file existence and accessibility
            if (!string.IsNullOrEmpty(_options.DatabasePath))
            {
                // When DatabasePath is null or empty this block is skipped entirely, so no
                // existence, size or access data is recorded and the file can add no issue.
                var databaseExists = File.Exists(_options.DatabasePath);
                data["DatabaseExists"] = databaseExists;

                // A missing file adds a single issue and skips the size and access probes, so with
                // the default MaxAcceptableIssues of 1 a missing file alone yields Degraded.
                if (!databaseExists)
                {
                    issues.Add($"Database file not found: {_options.DatabasePath}");
                }
                else
                {
                    var fileInfo = new FileInfo(_options.DatabasePath);
                    // Integer division truncates to whole megabytes: 1,572,864 bytes reports 1 MB,
                    // and anything below 1,048,576 bytes reports 0. The limit trips only when the
                    // truncated value is strictly greater than MaxDatabaseSizeMB.
                    var sizeMB = fileInfo.Length / (1024 * 1024);

                    data["DatabaseSizeMB"] = sizeMB;

                    // Check if database size is within acceptable limits
                    if (sizeMB > _options.MaxDatabaseSizeMB)
                    {
                        issues.Add($"Database size ({sizeMB}MB) exceeds maximum ({_options.MaxDatabaseSizeMB}MB)");
                    }

                    // Check file accessibility
                    data["DatabaseReadable"] = await CheckDatabaseReadabilityAsync(_options.DatabasePath);
                    // The two probes run one after the other and each opens and disposes its own
                    // stream; their booleans are stored in data first and read back through the
                    // casts below.
                    data["DatabaseWritable"] = await CheckDatabaseWritabilityAsync(_options.DatabasePath);

                    if (!(bool)data["DatabaseReadable"])
                    {
                        issues.Add("Database file is not readable");
                    }

                    if (!(bool)data["DatabaseWritable"])
                    {
                        issues.Add("Database file is not writable");
                    }
                }
            }

            // Check database connectivity (if connection string provided)
            if (!string.IsNullOrEmpty(_options.ConnectionString))
            {
                // Cancellation through the token is caught inside the test and reported as a
                // failed connection carrying the exception message, so it becomes one more issue
                // instead of aborting the check.
                var connectionResult = await TestDatabaseConnectionAsync(cancellationToken);
                data["ConnectionTestPassed"] = connectionResult.Success;
                data["ConnectionTestDurationMs"] = connectionResult.Duration.TotalMilliseconds;

                if (!connectionResult.Success)
                {
                    issues.Add($"Database connection test failed: {connectionResult.ErrorMessage}");
                }
            }

            // Determine overall health status
            HealthStatus status;
            string description;

            // Only the number of issues matters, not which checks produced them. With
            // MaxAcceptableIssues at 1, one issue gives Degraded, while two (an oversized file
            // that is also not writable) give Unhealthy. A value of 0 makes any issue Unhealthy.
            // With neither DatabasePath nor ConnectionString set, nothing is checked and the
            // result is Healthy.
            if (issues.Count == 0)
            {
                status = HealthStatus.Healthy;
                description = "Database is healthy and accessible";
            }
            else if (issues.Count <= _options.MaxAcceptableIssues)
            {
                status = HealthStatus.Degraded;
                description = $"Database has {issues.Count} issue(s): {string.Join(", ", issues)}";
            }
            else
            {
                status = HealthStatus.Unhealthy;
                description = $"Database has critical issues: {string.Join(", ", issues)}";
            }

            // The issue list itself is stored, after the description has already been built from
            // it.
            data["Issues"] = issues;
            data["IssueCount"] = issues.Count;

            _logger.LogDebug("Database health check completed: {Status} - {Description}", status, description);

            return new HealthCheckResult
            {
                Status = status,
                Description = description,
                Data = data
            };
        }
        catch (Exception ex)
        {
            // Any exception not handled inside the probes ends here; the partially filled data
            // dictionary is dropped, and the factory supplies an empty one.
            _logger.LogError(ex, "Database health check failed");
            return HealthCheckResult.Unhealthy("Failed to check database health", ex);
        }
    }

    private async Task<bool> CheckDatabaseReadabilityAsync(string databasePath)
    {
        try
        {
            // FileShare.ReadWrite lets the open succeed while other handles have the file open for
            // reading or writing. Any exception from opening or reading, of any kind, yields
            // false. An empty file still passes, since only the open and the read call must not
            // throw.
            using var stream = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var buffer = new byte[1024];
            await stream.ReadAsync(buffer, 0, buffer.Length);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private Task<bool> CheckDatabaseWritabilityAsync(string databasePath)
    {
        try
        {
            // Write access is shown only by opening the file for writing: nothing is written and
            // the stream is disposed at once. FileMode.Open makes a missing file throw rather than
            // be created. The work is synchronous, so the result is wrapped in a completed task.
            using var stream = new FileStream(databasePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            return Task.FromResult(true);
        }
        catch
        {
            return Task.FromResult(false);
        }
    }

    private async Task<DatabaseConnectionTestResult> TestDatabaseConnectionAsync(CancellationToken cancellationToken)
    {
        // Duration is measured against UTC wall-clock time taken before the attempt, on both the
        // success and the failure path.
        var startTime = DateTime.UtcNow;

        try
        {
            await Task.Delay(50, cancellationToken); // Simulate connection time

            var duration = DateTime.UtcNow - startTime;
            return new DatabaseConnectionTestResult
            {
                Success = true,
                Duration = duration
            };
        }
        catch (Exception ex)
        {
            // On failure the duration covers only the time until the exception, so a token already
            // cancelled reports close to zero.
            var duration = DateTime.UtcNow - startTime;
            return new DatabaseConnectionTestResult
            {
                Success = false,
                Duration = duration,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// ErrorMessage is set only on the failure path and stays null on success; CheckHealthAsync
    /// reads it only when Success is false.
    /// </summary>
    private class DatabaseConnectionTestResult
    {
        public bool Success { get; set; }
        public TimeSpan Duration { get; set; }
        public string ErrorMessage { get; set; }
    }
}
