using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Configuration provider holding its keys in memory for the life of the process, for values set
/// at run time. Nothing is persisted.
/// </summary>
public class InMemoryConfigurationProvider : IConfigurationProvider, IDisposable
{
    private readonly ILogger<InMemoryConfigurationProvider> _logger;
    private readonly bool _watchForChanges;
    private readonly object _sync = new();
    /// <summary>
    /// Keys match without case, as configuration keys do.
    /// </summary>
    private readonly Dictionary<string, string> _data;
    private bool _disposed;

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public int Priority { get; }

    /// <inheritdoc />
    public bool SupportsHotReload => _watchForChanges;

    /// <inheritdoc />
    public bool IsReadOnly => false;

    /// <inheritdoc />
    public event EventHandler<ConfigurationDataChangedEventArgs>? DataChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="InMemoryConfigurationProvider"/> class.
    /// </summary>
    /// <param name="logger">Logger instance</param>
    /// <param name="initialData">Keys to start with; copied, null for none</param>
    /// <param name="name">Provider name</param>
    /// <param name="priority">Provider priority</param>
    /// <param name="watchForChanges">Reported as <see cref="SupportsHotReload"/>; DataChanged is raised on every change either way</param>
    public InMemoryConfigurationProvider(
        ILogger<InMemoryConfigurationProvider> logger,
        IDictionary<string, string>? initialData = null,
        string name = "InMemory",
        int priority = 400,
        bool watchForChanges = false)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _data = initialData == null
            ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, string>(initialData, StringComparer.OrdinalIgnoreCase);
        Name = name;
        Priority = priority;
        _watchForChanges = watchForChanges;
    }

    /// <inheritdoc />
    public Task<bool> InitializeAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("InMemoryConfigurationProvider initialized with {KeyCount} keys", _data.Count);
        return Task.FromResult(true);
    }

    /// <inheritdoc />
    public Task<IDictionary<string, string>> LoadAsync(CancellationToken cancellationToken = default)
    {
        // A copy, so callers cannot change the held keys except through SaveAsync.
        lock (_sync)
        {
            return Task.FromResult<IDictionary<string, string>>(new Dictionary<string, string>(_data, StringComparer.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Sets the given keys, keeping keys not named in <paramref name="data"/>; a null value
    /// removes its key. DataChanged is raised if anything changed.
    /// </summary>
    public Task SaveAsync(IDictionary<string, string> data, CancellationToken cancellationToken = default)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));

        var changed = false;
        lock (_sync)
        {
            foreach (var item in data)
            {
                if (string.IsNullOrEmpty(item.Key))
                    continue;

                if (item.Value == null)
                {
                    changed |= _data.Remove(item.Key);
                }
                else if (!_data.TryGetValue(item.Key, out var current) || !string.Equals(current, item.Value, StringComparison.Ordinal))
                {
                    _data[item.Key] = item.Value;
                    changed = true;
                }
            }
        }

        _logger.LogDebug("Saved {KeyCount} keys in memory (changed: {Changed})", data.Count, changed);
        if (changed)
        {
            DataChanged?.Invoke(this, new ConfigurationDataChangedEventArgs());
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task ReloadAsync(CancellationToken cancellationToken = default)
    {
        // There is no source to reload from; the held keys are the data.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(!_disposed);
    }

    /// <summary>
    /// Marks the provider disposed; it holds no resources.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _logger.LogDebug("InMemoryConfigurationProvider disposed");
    }
}
