// Stand-in for the Velnelor server, for building and running the desktop client here: sign-in (/login), ping,
// update manifest, json-home, analytics batches, the web pages that links open in a browser, and the test controls
// /__faults and /__expire (SERVER.md §3 A/I/J, §7, §9, §12).
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using static Velnelor.StubServer.Http;

namespace Velnelor.StubServer;

public static class OtherRoutes
{
    static string Enc(string? v) => WebUtility.HtmlEncode(v ?? "");

    static IResult TokenError(HttpContext c, StubState s, int status, string code, string message) =>
        Json(c, new { error = code, error_description = message, error_uri = $"{s.Base}/errors#{code}" }, StubState.Now(), status);

    public static void Map(WebApplication app)
    {
        // A1: the sign-in page. Submitting it (or calling it with &user=<id>) redirects to redirect_uri with a new code.
        app.MapGet("/login/request", (HttpContext c, StubState s) =>
        {
            var q = c.Request.Query;
            string? redirect = q["redirect_uri"], clientId = q["client_id"], user = q["user"];
            if (string.IsNullOrEmpty(redirect)) return Results.BadRequest("redirect_uri is required");
            var sep = redirect.Contains('?') ? "&" : "?";
            if (q["response_type"] != "code" || string.IsNullOrEmpty(clientId))
                return Results.Redirect($"{redirect}{sep}error=unauthorized_client&error_description={Uri.EscapeDataString("Unknown client or response type")}");
            lock (s.Sync)
            {
                if (int.TryParse(user, out var uid) && s.Users.ContainsKey(uid))
                {
                    var code = StubState.NewToken();
                    s.Codes[code] = (uid, clientId, redirect);
                    return Results.Redirect($"{redirect}{sep}code={code}");
                }
                var html = new StringBuilder("<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1><form method=\"get\" action=\"/login/request\">");
                foreach (var (k, v) in q.Where(x => x.Key != "user"))
                    html.Append($"<input type=\"hidden\" name=\"{Enc(k)}\" value=\"{Enc(v)}\">");
                html.Append("<select name=\"user\">");
                foreach (var u in s.Users.Values) html.Append($"<option value=\"{u.Id}\">{Enc(u.DisplayName)} ({Enc(u.Email)})</option>");
                html.Append("</select> <button type=\"submit\">Sign in</button></form></body></html>");
                return Results.Content(html.ToString(), "text/html");
            }
        });

        // A2/A3: code or refresh token → tokens.
        app.MapPost("/login/token", async (HttpContext c, StubState s) =>
        {
            var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            string? grant = f?["grant_type"], clientId = f?["client_id"];
            lock (s.Sync)
            {
                Session session;
                if (grant == "authorization_code")
                {
                    var code = f!["code"].ToString();
                    if (!s.Codes.Remove(code, out var entry) || entry.ClientId != clientId || entry.Redirect != f["redirect_uri"].ToString())
                        return TokenError(c, s, 400, "invalid_grant", "The authorization code is unknown, used, or issued to another client");
                    session = new Session { UserId = entry.UserId, Refresh = StubState.NewToken() };
                    s.Sessions[session.Refresh] = session;
                }
                else if (grant == "refresh_token")
                {
                    if (!s.Sessions.TryGetValue(f!["refresh_token"].ToString(), out session!))
                        return TokenError(c, s, 400, "invalid_grant", "The refresh token is unknown");
                    if (session.Revoked) return TokenError(c, s, 403, "RevokedAccessGrant", "The grant access is revoked");
                }
                else return TokenError(c, s, 400, "unsupported_grant_type", $"Grant type '{grant}' is not supported");
                var access = StubState.NewToken();
                s.Access[access] = new AccessToken(session, DateTime.UtcNow.AddSeconds(s.TokenLifetimeSeconds));
                return Json(c, new { access_token = access, refresh_token = session.Refresh, expires_in = s.TokenLifetimeSeconds }, StubState.Now());
            }
        });

        // A4: revokes the session of the token (its access and refresh tokens).
        app.MapPost("/login/logout", (HttpContext c, StubState s) =>
        {
            lock (s.Sync)
                if (Token(c.Request) is { } t && s.Access.TryGetValue(t, out var at)) at.Session.Revoked = true;
            return Results.NoContent();
        });

        // J1: connectivity check, /ping and /ping01 … /ping10.
        app.MapGet("/ping", () => Results.Text("network available\n"));
        app.MapGet("/ping{n:int}", (int n) => n is >= 1 and <= 10 ? Results.Text("network available\n") : Results.NotFound());

        // §7: the update manifest and the packages it names ({Location}/updates/{pkg}, reached with a double slash).
        app.MapGet("/updates/{**rest}", (StubState s, string? rest) =>
        {
            var path = (rest ?? "").TrimStart('/');
            lock (s.Sync)
            {
                if (path == "update-manifest.txt") return Results.Content(s.Manifest.ToJsonString(), "application/json");
                var pkg = path.StartsWith("updates/") ? path["updates/".Length..] : null;
                var named = s.Manifest.Where(x => x.Key.StartsWith("Installer") || x.Key == "PackageOSX").FirstOrDefault(x => x.Value?.GetValue<string>() == pkg);
                if (pkg == null || named.Key == null) return Results.NotFound();
                var version = named.Key.Contains("OSX") ? s.Manifest["VersionMac"] : s.Manifest["VersionWindows"];
                return Results.Bytes(Encoding.UTF8.GetBytes($"Stub update package {pkg}, version {version}\n"), "application/octet-stream", pkg);
            }
        });

        // I1: json-home with the web links (dashboard, create workspace, search, workspace page).
        app.MapGet("/home", (Views v) => Results.Json(v.JsonHome(), Opts, "application/json-home"));

        // Browser pages that the alternate and json-home links open.
        app.MapGet("/web/{**path}", (StubState s, string? path) =>
        {
            string? title = null;
            var parts = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            lock (s.Sync)
                if (parts.Length == 4 && parts[0] == "workspace" && parts[2] == "files" && int.TryParse(parts[3], out var id) && s.Docs.TryGetValue(id, out var d))
                    title = $"{d.FileName}, version {d.Current?.N ?? 0}, in {s.Workspaces[d.WsId].Title}";
            return Results.Content($"<!DOCTYPE html><html><body><h1>Velnelor web (stub)</h1><p>{Enc(title ?? "/" + path)}</p></body></html>", "text/html");
        });

        // §9: analytics batches from the analytics stand-in; GET lists them for tests.
        app.MapPost("/analytics/v1/batch", async (HttpContext c, StubState s) =>
        {
            JsonNode? body;
            try { body = await JsonNode.ParseAsync(c.Request.Body); } catch (System.Text.Json.JsonException) { body = null; }
            if (body is not JsonObject batch) return Results.BadRequest(new { success = false, error = "A JSON object body is required" });
            var auth = c.Request.Headers.Authorization.ToString();
            var writeKey = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).TrimEnd(':') : null;
            lock (s.Sync)
                s.AnalyticsBatches.Add(new JsonObject { ["receivedAt"] = Views.Iso(StubState.Now()), ["writeKey"] = writeKey, ["body"] = batch });
            return Results.Ok(new { success = true });
        });
        app.MapGet("/analytics/v1/batch", (StubState s) =>
        {
            lock (s.Sync) return Results.Content(new JsonArray(s.AnalyticsBatches.Select(b => b.DeepClone()).ToArray()).ToJsonString(), "application/json");
        });

