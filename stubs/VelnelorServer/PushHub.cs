// Stand-in for the Velnelor server, for building and running the desktop client here: the SignalR push hub
// (SERVER.md §6). The client invokes Subscribe(json) / Unsubscribe(json) with a PushSubscriptionMessage; the server
// sends "Receive" with one string argument, a PushPublishMessage.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace Velnelor.StubServer;

public class PushConnection(int userId)
{
    public int UserId = userId;
    public HashSet<string> Subscriptions = new(StringComparer.OrdinalIgnoreCase);
}

public class Push(IHubContext<PushHub> hub)
{
    public readonly ConcurrentDictionary<string, PushConnection> Connections = new();

    public static string Key(string uri) => uri.Trim().TrimEnd('/');

    /// <summary>Sends a PushPublishMessage to every connection subscribed to subscriptionId.</summary>
    public void Send(string subscriptionType, string subscriptionId, string messageType, string objectId, string? changeType = null)
    {
        var ids = Connections.Where(c => { lock (c.Value) return c.Value.Subscriptions.Contains(Key(subscriptionId)); }).Select(c => c.Key).ToList();
        if (ids.Count == 0) return;
        var msg = new JsonObject { ["subscriptionType"] = subscriptionType, ["subscriptionId"] = subscriptionId, ["messageType"] = messageType, ["objectId"] = objectId };
        if (changeType != null) msg["documentMetaDataChangeType"] = changeType;
        _ = hub.Clients.Clients(ids).SendAsync("Receive", msg.ToJsonString());
    }
}

public class PushHub(Push push) : Hub
{
    public override Task OnConnectedAsync()
    {
        if (Context.GetHttpContext()?.Items["uid"] is int uid) push.Connections[Context.ConnectionId] = new PushConnection(uid);
        else Context.Abort();
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        push.Connections.TryRemove(Context.ConnectionId, out _);
        return Task.CompletedTask;
    }

    public void Subscribe(string json) => Change(json, true);
    public void Unsubscribe(string json) => Change(json, false);

    void Change(string json, bool add)
    {
        if (!push.Connections.TryGetValue(Context.ConnectionId, out var c)) return;
        var objects = JsonNode.Parse(json)?["objects"]?.AsArray() ?? [];
        lock (c)
            foreach (var o in objects)
                if (o?["subscriptionId"]?.GetValue<string>() is { } id)
                    if (add) c.Subscriptions.Add(Push.Key(id)); else c.Subscriptions.Remove(Push.Key(id));
    }
}
