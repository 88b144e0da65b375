using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Configuration provider that reads settings from Windows Registry.
/// Reads from the configured hive (HKCU by default).
/// </summary>
public class RegistryConfigurationProvider : IConfigurationProvider, IDisposable
{
    /// <summary>
    /// Only the hive and key path given at construction are read; every load, save and availability
    /// check reopens the key rather than holding a handle.
    /// </summary>
    private readonly ILogger<RegistryConfigurationProvider> _logger;
    private readonly string _keyPath;
    private readonly RegistryHive _hive;
    private bool _disposed;

    /// <summary>
    /// Gets the name of this configuration provider
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the priority order for registry provider
    /// </summary>
    public int Priority { get; }

    /// <summary>
    /// Gets a value indicating whether this provider supports real-time updates
    /// (Registry provider does not support hot reload)
    /// </summary>
    public bool SupportsHotReload => false;

    /// <summary>
    /// Gets a value indicating whether this provider is read-only
    /// </summary>
    public bool IsReadOnly { get; }

    /// <summary>
    /// Event raised when configuration data changes
    /// </summary>
    public event EventHandler<ConfigurationDataChangedEventArgs>? DataChanged;

    /// <summary>
    /// Initializes a new instance of the RegistryConfigurationProvider class
    /// </summary>
    /// <param name="logger">Logger instance</param>
    /// <param name="keyPath">Registry key path (e.g., @"SOFTWARE\Velnelor\Desktop")</param>
    /// <param name="hive">Registry hive to read from</param>
    /// <param name="name">Provider name</param>
    /// <param name="priority">Provider priority</param>
    /// <param name="isReadOnly">Whether this provider should be read-only</param>
    /// <param name="watchForChanges">Accepted for symmetry with the other providers; the registry is not watched</param>
    public RegistryConfigurationProvider(
        ILogger<RegistryConfigurationProvider> logger,
        string keyPath = @"SOFTWARE\Velnelor\Desktop",
        RegistryHive hive = RegistryHive.CurrentUser,
        string name = "Registry",
        int priority = 300,
        bool isReadOnly = false,
        bool watchForChanges = false)
    {
        // Logger and key path must be non-null; the name is stored as given.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _keyPath = keyPath ?? throw new ArgumentNullException(nameof(keyPath));
        _hive = hive;
        Name = name;
        Priority = priority;
        IsReadOnly = isReadOnly;
    }