        // Test control: POST {route, status, retryAfter?, count?, method?} (count ≤ 0 = until DELETE), GET lists, DELETE clears.
        app.MapPost("/__faults", async (HttpContext c, StubState s) =>
        {
            var b = await JsonNode.ParseAsync(c.Request.Body);
            var route = b?["route"]?.GetValue<string>() ?? "";
            if (Uri.TryCreate(route, UriKind.Absolute, out var abs) && abs.Scheme.StartsWith("http")) route = abs.AbsolutePath;
            var f = new Fault { Route = route, Method = b?["method"]?.GetValue<string>(), Status = b?["status"]?.GetValue<int>() ?? 500,
                RetryAfter = b?["retryAfter"]?.GetValue<int>(), Count = b?["count"]?.GetValue<int>() ?? 1 };
            lock (s.Sync) s.Faults.Add(f);
            return Results.Json(new { f.Route, f.Method, f.Status, f.RetryAfter, f.Count }, Opts, statusCode: 201);
        });
        app.MapGet("/__faults", (StubState s) => { lock (s.Sync) return Results.Json(s.Faults.Select(f => new { f.Route, f.Method, f.Status, f.RetryAfter, f.Count }).ToList(), Opts); });
        app.MapDelete("/__faults", (StubState s) => { lock (s.Sync) s.Faults.Clear(); return Results.NoContent(); });

        // Test control: expire one access token ({"token": "…"}) or, with no body, all of them.
        app.MapPost("/__expire", async (HttpContext c, StubState s) =>
        {
            string? token = null;
            try { token = (await JsonNode.ParseAsync(c.Request.Body))?["token"]?.GetValue<string>(); } catch (System.Text.Json.JsonException) { }
            lock (s.Sync)
            {
                var keys = s.Access.Keys.Where(k => token == null || k == token).ToList();
                foreach (var k in keys) s.Access[k] = s.Access[k] with { Expires = DateTime.UtcNow.AddSeconds(-1) };
                return Results.Json(new { expired = keys.Count }, Opts);
            }
        });
    }
}
