/*
 * Checks a flat key/value configuration map against fixed rules and turns all findings into one
 * ValidationResult. ValidateAsync runs four static passes in a fixed order, and each pass appends
 * messages to shared error and warning lists. Errors outrank warnings: any error gives an Error
 * result joining only the errors with "; ", and warnings are reported only when no error exists.
 * Values are read as strings, and numeric rules apply only when int.TryParse succeeds, so a
 * missing or non-numeric value skips its rule without any message.
 */
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Provides schema validation for Velnelor Desktop configuration.
/// </summary>
public class VelnelorConfigurationSchema : ISchemaValidator
{
    private readonly ILogger<VelnelorConfigurationSchema> _logger;

    /// <summary>
    /// Gets the schema name.
    /// </summary>
    public string SchemaName => "VelnelorDesktop";

    /// <summary>
    /// Initializes a new instance of the <see cref="VelnelorConfigurationSchema"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    public VelnelorConfigurationSchema(ILogger<VelnelorConfigurationSchema> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Validates the configuration against the Velnelor Desktop schema.
    /// </summary>
    /// <param name="configuration">The configuration to validate.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The validation result.</returns>
    public Task<ValidationResult> ValidateAsync(IDictionary<string, string> configuration, CancellationToken cancellationToken = default)
    {
        // All work runs synchronously, and the returned task is already completed; the
        // cancellation token is never read.
        try
        {
            var errors = new List<string>();
            var warnings = new List<string>();

            // Validate required keys
            ValidateRequiredKeys(configuration, errors);

            // Validate key relationships
            ValidateKeyRelationships(configuration, errors, warnings);

            // Validate value constraints
            ValidateValueConstraints(configuration, errors, warnings);

            // Validate security settings
            ValidateSecuritySettings(configuration, warnings);

            // When both lists have entries, the warnings are dropped. For example, a missing
            // ClientId plus an HTTP LoginHost gives only Error("Required configuration key
            // 'ClientId' is missing or empty").
            if (errors.Any())
            {
                return Task.FromResult(ValidationResult.Error(string.Join("; ", errors)));
            }

            if (warnings.Any())
            {
                return Task.FromResult(ValidationResult.Warning(string.Join("; ", warnings)));
            }

            return Task.FromResult(ValidationResult.Success());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating Velnelor configuration schema");
            // Any exception from a pass ends up here instead of propagating. For example, a null
            // map fails at the first ContainsKey call and becomes an Error carrying that
            // exception's message.
            return Task.FromResult(ValidationResult.Error($"Schema validation failed: {ex.Message}"));
        }
    }

    /// <summary>
    /// Validates that all required configuration keys are present.
    /// </summary>
    private static void ValidateRequiredKeys(IDictionary<string, string> configuration, List<string> errors)
    {
        // Each of these five keys must exist with non-whitespace content. A key mapped to "  "
        // counts as missing, and each absent key adds its own separate error.
        var requiredKeys = new[]
        {
            "TopLevelDomain", "ClientId", "RedirectUri", "LoginHost", "APIHost"
        };

        foreach (var key in requiredKeys)
        {
            if (!configuration.ContainsKey(key) || string.IsNullOrWhiteSpace(configuration[key]))
            {
                errors.Add($"Required configuration key '{key}' is missing or empty");
            }
        }
    }

    /// <summary>
    /// Validates relationships between configuration keys.
    /// </summary>
    private static void ValidateKeyRelationships(IDictionary<string, string> configuration, List<string> errors, List<string> warnings)
    {
        // Validate domain consistency
        if (configuration.TryGetValue("TopLevelDomain", out var topLevelDomain) &&
            !string.IsNullOrWhiteSpace(topLevelDomain))
        {
            if (configuration.TryGetValue("LoginHost", out var loginHost) &&
                !string.IsNullOrWhiteSpace(loginHost) &&
                !loginHost.Contains($".{topLevelDomain}"))
            {
                warnings.Add($"LoginHost '{loginHost}' does not match TopLevelDomain '{topLevelDomain}'");
            }

            if (configuration.TryGetValue("APIHost", out var apiHost) &&
                !string.IsNullOrWhiteSpace(apiHost) &&
                !apiHost.Contains($".{topLevelDomain}"))
            {
                warnings.Add($"APIHost '{apiHost}' does not match TopLevelDomain '{topLevelDomain}'");
            }
        }

        // Validate timer relationships
        if (configuration.TryGetValue("TimerIntervalFast", out var fastTimer) &&
            int.TryParse(fastTimer, out var fastMs) &&
            configuration.TryGetValue("TimerIntervalSlow", out var slowTimer) &&
            int.TryParse(slowTimer, out var slowMs) &&
            fastMs >= slowMs)
        {
            // This fires only when both timers parse and fast is not below slow. For example,
            // 10000 and 10000 is an error, while a missing or unparsable key on either side skips
            // the check.
            errors.Add("TimerIntervalFast should be less than TimerIntervalSlow");
        }

        // Validate consumer settings reasonableness
        var consumerKeys = new[] { "ConsumerCountDownloadAndOpen", "ConsumerCountDownloadOther", "ConsumerCountUpload", "ConsumerCountMetaData" };
        // Only parsable counts are summed; missing or non-numeric keys add zero.
        var totalConsumers = 0;

        foreach (var key in consumerKeys)
        {
            if (configuration.TryGetValue(key, out var value) &&
                int.TryParse(value, out var count))
            {
                totalConsumers += count;
            }
        }

        // The limit scales with the machine. On 4 logical processors the limit is 8, so the
        // default 3+3+1+1=8 is not a warning, but one more consumer would be.
        if (totalConsumers > Environment.ProcessorCount * 2)
        {
            warnings.Add($"Total consumer threads ({totalConsumers}) exceeds recommended limit ({Environment.ProcessorCount * 2})");
        }
    }

