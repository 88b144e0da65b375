using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Provides environment-specific configuration management with support for multiple deployment environments.
/// </summary>
public class EnvironmentSpecificConfigurationProvider : IEnvironmentConfigurationProvider
{
    private readonly ILogger<EnvironmentSpecificConfigurationProvider> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly string _configurationBasePath;
    private readonly ConcurrentDictionary<string, IDictionary<string, string>> _environmentConfigurations;
    private string _currentEnvironment;

    /// <summary>
    /// Gets the current environment name.
    /// </summary>
    public string CurrentEnvironment => _currentEnvironment;

    /// <summary>
    /// Gets the list of supported environments.
    /// </summary>
    public IEnumerable<string> SupportedEnvironments { get; private set; }

    /// <summary>
    /// Event raised when the environment changes.
    /// </summary>
    public event EventHandler<EnvironmentChangedEventArgs>? EnvironmentChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="EnvironmentSpecificConfigurationProvider"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="loggerFactory">The logger factory for creating child provider loggers.</param>
    /// <param name="configurationBasePath">The base path for configuration files.</param>
    public EnvironmentSpecificConfigurationProvider(
        ILogger<EnvironmentSpecificConfigurationProvider> logger,
        ILoggerFactory loggerFactory,
        string configurationBasePath)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        _configurationBasePath = configurationBasePath ?? throw new ArgumentNullException(nameof(configurationBasePath));

        _environmentConfigurations = new ConcurrentDictionary<string, IDictionary<string, string>>();
        // Detection runs once, here; later changes of the environment variables have no effect
        // until SetEnvironmentAsync is called.
        _currentEnvironment = DetectCurrentEnvironment();
        // The supported list is fixed at construction, so settings files added to the base path
        // afterwards are not recognised as environments.
        SupportedEnvironments = DetectSupportedEnvironments();

