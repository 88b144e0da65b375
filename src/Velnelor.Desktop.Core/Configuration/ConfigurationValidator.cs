/*
 * Checks configuration in two ways and reports the findings in a ConfigurationValidationResult
 * instead of throwing. A flat key/value map has each entry checked by a string validator
 * registered for that exact key, and then the whole map goes to every registered schema validator.
 * A typed object is checked with Data Annotations and then by at most one validator registered for
 * its exact type. Validators are kept in three concurrent dictionaries, and registering under an
 * existing key, type or schema name replaces the earlier entry. The constructor pre-registers URL,
 * path, positive-integer and boolean checks for a fixed set of key names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Comprehensive configuration validator that implements the IConfigurationValidator interface.
    /// Provides multiple validation strategies including Data Annotations, custom key validators,
    /// and schema validation.
    /// </summary>
    public class ConfigurationValidator : IConfigurationValidator
    {
        private readonly ILogger<ConfigurationValidator> _logger;
        /// <summary>
        /// Lookups use the dictionary's default string comparer, which is ordinal and
        /// case-sensitive, so "loginhost" does not reach the "LoginHost" validator.
        /// ValidationResult here is not the Data Annotations type, which is written out in full
        /// where it is used.
        /// </summary>
        private readonly ConcurrentDictionary<string, Func<string, ValidationResult>> _keyValidators;
        /// <summary>
        /// Values are stored as object because each one is an IKeyValidator&lt;T&gt; for a
        /// different T. They are found by exact typeof(T), so a validator registered for a base
        /// type is not used when T is a derived type.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _typeValidators;
        /// <summary>
        /// Keyed by ISchemaValidator.SchemaName, so two validators with the same name cannot both
        /// be active.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISchemaValidator> _schemaValidators;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationValidator"/> class.
        /// </summary>
        /// <param name="logger">Logger for validation operations.</param>
        /// <exception cref="ArgumentNullException">Thrown when logger is null.</exception>
        public ConfigurationValidator(ILogger<ConfigurationValidator> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _keyValidators = new ConcurrentDictionary<string, Func<string, ValidationResult>>();
            _typeValidators = new ConcurrentDictionary<Type, object>();
            _schemaValidators = new ConcurrentDictionary<string, ISchemaValidator>();

            // Register built-in validators
            RegisterBuiltInValidators();
        }

        /// <inheritdoc />
        public async Task<ConfigurationValidationResult> ValidateAsync(
            IDictionary<string, string> configuration,
            CancellationToken cancellationToken = default)
        {
            // The result is created before the try so the outer catch can still return it,
            // together with any errors gathered before the failure.
            var result = new ConfigurationValidationResult
            {
                ValidatorName = nameof(ConfigurationValidator)
            };

            try
            {
                // Validate each key with registered validators
                foreach (var kvp in configuration)
                {
                    // ValidateKeyAsync returns an already completed task, so this await does not
                    // actually yield. Keys with no registered validator come back valid with
                    // nothing to add.
                    var keyValidation = await ValidateKeyAsync(kvp.Key, kvp.Value, cancellationToken).ConfigureAwait(false);
                    if (!keyValidation.IsValid)
                    {
                        // A key result is invalid exactly when it has errors, so this check only
                        // skips an empty AddRange.
                        result.Errors.AddRange(keyValidation.Errors);
                    }
                    result.Warnings.AddRange(keyValidation.Warnings);
                }

                // Run schema validators
                foreach (var schemaValidator in _schemaValidators.Values)
                {
                    // Each schema validator gets its own try, so one that throws becomes a single
                    // error and the rest still run. An OperationCanceledException thrown from one
                    // of them is also caught here and recorded as an error rather than ending the
                    // loop.
                    try
                    {
                        var schemaResult = await schemaValidator.ValidateAsync(configuration, cancellationToken).ConfigureAwait(false);
                        // A failed schema result that carries no message adds nothing. When no
                        // other errors exist, the overall result can therefore still be valid.
                        if (!schemaResult.IsValid && !string.IsNullOrEmpty(schemaResult.ErrorMessage))
                        {
                            result.Errors.Add(new ValidationError
                            {
                                Key = "Schema",
                                Message = schemaResult.ErrorMessage,
                                ValidatorName = schemaValidator.SchemaName
                            });
                        }

                        // Warnings are taken whether or not the schema result was valid.
                        if (!string.IsNullOrEmpty(schemaResult.WarningMessage))
                        {
                            result.Warnings.Add(new ValidationWarning
                            {
                                Key = "Schema",
                                Message = schemaResult.WarningMessage,
                                ValidatorName = schemaValidator.SchemaName
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error running schema validator: {SchemaName}", schemaValidator.SchemaName);
                        result.Errors.Add(new ValidationError
                        {
                            Key = "Schema",
                            Message = $"Schema validation failed: {ex.Message}",
                            ValidatorName = schemaValidator.SchemaName
                        });
                    }
                }

                // Validity depends only on errors. Any number of warnings still gives IsValid
                // true.
                result.IsValid = !result.Errors.Any();
                _logger.LogDebug("Configuration validation completed. Valid: {IsValid}, Errors: {ErrorCount}, Warnings: {WarningCount}",
                    result.IsValid, result.Errors.Count, result.Warnings.Count);

                return result;
            }
            catch (Exception ex)
            {
                // Reached, for example, when configuration is null, since the foreach then throws.
                // Errors already collected from earlier keys stay in the result next to the
                // "System" entry.
                _logger.LogError(ex, "Error during configuration validation");
                
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    Key = "System",
                    Message = $"Validation system error: {ex.Message}",
                    ValidatorName = nameof(ConfigurationValidator)
                });

                return result;
            }
        }

        /// <inheritdoc />
        public Task<ConfigurationValidationResult> ValidateAsync<T>(
            T configurationObject,
            CancellationToken cancellationToken = default) where T : class
        {
            // Same shape as the dictionary overload: the result is built before the try and the
            // method always returns a completed task.
            var result = new ConfigurationValidationResult
            {
                ValidatorName = nameof(ConfigurationValidator)
            };

            try
            {
                // Run Data Annotations validation
                var validationContext = new ValidationContext(configurationObject);
                // Written out in full because the unqualified ValidationResult in this class is
                // the other type, the one with Error, Warning and Success factories.
                var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                
                // validateAllProperties: true runs every validation attribute, not only
                // [Required]. The bool it returns is ignored because every failure is already in
                // validationResults. A null configurationObject makes the ValidationContext
                // constructor throw, and the outer catch handles that.
                Validator.TryValidateObject(configurationObject, validationContext, validationResults, validateAllProperties: true);

                foreach (var validationResult in validationResults)
                {
                    // Only the first member name is kept. A result that names no member, such as
                    // one from a class-level check, is filed under "Unknown".
                    var key = validationResult.MemberNames.FirstOrDefault() ?? "Unknown";
                    result.Errors.Add(new ValidationError
                    {
                        Key = key,
                        Message = validationResult.ErrorMessage ?? "Validation failed",
                        ValidatorName = "DataAnnotations"
                    });
                }

                // Check for custom type validators
                if (_typeValidators.TryGetValue(typeof(T), out var validatorObj))
                {
                    // RegisterValidator<T> is the only writer and always pairs typeof(T) with an
                    // IKeyValidator<T>, so this cast succeeds for any entry found here.
                    if (validatorObj is IKeyValidator<T> typeValidator)
                    {
                        try
                        {
                            // Runs synchronously on the calling thread. Any exception from it is
                            // turned into an error by the catch below.
                            var typeValidationResult = typeValidator.Validate(configurationObject);
                            // As with schema validators, a failure with no message is dropped
                            // silently.
                            if (!typeValidationResult.IsValid && !string.IsNullOrEmpty(typeValidationResult.ErrorMessage))
                            {
                                result.Errors.Add(new ValidationError
                                {
                                    Key = typeValidator.Key,
                                    Message = typeValidationResult.ErrorMessage,
                                    ValidatorName = typeValidator.GetType().Name
                                });
                            }

                            if (!string.IsNullOrEmpty(typeValidationResult.WarningMessage))
                            {
                                result.Warnings.Add(new ValidationWarning
                                {
                                    Key = typeValidator.Key,
                                    Message = typeValidationResult.WarningMessage,
                                    ValidatorName = typeValidator.GetType().Name
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error running custom validator for type: {Type}", typeof(T).Name);
                            result.Errors.Add(new ValidationError
                            {
                                Key = typeValidator.Key,
                                Message = $"Custom validation failed: {ex.Message}",
                                ValidatorName = typeValidator.GetType().Name
                            });
                        }
                    }
                }

                // Data Annotations errors and custom-validator errors both count toward validity,
                // while warnings do not.
                result.IsValid = !result.Errors.Any();
                return Task.FromResult(result);
            }
            catch (Exception ex)
            {
                // Catches failures outside the custom validator call, for example a null object
                // rejected by the Data Annotations setup.
                _logger.LogError(ex, "Error validating configuration object of type: {Type}", typeof(T).Name);
                
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    Key = "System",
                    Message = $"Object validation error: {ex.Message}",
                    ValidatorName = nameof(ConfigurationValidator)
                });

                return Task.FromResult(result);
            }
        }

        /// <inheritdoc />
        public Task<ConfigurationValidationResult> ValidateKeyAsync(
            string key,
            string value,
            CancellationToken cancellationToken = default)
        {
            var result = new ConfigurationValidationResult
            {
                ValidatorName = nameof(ConfigurationValidator)
            };

            try
            {
                // A null, empty or whitespace key is rejected before the lookup.
                // RegisterKeyValidator refuses such keys, so none of them could have a validator
                // anyway.
                if (string.IsNullOrWhiteSpace(key))
                {
                    result.Errors.Add(new ValidationError
                    {
                        Key = "System",
                        Message = "Configuration key cannot be null or empty",
                        ValidatorName = nameof(ConfigurationValidator)
                    });
                    result.IsValid = false;
                    return Task.FromResult(result);
                }

                // Run custom key validator if registered
                if (_keyValidators.TryGetValue(key, out var keyValidator))
                {
                    // The lookup needs an exact, case-sensitive key match. Keys that are not
                    // registered fall through to a valid, empty result.
                    try
                    {
                        // The value is passed on unchanged, possibly null. The built-in validators
                        // treat null and whitespace as an error.
                        var validationResult = keyValidator(value);
                        if (!validationResult.IsValid)
                        {
                            // Unlike the schema and type paths, a failure without a message still
                            // adds an error, using a default text.
                            result.Errors.Add(new ValidationError
                            {
                                Key = key,
                                Message = validationResult.ErrorMessage ?? "Key validation failed",
                                Value = value,
                                ValidatorName = "KeyValidator"
                            });
                        }

                        // A validator can return a warning alongside success. ValidateUrl does
                        // this for a non-HTTP scheme.
                        if (!string.IsNullOrEmpty(validationResult.WarningMessage))
                        {
                            result.Warnings.Add(new ValidationWarning
                            {
                                Key = key,
                                Message = validationResult.WarningMessage,
                                Value = value,
                                ValidatorName = "KeyValidator"
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A throwing key validator produces an error carrying the offending value,
                        // so one bad validator cannot stop ValidateAsync from checking the other
                        // keys.
                        _logger.LogError(ex, "Error running key validator for: {Key}", key);
                        result.Errors.Add(new ValidationError
                        {
                            Key = key,
                            Message = $"Key validation failed: {ex.Message}",
                            Value = value,
                            ValidatorName = "KeyValidator"
                        });
                    }
                }

                // With no registered validator, Errors is empty and the key is valid.
                result.IsValid = !result.Errors.Any();
                
                return Task.FromResult(result);
            }
            catch (Exception ex)
            {
                // A last safety net so that this method returns a failed result instead of
                // throwing to ValidateAsync.
                _logger.LogError(ex, "Error validating key: {Key}", key);
                
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    Key = key,
                    Message = $"Key validation error: {ex.Message}",
                    Value = value,
                    ValidatorName = nameof(ConfigurationValidator)
                });

                return Task.FromResult(result);
            }
        }

        /// <inheritdoc />
        public void RegisterValidator<T>(IKeyValidator<T> validator) where T : class
        {
            if (validator == null)
                throw new ArgumentNullException(nameof(validator));

            try
            {
                // The key is the compile-time generic argument, not the validator's runtime type.
                // Registering again for the same T replaces the earlier validator.
                _typeValidators.AddOrUpdate(typeof(T), validator, (k, v) => validator);
                _logger.LogDebug("Registered validator for type: {Type}", typeof(T).Name);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering validator for type: {Type}", typeof(T).Name);
                // Unlike validation, registration failures are logged and then rethrown to the
                // caller.
                throw;
            }
        }

        /// <inheritdoc />
        public void RegisterKeyValidator(string key, Func<string, ValidationResult> validator)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));
            if (validator == null)
                throw new ArgumentNullException(nameof(validator));

            try
            {
                // The last registration for a key wins, which lets callers replace the built-in
                // validators set up in the constructor.
                _keyValidators.AddOrUpdate(key, validator, (k, v) => validator);
                _logger.LogDebug("Registered key validator for: {Key}", key);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering key validator for: {Key}", key);
                throw;
            }
        }

        /// <inheritdoc />
        public void RegisterSchemaValidator(ISchemaValidator schemaValidator)
        {
            if (schemaValidator == null)
                throw new ArgumentNullException(nameof(schemaValidator));

            try
            {
                // The schema name is the dictionary key. A null SchemaName makes the dictionary
                // throw ArgumentNullException, which is logged and rethrown below.
                _schemaValidators.AddOrUpdate(schemaValidator.SchemaName, schemaValidator, (k, v) => schemaValidator);
                _logger.LogDebug("Registered schema validator: {SchemaName}", schemaValidator.SchemaName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering schema validator: {SchemaName}", schemaValidator.SchemaName);
                throw;
            }
        }

        /// <summary>
        /// Registers built-in validators for common configuration patterns.
        /// </summary>
        private void RegisterBuiltInValidators()
        {
            // Called from the constructor. Any failure is logged and swallowed, so construction
            // never fails here, but the validators after the failing call would then be missing.
            try
            {
                // URL validators
                RegisterKeyValidator("LoginHost", ValidateUrl);
                RegisterKeyValidator("APIHost", ValidateUrl);
                RegisterKeyValidator("AutoUpdateUri", ValidateUrl);
                RegisterKeyValidator("SupportUri", ValidateUrl);
                RegisterKeyValidator("WebHomeUri", ValidateUrl);

                // File path validators
                RegisterKeyValidator("CredentialFilePath", ValidateFilePath);
                // Folder keys use the folder check. Unlike the file check it does not require a
                // directory part and uses the shorter 248-character limit.
                RegisterKeyValidator("LogFolderPath", ValidateFolderPath);
                RegisterKeyValidator("FileQueueFolderPath", ValidateFolderPath);
                RegisterKeyValidator("SettingsFolderPath", ValidateFolderPath);

                // Numeric validators
                RegisterKeyValidator("ClientTimeout", ValidatePositiveInteger);
                RegisterKeyValidator("TimerIntervalSlow", ValidatePositiveInteger);
                RegisterKeyValidator("TimerIntervalFast", ValidatePositiveInteger);
                RegisterKeyValidator("PushReconnectInMinutes", ValidatePositiveInteger);
                RegisterKeyValidator("MaxFilePathLength", ValidatePositiveInteger);
                RegisterKeyValidator("MaxNumberOfRecentlyOpenedFiles", ValidatePositiveInteger);

                // Boolean validators
                RegisterKeyValidator("AutoUpdateEnabled", ValidateBoolean);
                RegisterKeyValidator("AnalyticsEnabled", ValidateBoolean);
                RegisterKeyValidator("ShowDevTools", ValidateBoolean);

                // Eighteen keys are registered above, each by exact, case-sensitive name.
                _logger.LogDebug("Registered built-in configuration validators");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering built-in validators");
            }
        }

        /// <summary>
        /// Validates a URL configuration value.
        /// </summary>
        /// <param name="value">The URL value to validate.</param>
        /// <returns>Validation result.</returns>
        private static ValidationResult ValidateUrl(string value)
        {
            // Empty or whitespace URLs are errors, not warnings, so a blank LoginHost makes the
            // configuration invalid.
            if (string.IsNullOrWhiteSpace(value))
                return ValidationResult.Error("URL cannot be null or empty");

            // Only absolute URIs are accepted. A value that does not parse as absolute is a hard
            // error.
            if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
                return ValidationResult.Error("Invalid URL format");

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return ValidationResult.Warning("URL should use HTTP or HTTPS protocol");

            return ValidationResult.Success();
        }

        /// <summary>
        /// Validates a file path configuration value.
        /// </summary>
        /// <param name="value">The file path value to validate.</param>
        /// <returns>Validation result.</returns>
        private static ValidationResult ValidateFilePath(string value)
        {
            // Blank paths are errors. Everything else is at most a warning unless the path cannot
            // be parsed.
            if (string.IsNullOrWhiteSpace(value))
                return ValidationResult.Error("File path cannot be null or empty");

            try
            {
                // GetFullPath resolves relative values against the process's current directory, so
                // the same setting can produce different lengths on different machines. An
                // unparsable path throws and ends up in the catch below.
                var fullPath = System.IO.Path.GetFullPath(value);
                
                // Check that the path includes a directory part
                if (string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(fullPath)))
                    return ValidationResult.Warning("File path should include directory");

                // The length is measured on the resolved full path. A short relative value can
                // still cross 260 characters after resolution, and it is then only a warning.
                if (fullPath.Length > 260) // Windows MAX_PATH limitation
                    return ValidationResult.Warning("File path is very long and may cause issues");

                return ValidationResult.Success();
            }
            catch
            {
                // The bare catch turns any exception from path resolution into a format error.
                return ValidationResult.Error("Invalid file path format");
            }
        }

        /// <summary>
        /// Validates a folder path configuration value.
        /// </summary>
        /// <param name="value">The folder path value to validate.</param>
        /// <returns>Validation result.</returns>
        private static ValidationResult ValidateFolderPath(string value)
        {
            // Same pattern as ValidateFilePath, with blank values treated as errors.
            if (string.IsNullOrWhiteSpace(value))
                return ValidationResult.Error("Folder path cannot be null or empty");

            try
            {
                // Relative folders are resolved against the current directory before the length
                // check.
                var fullPath = System.IO.Path.GetFullPath(value);
                
                // The limit is 248 characters. A 249-character resolved path gives a warning and
                // stays valid.
                if (fullPath.Length > 248) // Max path length for directories
                    return ValidationResult.Warning("Folder path is very long and may cause issues");

                return ValidationResult.Success();
            }
            catch
            {
                return ValidationResult.Error("Invalid folder path format");
            }
        }

        /// <summary>
        /// Validates a positive integer configuration value.
        /// </summary>
        /// <param name="value">The integer value to validate.</param>
        /// <returns>Validation result.</returns>
        private static ValidationResult ValidatePositiveInteger(string value)
        {
            // Blank values are rejected before parsing, so the error message stays specific.
            if (string.IsNullOrWhiteSpace(value))
                return ValidationResult.Error("Integer value cannot be null or empty");

            // The value must fit in an int. "3000000000" overflows and is reported as not a valid
            // integer, and "1,000" fails because group separators are not accepted by this
            // overload.
            if (!int.TryParse(value, out var intValue))
                return ValidationResult.Error("Value must be a valid integer");

            // Zero and negatives are errors, so timeouts and intervals such as ClientTimeout
            // cannot be 0.
            if (intValue <= 0)
                return ValidationResult.Error("Value must be greater than zero");

            // 1000000 passes cleanly, while 1000001 produces a warning and remains valid.
            if (intValue > 1000000)
                return ValidationResult.Warning("Value is very large and may cause performance issues");

            return ValidationResult.Success();
        }

        /// <summary>
        /// Validates a boolean configuration value.
        /// </summary>
        /// <param name="value">The boolean value to validate.</param>
        /// <returns>Validation result.</returns>
        private static ValidationResult ValidateBoolean(string value)
        {
            // Blank values are errors, so a boolean key that is present but empty makes the
            // configuration invalid.
            if (string.IsNullOrWhiteSpace(value))
                return ValidationResult.Error("Boolean value cannot be null or empty");

            // Only case is normalized, not whitespace: "Yes" and "TRUE" pass, but " true" with a
            // leading space fails.
            var lowerValue = value.ToLowerInvariant();
            // Six spellings are accepted. The value is only checked here, never converted.
            var isValid = lowerValue == "true" || lowerValue == "false" || 
                          lowerValue == "1" || lowerValue == "0" ||
                          lowerValue == "yes" || lowerValue == "no";

            // Anything else, such as "on" or "y", is an error rather than a warning.
            if (!isValid)
                return ValidationResult.Error("Value must be a valid boolean (true/false, 1/0, yes/no)");

            return ValidationResult.Success();
        }
    }
}
