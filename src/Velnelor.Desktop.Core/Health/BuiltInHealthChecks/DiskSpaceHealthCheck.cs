/*
 * Measures free space on the drives behind a set of paths: the configured ones, or common
 * application and user folders when none are given. Each path is handled on its own. Missing
 * paths, unready drives and exceptions become issue messages without stopping the loop, and each
 * readable drive adds a rounded size record plus any threshold messages. The overall status is
 * then derived from the text of those messages: any message containing "Critical" gives Unhealthy,
 * otherwise any containing "Warning" gives Degraded. Failures outside the loop are logged and
 * returned as Unhealthy.
 */
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Health.BuiltInHealthChecks;

/// <summary>
/// Health check for disk space availability on the system drive and application directories.
/// </summary>
/// <remarks>
/// Monitors available disk space to ensure the application has sufficient space for operation.
/// </remarks>
public class DiskSpaceHealthCheck : IHealthCheck
{
    private readonly ILogger<DiskSpaceHealthCheck> _logger;
    private readonly DiskSpaceHealthCheckOptions _options;

    /// <summary>
    /// Initializes a new instance of the DiskSpaceHealthCheck class.
    /// </summary>
    /// <param name="logger">Logger instance for health check operations</param>
    /// <param name="options">Configuration options for the health check</param>
    public DiskSpaceHealthCheck(ILogger<DiskSpaceHealthCheck> logger, DiskSpaceHealthCheckOptions options = null)
    {
        _logger = logger;
        // A null options argument falls back to the defaults: a 15% warning line, a 5% critical
        // line, a 1 GB minimum and the default paths.
        _options = options ?? new DiskSpaceHealthCheckOptions();
    }

    /// <summary>
    /// Executes the disk space health check.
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

            // Check paths to monitor
            var pathsToCheck = _options.PathsToCheck?.Any() == true
                ? _options.PathsToCheck
                : GetDefaultPathsToCheck();

            var driveInfos = new List<object>();

            // A null or empty PathsToCheck selects the default paths. Each path runs inside its
            // own try, so one bad path cannot end the loop.
            foreach (var path in pathsToCheck)
            {
                try
                {
                    // A path passes if it names either a directory or a file. The issue for a
                    // missing path contains neither keyword, so unless the path text itself does,
                    // it raises IssueCount without changing the status.
                    if (!Directory.Exists(path) && !File.Exists(path))
                    {
                        issues.Add($"Path does not exist: {path}");
                        continue;
                    }

                    // The drive comes from the path's root; if that root cannot be turned into a
                    // drive, the exception lands in the per-path catch and becomes an error issue.
                    var drive = new DriveInfo(Path.GetPathRoot(path));
                    if (!drive.IsReady)
                    {
                        issues.Add($"Drive not ready for path: {path}");
                        continue;
                    }

                    var totalSizeGB = drive.TotalSize / (1024.0 * 1024.0 * 1024.0);
                    var freeSpaceGB = drive.AvailableFreeSpace / (1024.0 * 1024.0 * 1024.0);
                    var usedSpaceGB = totalSizeGB - freeSpaceGB;
                    // AvailableFreeSpace is the space usable by the current user. For example, 20
                    // GB free of 500 GB gives 4.0%, below the default 5% critical line, and 60 GB
                    // of 500 GB gives 12.0%, a warning.
                    var freeSpacePercentage = (freeSpaceGB / totalSizeGB) * 100;

                    var driveInfo = new
                    {
                        Path = path,
                        DriveName = drive.Name,
                        DriveType = drive.DriveType.ToString(),
                        TotalSizeGB = Math.Round(totalSizeGB, 2),
                        FreeSpaceGB = Math.Round(freeSpaceGB, 2),
                        UsedSpaceGB = Math.Round(usedSpaceGB, 2),
                        FreeSpacePercentage = Math.Round(freeSpacePercentage, 1)
                    };

                    driveInfos.Add(driveInfo);

                    // Check against thresholds
                    if (freeSpacePercentage < _options.CriticalFreeSpacePercentage)
                    {
                        issues.Add($"Critical: {drive.Name} has only {freeSpacePercentage:F1}% free space ({freeSpaceGB:F1}GB)");
                    }
                    else if (freeSpacePercentage < _options.WarningFreeSpacePercentage)
                    {
                        issues.Add($"Warning: {drive.Name} has {freeSpacePercentage:F1}% free space ({freeSpaceGB:F1}GB)");
                    }

                    // The absolute minimum is tested independently of the percentage bands, so one
                    // drive can add two Critical issues: 0.5 GB free of 16 GB is 3.1%, below 5%,
                    // and also below 1 GB.
                    if (freeSpaceGB < _options.MinimumFreeSpaceGB)
                    {
                        issues.Add($"Critical: {drive.Name} has less than {_options.MinimumFreeSpaceGB}GB free space ({freeSpaceGB:F1}GB)");
                    }
                }
                catch (Exception ex)
                {
                    // The exception message goes into the issue and the full exception is logged
                    // as a warning; its effect on status follows the same keyword rule as every
                    // other message.
                    issues.Add($"Error checking path '{path}': {ex.Message}");
                    _logger.LogWarning(ex, "Failed to check disk space for path: {Path}", path);
                }
            }