        _logger.LogInformation("Environment-specific configuration provider initialized. Current environment: {CurrentEnvironment}, Supported: {SupportedEnvironments}",
            _currentEnvironment, string.Join(", ", SupportedEnvironments));
    }

    /// <summary>
    /// Gets configuration for a specific environment.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>A dictionary of configuration key-value pairs for the specified environment.</returns>
    public async Task<IDictionary<string, string>> GetEnvironmentConfigurationAsync(string environment, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(environment))
        {
            throw new ArgumentException("Environment cannot be null or empty", nameof(environment));
        }

        try
        {
            // Check cache first
            if (_environmentConfigurations.TryGetValue(environment, out var cachedConfig))
            {
                // A copy is returned so callers cannot mutate the cached dictionary shared by
                // later calls.
                return new Dictionary<string, string>(cachedConfig);
            }

            // Load configuration for the environment
            var environmentConfig = await LoadEnvironmentConfigurationAsync(environment, cancellationToken).ConfigureAwait(false);
            // TryAdd keeps whichever load finished first when two callers miss the cache at once;
            // the losing result is still returned to its caller.
            _environmentConfigurations.TryAdd(environment, environmentConfig);

            return new Dictionary<string, string>(environmentConfig);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting configuration for environment: {Environment}", environment);
            // Errors never surface to the caller; an empty dictionary means either a failed load
            // or no settings at all.
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Sets the current environment.
    /// </summary>
    /// <param name="environment">The environment name to set.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>True if the environment was set successfully; otherwise, false.</returns>
    public async Task<bool> SetEnvironmentAsync(string environment, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(environment))
        {
            return false;
        }

        // The check ignores case, so "production" passes even though the stored name keeps the
        // caller's casing.
        if (!await IsEnvironmentSupportedAsync(environment, cancellationToken).ConfigureAwait(false))
        {
            _logger.LogWarning("Attempted to set unsupported environment: {Environment}", environment);
            return false;
        }

        try
        {
            var previousEnvironment = _currentEnvironment;
            // The name is stored exactly as passed, which becomes the cache key and the file-name
            // stem on the next load.
            _currentEnvironment = environment;
            // Clearing drops cached settings for every environment, not just the previous one.
            _environmentConfigurations.Clear(); // Clear cache to force reload

            _logger.LogInformation("Environment changed from {PreviousEnvironment} to {CurrentEnvironment}",
                previousEnvironment, environment);

            // Handlers run synchronously on the calling thread; an exception from a handler is
            // caught below and turns the result into false even though the environment has already
            // changed.
            EnvironmentChanged?.Invoke(this, new EnvironmentChangedEventArgs
            {
                PreviousEnvironment = previousEnvironment,
                CurrentEnvironment = environment,
                Reason = "Manual environment change"
            });

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting environment to: {Environment}", environment);
            return false;
        }
    }

    /// <summary>
    /// Determines if an environment is supported.
    /// </summary>
    /// <param name="environment">The environment name to check.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>True if the environment is supported; otherwise, false.</returns>
    public Task<bool> IsEnvironmentSupportedAsync(string environment, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(environment))
        {
            return Task.FromResult(false);
        }

        var isSupported = SupportedEnvironments.Contains(environment, StringComparer.OrdinalIgnoreCase);
        return Task.FromResult(isSupported);
    }

    /// <summary>
    /// Loads configuration for a specific environment.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The environment configuration.</returns>
    private async Task<IDictionary<string, string>> LoadEnvironmentConfigurationAsync(string environment, CancellationToken cancellationToken)
    {
        // Layers are merged in order, so a key in a later file replaces the same key from an
        // earlier one: base, then environment, then user file, then code overrides.
        var configuration = new Dictionary<string, string>();

        try
        {
            // Load base configuration
            await LoadConfigurationFile("appsettings.json", configuration, cancellationToken).ConfigureAwait(false);

            // Load environment-specific configuration
            var environmentConfigFile = $"appsettings.{environment.ToLowerInvariant()}.json";
            // The file name is lower-cased, so on a case-sensitive file system a file named with
            // capitals is never found.
            await LoadConfigurationFile(environmentConfigFile, configuration, cancellationToken).ConfigureAwait(false);

            // Load user-specific environment configuration
            var userConfigFile = $"appsettings.{environment.ToLowerInvariant()}.user.json";
            await LoadConfigurationFile(userConfigFile, configuration, cancellationToken).ConfigureAwait(false);

            // Apply environment-specific overrides
            ApplyEnvironmentSpecificOverrides(environment, configuration);

            _logger.LogDebug("Loaded {KeyCount} configuration keys for environment: {Environment}",
                configuration.Count, environment);

            return configuration;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading configuration for environment: {Environment}", environment);
            // On failure the error is passed on, so keys merged before the error are not
            // returned as a complete set.
            throw;
        }
    }

    /// <summary>
    /// Loads a configuration file if it exists.
    /// </summary>
    /// <param name="fileName">The configuration file name.</param>
    /// <param name="configuration">The configuration dictionary to update.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    private async Task LoadConfigurationFile(string fileName, IDictionary<string, string> configuration, CancellationToken cancellationToken)
    {
        try
        {
            var filePath = Path.Combine(_configurationBasePath, fileName);
            if (!File.Exists(filePath))
            {
                _logger.LogDebug("Configuration file does not exist: {FilePath}", filePath);
                // A missing file is normal and leaves the dictionary unchanged.
                return;
            }

            var jsonProvider = new JsonFileConfigurationProvider(
                _loggerFactory.CreateLogger<JsonFileConfigurationProvider>(),
                filePath,
                $"JsonFile-{fileName}",
                100,
                true,
                true);

            await jsonProvider.InitializeAsync(cancellationToken).ConfigureAwait(false);
            var fileConfig = await jsonProvider.LoadAsync(cancellationToken).ConfigureAwait(false);

            // Merge configuration (later files override earlier ones)
            foreach (var kvp in fileConfig)
            {
                // Keys are compared with the default comparer, which is case-sensitive, so
                // "APIHost" and "ApiHost" stay separate entries.
                configuration[kvp.Key] = kvp.Value;
            }

            _logger.LogDebug("Loaded configuration file: {FileName} with {KeyCount} keys", fileName, fileConfig.Count);
        }
        catch (Exception ex)
        {
            // Swallowing the error lets one bad file be skipped while the remaining layers still
            // load.
            _logger.LogWarning(ex, "Error loading configuration file: {FileName}", fileName);
            // Don't throw here - just log and continue with other config files
        }
    }

    /// <summary>
    /// Applies environment-specific configuration overrides.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="configuration">The configuration to modify.</param>
    private void ApplyEnvironmentSpecificOverrides(string environment, IDictionary<string, string> configuration)
    {
        try
        {
            // Unknown names fall back to Production, so any custom environment found on disk gets
            // the production overrides.
            var envType = ParseEnvironmentType(environment);

            switch (envType)
            {
                case ConfigurationEnvironment.Development:
                    // Overrides run after all files, so any key set here unconditionally cannot be
                    // changed by a settings file.
                    ApplyDevelopmentOverrides(configuration);
                    break;
                case ConfigurationEnvironment.Testing:
                    ApplyTestingOverrides(configuration);
                    break;
                case ConfigurationEnvironment.Staging:
                    ApplyStagingOverrides(configuration);
                    break;
                case ConfigurationEnvironment.Production:
                    ApplyProductionOverrides(configuration);
                    break;
                case ConfigurationEnvironment.Local:
                    ApplyLocalOverrides(configuration);
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying environment-specific overrides for: {Environment}", environment);
        }
    }

    /// <summary>
    /// Applies development environment overrides.
    /// </summary>
    /// <param name="configuration">The configuration to modify.</param>
    private void ApplyDevelopmentOverrides(IDictionary<string, string> configuration)
    {
        configuration["ShowDevTools"] = "1";
        configuration["AnalyticsEnabled"] = "0"; // Disable analytics in development
        // Values are milliseconds: 30000 is 30 seconds.
        configuration["ClientTimeout"] = "30000"; // Longer timeout for debugging

        // Development API endpoints (use real development environment)
        configuration["TimerIntervalSlow"] = "30000"; // Longer polling intervals for development (30 seconds)

        // Only set development endpoints if they're not already configured
        if (!configuration.ContainsKey("APIHost"))
        {
            configuration["APIHost"] = "https://api-dev.velnelor.net";
        }
        if (!configuration.ContainsKey("LoginHost"))
        {
            configuration["LoginHost"] = "https://login-dev.velnelor.net";
        }
    }

    /// <summary>
    /// Applies testing environment overrides.
    /// </summary>
    /// <param name="configuration">The configuration to modify.</param>
    private void ApplyTestingOverrides(IDictionary<string, string> configuration)
    {
        configuration["ShowDevTools"] = "0";
        configuration["AnalyticsEnabled"] = "0"; // Disable analytics in testing
        configuration["AutoUpdateEnabled"] = "0"; // Disable auto-updates in testing
        // 10000 ms, i.e. 10 seconds.
        configuration["ClientTimeout"] = "10000"; // Shorter timeout for faster tests

        // Testing environment endpoints
        if (!configuration.ContainsKey("APIHost"))
        {
            configuration["APIHost"] = "https://api-test.velnelor.net";
        }
        if (!configuration.ContainsKey("LoginHost"))
        {
            configuration["LoginHost"] = "https://login-test.velnelor.net";
        }
    }

    /// <summary>
    /// Applies staging environment overrides.
    /// </summary>
    /// <param name="configuration">The configuration to modify.</param>
    private void ApplyStagingOverrides(IDictionary<string, string> configuration)
    {
        configuration["ShowDevTools"] = "0";
        configuration["AnalyticsEnabled"] = "1"; // Enable analytics in staging
        configuration["AutoUpdateEnabled"] = "0"; // Disable auto-updates in staging

        // Staging environment endpoints
        if (!configuration.ContainsKey("APIHost"))
        {
            configuration["APIHost"] = "https://api-staging.velnelor.com";
        }
        if (!configuration.ContainsKey("LoginHost"))
        {
            configuration["LoginHost"] = "https://login-staging.velnelor.com";
        }
    }

    /// <summary>
    /// Applies production environment overrides.
    /// </summary>
    /// <param name="configuration">The configuration to modify.</param>
    private void ApplyProductionOverrides(IDictionary<string, string> configuration)
    {
        configuration["ShowDevTools"] = "0";
        configuration["AnalyticsEnabled"] = "1"; // Enable analytics in production
        configuration["AutoUpdateEnabled"] = "1"; // Enable auto-updates in production

        // Production API endpoints (use config if available, otherwise default)
        if (!configuration.ContainsKey("APIHost"))
        {
            configuration["APIHost"] = "https://api.velnelor.com";
        }
        if (!configuration.ContainsKey("LoginHost"))
        {
            configuration["LoginHost"] = "https://login.velnelor.com";
        }

        // Production optimizations
        configuration["PreOpenDelayMs"] = "2500"; // Reduced delay for production performance
        // 1200000 ms is 20 minutes.
        configuration["ClientTimeoutForUploadDownloadOfFile"] = "1200000"; // Extended timeout for large files
    }

    /// <summary>
    /// Applies local environment overrides.
    /// </summary>
    /// <param name="configuration">The configuration to modify.</param>
    private void ApplyLocalOverrides(IDictionary<string, string> configuration)
    {
        configuration["ShowDevTools"] = "1";
        configuration["AnalyticsEnabled"] = "0"; // Disable analytics in local
        configuration["AutoUpdateEnabled"] = "0"; // Disable auto-updates in local

        // Local development endpoints
        configuration["APIHost"] = "http://localhost:8080";
        // Plain HTTP here makes the schema validator report an insecure-protocol warning for both
        // hosts.
        configuration["LoginHost"] = "http://localhost:8080";
    }

    /// <summary>
    /// Detects the current environment from various sources.
    /// </summary>
    /// <returns>The detected environment name.</returns>
    private string DetectCurrentEnvironment()
    {
        try
        {
            // Check environment variable first
            var envVar = Environment.GetEnvironmentVariable("VELNELOR_ENVIRONMENT") ??
                         Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ??
                         Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT");

            if (!string.IsNullOrWhiteSpace(envVar))
            {
                // The first non-null variable wins even if it is whitespace; in that case the
                // later variables are not consulted and detection falls through to the checks
                // below.
                return envVar;
            }

            // Check if we're in debug mode
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return "Development";
            }

            // Check for testing indicators
            var assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The match is against the whole path, so any directory containing "test" (for example
            // "latest") selects Testing.
            if (assemblyLocation.Contains("test", StringComparison.OrdinalIgnoreCase) ||
                assemblyLocation.Contains("staging", StringComparison.OrdinalIgnoreCase))
            {
                // "test" is checked first, so a path containing both words yields Testing.
                return assemblyLocation.Contains("test", StringComparison.OrdinalIgnoreCase) ? "Testing" : "Staging";
            }

            // Default to production for release builds
            return "Production";
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error detecting current environment, defaulting to Production");
            return "Production";
        }
    }

    /// <summary>
    /// Detects supported environments based on available configuration files.
    /// </summary>
    /// <returns>The list of supported environment names.</returns>
    private IEnumerable<string> DetectSupportedEnvironments()
    {
        try
        {
            var environments = new List<string>
            {
                "Production",
                "Development",
                "Testing",
                "Staging",
                "Local"
            };

            // Scan for environment-specific configuration files
            if (Directory.Exists(_configurationBasePath))
            {
                // The pattern also matches user files such as "appsettings.dev.user.json"; the
                // filter below removes them.
                var configFiles = Directory.GetFiles(_configurationBasePath, "appsettings.*.json")
                    .Select(Path.GetFileName)
                    .Where(name => name != null && name.StartsWith("appsettings.") && name.EndsWith(".json") && !name.EndsWith(".user.json"))
                    .ToList();

                foreach (var configFile in configFiles)
                {
                    // Example: "appsettings.qa.json" becomes "qa". Replace removes every
                    // occurrence, not only the prefix and suffix.
                    var envName = configFile!.Replace("appsettings.", "").Replace(".json", "");
                    if (!string.IsNullOrWhiteSpace(envName) && !environments.Contains(envName, StringComparer.OrdinalIgnoreCase))
                    {
                        environments.Add(envName);
                    }
                }
            }

            // Built-in names come first, so on a case-insensitive clash the built-in spelling is
            // kept.
            return environments.Distinct(StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error detecting supported environments");
            // The fallback list is narrower than the normal one, so Testing, Staging and Local
            // would be rejected by SetEnvironmentAsync.
            return new[] { "Production", "Development" };
        }
    }

    /// <summary>
    /// Parses an environment name to an environment type.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <returns>The environment type.</returns>
    private static ConfigurationEnvironment ParseEnvironmentType(string environment)
    {
        // Matching ignores case, and numeric strings also parse as enum values.
        if (Enum.TryParse<ConfigurationEnvironment>(environment, true, out var envType))
        {
            return envType;
        }

        // Short aliases only apply when the full enum name did not parse.
        return environment.ToLowerInvariant() switch
        {
            "dev" => ConfigurationEnvironment.Development,
            "test" => ConfigurationEnvironment.Testing,
            "stage" => ConfigurationEnvironment.Staging,
            "prod" => ConfigurationEnvironment.Production,
            "localhost" => ConfigurationEnvironment.Local,
            _ => ConfigurationEnvironment.Production
        };
    }
}
