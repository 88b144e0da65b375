using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Environment variable configuration provider that loads configuration from environment variables.
    /// This provider is read-only as it cannot persist changes back to environment variables.
    /// </summary>
    public class EnvironmentConfigurationProvider : IConfigurationProvider, IDisposable
    {
        private readonly ILogger<EnvironmentConfigurationProvider> _logger;
        private readonly string _prefix;
        private readonly string _separator;
        private bool _disposed;

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public int Priority { get; }

        /// <inheritdoc />
        public bool SupportsHotReload => false; // Environment variables are typically set at startup

        /// <inheritdoc />
        public bool IsReadOnly => true;

        /// <inheritdoc />
        public event EventHandler<ConfigurationDataChangedEventArgs>? DataChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentConfigurationProvider"/> class.
        /// </summary>
        /// <param name="logger">Logger for configuration operations.</param>
        /// <param name="prefix">Environment variable prefix to filter on (default: "VELNELOR_").</param>
        /// <param name="separator">Separator for nested keys (default: "__").</param>
        /// <param name="name">Provider name (default: "Environment").</param>
        /// <param name="priority">Provider priority (default: 200).</param>
        /// <exception cref="ArgumentNullException">Thrown when logger, prefix or separator is null.</exception>
        public EnvironmentConfigurationProvider(
            ILogger<EnvironmentConfigurationProvider> logger,
            string prefix = "VELNELOR_",
            string separator = "__",
            string name = "Environment",
            int priority = 200)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));
            _separator = separator ?? throw new ArgumentNullException(nameof(separator));
            Name = name;
            Priority = priority;
        }

        /// <inheritdoc />
        public Task<bool> InitializeAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogDebug("EnvironmentConfigurationProvider initialized with prefix: {Prefix}", _prefix);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error initializing EnvironmentConfigurationProvider");
                return Task.FromResult(false);
            }
        }

        /// <inheritdoc />
        public Task<IDictionary<string, string>> LoadAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var data = new Dictionary<string, string>();
                
                // Get environment variables with the specified prefix
                var environmentVariables = Environment.GetEnvironmentVariables();
                
                foreach (string key in environmentVariables.Keys.Cast<string>())
                {
                    // The prefix match ignores case, so "velnelor_Api__Host" is picked up as well as
                    // "VELNELOR_Api__Host".
                    if (key.StartsWith(_prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        // Remove prefix and convert separator to colon for configuration format
                        var configKey = key[_prefix.Length..].Replace(_separator, ":");
                        // The value can be null and is stored as null, not skipped.
                        var value = environmentVariables[key]?.ToString();
                        
                        // A variable named exactly the prefix gives an empty key and is skipped.
                        if (!string.IsNullOrEmpty(configKey))
                        {
                            // The indexer is used instead of Add, so if two variable names map to
                            // the same key, the later one silently wins.
                            data[configKey] = value;
                        }
                    }
                }

                _logger.LogDebug("Loaded {KeyCount} environment variables with prefix: {Prefix}", data.Count, _prefix);
                return Task.FromResult<IDictionary<string, string>>(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading environment variables");
                // Load failures are swallowed and reported as an empty set, so callers cannot tell
                // an error apart from having no matching variables.
                return Task.FromResult<IDictionary<string, string>>(new Dictionary<string, string>());
            }
        }

        /// <inheritdoc />
        public Task SaveAsync(IDictionary<string, string> data, CancellationToken cancellationToken = default)
        {
            // This throws synchronously instead of returning a faulted task, so the exception
            // happens at the call itself.
            throw new InvalidOperationException("Environment configuration provider is read-only");
        }

        /// <inheritdoc />
        public Task ReloadAsync(CancellationToken cancellationToken = default)
        {
            // Environment variables don't change during runtime typically
            // This is a no-op implementation
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
        {
            // Always reported as available, since reading the process environment needs no
            // external resource.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Disposes the provider and releases resources.
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless. The only work done is logging.
            if (_disposed)
                return;

            try
            {
                _logger.LogDebug("EnvironmentConfigurationProvider disposed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disposing EnvironmentConfigurationProvider");
            }

            _disposed = true;
        }
    }
}
