/*
 * Manages key/value settings on top of IModernConfigurationService, using a validator, an
 * encryption service and an environment provider to list, edit, import, export, back up, restore
 * and validate them. The listing methods ask the store for every key and turn each into a
 * ConfigurationKeyInfo through GetKeyInfoAsync, which reads the value, detects encryption,
 * validates it and guesses a data type. UpdateKeyAsync and ImportConfigurationAsync validate
 * before writing, and successful updates, deletes, imports and restores raise
 * ConfigurationChanged. A backup is the export with encrypted values included, written as JSON,
 * and a restore sends that JSON's Configuration object back through ImportConfigurationAsync. The
 * info, listing, export and reload methods log and rethrow, GetKeyInfoAsync returns null, and the
 * others log and return false.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Implementation of configuration management service
/// </summary>
public class ConfigurationManagementService : IConfigurationManagementService
{
    private readonly ILogger<ConfigurationManagementService> _logger;
    /// <summary>
    /// Backing store: every read, write, remove and reload in this class goes through it.
    /// </summary>
    private readonly IModernConfigurationService _configurationService;
    /// <summary>
    /// Used per key (ValidateKeyAsync) by GetKeyInfoAsync and UpdateKeyAsync, and on a whole
    /// dictionary (ValidateAsync) by import and full validation.
    /// </summary>
    private readonly IConfigurationValidator _validator;
    /// <summary>
    /// Detects encrypted values for masking and export, and encrypts new values in UpdateKeyAsync.
    /// </summary>
    private readonly IConfigurationEncryptionService _encryptionService;
    /// <summary>
    /// Supplies the environment names reported in the info summary and stamped into backups.
    /// </summary>
    private readonly IEnvironmentConfigurationProvider _environmentProvider;

    /// <summary>
    /// Raised inline, inside the raising method's try block, after the store has been changed, so
    /// handlers run before that method returns.
    /// </summary>
    public event EventHandler<ConfigurationManagementEventArgs>? ConfigurationChanged;

    public ConfigurationManagementService(
        ILogger<ConfigurationManagementService> logger,
        IModernConfigurationService configurationService,
        IConfigurationValidator validator,
        IConfigurationEncryptionService encryptionService,
        IEnvironmentConfigurationProvider environmentProvider)
    {
        // Every dependency is required, so the methods below dereference the fields without null
        // checks.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        _encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
        _environmentProvider = environmentProvider ?? throw new ArgumentNullException(nameof(environmentProvider));
    }

    /// <inheritdoc/>
    public async Task<ConfigurationManagementInfo> GetConfigurationInfoAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Passes "*" as the pattern to ask the store for every key.
            var allKeys = await _configurationService.GetKeysAsync("*", cancellationToken).ConfigureAwait(false);
            var keyInfos = new List<ConfigurationKeyInfo>();

            foreach (var key in allKeys)
            {
                // A null result (blank key, no string value, or a lookup that threw) is dropped,
                // so the counts below cover only keys that resolved.
                var keyInfo = await GetKeyInfoAsync(key, cancellationToken).ConfigureAwait(false);
                if (keyInfo != null)
                {
                    keyInfos.Add(keyInfo);
                }
            }

            // Every entry is counted in exactly one of ValidKeys and InvalidKeys, so they add up
            // to TotalKeys; Providers is a fixed list rather than queried, and LastReload is the
            // time of this call.
            var info = new ConfigurationManagementInfo
            {
                TotalKeys = keyInfos.Count,
                EncryptedKeys = keyInfos.Count(k => k.IsEncrypted),
                ValidKeys = keyInfos.Count(k => k.IsValid),
                InvalidKeys = keyInfos.Count(k => !k.IsValid),
                Providers = new[] { "JsonFile", "Environment", "Registry", "InMemory" },
                LastReload = DateTime.UtcNow,
                Environments = _environmentProvider.SupportedEnvironments,
                CurrentEnvironment = _environmentProvider.CurrentEnvironment
            };

            return info;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting configuration info");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<ConfigurationKeyInfo>> GetAllKeysAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var allKeys = await _configurationService.GetKeysAsync("*", cancellationToken).ConfigureAwait(false);
            var keyInfos = new List<ConfigurationKeyInfo>();

            foreach (var key in allKeys)
            {
                var keyInfo = await GetKeyInfoAsync(key, cancellationToken).ConfigureAwait(false);
                if (keyInfo != null)
                {
                    keyInfos.Add(keyInfo);
                }
            }

            // Sorted by key with the default string comparer, which is culture-sensitive rather
            // than ordinal.
            return keyInfos.OrderBy(k => k.Key);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all configuration keys");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<ConfigurationKeyInfo?> GetKeyInfoAsync(string key, CancellationToken cancellationToken = default)
    {
        // A blank key returns null without touching the store.
        if (string.IsNullOrWhiteSpace(key))
            return null;

        try
        {
            // Null is passed as the default value, and a null result is treated as the key having
            // no value.
            var value = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
            if (value == null)
                return null;

            var isEncrypted = await _encryptionService.IsValueEncryptedAsync(value, cancellationToken).ConfigureAwait(false);
            // Only DisplayValue is masked; Value still carries the stored, encrypted text.
            var displayValue = isEncrypted ? "***ENCRYPTED***" : value;

            // The stored value is validated, so for an encrypted key the validator sees the
            // encrypted form.
            var validationResult = await _validator.ValidateKeyAsync(key, value, cancellationToken).ConfigureAwait(false);

            // IsReadOnly, Source and the data type are computed here rather than read from the
            // store, LastModified is the query time, and only the first validation error's message
            // is kept.
            return new ConfigurationKeyInfo
            {
                Key = key,
                Value = value,
                DisplayValue = displayValue,
                IsEncrypted = isEncrypted,
                IsReadOnly = false,
                IsValid = validationResult.IsValid,
                Source = "Configuration",
                DataType = InferDataType(value),
                ValidationError = validationResult.Errors.FirstOrDefault()?.Message,
                Description = GetKeyDescription(key),
                LastModified = DateTime.UtcNow
            };
        }
        catch (Exception ex)
        {
            // Failures become null so the listing methods skip this key instead of failing the
            // whole listing.
            _logger.LogError(ex, "Error getting key info for: {Key}", key);
            return null;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> UpdateKeyAsync(string key, string value, bool encrypt = false, CancellationToken cancellationToken = default)
    {
        // A blank key is rejected before anything is read or written.
        if (string.IsNullOrWhiteSpace(key))
            return false;

        try
        {
            // Read before writing so the event can report the previous value and choose Added or
            // Updated.
            var oldValue = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
            string finalValue;

            if (encrypt)
            {
                // Encryption happens before validation, under the key identifier "default", so the
                // validator checks the encrypted text.
                finalValue = await _encryptionService.EncryptValueAsync(value, "default", cancellationToken).ConfigureAwait(false);
            }
            else
            {
                finalValue = value;
            }

            // Validate the new value
            var validationResult = await _validator.ValidateKeyAsync(key, finalValue, cancellationToken).ConfigureAwait(false);
            // A rejected value is neither written nor announced.
            if (!validationResult.IsValid)
            {
                _logger.LogWarning("Validation failed for key {Key}: {Errors}", key,
                    string.Join(", ", validationResult.Errors.Select(e => e.Message)));
                return false;
            }

            await _configurationService.SetAsync(key, finalValue, cancellationToken).ConfigureAwait(false);

            // Operation is Added when the key had no prior value, otherwise Updated.
            ConfigurationChanged?.Invoke(this, new ConfigurationManagementEventArgs
            {
                Key = key,
                OldValue = oldValue,
                NewValue = finalValue,
                Operation = oldValue == null ? ConfigurationChangeOperation.Added : ConfigurationChangeOperation.Updated,
                Source = "ConfigurationManagement"
            });

            // The encrypt flag is logged; the value itself is not.
            _logger.LogInformation("Configuration key updated: {Key} (encrypted: {IsEncrypted})", key, encrypt);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating configuration key: {Key}", key);
            return false;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteKeyAsync(string key, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(key))
            return false;

        try
        {
            // A missing key returns false with no remove call and no event.
            var oldValue = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
            if (oldValue == null)
                return false; // Key doesn't exist

            await _configurationService.RemoveAsync(key, cancellationToken).ConfigureAwait(false);

            ConfigurationChanged?.Invoke(this, new ConfigurationManagementEventArgs
            {
                Key = key,
                OldValue = oldValue,
                NewValue = null,
                Operation = ConfigurationChangeOperation.Deleted,
                Source = "ConfigurationManagement"
            });

            _logger.LogInformation("Configuration key deleted: {Key}", key);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting configuration key: {Key}", key);
            return false;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> ImportConfigurationAsync(IDictionary<string, string> configuration, CancellationToken cancellationToken = default)
    {
        try
        {
            // Validate the entire configuration first
            var validationResult = await _validator.ValidateAsync(configuration, cancellationToken).ConfigureAwait(false);
            if (!validationResult.IsValid)
            {
                _logger.LogWarning("Configuration validation failed during import: {Errors}",
                    string.Join(", ", validationResult.Errors.Select(e => e.Message)));
                return false;
            }

            // Import all keys
            foreach (var kvp in configuration)
            {
                // Empty keys and null values are skipped without notice; keys are written one at a
                // time, so an exception partway leaves the earlier keys written and returns false.
                if (!string.IsNullOrEmpty(kvp.Key) && kvp.Value != null)
                {
                    await _configurationService.SetAsync(kvp.Key, kvp.Value, cancellationToken).ConfigureAwait(false);
                }
            }

            // One event stands for the whole import and carries no old or new values.
            ConfigurationChanged?.Invoke(this, new ConfigurationManagementEventArgs
            {
                Key = "BULK_IMPORT",
                Operation = ConfigurationChangeOperation.Imported,
                Source = "ConfigurationManagement"
            });

            // configuration.Count includes any entries skipped above.
            _logger.LogInformation("Configuration imported successfully with {KeyCount} keys", configuration.Count);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error importing configuration");
            return false;
        }
    }

    /// <inheritdoc/>
    public async Task<IDictionary<string, string>> ExportConfigurationAsync(bool includeEncrypted = false, CancellationToken cancellationToken = default)
    {
        try
        {
            // Values are read one key at a time after the key list is fetched.
            var allKeys = await _configurationService.GetKeysAsync("*", cancellationToken).ConfigureAwait(false);
            var result = new Dictionary<string, string>();

            foreach (var key in allKeys)
            {
                // Keys whose value reads as null are left out of the export.
                var value = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
                if (value != null)
                {
                    var isEncrypted = await _encryptionService.IsValueEncryptedAsync(value, cancellationToken).ConfigureAwait(false);
                    
                    // An encrypted value with includeEncrypted false still keeps its key, mapped
                    // to a placeholder; for example "Db" holding ciphertext exports as
                    // "***ENCRYPTED_VALUE_EXCLUDED***".
                    if (!isEncrypted || includeEncrypted)
                    {
                        result[key] = value;
                    }
                    else
                    {
                        result[key] = "***ENCRYPTED_VALUE_EXCLUDED***";
                    }
                }
            }

            _logger.LogDebug("Configuration exported with {KeyCount} keys", result.Count);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error exporting configuration");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> BackupConfigurationAsync(string backupPath, CancellationToken cancellationToken = default)
    {
        try
        {
            // Encrypted values go into the backup in their encrypted form, not decrypted.
            var configuration = await ExportConfigurationAsync(includeEncrypted: true, cancellationToken).ConfigureAwait(false);
            
            // Restore reads only the Configuration property; the timestamp, environment and
            // version are carried for reference.
            var backupData = new
            {
                Timestamp = DateTime.UtcNow,
                Environment = _environmentProvider.CurrentEnvironment,
                Version = "1.0",
                Configuration = configuration
            };

            // Serialized as indented JSON, so the backup file is readable by hand.
            var json = JsonSerializer.Serialize(backupData, new JsonSerializerOptions { WriteIndented = true });
            
            // Ensure the directory exists
            var directory = Path.GetDirectoryName(backupPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // An existing file at backupPath is overwritten.
            await File.WriteAllTextAsync(backupPath, json, cancellationToken).ConfigureAwait(false);

            _logger.LogInformation("Configuration backed up to: {BackupPath}", backupPath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error backing up configuration to: {BackupPath}", backupPath);
            return false;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> RestoreConfigurationAsync(string backupPath, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing file returns false before any parsing.
            if (!File.Exists(backupPath))
            {
                _logger.LogWarning("Backup file does not exist: {BackupPath}", backupPath);
                return false;
            }

            var json = await File.ReadAllTextAsync(backupPath, cancellationToken).ConfigureAwait(false);
            // Malformed JSON throws JsonException, and TryGetProperty below throws if the root is
            // not an object; both are caught below and give false.
            var backupData = JsonSerializer.Deserialize<JsonElement>(json);

            if (!backupData.TryGetProperty("Configuration", out var configElement))
            {
                _logger.LogWarning("Invalid backup file format: {BackupPath}", backupPath);
                return false;
            }

            // Every value must be a JSON string to fit Dictionary<string, string>, so a number or
            // boolean value throws and the restore returns false; a literal null gives the null
            // checked next.
            var configuration = JsonSerializer.Deserialize<Dictionary<string, string>>(configElement.GetRawText());
            if (configuration == null)
            {
                _logger.LogWarning("Could not deserialize configuration from backup: {BackupPath}", backupPath);
                return false;
            }

            // Going through import applies the same whole-dictionary validation and raises its
            // Imported event, so subscribers see Imported and then Restored.
            var success = await ImportConfigurationAsync(configuration, cancellationToken).ConfigureAwait(false);
            
            if (success)
            {
                ConfigurationChanged?.Invoke(this, new ConfigurationManagementEventArgs
                {
                    Key = "BULK_RESTORE",
                    Operation = ConfigurationChangeOperation.Restored,
                    Source = "ConfigurationManagement"
                });

                _logger.LogInformation("Configuration restored from: {BackupPath}", backupPath);
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error restoring configuration from: {BackupPath}", backupPath);
            return false;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> ValidateConfigurationAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Collects the full current configuration so the validator can check cross-key rules
            // as well as single keys.
            var allKeys = await _configurationService.GetKeysAsync("*", cancellationToken).ConfigureAwait(false);
            var configuration = new Dictionary<string, string>();

            foreach (var key in allKeys)
            {
                var value = await _configurationService.GetStringAsync(key, null, cancellationToken).ConfigureAwait(false);
                // A key whose value reads as null is still added, with a null entry, despite the
                // null-forgiving operator.
                configuration[key] = value!;
            }

            var validationResult = await _validator.ValidateAsync(configuration, cancellationToken).ConfigureAwait(false);
            
            if (!validationResult.IsValid)
            {
                _logger.LogWarning("Configuration validation failed: {Errors}", 
                    string.Join(", ", validationResult.Errors.Select(e => e.Message)));
            }

            // Warnings are logged but do not affect the returned result.
            if (validationResult.Warnings.Any())
            {
                _logger.LogWarning("Configuration validation warnings: {Warnings}", 
                    string.Join(", ", validationResult.Warnings.Select(w => w.Message)));
            }

            // Only IsValid decides the result; errors were logged above.
            return validationResult.IsValid;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating configuration");
            return false;
        }
    }

    /// <inheritdoc/>
    public async Task ReloadConfigurationAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Unlike the mutating methods, a reload failure is rethrown to the caller after
            // logging.
            await _configurationService.ReloadAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Configuration reloaded successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reloading configuration");
            throw;
        }
    }

    private static string InferDataType(string value)
    {
        // Empty input counts as a plain string.
        if (string.IsNullOrEmpty(value))
            return "string";

        // Try to infer data type from the value
        if (bool.TryParse(value, out _))
            return "boolean";
        if (int.TryParse(value, out _))
            return "integer";
        // Also catches whole numbers outside the int range, such as "9999999999", and exponent
        // forms such as "1e3".
        if (double.TryParse(value, out _))
            return "number";
        if (Uri.TryCreate(value, UriKind.Absolute, out _))
            return "url";
        // Reached only for values that none of the checks above accepted.
        if (Path.IsPathFullyQualified(value))
            return "path";

        return "string";
    }

    /// <summary>
    /// Matches substrings of the lower-cased key and the first matching arm wins: "ApiKey" is
    /// marked sensitive, "ServiceUrl" an endpoint, "MaxRetryCount" a numeric limit, and a key
    /// matching none gets null.
    /// </summary>
    private static string? GetKeyDescription(string key)
    {
        // Common configuration key descriptions
        return key.ToLowerInvariant() switch
        {
            var k when k.Contains("password") || k.Contains("secret") || k.Contains("key") => "Sensitive credential or secret",
            var k when k.Contains("url") || k.Contains("uri") || k.Contains("endpoint") => "Service endpoint or URL",
            var k when k.Contains("timeout") || k.Contains("interval") => "Time duration in milliseconds",
            var k when k.Contains("path") || k.Contains("directory") || k.Contains("folder") => "File system path",
            var k when k.Contains("enabled") || k.Contains("disabled") => "Boolean feature flag",
            var k when k.Contains("count") || k.Contains("limit") || k.Contains("max") => "Numeric limit or count",
            _ => null
        };
    }
}
