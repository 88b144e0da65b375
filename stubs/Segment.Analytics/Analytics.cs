// Stand-in for the unserved analytics package (Segment.Analytics), for building and running here. It queues identify and
// track messages and POSTs them as one JSON batch to {ApiHost}/batch (Basic auth "writeKey:"), when the queue reaches
// FlushAt and on Flush(). The stub server (stubs/VelnelorServer) accepts them at /analytics/v1/batch.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Segment.Serialization;

namespace Segment.Analytics;

public class Configuration
{
    /// <param name="apiHost">Base URL the batches go to, e.g. http://127.0.0.1:5080/analytics/v1; without one, Flush throws.</param>
    public Configuration(string writeKey, int flushAt = 20, string apiHost = null)
    {
        WriteKey = writeKey;
        FlushAt = Math.Max(1, flushAt);
        ApiHost = apiHost;
    }

    public string WriteKey { get; }
    public int FlushAt { get; }
    public string ApiHost { get; set; }
}

public class Analytics
{
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    readonly List<Action<Utf8JsonWriter>> _queue = new();
    readonly string _anonymousId = Guid.NewGuid().ToString();
    string _userId;

    public Analytics(Configuration configuration) => Configuration = configuration;

    public Configuration Configuration { get; }

    /// <summary>Queues an identify message; later Track calls carry this user id.</summary>
    public void Identify(string userId, JsonObject traits = null)
    {
        _userId = userId;
        Enqueue("identify", w => { w.WritePropertyName("traits"); (traits ?? new JsonObject()).WriteTo(w); });
    }

    public void Track(string eventName, JsonObject properties = null) =>
        Enqueue("track", w => { w.WriteString("event", eventName); w.WritePropertyName("properties"); (properties ?? new JsonObject()).WriteTo(w); });

    void Enqueue(string type, Action<Utf8JsonWriter> body)
    {
        var userId = _userId;
        var messageId = Guid.NewGuid().ToString();
        var timestamp = DateTime.UtcNow.ToString("o");
        lock (_queue)
            _queue.Add(w =>
            {
                w.WriteStartObject();
                w.WriteString("type", type);
                w.WriteString("messageId", messageId);
                w.WriteString("timestamp", timestamp);
                if (userId != null) w.WriteString("userId", userId); else w.WriteString("anonymousId", _anonymousId);
                body(w);
                w.WriteEndObject();
            });
        if (Count >= Configuration.FlushAt) Flush();
    }

    int Count { get { lock (_queue) return _queue.Count; } }

    /// <summary>Sends the queued messages as one batch; a failed send throws and keeps them queued.</summary>
    public void Flush()
    {
        List<Action<Utf8JsonWriter>> batch;
        lock (_queue) batch = _queue.ToList();
        if (batch.Count == 0) return;
        if (string.IsNullOrEmpty(Configuration.ApiHost)) throw new InvalidOperationException("No analytics host is configured (Configuration.ApiHost).");

        using var ms = new MemoryStream();
        using (var w = new Utf8JsonWriter(ms))
        {
            w.WriteStartObject();
            w.WriteString("sentAt", DateTime.UtcNow.ToString("o"));
            w.WriteStartArray("batch");
            foreach (var m in batch) m(w);
            w.WriteEndArray();
            w.WriteEndObject();
        }
        var request = new HttpRequestMessage(HttpMethod.Post, Configuration.ApiHost.TrimEnd('/') + "/batch")
        {
            Content = new ByteArrayContent(ms.ToArray()) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } }
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Configuration.WriteKey + ":")));
        using var response = Http.Send(request);
        response.EnsureSuccessStatusCode();
        lock (_queue) _queue.RemoveRange(0, batch.Count);
    }
}
