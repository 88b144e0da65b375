/*
 * Builds a layered configuration from JSON files in the application's base directory and from
 * VELNELOR_-prefixed environment variables, then binds its "Velnelor" section into a typed object.
 * The constructor picks an environment name once and loads. Reload rebuilds the whole root, and
 * each built root carries a change callback that rebinds the typed object and raises
 * ConfigurationChanged when a watched file changes. The typed getters read the current root and
 * return the caller's default when no root exists or a value does not convert. Save, Set and
 * Remove only log, and nothing is written back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Velnelor.Desktop.Core.Services;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Modern configuration service using Microsoft.Extensions.Configuration
    /// Supports layered configuration with environment-specific settings
    /// </summary>
    public class ModernConfigurationService : IModernConfigurationService, IDisposable
    {
        private readonly ILogger<ModernConfigurationService> _logger;
        private readonly string _basePath;
        /// <summary>
        /// Always replaced by a freshly bound instance rather than updated in place, so a caller
        /// holding an earlier instance keeps its old values.
        /// </summary>
        private VelnelorConfiguration _velnelorConfiguration;
        /// <summary>
        /// Null until the first Build succeeds. If loading throws before the assignment, it keeps
        /// the earlier root, or stays null on the first load.
        /// </summary>
        private IConfigurationRoot _configRoot;
        private bool _disposed;
        
        public string CurrentEnvironment { get; private set; }
        
        public VelnelorConfiguration VelnelorConfig => _velnelorConfiguration;
        
        public IConfiguration Configuration => _configRoot ?? throw new InvalidOperationException("Configuration not loaded");
        
        public event EventHandler<ConfigurationChangedEventArgs>? ConfigurationChanged;
        
        public ModernConfigurationService(ILogger<ModernConfigurationService> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _basePath = AppDomain.CurrentDomain.BaseDirectory;
            // Set before loading so VelnelorConfig is never null, even when loading fails.
            _velnelorConfiguration = new VelnelorConfiguration();
            
            // Must run before LoadConfiguration, because the environment and user file names are
            // built from CurrentEnvironment.
            CurrentEnvironment = DetectEnvironment();
            LoadConfiguration();
        }
        
        /// <summary>
        /// Rebuilds every source but keeps the environment chosen at construction. Change callbacks
        /// on earlier roots stop acting because of the reference check in LoadConfiguration.
        /// </summary>
        public void Reload()
        {
            LoadConfiguration();
            _logger.LogInformation("Configuration reloaded for environment: {Environment}", CurrentEnvironment);
        }
        
        /// <summary>
        /// Runs synchronously, and the token is not observed.
        /// </summary>
        public Task ReloadAsync(CancellationToken cancellationToken = default)
        {
            Reload();
            return Task.CompletedTask;
        }
        
        public Task SaveAsync(CancellationToken cancellationToken = default)
        {
            // Configuration is read-only from JSON files
            // Modifications should be made to the JSON files directly
            _logger.LogDebug("SaveAsync called - configuration is read-only");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when no root has been built.
        /// </summary>
        public Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default) where T : class
        {
            // GetSection never returns null for a built root. A missing key yields an empty
            // section whose Get<T> is null, which is returned as it is.
            var section = _configRoot?.GetSection(key);
            var result = section != null ? section.Get<T>() : null;
            return Task.FromResult(result);
        }

        public Task<T?> GetValueAsync<T>(string key, T? defaultValue = default, CancellationToken cancellationToken = default) where T : struct
        {
            var section = _configRoot?.GetSection(key);
            // Checking Value means a key that has only child keys counts as absent and yields the
            // default.
            if (section == null || section.Value == null)
            {
                return Task.FromResult(defaultValue);
            }

            // A value that cannot convert, such as "abc" read as an int, throws inside Get<T> and
            // falls back to the default.
            try
            {
                var value = section.Get<T>();
                return Task.FromResult<T?>(value);
            }
            catch
            {
                return Task.FromResult(defaultValue);
            }
        }

        public Task<string?> GetStringAsync(string key, string? defaultValue = null, CancellationToken cancellationToken = default)
        {
            // Keys are colon paths, such as "Velnelor:Api".
            return Task.FromResult(_configRoot?[key] ?? defaultValue);
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace. A
        /// value like "1" or "yes" gives the default.
        /// </summary>
        public Task<bool> GetBoolAsync(string key, bool defaultValue = false, CancellationToken cancellationToken = default)
        {
            if (bool.TryParse(_configRoot?[key], out var result))
            {
                return Task.FromResult(result);
            }
            return Task.FromResult(defaultValue);
        }

        /// <summary>
        /// Uses the current culture. A value like "1.5", or one beyond the Int32 range, gives the
        /// default.
        /// </summary>
        public Task<int> GetIntAsync(string key, int defaultValue = 0, CancellationToken cancellationToken = default)
        {
            if (int.TryParse(_configRoot?[key], out var result))
            {
                return Task.FromResult(result);
            }
            return Task.FromResult(defaultValue);
        }

        /// <summary>
        /// Uses the current culture, so "1.5" can parse differently where the decimal separator is
        /// a comma.
        /// </summary>
        public Task<double> GetDoubleAsync(string key, double defaultValue = 0, CancellationToken cancellationToken = default)
        {
            if (double.TryParse(_configRoot?[key], out var result))
            {
                return Task.FromResult(result);
            }
            return Task.FromResult(defaultValue);
        }

        /// <summary>
        /// Nothing is stored. Later reads still return what the files and variables give.
        /// </summary>
        public Task SetAsync<T>(string key, T value, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("SetAsync called for key {Key} - in-memory only", key);
            return Task.CompletedTask;
        }

        public Task RemoveAsync(string key, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("RemoveAsync called for key {Key} - in-memory only", key);
            return Task.CompletedTask;
        }

        public Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default)
        {
            // Exists is true when the section has a value or any children.
            return Task.FromResult(_configRoot?.GetSection(key).Exists() ?? false);
        }

        public Task<IEnumerable<string>> GetKeysAsync(string pattern = "*", CancellationToken cancellationToken = default)
        {
            if (_configRoot == null)
            {
                return Task.FromResult(Enumerable.Empty<string>());
            }

            // Keys are gathered depth-first, each parent before its children. For example,
            // {"Velnelor":{"Api":{"Host":"x"}}} yields "Velnelor", "Velnelor:Api" and
            // "Velnelor:Api:Host".
            var keys = new List<string>();
            foreach (var section in _configRoot.GetChildren())
            {
                CollectKeys(section, section.Key, keys);
            }

            // Filter by pattern if not wildcard
            if (pattern != "*")
            {
                // Escape turns "*" into "\*", which is replaced by ".*". Every other character
                // matches literally, and the whole key must match, ignoring case. For example,
                // "velnelor:*" matches "Velnelor:Api" and its nested keys but not "Velnelor".
                var regex = new System.Text.RegularExpressions.Regex(
                    "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                keys = keys.Where(k => regex.IsMatch(k)).ToList();
            }

            return Task.FromResult<IEnumerable<string>>(keys);
        }

        private static void CollectKeys(IConfigurationSection section, string prefix, List<string> keys)
        {
            // Every node is added, including ones that only group children.
            keys.Add(prefix);
            foreach (var child in section.GetChildren())
            {
                CollectKeys(child, prefix + ":" + child.Key, keys);
            }
        }

        public Task<IConfigurationSection> GetSectionAsync(string sectionName, CancellationToken cancellationToken = default)
        {
            var section = _configRoot?.GetSection(sectionName);
            // With a built root, GetSection never returns null, so this throws only when no root
            // exists. A missing name yields an empty section.
            return Task.FromResult(section ?? throw new InvalidOperationException($"Section {sectionName} not found"));
        }
        
        private void LoadConfiguration()
        {
            try
            {
                // Sources added later override earlier ones for the same key: base file, then
                // environment file, then user file, then environment variables.
                var builder = new ConfigurationBuilder()
                    .SetBasePath(_basePath);
                
                // Add base configuration (always loaded)
                var baseConfigFile = Path.Combine(_basePath, "appsettings.json");
                // Existence is checked only at load time. A file created afterwards is not read
                // until Reload runs. optional: true still keeps Build from failing if the file
                // disappears before it is read.
                if (File.Exists(baseConfigFile))
                {
                    builder.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
                    _logger.LogDebug("Loaded base configuration: appsettings.json");
                }
                
                // Add environment-specific configuration
                var envConfigFile = $"appsettings.{CurrentEnvironment}.json";
                var envConfigPath = Path.Combine(_basePath, envConfigFile);
                if (File.Exists(envConfigPath))
                {
                    builder.AddJsonFile(envConfigFile, optional: true, reloadOnChange: true);
                    _logger.LogDebug("Loaded environment configuration: {File}", envConfigFile);
                }
                
                // Add user-specific overrides
                var userConfigFile = $"appsettings.{CurrentEnvironment}.user.json";
                var userConfigPath = Path.Combine(_basePath, userConfigFile);
                if (File.Exists(userConfigPath))
                {
                    builder.AddJsonFile(userConfigFile, optional: true, reloadOnChange: true);
                    _logger.LogDebug("Loaded user configuration: {File}", userConfigFile);
                }
                
                // Add environment variables (VELNELOR_ prefix)
                builder.AddEnvironmentVariables("VELNELOR_");
                
                // Kept in a local so the change callback below compares against the root it was
                // registered on.
                var configRoot = builder.Build();
                _configRoot = configRoot;
                
                // Bind the Velnelor configuration section
                _velnelorConfiguration = new VelnelorConfiguration();
                // Properties with no matching key keep the defaults set by VelnelorConfiguration.
                _configRoot.GetSection("Velnelor").Bind(_velnelorConfiguration);
                
                // A watched file that changes reloads this root: the section is bound again and
                // subscribers are told, unless a later load has replaced the root.
                ChangeToken.OnChange(configRoot.GetReloadToken, () =>
                {
                    if (!ReferenceEquals(configRoot, _configRoot))
                        return;
                    // Binding into a new object before swapping the reference means readers never
                    // see a half-bound instance. Key "*" tells subscribers the whole configuration
                    // may have changed.
                    var velnelorConfiguration = new VelnelorConfiguration();
                    configRoot.GetSection("Velnelor").Bind(velnelorConfiguration);
                    _velnelorConfiguration = velnelorConfiguration;
                    ConfigurationChanged?.Invoke(this, new ConfigurationChangedEventArgs { Key = "*" });
                });
                
                // An exception here, or in Bind, lands in the catch after _configRoot has already
                // been replaced.
                _logger.LogInformation("Configuration loaded successfully. " +
                    "Environment: {Environment}, " +
                    "ApiHost: {ApiHost}, " +
                    "ShowDevTools: {ShowDevTools}",
                    CurrentEnvironment,
                    _velnelorConfiguration.Api.GetEffectiveApiHost(),
                    _velnelorConfiguration.Features.ShowDevTools);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load configuration, using defaults");
                // Only the typed object falls back to defaults. Depending on where the failure
                // happened, _configRoot may be the new root, the previous one, or null.
                _velnelorConfiguration = new VelnelorConfiguration();
            }
        }
        
        /// <summary>
        /// Precedence is the variables in order, then an attached debugger, then substrings of the
        /// base directory, then "Production". The result is fixed for the service's lifetime.
        /// </summary>
        private string DetectEnvironment()
        {
            // Check multiple sources for environment
            var env = Environment.GetEnvironmentVariable("VELNELOR_ENVIRONMENT")
                   ?? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
                   ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT");
            
            // An empty or blank VELNELOR_ENVIRONMENT is not null, so the ?? chain stops there
            // without trying the other variables. The method then falls through to the debugger
            // and path checks.
            if (!string.IsNullOrWhiteSpace(env))
            {
                _logger.LogDebug("Environment detected from variable: {Environment}", env);
                return env;
            }
            
            // Detect from debugger
            if (System.Diagnostics.Debugger.IsAttached)
            {
                _logger.LogDebug("Debugger attached, using Development environment");
                return "Development";
            }
            
            // Detect from the application's base directory
            var assemblyPath = AppDomain.CurrentDomain.BaseDirectory;
            // Checks run in this order against the whole lowercased path, so "test" wins. For
            // example, a base directory under "C:\apps\latest\" contains "test" and gives
            // "Testing".
            if (assemblyPath.ToLowerInvariant().Contains("test"))
                return "Testing";
            if (assemblyPath.ToLowerInvariant().Contains("staging"))
                return "Staging";
            if (assemblyPath.ToLowerInvariant().Contains("debug"))
                return "Development";
            
            // Reached when no variable, debugger or path match decides.
            return "Production";
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Only the current root is disposed when it is disposable. That releases its providers,
        /// such as file watchers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            
            if (disposing)
            {
                (_configRoot as IDisposable)?.Dispose();
            }
            
            // Set on every path, so a second Dispose call does nothing.
            _disposed = true;
        }
    }
}