    /// <summary>
    /// Initializes the configuration provider
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    public Task<bool> InitializeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Returning false instead of throwing lets callers skip this provider on other
            // platforms.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _logger.LogWarning("Registry configuration provider is only supported on Windows");
                return Task.FromResult(false);
            }

            _logger.LogDebug("RegistryConfigurationProvider initialized for key: {KeyPath}", _keyPath);
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing RegistryConfigurationProvider");
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Loads configuration data from the registry
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Dictionary of configuration key-value pairs</returns>
    public Task<IDictionary<string, string>> LoadAsync(CancellationToken cancellationToken = default)
    {
        // Every failure path below returns this same dictionary, so callers get an empty or
        // partial result rather than an exception.
        var result = new Dictionary<string, string>();

        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Task.FromResult<IDictionary<string, string>>(result);
        }

        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default);
            // Opened read-only; a missing key is treated as "no settings", not an error.
            using var configKey = baseKey.OpenSubKey(_keyPath, false);

            if (configKey == null)
            {
                _logger.LogDebug("Registry key does not exist: {KeyPath}", _keyPath);
                return Task.FromResult<IDictionary<string, string>>(result);
            }

            // Nested subkeys become colon-joined keys, e.g. value Theme under subkey UI loads as
            // "UI:Theme".
            LoadValuesRecursively(configKey, result);

            _logger.LogDebug("Loaded {KeyCount} registry values from: {KeyPath}", result.Count, _keyPath);
            return Task.FromResult<IDictionary<string, string>>(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading registry values from: {KeyPath}", _keyPath);
            return Task.FromResult<IDictionary<string, string>>(result);
        }
    }

    /// <summary>
    /// Saves configuration data to the registry
    /// </summary>
    /// <param name="data">Configuration data to save</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    public Task SaveAsync(IDictionary<string, string> data, CancellationToken cancellationToken = default)
    {
        // Checked before the platform, so a read-only provider reports read-only even off Windows.
        if (IsReadOnly)
        {
            throw new InvalidOperationException($"Configuration provider '{Name}' is read-only");
        }

        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("Registry configuration provider is only supported on Windows");
        }

        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default);
            // Creates the root key if absent, so saving works on a first run.
            using var configKey = baseKey.CreateSubKey(_keyPath, true);

            if (configKey == null)
            {
                throw new InvalidOperationException($"Could not create registry key: {_keyPath}");
            }

            foreach (var item in data)
            {
                // Null or empty keys are skipped silently.
                if (!string.IsNullOrEmpty(item.Key))
                {
                    // One bad entry is logged and skipped so the rest of the batch is still
                    // written.
                    try
                    {
                        // Convert colon-separated hierarchy back to registry subkeys
                        var keyParts = item.Key.Split(':');
                        var targetKey = configKey;
                        
                        // Create subkeys as needed
                        for (int i = 0; i < keyParts.Length - 1; i++)
                        {
                            // If a subkey cannot be created, the value lands in the last key
                            // reached instead of failing.
                            targetKey = targetKey.CreateSubKey(keyParts[i], true) ?? targetKey;
                        }
                        
                        var finalKeyName = keyParts[^1];
                        
                        // A null value removes the registry value; false means a missing value is
                        // not an error.
                        if (item.Value == null)
                        {
                            // Delete value if null
                            targetKey.DeleteValue(finalKeyName, false);
                        }
                        else
                        {
                            targetKey.SetValue(finalKeyName, item.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Error setting registry value: {Key}", item.Key);
                    }
                }
            }

            // The count is every entry passed in, including skipped and failed ones.
            _logger.LogDebug("Saved {KeyCount} registry values to: {KeyPath}", data.Count, _keyPath);
            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving registry values to: {KeyPath}", _keyPath);
            // Rethrown so failure to open or create the root key reaches the caller.
            throw;
        }
    }

    /// <summary>
    /// Reloads configuration data from the registry
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Task representing the async operation</returns>
    public Task ReloadAsync(CancellationToken cancellationToken = default)
    {
        // Registry provider doesn't need to reload - it reads directly on each access
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if the configuration provider is available
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>True if available, false otherwise</returns>
    public Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Task.FromResult(false);
        }

        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default);
            using var configKey = baseKey.OpenSubKey(_keyPath, false);
            
            // Available only when the key already exists, not merely when Windows is present.
            return Task.FromResult(configKey != null);
        }
        catch
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Recursively loads registry values from a key and its subkeys
    /// </summary>
    private void LoadValuesRecursively(RegistryKey key, Dictionary<string, string> result, string prefix = "")
    {
        // Every level catches its own errors, so one unreadable value or subkey drops only that
        // part of the tree.
        try
        {
            // Load values from current key
            foreach (var valueName in key.GetValueNames())
            {
                try
                {
                    var value = key.GetValue(valueName);
                    var fullKeyName = string.IsNullOrEmpty(prefix) ? valueName : $"{prefix}:{valueName}";
                    
                    // ToString flattens every registry type, so DWORDs and multi-strings come back
                    // as plain text.
                    if (value != null)
                    {
                        result[fullKeyName] = value.ToString()!;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error reading registry value: {ValueName}", valueName);
                }
            }

            // Recursively load from subkeys
            foreach (var subKeyName in key.GetSubKeyNames())
            {
                try
                {
                    // Disposed after recursion so only one handle per depth stays open.
                    using var subKey = key.OpenSubKey(subKeyName, false);
                    if (subKey != null)
                    {
                        var subKeyPath = string.IsNullOrEmpty(prefix) ? subKeyName : $"{prefix}:{subKeyName}";
                        LoadValuesRecursively(subKey, result, subKeyPath);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error reading registry subkey: {SubKeyName}", subKeyName);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading registry values recursively");
        }
    }

    /// <summary>
    /// Releases all resources used by the registry configuration provider
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            // No handles are held between calls, so disposal only sets the flag.
            _logger.LogDebug("RegistryConfigurationProvider disposed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disposing RegistryConfigurationProvider");
        }

        _disposed = true;
    }
}
