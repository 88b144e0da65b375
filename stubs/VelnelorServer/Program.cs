// Stand-in for the Velnelor server, for building and running the desktop client here (SERVER.md §12).
// Start it with `dotnet run --project stubs/VelnelorServer -- --urls http://127.0.0.1:5080`, or in-process from
// tests with `await StubServerHost.StartAsync("http://127.0.0.1:0")` and read the bound address from BaseUrl().
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Velnelor.StubServer;

public static class StubServerHost
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static WebApplication Build(string? url = null, string[]? args = null, StubState? state = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? [], ApplicationName = typeof(StubServerHost).Assembly.GetName().Name, ContentRootPath = AppContext.BaseDirectory
        });
        builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(state ?? StubState.Seed());
        builder.Services.AddSingleton<Views>();
        builder.Services.AddSingleton<Push>();
        var app = builder.Build();
        var s = app.Services.GetRequiredService<StubState>();
        app.Use(Http.Faults(s));
        app.Use(Http.Auth(s));
        app.MapHub<PushHub>("/api/hub");
        ApiRoutes.Map(app);
        OtherRoutes.Map(app);
        return app;
    }

    /// <summary>Starts the server (port 0 picks a free port) and records the bound address as the base of every href.</summary>
    public static Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", StubState? state = null) => StartAsync(Build(url, null, state));

    internal static async Task<WebApplication> StartAsync(WebApplication app)
    {
        await app.StartAsync();
        app.State().Base = app.Urls.First().TrimEnd('/');
        return app;
    }

    public static string BaseUrl(this WebApplication app) => app.Services.GetRequiredService<StubState>().Base;
    public static StubState State(this WebApplication app) => app.Services.GetRequiredService<StubState>();
}

public static class Program
{
    public static async Task Main(string[] args)
    {
        var app = await StubServerHost.StartAsync(StubServerHost.Build(null, args));
        app.Logger.LogInformation("Velnelor stub server on {Base}", app.BaseUrl());
        await app.WaitForShutdownAsync();
    }
}

/// <summary>Shared response helpers and the two middlewares: fault injection and the OAuth2 token check on /api.</summary>
public static class Http
{
    public static readonly JsonSerializerOptions Opts = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static int Uid(HttpContext c) => (int)c.Items["uid"]!;

    /// <summary>Serialises at once (callers hold the state lock; the views hold lazy queries over the state).</summary>
    public static IResult Json(HttpContext c, object body, DateTime lastModified, int status = 200)
    {
        c.Response.Headers.LastModified = lastModified.ToString("R");
        return Results.Text(JsonSerializer.Serialize(body, body.GetType(), Opts), "application/json; charset=utf-8", null, status);
    }

    public static IResult Err(HttpContext c, StubState s, int status, string code, string message) =>
        Json(c, new { error = code, error_description = message, error_uri = $"{s.Base}/errors#{code}" }, StubState.Now(), status);

    public static bool NotModified(HttpContext c, DateTime lastModified)
    {
        if (c.Request.GetTypedHeaders().IfModifiedSince is not { } since || since.UtcDateTime < lastModified) return false;
        c.Response.Headers.LastModified = lastModified.ToString("R");
        return true;
    }

    public static string? Token(HttpRequest r)
    {
        var h = r.Headers.Authorization.ToString();
        foreach (var scheme in new[] { "OAuth2 ", "Bearer " })
            if (h.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return h[scheme.Length..].Trim();
        return r.Query["access_token"].FirstOrDefault();
    }

    static Task Unauthorized(HttpContext c, StubState s, string code)
    {
        c.Response.StatusCode = 401;
        c.Response.Headers.WWWAuthenticate = $"OAuth2 error_uri=\"{s.Base}/errors#{code}\"";
        return c.Response.WriteAsJsonAsync(new { error = code, error_description = "Authentication failed: " + code, error_uri = $"{s.Base}/errors#{code}" }, Opts);
    }

    public static Func<HttpContext, Func<Task>, Task> Auth(StubState s) => async (c, next) =>
    {
        if (c.Request.Path.StartsWithSegments("/api"))
        {
            var token = Token(c.Request);
            string? failure = null;
            lock (s.Sync)
            {
                if (token == null || !s.Access.TryGetValue(token, out var at)) failure = "InvalidToken";
                else if (at.Session.Revoked) failure = "RevokedAccessGrant";
                else if (at.Expires <= DateTime.UtcNow) failure = "TokenExpired";
                else c.Items["uid"] = at.Session.UserId;
            }
            if (failure != null) { await Unauthorized(c, s, failure); return; }
        }
        await next();
    };

    /// <summary>Answers a request whose path matches an injected fault (exact path, or a prefix when the route ends with '*').</summary>
    public static Func<HttpContext, Func<Task>, Task> Faults(StubState s) => async (c, next) =>
    {
        var path = c.Request.Path.Value ?? "";
        Fault? f = null;
        if (!path.StartsWith("/__"))
            lock (s.Sync)
            {
                f = s.Faults.FirstOrDefault(x => (x.Method == null || string.Equals(x.Method, c.Request.Method, StringComparison.OrdinalIgnoreCase))
                    && (x.Route.EndsWith('*') ? path.StartsWith(x.Route.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) : string.Equals(path, x.Route.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)));
                if (f != null && --f.Count == 0) s.Faults.Remove(f);
            }
        if (f == null) { await next(); return; }
        if (f.Status == 401) { await Unauthorized(c, s, "TokenExpired"); return; }
        c.Response.StatusCode = f.Status;
        if (f.Status == 429) c.Response.Headers.RetryAfter = (f.RetryAfter ?? 5).ToString();
        var token = path.EndsWith("/login/token");
        var (code, message) = (f.Status, token) switch
        {
            (400, true) => ("invalid_grant", "The grant is not valid (injected fault)"),
            (403, true) => ("RevokedAccessGrant", "The grant access is revoked (injected fault)"),
            _ => ("InjectedFault", $"Injected fault {f.Status} on {path}")
        };
        c.Response.Headers.LastModified = StubState.Now().ToString("R");
        await c.Response.WriteAsJsonAsync(new { error = code, error_description = message, error_uri = $"{s.Base}/errors#{code}" }, Opts);
    };
}