            // Paths are not grouped by drive, so several paths on one drive produce several
            // records and repeat that drive's issues.
            data["CheckedPaths"] = pathsToCheck.ToArray();
            data["DriveInformation"] = driveInfos.ToArray();
            data["Issues"] = issues.ToArray();
            data["IssueCount"] = issues.Count;

            // Determine health status
            var criticalIssues = issues.Count(i => i.Contains("Critical"));
            // Status comes from substring counts, so the wording of issues is part of the logic:
            // the "Critical:" and "Warning:" prefixes are what produce Unhealthy and Degraded, and
            // rewording a message changes the outcome.
            var warningIssues = issues.Count(i => i.Contains("Warning"));

            HealthStatus status;
            string description;

            if (criticalIssues > 0)
            {
                status = HealthStatus.Unhealthy;
                description = $"Critical disk space issues detected: {criticalIssues} critical, {warningIssues} warnings";
            }
            else if (warningIssues > 0)
            {
                status = HealthStatus.Degraded;
                description = $"Disk space warnings detected: {warningIssues} warnings";
            }
            else
            {
                status = HealthStatus.Healthy;
                var totalDrives = driveInfos.Count;
                // The Any guard covers the case where no drive was measured, for example when
                // every path was missing, which still reaches this branch and reports 0 drives at
                // 0.0%. FreeSpacePercentage is read through dynamic because the records are
                // anonymous types.
                var averageFreeSpace = driveInfos.Any() ? driveInfos.Average(d => (double)((dynamic)d).FreeSpacePercentage) : 0;
                description = $"Disk space is healthy across {totalDrives} drive(s), average {averageFreeSpace:F1}% free";
            }

            _logger.LogDebug("Disk space health check completed: {Status} - {Description}", status, description);

            return new HealthCheckResult
            {
                Status = status,
                Description = description,
                Data = data
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Disk space health check failed");
            return HealthCheckResult.Unhealthy("Failed to check disk space", ex);
        }
    }

    private string[] GetDefaultPathsToCheck()
    {
        var paths = new List<string>();

        try
        {
            // Check application directory
            paths.Add(AppDomain.CurrentDomain.BaseDirectory);

            // Check common application data directories
            paths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            paths.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

            // Check temp directory
            paths.Add(Path.GetTempPath());

            // Check user profile
            paths.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to determine default paths for disk space check");
            // The system directory is added only when one of the lookups above throws, alongside
            // whatever paths were collected before the failure.
            paths.Add(Environment.SystemDirectory);
        }

        // Environment.GetFolderPath returns an empty string for a folder that does not exist on
        // the platform, and those entries are dropped here. Distinct compares exact strings, so
        // one folder spelled with different case or a trailing separator stays twice.
        return paths.Distinct().Where(p => !string.IsNullOrEmpty(p)).ToArray();
    }
}
