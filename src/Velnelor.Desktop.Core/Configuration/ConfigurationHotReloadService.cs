/*
 * Keeps a copy of each configuration key and its string value, and checks it on a timer or
 * whenever the configuration service raises a change. A check reloads the service, rereads every
 * key and compares the values with that copy. StartAsync takes the first copy and arms the timer,
 * and ReloadNowAsync or the change handler can run a check at any time until disposal. A
 * single-slot semaphore lets only one start, stop or check run at once. A changed set is validated
 * before it replaces the copy, each outcome is reported through ConfigurationReloaded or
 * ReloadError, and more than five failed checks in a row lengthen the timer interval.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Service for hot-reloading configuration changes at runtime with event-driven updates
/// </summary>
public class ConfigurationHotReloadService : IConfigurationHotReloadService, IDisposable
{
    private readonly ILogger<ConfigurationHotReloadService> _logger;
    private readonly IModernConfigurationService _configurationService;
    private readonly IConfigurationValidator _validator;
    /// <summary>
    /// Created disarmed in the constructor; StartAsync arms it to fire every CheckInterval and
    /// StopAsync disarms it again.
    /// </summary>
    private readonly Timer _reloadTimer;
    /// <summary>
    /// Count of one, so a start, stop, manual check or timer check never overlap while they touch
    /// the snapshot and the reload steps.
    /// </summary>
    private readonly SemaphoreSlim _reloadSemaphore;
    /// <summary>
    /// Key-to-value snapshot of the last accepted configuration; DetectChanges compares against it,
    /// and only a change set that passed validation replaces it.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _lastKnownConfiguration;
    private bool _isRunning;
    private bool _disposed;
    /// <summary>
    /// Failed checks in a row. StartAsync and any successful check reset it, ReloadError receives
    /// it as RetryCount, and a value above five triggers the interval backoff.
    /// </summary>
    private int _reloadErrorCount;
    /// <summary>
    /// UTC time of the last check that got past validation without an exception; it starts at
    /// construction time.
    /// </summary>
    private DateTime _lastSuccessfulReload;

    public bool IsEnabled => _isRunning;

    /// <summary>
    /// Raised after each check that PerformReloadCheck finishes, with WasSuccessful false when the
    /// check threw; a check stopped by failed validation raises only ReloadError.
    /// </summary>
    public event EventHandler<ConfigurationHotReloadEventArgs>? ConfigurationReloaded;
    public event EventHandler<ConfigurationHotReloadErrorEventArgs>? ReloadError;

    /// <summary>
    /// Gets or sets the check interval for configuration changes
    /// </summary>
    public TimeSpan CheckInterval { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Rejects null for each collaborator and subscribes to the configuration service's change
    /// event at once, so a change can trigger a check through ReloadNowAsync even before StartAsync
    /// is called.
    /// </summary>
    public ConfigurationHotReloadService(
        ILogger<ConfigurationHotReloadService> logger,
        IModernConfigurationService configurationService,
        IConfigurationValidator validator)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        _reloadSemaphore = new SemaphoreSlim(1, 1);
        _lastKnownConfiguration = new ConcurrentDictionary<string, string>();
        // Infinite due time and period: the timer exists but never fires until StartAsync arms it.
        _reloadTimer = new Timer(OnReloadTimer, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        _lastSuccessfulReload = DateTime.UtcNow;

        // Listen for configuration changes from the configuration service
        _configurationService.ConfigurationChanged += OnConfigurationServiceChanged;
    }

    /// <summary>
    /// Starts the hot-reload service
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        // A second call returns after a warning instead of reloading the snapshot.
        if (_isRunning)
        {
            _logger.LogWarning("Configuration hot-reload service is already running");
            return;
        }

        try
        {
            await _reloadSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            // The snapshot is loaded before the timer is armed; if loading throws, the exception
            // is rethrown below and the timer stays off with _isRunning false. A later change to
            // CheckInterval reaches the timer only through another start or the error backoff.
            try
            {
                // Load initial configuration snapshot
                await LoadInitialConfigurationSnapshot(cancellationToken).ConfigureAwait(false);

                // Start the reload timer
                _reloadTimer.Change(CheckInterval, CheckInterval);
                _isRunning = true;
                // Starting afresh clears any error streak from an earlier run, but a backed-off
                // CheckInterval is kept.
                _reloadErrorCount = 0;

                _logger.LogInformation("Configuration hot-reload service started with check interval: {CheckInterval}", CheckInterval);
            }
            finally
            {
                _reloadSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting configuration hot-reload service");
            // Rethrown so the caller learns the service did not start.
            throw;
        }
    }

    /// <summary>
    /// Stops the hot-reload service
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        if (!_isRunning)
        {
            _logger.LogDebug("Configuration hot-reload service is not running");
            return;
        }

        try
        {
            await _reloadSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Disarms the timer but keeps the snapshot; a later StartAsync clears and reloads
                // it anyway.
                _reloadTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                _isRunning = false;

                _logger.LogInformation("Configuration hot-reload service stopped");
            }
            finally
            {
                _reloadSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            // Unlike StartAsync, a failure here, including cancellation while waiting for the
            // semaphore, is logged and not rethrown.
            _logger.LogError(ex, "Error stopping configuration hot-reload service");
        }
    }

    /// <summary>
    /// Forces an immediate configuration reload check
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    public async Task ReloadNowAsync(CancellationToken cancellationToken = default)
    {
        // Runs whether or not the service is started; only disposal stops it. It waits for the
        // semaphore, so a check requested during another one runs after it instead of being
        // dropped.
        if (_disposed)
            return;

        try
        {
            await _reloadSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await PerformReloadCheck(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _reloadSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            // PerformReloadCheck catches its own exceptions, so this catch mostly sees failures of
            // the wait itself, such as cancellation.
            _logger.LogError(ex, "Error during manual configuration reload");
            FireReloadError("Manual", ex, "Manual reload failed");
        }
    }

    /// <summary>
    /// Loads the initial configuration snapshot
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    private async Task LoadInitialConfigurationSnapshot(CancellationToken cancellationToken)
    {
        // Replaces the snapshot with a fresh read of every key matched by "*". A key whose value
        // cannot be read is logged and left out, so the next check that reads it reports it as
        // new. A failure to list the keys is rethrown to StartAsync.
        try
        {
            var allKeys = await _configurationService.GetKeysAsync("*", cancellationToken).ConfigureAwait(false);

            _lastKnownConfiguration.Clear();
            foreach (var key in allKeys)
            {
                try
                {
                    var value = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
                    _lastKnownConfiguration.TryAdd(key, value);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error loading initial value for key: {Key}", key);
                }
            }

            _logger.LogDebug("Loaded initial configuration snapshot with {KeyCount} keys", _lastKnownConfiguration.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading initial configuration snapshot");
            throw;
        }
    }

    /// <summary>
    /// Timer callback for periodic configuration checks
    /// </summary>
    /// <param name="state">Timer state (unused)</param>
    private async void OnReloadTimer(object? state)
    {
        // Use detached operation since this is a fire-and-forget timer callback
        if (!_isRunning || _disposed)
            return;

        // Timer callback, run on a thread-pool thread. Because it is async void, no caller can
        // observe its exceptions, so all of them are caught and reported here. WaitAsync(0) does
        // not wait: if a start, stop or another check holds the semaphore, this tick is skipped
        // and the next tick tries again.
        try
        {
            if (!await _reloadSemaphore.WaitAsync(0).ConfigureAwait(false))
                return;
            try
            {
                // No cancellation token is passed, so a scheduled check runs to completion.
                await PerformReloadCheck().ConfigureAwait(false);
            }
            finally
            {
                _reloadSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during scheduled configuration reload check");
            FireReloadError("Timer", ex, "Scheduled reload check failed");
        }
    }

    /// <summary>
    /// Performs the actual configuration reload check
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    private async Task PerformReloadCheck(CancellationToken cancellationToken = default)
    {
        // Reloads the service, reads each key's current value and compares them with the snapshot.
        // An unchanged configuration skips validation and the snapshot update but still counts as
        // a success. A changed set must pass the validator as a whole before it becomes the new
        // snapshot. Each caller holds _reloadSemaphore around this method.
        var stopwatch = Stopwatch.StartNew();
        var changedKeys = new List<string>();

        try
        {
            // Reload configuration from all sources
            await _configurationService.ReloadAsync(cancellationToken).ConfigureAwait(false);

            // Get current configuration snapshot
            var currentKeys = await _configurationService.GetKeysAsync("*", cancellationToken).ConfigureAwait(false);
            // A key whose read fails is left out of this dictionary, so DetectChanges reports it
            // as removed if the snapshot had it.
            var currentConfiguration = new Dictionary<string, string>();

            foreach (var key in currentKeys)
            {
                try
                {
                    var value = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
                    currentConfiguration[key] = value;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error loading current value for key: {Key}", key);
                }
            }

            // Detect changes
            var detectedChanges = DetectChanges(currentConfiguration);
            changedKeys.AddRange(detectedChanges);

            if (changedKeys.Any())
            {
                // Validate the new configuration
                var validationResult = await _validator.ValidateAsync(currentConfiguration, cancellationToken).ConfigureAwait(false);

                // On failure the snapshot stays as it was and the method returns early. No
                // ConfigurationReloaded event fires, and the error count and last-success time are
                // untouched. The same keys are reported as changed again on each check until a
                // valid set arrives.
                if (!validationResult.IsValid)
                {
                    _logger.LogWarning("Configuration validation failed during hot-reload. Errors: {Errors}",
                        string.Join(", ", validationResult.Errors.Select(e => e.Message)));

                    FireReloadError("Validation", new InvalidOperationException("Configuration validation failed"),
                        $"Validation errors: {string.Join(", ", validationResult.Errors.Select(e => e.Message))}");
                    return;
                }

                // Warnings are only logged; they do not stop the new configuration from being
                // accepted.
                if (validationResult.Warnings.Any())
                {
                    _logger.LogWarning("Configuration validation warnings during hot-reload: {Warnings}",
                        string.Join(", ", validationResult.Warnings.Select(w => w.Message)));
                }

                // Update last known configuration
                UpdateConfigurationSnapshot(currentConfiguration);

                _logger.LogInformation("Configuration hot-reload detected {ChangeCount} changes: {ChangedKeys}",
                    changedKeys.Count, string.Join(", ", changedKeys));
            }

            _lastSuccessfulReload = DateTime.UtcNow;
            _reloadErrorCount = 0;

            stopwatch.Stop();

            // Fire success event - this fires regardless of whether changes were detected
            // Callers should check ChangedKeysCount to determine if actual changes occurred
            ConfigurationReloaded?.Invoke(this, new ConfigurationHotReloadEventArgs
            {
                Source = "HotReload",
                ChangedKeysCount = changedKeys.Count,
                ChangedKeys = changedKeys.ToArray(),
                ReloadDuration = stopwatch.Elapsed,
                WasSuccessful = true
            });
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            // Incremented before ReloadError fires, so RetryCount and the message carry this
            // attempt's number, for example 1 on the first failure.
            _reloadErrorCount++;

            _logger.LogError(ex, "Error during configuration hot-reload check (attempt {AttemptCount})", _reloadErrorCount);
            FireReloadError("HotReload", ex, $"Hot-reload check failed (attempt {_reloadErrorCount})");

            // If we're getting repeated errors, consider backing off the check interval
            if (_reloadErrorCount > 5)
            {
                // Backoff starts with the sixth failure in a row and doubles the interval on each
                // further failure, capped at five minutes. From 30 seconds it goes to 60, 120, 240
                // and then 300 seconds, after which the equal value skips the change. An interval
                // already above five minutes is lowered to five. The success path never restores
                // the shorter interval.
                var newInterval = TimeSpan.FromMilliseconds(Math.Min(CheckInterval.TotalMilliseconds * 2, TimeSpan.FromMinutes(5).TotalMilliseconds));
                if (newInterval != CheckInterval)
                {
                    _logger.LogWarning("Too many reload errors ({ErrorCount}), increasing check interval to {NewInterval}",
                        _reloadErrorCount, newInterval);
                    CheckInterval = newInterval;

                    // The timer is rearmed only while running, so a failing manual check on a
                    // stopped service changes CheckInterval without starting the timer.
                    if (_isRunning)
                    {
                        _reloadTimer.Change(CheckInterval, CheckInterval);
                    }
                }
            }

            // Fire failure event - callers should check WasSuccessful flag
            ConfigurationReloaded?.Invoke(this, new ConfigurationHotReloadEventArgs
            {
                Source = "HotReload",
                ChangedKeysCount = 0,
                ChangedKeys = Array.Empty<string>(),
                ReloadDuration = stopwatch.Elapsed,
                WasSuccessful = false
            });
        }
    }

    /// <summary>
    /// Detects changes between the current configuration and the last known configuration
    /// </summary>
    /// <param name="currentConfiguration">Current configuration values</param>
    /// <returns>List of changed configuration keys</returns>
    private List<string> DetectChanges(IDictionary<string, string> currentConfiguration)
    {
        // Lists modified and new keys in the current dictionary's order, then removed keys; values
        // are compared with ordinal, case-sensitive string equality. Example: snapshot {A:1, B:2,
        // D:5} and current {A:1, B:3, C:4} give B and C, then D. On an exception it logs and
        // returns the keys collected so far.
        var changedKeys = new List<string>();

        try
        {
            // Check for new or modified keys
            foreach (var kvp in currentConfiguration)
            {
                if (_lastKnownConfiguration.TryGetValue(kvp.Key, out var lastValue))
                {
                    if (lastValue != kvp.Value)
                    {
                        changedKeys.Add(kvp.Key);
                        _logger.LogDebug("Configuration key changed: {Key}", kvp.Key);
                    }
                }
                else
                {
                    changedKeys.Add(kvp.Key);
                    _logger.LogDebug("New configuration key added: {Key}", kvp.Key);
                }
            }

            // Check for removed keys
            foreach (var kvp in _lastKnownConfiguration)
            {
                if (!currentConfiguration.ContainsKey(kvp.Key))
                {
                    changedKeys.Add(kvp.Key);
                    _logger.LogDebug("Configuration key removed: {Key}", kvp.Key);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error detecting configuration changes");
        }

        return changedKeys;
    }

    /// <summary>
    /// Updates the configuration snapshot with current values
    /// </summary>
    /// <param name="currentConfiguration">Current configuration values</param>
    private void UpdateConfigurationSnapshot(IDictionary<string, string> currentConfiguration)
    {
        // Clears and refills the snapshot instead of merging, so keys absent from the current set
        // are dropped.
        try
        {
            _lastKnownConfiguration.Clear();
            foreach (var kvp in currentConfiguration)
            {
                _lastKnownConfiguration.TryAdd(kvp.Key, kvp.Value);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating configuration snapshot");
        }
    }

    /// <summary>
    /// Handles configuration changes from the configuration service
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Configuration change event arguments</param>
    private void OnConfigurationServiceChanged(object? sender, ConfigurationChangedEventArgs e)
    {
        // Each change event queues its own check on the thread pool and returns at once. Because
        // ReloadNowAsync waits for the semaphore, several events in quick succession produce that
        // many checks, run one after another.
        try
        {
            _logger.LogDebug("Configuration service change detected for key: {Key}", e.Key);

            // Trigger an immediate reload check when configuration service detects changes
            // Use detached operation to avoid blocking service communication
            _ = Task.Run(async () =>
            {
                try
                {
                    await ReloadNowAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error handling configuration service change event");
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in configuration service change handler");
        }
    }

    /// <summary>
    /// Fires the reload error event safely
    /// </summary>
    /// <param name="source">Error source</param>
    /// <param name="exception">The exception that occurred</param>
    /// <param name="message">Error message</param>
    private void FireReloadError(string source, Exception exception, string message)
    {
        // RetryCount is _reloadErrorCount at the moment of the call, so validation and manual
        // failures carry the current streak without adding to it. An exception thrown by a
        // subscriber is logged and swallowed, so it cannot break the reload path.
        try
        {
            ReloadError?.Invoke(this, new ConfigurationHotReloadErrorEventArgs
            {
                Source = source,
                Exception = exception,
                ErrorMessage = message,
                RetryCount = _reloadErrorCount
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error firing reload error event");
        }
    }

    /// <summary>
    /// Disposes the hot-reload service
    /// </summary>
    public void Dispose()
    {
        // Starts StopAsync on the thread pool without waiting for it, then unsubscribes from the
        // configuration service and disposes the timer and semaphore. _disposed is set at the end
        // even if a step threw, so a second call returns at once.
        if (_disposed)
            return;

        try
        {
            // Use Task.Run to properly handle async operations without blocking
            Task.Run(async () =>
            {
                try
                {
                    await StopAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error stopping hot-reload service during disposal");
                }
            });

            // Unsubscribing stops new change events from queuing checks.
            _configurationService.ConfigurationChanged -= OnConfigurationServiceChanged;
            _reloadTimer?.Dispose();
            _reloadSemaphore?.Dispose();
            _lastKnownConfiguration.Clear();

            _logger.LogDebug("Configuration hot-reload service disposed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disposing configuration hot-reload service");
        }

        _disposed = true;
    }
}
