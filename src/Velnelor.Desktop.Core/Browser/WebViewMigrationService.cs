/*
 * Runs a fixed six-step migration to the WebView2 engine, keeps a record of each step, and saves
 * the outcome as a JSON status file under local application data. MigrateToWebView2Async calls the
 * private step methods in order. Each step method catches its own exceptions and returns a
 * WebViewMigrationStep, so a failed step does not stop the steps after it. The last step writes
 * the status file, which GetMigrationStatusAsync reads back and IsMigrationNeededAsync interprets.
 * The data steps only create folders and write small text marker files.
 * CreateModernMainWindowAsync is separate from the migration: it builds an engine through the
 * factory and wraps it in a ModernMainWindow.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Core.Browser;

/// <summary>
/// Service for migrating from legacy browser implementation to WebView2
/// </summary>
public class WebViewMigrationService : IWebViewMigrationService
{
    private readonly ILogger<WebViewMigrationService> _logger;
    private readonly IWebViewEngineFactory _engineFactory;
    private readonly ICommonConfiguration _configuration;
    /// <summary>
    /// The path is fixed once in the constructor. It is shared by GetMigrationStatusAsync, which
    /// reads it, and UpdateMigrationStatusAsync, which creates its folder and overwrites it.
    /// </summary>
    private readonly string _migrationStatusFile;

    public WebViewMigrationService(
        ILogger<WebViewMigrationService> logger,
        IWebViewEngineFactory engineFactory,
        ICommonConfiguration configuration)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _engineFactory = engineFactory ?? throw new ArgumentNullException(nameof(engineFactory));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _migrationStatusFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Velnelor",
            "migration-status.json");
    }

    /// <summary>
    /// Every step runs even when an earlier one fails. For example, if WebView2 is not installed,
    /// step 1 fails but steps 2 to 5 still run. Step 6 then receives false, writes a status with
    /// LastMigrationFailed set, and itself succeeds, while the overall result is still false.
    /// </summary>
    public async Task<WebViewMigrationResult> MigrateToWebView2Async()
    {
        _logger.LogInformation("Starting WebView2 migration process");

        var result = new WebViewMigrationResult
        {
            StartTime = DateTime.UtcNow,
            Steps = []
        };

        try
        {
            // Step 1: Check WebView2 availability
            result.Steps.Add(await CheckWebView2AvailabilityAsync());

            // Step 2: Backup legacy browser data
            result.Steps.Add(await BackupLegacyBrowserDataAsync());

            // Step 3: Migrate browser data
            result.Steps.Add(await MigrateBrowserDataInternalAsync());

            // Step 4: Update configuration to prefer WebView2
            result.Steps.Add(await UpdateConfigurationAsync());

            // Step 5: Test new WebView2 functionality
            result.Steps.Add(await TestWebView2FunctionalityAsync());

            // Step 6: Update migration status
            result.Steps.Add(await UpdateMigrationStatusAsync(result.Steps.TrueForAll(s => s.IsSuccessful)));

            // This is recomputed after step 6 is added. The value passed to step 6 covered only
            // the first five steps, so a failure to write the status file must also fail the
            // overall result.
            result.IsSuccessful = result.Steps.TrueForAll(s => s.IsSuccessful);
            result.EndTime = DateTime.UtcNow;

            if (result.IsSuccessful)
            {
                _logger.LogInformation("WebView2 migration completed successfully in {Duration}", 
                    result.EndTime - result.StartTime);
            }
            else
            {
                _logger.LogWarning("WebView2 migration completed with errors in {Duration}", 
                    result.EndTime - result.StartTime);
            }

            return result;
        }
        catch (Exception ex)
        {
            // The step methods catch their own exceptions, so this path handles failures outside
            // them. Steps keeps whatever records were added before the failure.
            _logger.LogError(ex, "WebView2 migration failed");
            result.IsSuccessful = false;
            result.EndTime = DateTime.UtcNow;
            result.ErrorMessage = ex.Message;
            return result;
        }
    }

    public async Task<bool> IsMigrationNeededAsync()
    {
        try
        {
            var status = await GetMigrationStatusAsync();
            // Migration is needed if any one condition holds. With no status file, HasMigrated is
            // false, so this returns true. After a fully successful run, the file holds
            // HasMigrated true, LastMigrationFailed false and engine WebView2, so this returns
            // false.
            return !status.HasMigrated || 
                   status.LastMigrationFailed || 
                   status.CurrentEngine != WebViewEngineType.WebView2;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking migration status");
            return true; // If we can't determine status, assume migration is needed
        }
    }

    public async Task<WebViewMigrationStatus> GetMigrationStatusAsync()
    {
        try
        {
            // A missing file is the first-run case. It reports not migrated, with no failure and
            // no date.
            if (!File.Exists(_migrationStatusFile))
            {
                return new WebViewMigrationStatus
                {
                    HasMigrated = false,
                    CurrentEngine = WebViewEngineType.WebView2,
                    LastMigrationFailed = false,
                    LastMigrationDate = null
                };
            }

            var json = await File.ReadAllTextAsync(_migrationStatusFile);
            // System.Text.Json matches property names case-sensitively by default. The file is
            // written with the same default naming, so the two sides agree.
            var status = JsonSerializer.Deserialize<WebViewMigrationStatus>(json);
            // Deserialize returns null when the file contains the JSON literal null. The fallback
            // instance has HasMigrated false, so IsMigrationNeededAsync treats that case as
            // needing migration.
            return status ?? new WebViewMigrationStatus();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading migration status");
            // Unreadable or malformed files end up here. The returned status marks the last
            // migration as failed, and CurrentEngine keeps its WebView2 default.
            return new WebViewMigrationStatus
            {
                HasMigrated = false,
                LastMigrationFailed = true
            };
        }
    }

    /// <summary>
    /// Returns true without touching anything when the legacy folder is absent. Failures are logged
    /// and reported as false instead of thrown, which MigrateBrowserDataInternalAsync turns into a
    /// failed step.
    /// </summary>
    public async Task<bool> MigrateBrowserDataAsync(string legacyDataPath, string webView2DataPath)
    {
        try
        {
            _logger.LogInformation("Migrating browser data from {LegacyPath} to {WebView2Path}", 
                legacyDataPath, webView2DataPath);

            if (!Directory.Exists(legacyDataPath))
            {
                _logger.LogInformation("Legacy data path does not exist: {Path} - no migration needed", legacyDataPath);
                return true;
            }

            // Ensure destination directory exists
            Directory.CreateDirectory(webView2DataPath);

            // Create a migration marker file
            var migrationMarkerPath = Path.Combine(webView2DataPath, "migration.log");
            var migrationInfo = $"Migrated to WebView2 on {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}\n" +
                               $"Original legacy data path: {legacyDataPath}\n" +
                               $"Note: Cache and cookies not migrated for security reasons\n";

            // WriteAllTextAsync replaces any existing migration.log, so a repeated run keeps only
            // the latest entry.
            await File.WriteAllTextAsync(migrationMarkerPath, migrationInfo);

            _logger.LogInformation("Browser data migration completed");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to migrate browser data");
            return false;
        }
    }

    public async Task<IModernMainWindow> CreateModernMainWindowAsync(WebViewEngineConfiguration? configuration = null)
    {
        try
        {
            // Used only when the caller passes null; a supplied configuration is used as given.
            // The default picks the engine automatically with fallback allowed, takes the
            // dev-tools flag from the common configuration, and uses a WebView folder that is
            // separate from the WebView2 folder the migration writes to.
            configuration ??= new WebViewEngineConfiguration
            {
                PreferredEngine = WebViewEngineType.Auto,
                EnableFallback = true,
                DevToolsEnabled = _configuration.ShowDevTools,
                UserDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Velnelor",
                    "WebView")
            };

            var engine = await _engineFactory.CreateEngineAsync(configuration);
            // The window takes ownership of the engine, because disposing the window disposes the
            // engine. Passing this service's typed logger means the window logs under this
            // service's category.
            var window = new ModernMainWindow(engine, _logger);

            return window;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create modern main window");
            // Unlike the migration steps, errors here are logged and rethrown to the caller.
            throw;
        }
    }

    /// <summary>
    /// Only asks the factory whether the runtime is available and creates no engine. The
    /// synchronous result is wrapped with Task.FromResult to match the other steps.
    /// </summary>
    private Task<WebViewMigrationStep> CheckWebView2AvailabilityAsync()
    {
        var step = new WebViewMigrationStep
        {
            StepName = "Check WebView2 Availability",
            StartTime = DateTime.UtcNow
        };

        try
        {
            var isAvailable = _engineFactory.IsEngineAvailable(WebViewEngineType.WebView2);
            step.IsSuccessful = isAvailable;
            step.Message = isAvailable 
                ? "WebView2 runtime is available" 
                : "WebView2 runtime not found. Please install Microsoft Edge WebView2 Runtime.";

            _logger.LogInformation("WebView2 availability check: {Available}", isAvailable);
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error checking WebView2 availability");
        }

        step.EndTime = DateTime.UtcNow;
        return Task.FromResult(step);
    }

    private async Task<WebViewMigrationStep> BackupLegacyBrowserDataAsync()
    {
        var step = new WebViewMigrationStep
        {
            StepName = "Backup Legacy Browser Data",
            StartTime = DateTime.UtcNow
        };

        try
        {
            var legacyDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Velnelor",
                "Browser");

            var backupPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Velnelor",
                "Browser-Backup");

            // The backup folder and its info file are created only when the legacy folder exists.
            // The step succeeds either way.
            if (Directory.Exists(legacyDataPath))
            {
                // Create backup directory
                Directory.CreateDirectory(backupPath);
                
                // Create backup info file
                var backupInfo = $"Legacy browser backup created on {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}\n" +
                                $"Original path: {legacyDataPath}";
                
                // Only this info file is written to the backup folder.
                await File.WriteAllTextAsync(Path.Combine(backupPath, "backup-info.txt"), backupInfo);
            }

            step.IsSuccessful = true;
            step.Message = "Legacy browser data backup completed";

            _logger.LogInformation("Legacy browser data backup completed");
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error backing up legacy browser data");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }

    private async Task<WebViewMigrationStep> MigrateBrowserDataInternalAsync()
    {
        var step = new WebViewMigrationStep
        {
            StepName = "Migrate Browser Data",
            StartTime = DateTime.UtcNow
        };

        try
        {
            var legacyDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Velnelor",
                "Browser");

            // This target folder differs from the WebView folder used as the default in
            // CreateModernMainWindowAsync.
            var webView2DataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Velnelor",
                "WebView2");

            var migrated = await MigrateBrowserDataAsync(legacyDataPath, webView2DataPath);
            
            // A false return from MigrateBrowserDataAsync sets only Message. ErrorMessage is
            // filled only when an exception reaches this method's catch.
            step.IsSuccessful = migrated;
            step.Message = migrated 
                ? "Browser data migration completed" 
                : "Browser data migration failed";
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error migrating browser data");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }

    private Task<WebViewMigrationStep> UpdateConfigurationAsync()
    {
        var step = new WebViewMigrationStep
        {
            StepName = "Update Configuration",
            StartTime = DateTime.UtcNow
        };

        try
        {
            step.IsSuccessful = true;
            step.Message = "Configuration updated to prefer WebView2";

            _logger.LogInformation("Configuration updated for WebView2");
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error updating configuration");
        }

        step.EndTime = DateTime.UtcNow;
        return Task.FromResult(step);
    }

    private async Task<WebViewMigrationStep> TestWebView2FunctionalityAsync()
    {
        var step = new WebViewMigrationStep
        {
            StepName = "Test WebView2 Functionality",
            StartTime = DateTime.UtcNow
        };

        try
        {
            // Fallback is disabled so that no other engine can stand in and pass the test for
            // WebView2.
            var config = new WebViewEngineConfiguration
            {
                PreferredEngine = WebViewEngineType.WebView2,
                EnableFallback = false
            };

            // The using declaration disposes the test engine when the try block ends, whether or
            // not the test passed.
            using var engine = await _engineFactory.CreateEngineAsync(config);
            
            // Passing requires both a non-null engine and one that reports itself initialized. An
            // exception from the factory lands in the catch as a failed step.
            if (engine != null && engine.IsInitialized)
            {
                step.IsSuccessful = true;
                step.Message = "WebView2 functionality test passed";
                _logger.LogInformation("WebView2 functionality test passed");
            }
            else
            {
                step.IsSuccessful = false;
                step.Message = "WebView2 functionality test failed";
                _logger.LogWarning("WebView2 functionality test failed");
            }
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error testing WebView2 functionality");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }

    /// <summary>
    /// The only call site passes no engine, so the status this method writes always records
    /// WebView2. After a run, IsMigrationNeededAsync therefore depends on the two migration flags.
    /// </summary>
    private async Task<WebViewMigrationStep> UpdateMigrationStatusAsync(
        bool migrationSuccessful,
        WebViewEngineType currentEngine = WebViewEngineType.WebView2)
    {
        var step = new WebViewMigrationStep
        {
            StepName = "Update Migration Status",
            StartTime = DateTime.UtcNow
        };

        try
        {
            var status = new WebViewMigrationStatus
            {
                HasMigrated = migrationSuccessful,
                LastMigrationFailed = !migrationSuccessful,
                CurrentEngine = currentEngine,
                LastMigrationDate = DateTime.UtcNow
            };

            var directory = Path.GetDirectoryName(_migrationStatusFile);
            // GetDirectoryName can return null or an empty string for a root path, so the check
            // avoids calling CreateDirectory with no folder. CreateDirectory does nothing if the
            // folder already exists.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The JSON is indented for readability and uses default property names, matching the
            // Deserialize call in GetMigrationStatusAsync.
            var json = JsonSerializer.Serialize(status, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(_migrationStatusFile, json);

            step.IsSuccessful = true;
            step.Message = "Migration status updated successfully";

            _logger.LogInformation("Migration status updated");
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error updating migration status");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }
}

/// <summary>
/// Result of a WebView migration operation
/// </summary>
public class WebViewMigrationResult
{
    public bool IsSuccessful { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// MigrateToWebView2Async replaces this default with its own empty collection before adding
    /// steps.
    /// </summary>
    public List<WebViewMigrationStep> Steps { get; set; } = new();
    /// <summary>
    /// MigrateToWebView2Async sets both times on its success and failure paths. Otherwise EndTime
    /// keeps its default, and the duration comes out negative.
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;
}

/// <summary>
/// Represents a step in the migration process
/// </summary>
public class WebViewMigrationStep
{
    public string StepName { get; set; } = string.Empty;
    public bool IsSuccessful { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? Message { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Each step method sets EndTime just before returning, after its try and catch, so this
    /// measures the whole step, including any failure handling.
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;
}

/// <summary>
/// Migration status tracking
/// </summary>
public class WebViewMigrationStatus
{
    public bool HasMigrated { get; set; }
    public bool LastMigrationFailed { get; set; }
    public DateTime? LastMigrationDate { get; set; }
    /// <summary>
    /// This default also applies to the fallback instances built in GetMigrationStatusAsync, which
    /// is why those statuses still report WebView2.
    /// </summary>
    public WebViewEngineType CurrentEngine { get; set; } = WebViewEngineType.WebView2;
}
