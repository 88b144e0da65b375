/*
 * Runs the application's startup sequence as a series of timed steps and reports the outcome. The
 * sequence checks whether a browser migration is needed, migrates if so, validates the browser
 * engine by opening a test window, then records a closing step. Each step method catches its own
 * exceptions and returns an ApplicationStartupStep carrying its success flag, messages and start
 * and end times. InitializeApplicationAsync collects these steps into one result, which succeeds
 * only when every recorded step succeeded. GetStartupStatusAsync builds a status snapshot from the
 * migration service instead of running any steps.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Core.Browser;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Startup;

/// <summary>
/// Implementation of the application startup service that handles all startup logic
/// including WebView2 migration and engine initialization.
/// </summary>
public class ApplicationStartupService : IApplicationStartupService
{
    private readonly ILogger<ApplicationStartupService> _logger;
    private readonly IWebViewMigrationService _migrationService;
    private readonly ICommonConfiguration _configuration;

    /// <summary>
    /// All three dependencies are required; a null argument throws ArgumentNullException at
    /// construction rather than failing later during startup.
    /// </summary>
    public ApplicationStartupService(
        ILogger<ApplicationStartupService> logger,
        IWebViewMigrationService migrationService,
        ICommonConfiguration configuration)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _migrationService = migrationService ?? throw new ArgumentNullException(nameof(migrationService));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Initializes the application with WebView2 migration and engine setup.
    /// </summary>
    public async Task<ApplicationStartupResult> InitializeApplicationAsync()
    {
        // The start time is captured before any step runs, so the logged duration covers the whole
        // sequence, migration included.
        var startTime = DateTime.UtcNow;
        _logger.LogInformation("Starting application initialization");

        var result = new ApplicationStartupResult
        {
            StartTime = startTime,
            Steps = new List<ApplicationStartupStep>()
        };

        // Each step method catches its own exceptions and returns a failed step, so this outer
        // catch is for errors raised outside them.
        try
        {
            // Step 1: Check migration status
            result.Steps.Add(await CheckMigrationNeedsAsync());
            
            // Step 2: Perform migration if needed
            var migrationStep = result.Steps.Last();
            // Migration runs only when the check step succeeded and reported a need; a failed
            // check skips migration, but validation still runs. Example: the check succeeds with
            // RequiresMigration true and the migration fails, giving four steps and an overall
            // failure.
            if (migrationStep.IsSuccessful && migrationStep.RequiresMigration)
            {
                result.Steps.Add(await PerformMigrationAsync());
            }
            
            // Step 3: Validate browser engine
            result.Steps.Add(await ValidateBrowserEngineAsync());
            
            // Step 4: Complete startup
            result.Steps.Add(await CompleteStartupAsync());

            // A skipped migration adds no step, so it cannot make the run fail; any single failed
            // step, including validation, makes the whole result unsuccessful.
            result.IsSuccessful = result.Steps.TrueForAll(s => s.IsSuccessful);
            result.EndTime = DateTime.UtcNow;

            if (result.IsSuccessful)
            {
                _logger.LogInformation("Application initialization completed successfully in {Duration}", 
                    result.EndTime - result.StartTime);
            }
            else
            {
                _logger.LogWarning("Application initialization completed with errors in {Duration}", 
                    result.EndTime - result.StartTime);
            }

            return result;
        }
        catch (Exception ex)
        {
            // Steps finished before the exception stay in result.Steps, so callers can see how far
            // startup got; ErrorMessage holds the exception's own message.
            _logger.LogError(ex, "Application initialization failed");
            result.IsSuccessful = false;
            result.EndTime = DateTime.UtcNow;
            result.ErrorMessage = ex.Message;
            return result;
        }
    }

    /// <summary>
    /// Gets the current application startup status.
    /// </summary>
    public async Task<ApplicationStartupStatus> GetStartupStatusAsync()
    {
        try
        {
            var migrationStatus = await _migrationService.GetMigrationStatusAsync();
            
            // IsInitialized is true when a migration has already happened or none is needed.
            // Because || short-circuits, IsMigrationNeededAsync is called here only when
            // HasMigrated is false, and it is called again for HasPendingMigration.
            return new ApplicationStartupStatus
            {
                IsInitialized = migrationStatus.HasMigrated || !await _migrationService.IsMigrationNeededAsync(),
                CurrentBrowserEngine = migrationStatus.CurrentEngine,
                LastStartupTime = migrationStatus.LastMigrationDate,
                HasPendingMigration = await _migrationService.IsMigrationNeededAsync(),
                LastStartupSuccessful = !migrationStatus.LastMigrationFailed
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting startup status");
            // On any error the status is pessimistic: not initialized, migration pending and last
            // startup failed, with engine and time left at their defaults.
            return new ApplicationStartupStatus
            {
                IsInitialized = false,
                HasPendingMigration = true,
                LastStartupSuccessful = false
            };
        }
    }

    private async Task<ApplicationStartupStep> CheckMigrationNeedsAsync()
    {
        var step = new ApplicationStartupStep
        {
            StepName = "Check Migration Needs",
            StartTime = DateTime.UtcNow
        };

        try
        {
            var migrationNeeded = await _migrationService.IsMigrationNeededAsync();
            step.IsSuccessful = true;
            // RequiresMigration is set only on success; after an exception it keeps its default,
            // which is why the caller checks IsSuccessful first.
            step.RequiresMigration = migrationNeeded;
            step.Message = migrationNeeded ? "Browser engine migration required" : "No migration needed";
            
            _logger.LogInformation("Migration check completed: {MigrationNeeded}", migrationNeeded);
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error checking migration needs");
        }

        // EndTime is set after the try/catch, so every step records a duration whether it
        // succeeded or threw.
        step.EndTime = DateTime.UtcNow;
        return step;
    }

    private async Task<ApplicationStartupStep> PerformMigrationAsync()
    {
        var step = new ApplicationStartupStep
        {
            StepName = "Perform Browser Migration",
            StartTime = DateTime.UtcNow
        };

        try
        {
            _logger.LogInformation("Starting browser engine migration");
            var migrationResult = await _migrationService.MigrateToWebView2Async();
            
            // The step mirrors the migration result; a failed migration is reported and not
            // replaced by another engine, so the run as a whole fails.
            step.IsSuccessful = migrationResult.IsSuccessful;
            step.Message = migrationResult.IsSuccessful 
                ? $"Migration completed successfully in {migrationResult.Duration.TotalSeconds:F1}s"
                : "Migration failed: " + migrationResult.ErrorMessage;

            // Only the failure path copies the migration's error text into ErrorMessage; on
            // success it stays unset.
            if (!migrationResult.IsSuccessful)
            {
                step.ErrorMessage = migrationResult.ErrorMessage;
                // Don't fall back to Cefglue, WebView2 is required
                _logger.LogWarning("Migration failed. WebView2 is required for the application to run.");
            }

            _logger.LogInformation("Browser migration step completed: {Success}", step.IsSuccessful);
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error performing migration");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }

    private async Task<ApplicationStartupStep> ValidateBrowserEngineAsync()
    {
        var step = new ApplicationStartupStep
        {
            StepName = "Validate Browser Engine",
            StartTime = DateTime.UtcNow
        };

        try
        {
            // Try to create and validate a modern main window
            using var testWindow = await _migrationService.CreateModernMainWindowAsync(null);
            
            // The window is created with a null argument and disposed by the using declaration
            // when the try block ends. A null window, or an engine that is not initialized, fails
            // the step with a Message but no ErrorMessage.
            if (testWindow?.Engine != null && testWindow.Engine.IsInitialized)
            {
                step.IsSuccessful = true;
                step.Message = $"Browser engine validation successful: {testWindow.Engine.EngineName} v{testWindow.Engine.EngineVersion}";
                _logger.LogInformation("Browser engine validation passed: {EngineName}", testWindow.Engine.EngineName);
            }
            else
            {
                step.IsSuccessful = false;
                step.Message = "Browser engine validation failed: Engine not initialized";
                _logger.LogError("Browser engine validation failed");
            }
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error validating browser engine");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }

    private async Task<ApplicationStartupStep> CompleteStartupAsync()
    {
        var step = new ApplicationStartupStep
        {
            StepName = "Complete Startup",
            StartTime = DateTime.UtcNow
        };

        try
        {
            step.IsSuccessful = true;
            step.Message = "Application startup completed";
            _logger.LogInformation("Application startup sequence completed");
            
            // Task.CompletedTask finishes at once; this await only gives the async method
            // something to await, since the step does no real work.
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            step.IsSuccessful = false;
            step.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error completing startup");
        }

        step.EndTime = DateTime.UtcNow;
        return step;
    }
}