    /// <summary>
    /// Validates value constraints for configuration settings.
    /// </summary>
    private static void ValidateValueConstraints(IDictionary<string, string> configuration, List<string> errors, List<string> warnings)
    {
        // Validate timeout values
        if (configuration.TryGetValue("ClientTimeout", out var timeout) &&
            int.TryParse(timeout, out var timeoutMs))
        {
            // Both bounds are exclusive, so 1000 and 300000 pass quietly, while 999 or 300001
            // warns.
            if (timeoutMs < 1000)
            {
                warnings.Add("ClientTimeout is very low and may cause timeouts");
            }
            else if (timeoutMs > 300000) // 5 minutes
            {
                warnings.Add("ClientTimeout is very high and may impact user experience");
            }
        }

        // Validate file path length
        if (configuration.TryGetValue("MaxFilePathLength", out var pathLength) &&
            int.TryParse(pathLength, out var pathLengthValue))
        {
            // 260 itself passes, and so does 100; 261 or 99 adds a warning.
            if (pathLengthValue > 260) // Windows MAX_PATH
            {
                warnings.Add("MaxFilePathLength exceeds Windows path length limit (260 characters)");
            }
            else if (pathLengthValue < 100)
            {
                warnings.Add("MaxFilePathLength is very short and may limit functionality");
            }
        }

        // Validate recent files count
        if (configuration.TryGetValue("MaxNumberOfRecentlyOpenedFiles", out var recentFilesCount) &&
            int.TryParse(recentFilesCount, out var recentFilesValue))
        {
            if (recentFilesValue > 1000)
            {
                warnings.Add("MaxNumberOfRecentlyOpenedFiles is very high and may impact performance");
            }
            else if (recentFilesValue < 5)
            {
                warnings.Add("MaxNumberOfRecentlyOpenedFiles is very low and may impact usability");
            }
        }

        // Validate reconnect interval
        if (configuration.TryGetValue("PushReconnectInMinutes", out var reconnectInterval) &&
            int.TryParse(reconnectInterval, out var reconnectMinutes))
        {
            // This is the only rule in this pass that adds an error: 0 or a negative value fails
            // validation, while anything above 1440 only warns.
            if (reconnectMinutes < 1)
            {
                errors.Add("PushReconnectInMinutes must be at least 1 minute");
            }
            else if (reconnectMinutes > 1440) // Max 1 day
            {
                warnings.Add("PushReconnectInMinutes is very high and may impact real-time updates");
            }
        }
    }

    /// <summary>
    /// Validates security-related configuration settings.
    /// </summary>
    private static void ValidateSecuritySettings(IDictionary<string, string> configuration, List<string> warnings)
    {
        // Check for HTTP URLs in production-like environments
        var urlKeys = new[] { "LoginHost", "APIHost", "AutoUpdateUri", "WebHomeUri" };
        foreach (var key in urlKeys)
        {
            if (configuration.TryGetValue(key, out var url) &&
                !string.IsNullOrWhiteSpace(url) &&
                url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                warnings.Add($"{key} uses insecure HTTP protocol, consider using HTTPS");
            }
        }

        // Check for debugging features in production
        if (configuration.TryGetValue("ShowDevTools", out var devTools) &&
            devTools == "1")
        {
            // The flag compares against the exact string "1", so "true" or "yes" adds no warning
            // here.
            warnings.Add("ShowDevTools is enabled, ensure this is intended for production environments");
        }

        // Check analytics settings
        if (configuration.TryGetValue("AnalyticsEnabled", out var analytics) &&
            analytics != "1")
        {
            // Unlike the dev-tools check, any value other than exactly "1" warns, including "true"
            // and the empty string. An absent key adds nothing.
            warnings.Add("Analytics is disabled, this may impact product improvement and support");
        }

        // Check auto-update settings
        if (configuration.TryGetValue("AutoUpdateEnabled", out var autoUpdate) &&
            autoUpdate != "1")
        {
            // This follows the same rule as the analytics check: a present value other than "1"
            // warns, and an absent key is ignored.
            warnings.Add("Auto-update is disabled, users may miss important security updates");
        }
    }
}
