// Stand-in for the unserved analytics package (Segment.Analytics), for building and running here: the string-valued
// property bag Core fills with collection initialisers (AnalyticProvider, AnalyticEventToSend).
using System.Collections;
using System.Text;
using System.Text.Json;

namespace Segment.Serialization;

public class JsonObject : IEnumerable<KeyValuePair<string, string>>
{
    readonly List<KeyValuePair<string, string>> _items = new();

    /// <summary>Adds a property; a key that is already present throws ArgumentException.</summary>
    public void Add(string key, string value)
    {
        if (ContainsKey(key)) throw new ArgumentException($"An item with the same key has already been added. Key: {key}", nameof(key));
        _items.Add(new(key, value));
    }

    public bool ContainsKey(string key) => _items.Any(i => i.Key == key);

    public int Count => _items.Count;

    public string ToJson()
    {
        using var ms = new MemoryStream();
        using (var w = new Utf8JsonWriter(ms)) WriteTo(w);
        return Encoding.UTF8.GetString(ms.ToArray());
    }

    internal void WriteTo(Utf8JsonWriter w)
    {
        w.WriteStartObject();
        foreach (var (k, v) in _items) w.WriteString(k, v);
        w.WriteEndObject();
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
