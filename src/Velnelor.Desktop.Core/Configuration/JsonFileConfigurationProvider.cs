using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Configuration provider over a JSON settings file. Nested objects load as colon-joined keys
/// ("Velnelor:Api:Host") and array items by index ("Hosts:0"), as Microsoft.Extensions.Configuration
/// reads the same file. It only reads: a save is refused, as by the other read-only providers.
/// </summary>
public class JsonFileConfigurationProvider : IConfigurationProvider, IDisposable
{
    private static readonly JsonDocumentOptions ReadOptions = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    private readonly ILogger<JsonFileConfigurationProvider> _logger;
    private readonly string _path;
    private readonly bool _watchForChanges;
    private readonly object _sync = new();
    /// <summary>
    /// The data as last read; reloads compare against it to decide whether DataChanged
    /// fires, so repeated watcher events for one write raise it once.
    /// </summary>
    private Dictionary<string, string> _data = new(StringComparer.OrdinalIgnoreCase);
    private bool _hasSnapshot;
    private FileSystemWatcher? _watcher;
    private bool _disposed;

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public int Priority { get; }

    /// <inheritdoc />
    public bool SupportsHotReload => _watchForChanges;

    /// <inheritdoc />
    public bool IsReadOnly { get; }

    /// <inheritdoc />
    public event EventHandler<ConfigurationDataChangedEventArgs>? DataChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="JsonFileConfigurationProvider"/> class.
    /// </summary>
    /// <param name="logger">Logger instance</param>
    /// <param name="path">Full path of the JSON file; it need not exist yet</param>
    /// <param name="name">Provider name</param>
    /// <param name="priority">Provider priority</param>
    /// <param name="watchForChanges">Whether to watch the file and reload when it changes</param>
    /// <param name="isReadOnly">Whether saving is refused</param>
    public JsonFileConfigurationProvider(
        ILogger<JsonFileConfigurationProvider> logger,
        string path,
        string name = "JsonFile",
        int priority = 100,
        bool watchForChanges = false,
        bool isReadOnly = false)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _path = path ?? throw new ArgumentNullException(nameof(path));
        Name = name;
        Priority = priority;
        _watchForChanges = watchForChanges;
        IsReadOnly = isReadOnly;
    }

    /// <inheritdoc />
    public async Task<bool> InitializeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The first read fills the snapshot, so the first watcher event only fires DataChanged
            // when the content really differs.
            await ReadIntoSnapshotAsync(cancellationToken).ConfigureAwait(false);

            if (_watchForChanges && _watcher == null)
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
                // A missing folder cannot be watched; the provider still loads.
                if (directory != null && Directory.Exists(directory))
                {
                    _watcher = new FileSystemWatcher(directory, Path.GetFileName(_path))
                    {
                        NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.CreationTime
                    };
                    _watcher.Changed += OnFileChanged;
                    _watcher.Created += OnFileChanged;
                    _watcher.Deleted += OnFileChanged;
                    _watcher.Renamed += OnFileChanged;
                    _watcher.EnableRaisingEvents = true;
                }
                else
                {
                    _logger.LogWarning("Cannot watch configuration file, folder does not exist: {Path}", _path);
                }
            }

            _logger.LogDebug("JsonFileConfigurationProvider initialized for: {Path} (watch: {Watch})", _path, _watchForChanges);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing JsonFileConfigurationProvider for: {Path}", _path);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<IDictionary<string, string>> LoadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var data = await ReadIntoSnapshotAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogDebug("Loaded {KeyCount} keys from: {Path}", data.Count, _path);
            return new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            // Like the other providers, a failed load is reported as an empty set.
            _logger.LogError(ex, "Error loading configuration file: {Path}", _path);
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <inheritdoc />
    public Task SaveAsync(IDictionary<string, string> data, CancellationToken cancellationToken = default)
    {
        throw new InvalidOperationException($"Configuration provider '{Name}' is read-only");
    }

    /// <inheritdoc />
    public async Task ReloadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await ReadIntoSnapshotAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The file may be half-written while an editor saves it; the last good data is kept
            // and the next change event reads it again.
            _logger.LogWarning(ex, "Error reloading configuration file: {Path}", _path);
        }
    }

    /// <inheritdoc />
    public Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(File.Exists(_path));
    }

    /// <summary>
    /// Reads the file, replaces the snapshot and raises DataChanged if the content differs.
    /// </summary>
    private async Task<Dictionary<string, string>> ReadIntoSnapshotAsync(CancellationToken cancellationToken)
    {
        var data = await ReadFileAsync(cancellationToken).ConfigureAwait(false);
        UpdateSnapshot(data);
        return data;
    }

    private void UpdateSnapshot(Dictionary<string, string> data)
    {
        bool changed;
        lock (_sync)
        {
            // The first read is the baseline, not a change.
            changed = _hasSnapshot && !SameData(_data, data);
            _data = new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase);
            _hasSnapshot = true;
        }

        if (changed)
        {
            DataChanged?.Invoke(this, new ConfigurationDataChangedEventArgs());
        }
    }

    /// <summary>
    /// Reads and flattens the file. A missing or blank file is empty data; malformed JSON or a
    /// root that is not an object throws.
    /// </summary>
    private async Task<Dictionary<string, string>> ReadFileAsync(CancellationToken cancellationToken)
    {
        var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (!File.Exists(_path))
        {
            return data;
        }

        var json = await File.ReadAllTextAsync(_path, cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(json))
        {
            return data;
        }

        using var document = JsonDocument.Parse(json, ReadOptions);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new FormatException($"Configuration file '{_path}' must contain a JSON object");
        }

        Flatten(document.RootElement, string.Empty, data);
        return data;
    }

    private static void Flatten(JsonElement element, string key, Dictionary<string, string> data)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    Flatten(property.Value, key.Length == 0 ? property.Name : $"{key}:{property.Name}", data);
                }
                break;
            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    Flatten(item, $"{key}:{Index(index)}", data);
                    index++;
                }
                break;
            case JsonValueKind.Number:
            case JsonValueKind.True:
            case JsonValueKind.False:
                // Text as Microsoft.Extensions.Configuration gives it: numbers as written,
                // booleans as "True"/"False".
                data[key] = element.ToString();
                break;
            case JsonValueKind.Null:
                data[key] = null;
                break;
            default:
                data[key] = element.GetString();
                break;
        }
    }

    private static string Index(int i) => i.ToString(System.Globalization.CultureInfo.InvariantCulture);

    private static bool SameData(Dictionary<string, string> left, Dictionary<string, string> right)
    {
        if (left.Count != right.Count)
            return false;

        foreach (var item in left)
        {
            if (!right.TryGetValue(item.Key, out var value) || !string.Equals(item.Value, value, StringComparison.Ordinal))
                return false;
        }

        return true;
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        if (_disposed)
            return;

        _logger.LogDebug("Configuration file change detected: {ChangeType} {Path}", e.ChangeType, e.FullPath);
        // ReloadAsync logs its own failures, so the detached task never faults unobserved.
        _ = ReloadAsync();
    }

    /// <summary>
    /// Stops watching the file.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        if (_watcher != null)
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Changed -= OnFileChanged;
            _watcher.Created -= OnFileChanged;
            _watcher.Deleted -= OnFileChanged;
            _watcher.Renamed -= OnFileChanged;
            _watcher.Dispose();
            _watcher = null;
        }

        _logger.LogDebug("JsonFileConfigurationProvider disposed");
    }
}
