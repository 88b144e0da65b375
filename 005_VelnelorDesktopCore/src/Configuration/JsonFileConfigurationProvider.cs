using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Configuration provider over a JSON settings file. Nested objects load as colon-joined keys
/// ("Velnelor:Api:Host") and array items by index ("Hosts:0"), as Microsoft.Extensions.Configuration
/// reads the same file; saving turns the keys back into nested JSON.
/// </summary>
public class JsonFileConfigurationProvider : IConfigurationProvider, IDisposable
{
    private static readonly JsonDocumentOptions ReadOptions = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    private static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly ILogger<JsonFileConfigurationProvider> _logger;
    private readonly string _path;
    private readonly bool _watchForChanges;
    private readonly object _sync = new();
    private readonly SemaphoreSlim _fileLock = new(1, 1);
    /// <summary>
    /// The data as last read or written; reloads compare against it to decide whether DataChanged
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
                // A missing folder cannot be watched; the provider still loads and saves.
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

    /// <summary>
    /// Writes the given keys into the file, keeping keys not named in <paramref name="data"/>;
    /// a null value removes its key. Values that were numbers or booleans in the file stay so
    /// while they still parse as one; everything else is written as a string.
    /// </summary>
    public async Task SaveAsync(IDictionary<string, string> data, CancellationToken cancellationToken = default)
    {
        if (IsReadOnly)
        {
            throw new InvalidOperationException($"Configuration provider '{Name}' is read-only");
        }

        if (data == null)
            throw new ArgumentNullException(nameof(data));

        Dictionary<string, string> merged;
        await _fileLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var (current, literalKeys) = await ReadFileAsync(cancellationToken).ConfigureAwait(false);
            merged = current;
            foreach (var item in data)
            {
                if (string.IsNullOrEmpty(item.Key))
                    continue;

                if (item.Value == null)
                    merged.Remove(item.Key);
                else
                    merged[item.Key] = item.Value;
            }

            var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var json = Unflatten(merged, literalKeys).ToJsonString(WriteOptions);
            await File.WriteAllTextAsync(_path, json, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving configuration file: {Path}", _path);
            throw;
        }
        finally
        {
            _fileLock.Release();
        }

        _logger.LogDebug("Saved {KeyCount} keys to: {Path}", merged.Count, _path);
        // The watcher also sees this write, but its reload finds the snapshot already equal.
        UpdateSnapshot(merged);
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
        Dictionary<string, string> data;
        await _fileLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            (data, _) = await ReadFileAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _fileLock.Release();
        }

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
    private async Task<(Dictionary<string, string> Data, HashSet<string> LiteralKeys)> ReadFileAsync(CancellationToken cancellationToken)
    {
        var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var literalKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (!File.Exists(_path))
        {
            return (data, literalKeys);
        }

        var json = await File.ReadAllTextAsync(_path, cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(json))
        {
            return (data, literalKeys);
        }

        using var document = JsonDocument.Parse(json, ReadOptions);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new FormatException($"Configuration file '{_path}' must contain a JSON object");
        }

        Flatten(document.RootElement, string.Empty, data, literalKeys);
        return (data, literalKeys);
    }

    private static void Flatten(JsonElement element, string key, Dictionary<string, string> data, HashSet<string> literalKeys)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    Flatten(property.Value, key.Length == 0 ? property.Name : $"{key}:{property.Name}", data, literalKeys);
                }
                break;
            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    Flatten(item, $"{key}:{Index(index)}", data, literalKeys);
                    index++;
                }
                break;
            case JsonValueKind.Number:
            case JsonValueKind.True:
            case JsonValueKind.False:
                // Text as Microsoft.Extensions.Configuration gives it: numbers as written,
                // booleans as "True"/"False".
                data[key] = element.ToString();
                literalKeys.Add(key);
                break;
            case JsonValueKind.Null:
                data[key] = null;
                break;
            default:
                data[key] = element.GetString();
                break;
        }
    }

    /// <summary>
    /// Builds nested JSON from colon keys.
    /// </summary>
    private static JsonObject Unflatten(Dictionary<string, string> data, HashSet<string> literalKeys)
    {
        // Names match without case, as configuration keys do, so "Api:Host" and "api:Port" share
        // one object.
        var root = new JsonObject(NodeOptions);

        // Keys keep the order they were read in. Where a key is both a leaf and a parent
        // ("A" and "A:B"), the children win.
        foreach (var item in data)
        {
            var parts = item.Key.Split(':');
            var current = root;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                if (current[parts[i]] is not JsonObject child)
                {
                    child = new JsonObject(NodeOptions);
                    current[parts[i]] = child;
                }
                current = child;
            }

            if (current[parts[^1]] is not JsonObject)
            {
                current[parts[^1]] = ToJsonValue(item.Key, item.Value, literalKeys);
            }
        }

        RestoreArrays(root);
        return root;
    }

    private static JsonNode? ToJsonValue(string key, string value, HashSet<string> literalKeys)
    {
        if (literalKeys.Contains(key))
        {
            if (bool.TryParse(value, out var flag))
            {
                return JsonValue.Create(flag);
            }

            try
            {
                var node = JsonNode.Parse(value);
                if (node is JsonValue number && number.GetValueKind() == JsonValueKind.Number)
                {
                    return node;
                }
            }
            catch (JsonException)
            {
                // Not a number any more: written as a string below.
            }
        }

        return JsonValue.Create(value);
    }

    /// <summary>
    /// Turns every nested object whose keys are exactly 0..n-1 back into an array; the root stays
    /// an object.
    /// </summary>
    private static void RestoreArrays(JsonObject obj)
    {
        foreach (var name in obj.Select(p => p.Key).ToList())
        {
            if (obj[name] is not JsonObject child)
                continue;

            RestoreArrays(child);

            var count = child.Count;
            if (count == 0 || !Enumerable.Range(0, count).All(i => child.ContainsKey(Index(i))))
                continue;

            var array = new JsonArray();
            for (var i = 0; i < count; i++)
            {
                var item = child[Index(i)];
                // Detached first, since a node can only have one parent.
                child.Remove(Index(i));
                array.Add(item);
            }
            obj[name] = array;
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
