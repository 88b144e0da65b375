// Stand-in for the Velnelor server, for building and running the desktop client here: the /api routes
// (SERVER.md §3 B–H, §12). Every answer is computed from StubState; the token check runs first (Http.Auth).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static Velnelor.StubServer.Http;

namespace Velnelor.StubServer;

public static class ApiRoutes
{
    /// <summary>
    /// Gives null when the document exists, is not deleted and the caller belongs to its workspace;
    /// otherwise it gives the error result, which the route returns as is. The checks run 404, then
    /// 410, then 403, so a deleted document answers 410 even to someone outside its workspace.
    /// </summary>
    static IResult? FindDoc(HttpContext c, StubState s, int id, out Doc d)
    {
        if (!s.Docs.TryGetValue(id, out d!)) return Err(c, s, 404, "NotFound", $"Document {id} does not exist");
        if (d.Deleted) return Err(c, s, 410, "Gone", $"Document {id} has been deleted");
        if (!s.Workspaces[d.WsId].Members.ContainsKey(Uid(c))) return Err(c, s, 403, "Forbidden", $"No access to document {id}");
        return null;
    }

    /// <summary>
    /// Like FindDoc, but with no deleted state to check: an unknown folder gives 404, and a caller
    /// outside its workspace gives 403.
    /// </summary>
    static IResult? FindFolder(HttpContext c, StubState s, int id, out Folder f)
    {
        if (!s.Folders.TryGetValue(id, out f!)) return Err(c, s, 404, "NotFound", $"Folder {id} does not exist");
        if (!s.Workspaces[f.WsId].Members.ContainsKey(Uid(c))) return Err(c, s, 403, "Forbidden", $"No access to folder {id}");
        return null;
    }

    /// <summary>
    /// Lets callers use only their own lists; an unknown id answers 404 before ownership is
    /// checked, so it gives 404 whoever asks.
    /// </summary>
    static IResult? OwnUser(HttpContext c, StubState s, int uid, out User u)
    {
        if (!s.Users.TryGetValue(uid, out u!)) return Err(c, s, 404, "NotFound", $"User {uid} does not exist");
        if (uid != Uid(c)) return Err(c, s, 403, "Forbidden", "Only the signed-in user's lists can be used");
        return null;
    }

    /// <summary>
    /// Every caller reaches this right after v.ForeignLock returned true, and it reads d.Lock
    /// without a null check to name the lock holder.
    /// </summary>
    static IResult Locked(HttpContext c, StubState s, Doc d) => Err(c, s, 409, "DocumentLocked", $"Locked by {s.Users[d.Lock!.UserId].DisplayName}");

    /// <summary>
    /// Takes the trailing number of a documents link: "…/api/documents/42" and "…/documents/42/"
    /// give 42, while "…/documents/42/versions" or a null href give null, since the id must end the
    /// path.
    /// </summary>
    static int? DocIdFromHref(string? href) =>
        href != null && Regex.Match(href, @"/documents/(\d+)/?$") is { Success: true } m ? int.Parse(m.Groups[1].Value) : null;

    /// <summary>
    /// A malformed or empty body gives null instead of throwing, so each caller treats it like a
    /// body without the field and answers with its own 400 or default.
    /// </summary>
    static async Task<JsonNode?> Body(HttpContext c)
    {
        try { return await JsonNode.ParseAsync(c.Request.Body); } catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>
    /// Moves the document to the front of the user's recents, keeping the item's id when it was
    /// already listed. With MaxRecents 3 and [A, B, C], viewing D gives [D, A, B] and viewing B
    /// gives [B, A, C]; every call bumps RecentsModified, even when the order stays the same.
    /// </summary>
    static void AddRecent(StubState s, User u, Doc d)
    {
        var old = u.Recents.FirstOrDefault(r => r.DocId == d.Id);
        if (old != null) u.Recents.Remove(old);
        u.Recents.Insert(0, new RecentItem(old?.Id ?? s.NextId(), d.Id, StubState.Now()));
        if (u.Recents.Count > u.MaxRecents) u.Recents.RemoveRange(u.MaxRecents, u.Recents.Count - u.MaxRecents);
        u.RecentsModified = StubState.Bump(u.RecentsModified);
    }

    static IResult Created(HttpContext c, string location, object body, DateTime lastModified)
    {
        c.Response.Headers.Location = location;
        return Json(c, body, lastModified, 201);
    }

    /// <summary>
    /// Each handler holds s.Sync while it reads or changes StubState; request bodies and uploaded
    /// files are read before taking it, since C# allows no await inside a lock block.
    /// </summary>
    public static void Map(WebApplication app)
    {
        var log = app.Logger;

        app.MapGet("/api/entry", (HttpContext c, Views v) =>
        {
            c.Response.Headers.Location = v.UserUrl(Uid(c));
            return Results.StatusCode(303);
        });

        // Unlike the list routes below, any signed-in user may read any user here; only an unknown
        // id gives 404.
        app.MapGet("/api/users/{uid:int}", (HttpContext c, StubState s, Views v, int uid) =>
        {
            lock (s.Sync)
                return s.Users.TryGetValue(uid, out var u) ? Json(c, v.User(u), u.Modified) : Err(c, s, 404, "NotFound", $"User {uid} does not exist");
        });

        app.MapGet("/api/users/{uid:int}/avatar", (HttpContext c, StubState s, int uid) =>
        {
            lock (s.Sync)
            {
                if (!s.Users.TryGetValue(uid, out var u)) return Err(c, s, 404, "NotFound", $"User {uid} does not exist");
                // NotModified checks the request against u.Modified; a 304 answer carries no
                // Last-Modified header.
                if (NotModified(c, u.Modified)) return Results.StatusCode(304);
                c.Response.Headers.LastModified = u.Modified.ToString("R");
                return Results.Bytes(Png.Avatar(uid), "image/png");
            }
        });

        // C1: folder pages. The workspace's documentLibrary link (…/folders/root) and its paged form serve the root folder.
        IResult Page(HttpContext c, StubState s, Views v, int folderId, int? page)
        {
            lock (s.Sync)
            {
                if (FindFolder(c, s, folderId, out var f) is { } e) return e;
                // The page is dated by the newest of the folder itself and every document filed in
                // it, deleted and pending ones included; Append keeps Max from throwing on an
                // empty folder.
                var lm = s.Docs.Values.Where(d => d.FolderId == f.Id).Select(d => d.Modified).Append(f.Modified).Max();
                // A missing, zero or negative page number becomes page 1.
                return Json(c, v.FolderPage(f, Uid(c), Math.Max(1, page ?? 1)), lm);
            }
        }
        // An unknown workspace answers 404; a known one serves its root folder's page.
        IResult Root(HttpContext c, StubState s, Views v, int ws, int? page) =>
            s.Workspaces.TryGetValue(ws, out var w) ? Page(c, s, v, w.RootFolderId, page) : Err(c, s, 404, "NotFound", $"Workspace {ws} does not exist");
        app.MapGet("/api/workspaces/{ws:int}/pagedfolders/root", Root);
        app.MapGet("/api/workspaces/{ws:int}/folders/root", Root);
        // Here page is bound from the query string, as in /api/folders/7?page=2.
        app.MapGet("/api/folders/{fid:int}", (HttpContext c, StubState s, Views v, int fid, int? page) => Page(c, s, v, fid, page));

        // F1: create a document; the bytes follow on the upload link.
        app.MapPost("/api/folders/{fid:int}/documents", async (HttpContext c, StubState s, Views v, int fid) =>
        {
            var body = await Body(c);
            var title = body?["title"]?.GetValue<string>()?.Trim();
            // The extension loses surrounding spaces and leading dots, so " .pdf" becomes "pdf"; a
            // missing one becomes "".
            var ext = body?["extension"]?.GetValue<string>()?.Trim().TrimStart('.') ?? "";
            lock (s.Sync)
            {
                if (FindFolder(c, s, fid, out var f) is { } e) return e;
                var uid = Uid(c);
                // FindFolder has already shown that the caller is a member, so this lookup finds
                // an entry; a member whose value is false may not add documents.
                if (!s.Workspaces[f.WsId].Members[uid]) return Err(c, s, 403, "Forbidden", "No permission to add documents here");
                if (string.IsNullOrEmpty(title)) return Err(c, s, 400, "BadRequest", "A title is required");
                // A live document with the same title and extension, compared without case, is a
                // conflict, so "Report.PDF" clashes with "report.pdf". Deleted and pending
                // documents never clash, so two unfinished creates with the same name can coexist.
                var existing = s.Docs.Values.FirstOrDefault(d => d.FolderId == fid && !d.Deleted && !d.Pending
                    && string.Equals(d.Title, title, StringComparison.OrdinalIgnoreCase) && string.Equals(d.Extension, ext, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    // The 409 answer carries the existing document's address in Location and its
                    // conflict view in the body.
                    c.Response.Headers.Location = v.DocUrl(existing.Id);
                    return Json(c, v.Conflict(existing), existing.Modified, 409);
                }
                var now = StubState.Now();
                // The new document stays Pending until its first upload lands on the upload route,
                // and deleting that upload removes the document again.
                var doc = new Doc { Id = s.NextId(), FolderId = fid, WsId = f.WsId, OwnerId = uid, Title = title, Extension = ext, Created = now, Updated = now, Modified = now, Pending = true };
                s.Docs[doc.Id] = doc;
                var upId = s.NextId();
                // The trailing true sets this upload apart from version uploads, which pass false.
                var up = s.Uploads[upId] = new Upload(upId, doc.Id, uid, ext, true);
                return Created(c, v.DocUrl(doc.Id), v.Document(doc, uid, up), doc.Modified);
            }
        });

        app.MapGet("/api/documents/{id:int}", (HttpContext c, StubState s, Views v, int id) =>
        {
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                // d.Modified serves both the 304 check and the Last-Modified header of the full
                // answer.
                return NotModified(c, d.Modified) ? Results.StatusCode(304) : Json(c, v.Document(d, Uid(c)), d.Modified);
            }
        });

        app.MapGet("/api/documents/{id:int}/content", (HttpContext c, StubState s, int id) =>
        {
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                // Online-only documents refuse downloads with 403; a document that has no version
                // yet, such as a pending one, gives 404.
                if (d.OnlineOnly) return Err(c, s, 403, "Forbidden", "This document can only be viewed online");
                if (d.Current == null) return Err(c, s, 404, "NotFound", "The document has no content yet");
                // The client may name a reason in X-Velnelor-Download-Reason; without one, the log
                // shows General.
                log.LogInformation("Download of document {Id} v{Version}, reason {Reason}", id, d.Current.N, c.Request.Headers["X-Velnelor-Download-Reason"].FirstOrDefault() ?? "General");
                // Last-Modified here is the content time, d.Updated, not d.Modified, which also
                // moves when the document is locked or unlocked.
                c.Response.Headers.LastModified = d.Updated.ToString("R");
                return Results.Bytes(d.Current.Bytes, "application/octet-stream");
            }
        });

        app.MapPost("/api/documents/{id:int}/lock", (HttpContext c, StubState s, Views v, Push p, int id) =>
        {
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                var uid = Uid(c);
                // Locking needs edit rights and is refused for online-only documents.
                if (d.OnlineOnly || !v.CanEdit(d, uid)) return Err(c, s, 403, "Forbidden", "No permission to lock this document");
                if (v.ForeignLock(d, uid)) return Locked(c, s, d);
                // Locking a document again while holding its lock changes nothing and sends no
                // push, but still answers 201 with the current lock.
                if (d.Lock == null)
                {
                    d.Lock = new DocLock { UserId = uid, Date = StubState.Now() };
                    d.Modified = StubState.Bump(d.Modified);
                    p.Send("document", v.DocUrl(id), "documentMetaDataChanged", v.DocUrl(id), "documentCheckedOut");
                }
                return Created(c, v.DocUrl(id) + "/lock", v.Lock(d), d.Modified);
            }
        });

        app.MapDelete("/api/documents/{id:int}/lock", (HttpContext c, StubState s, Views v, Push p, int id) =>
        {
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                // When v.ForeignLock holds, the answer is 409; when there is no lock at all, the
                // answer is still 204 and nothing changes or is pushed.
                if (v.ForeignLock(d, Uid(c))) return Locked(c, s, d);
                if (d.Lock != null)
                {
                    d.Lock = null;
                    d.Modified = StubState.Bump(d.Modified);
                    p.Send("document", v.DocUrl(id), "documentMetaDataChanged", v.DocUrl(id), "documentUndoCheckOut");
                }
                return Results.NoContent();
            }
        });

        // E1: start a new version; the bytes follow on the upload link.
        app.MapPost("/api/documents/{id:int}/versions", async (HttpContext c, StubState s, Views v, int id) =>
        {
            var body = await Body(c);
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                var uid = Uid(c);
                if (d.OnlineOnly || !v.CanEdit(d, uid)) return Err(c, s, 403, "Forbidden", "No permission to add a version");
                if (v.ForeignLock(d, uid)) return Locked(c, s, d);
                // An extension that is missing, or empty after trimming spaces and leading dots,
                // keeps the document's current one; the version note defaults to empty.
                var ext = body?["extension"]?.GetValue<string>()?.Trim().TrimStart('.');
                var upId = s.NextId();
                var up = s.Uploads[upId] = new Upload(upId, id, uid, string.IsNullOrEmpty(ext) ? d.Extension : ext, false)
                    { Note = body?["versionNote"]?.GetValue<string>() ?? "" };
                // Nothing on the document changes until the bytes arrive on the upload route, so
                // this 201 carries the document's old Modified time.
                return Created(c, v.DocUrl(id), v.Document(d, uid, up), d.Modified);
            }
        });

        app.MapGet("/api/documents/{id:int}/versions", (HttpContext c, StubState s, Views v, int id) =>
        {
            // FindDoc's error, if any, is returned as is; the right side of ?? runs only when
            // FindDoc gave null, so d is then the document found.
            lock (s.Sync) return FindDoc(c, s, id, out var d) ?? Json(c, v.Versions(d), d.Modified);
        });

        app.MapGet("/api/documents/{id:int}/versions/{n:int}", (HttpContext c, StubState s, Views v, int id, int n) =>
        {
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                var ver = d.Versions.FirstOrDefault(x => x.N == n);
                // Versions are found by their number N, and each version's answer is dated by its
                // own Created time.
                return ver == null ? Err(c, s, 404, "NotFound", $"Version {n} does not exist") : Json(c, v.Version(d, ver), ver.Created);
            }
        });

        app.MapPost("/api/documents/{id:int}/viewed", (HttpContext c, StubState s, Views v, Push p, int id) =>
        {
            lock (s.Sync)
            {
                if (FindDoc(c, s, id, out var d) is { } e) return e;
                var u = s.Users[Uid(c)];
                // Every view is counted, and the document moves to the front of the viewer's
                // recents, so u.Recents[0] below is the item just touched.
                d.Views++;
                AddRecent(s, u, d);
                p.Send("user", v.UserUrl(u.Id), "recentItemsChanged", v.UserUrl(u.Id) + "/recent-items");
                return Created(c, v.RecentUrl(u.Id, u.Recents[0].Id), new { views = d.Views }, u.RecentsModified);
            }
        });

        // E2: multipart upload (part "content") → the next version.
        app.MapPost("/api/uploads/{upId:int}", async (HttpContext c, StubState s, Views v, Push p, int upId) =>
        {
            IFormFile? file = null;
            // The whole part is buffered in memory before the lock is taken; a request that is not
            // a form, or has no "content" part, leaves bytes null.
            if (c.Request.HasFormContentType) file = (await c.Request.ReadFormAsync()).Files["content"];
            byte[]? bytes = null;
            if (file != null) { var ms = new MemoryStream(); await file.CopyToAsync(ms); bytes = ms.ToArray(); }
            lock (s.Sync)
            {
                // The checks run upload, owner, document, lock, and only then the missing content;
                // on any error the upload stays open and can be posted to again.
                if (!s.Uploads.TryGetValue(upId, out var up)) return Err(c, s, 404, "NotFound", $"Upload {upId} does not exist");
                var uid = Uid(c);
                if (up.UserId != uid) return Err(c, s, 403, "Forbidden", "This upload belongs to another user");
                if (FindDoc(c, s, up.DocId, out var d) is { } e) return e;
                if (v.ForeignLock(d, uid)) return Locked(c, s, d);
                if (bytes == null) return Err(c, s, 400, "BadRequest", "A multipart part named 'content' is required");
                // The new version's time is StubState.Bump of the later of Updated and Modified,
                // and it becomes both stamps of the document.
                var when = StubState.Bump(d.Updated > d.Modified ? d.Updated : d.Modified);
                // Numbers run on from the current version: after v3 comes v4, and the first upload
                // of a new document makes v1.
                d.Versions.Add(new DocVersion { N = (d.Current?.N ?? 0) + 1, Bytes = bytes, Created = when, UpdatedBy = uid, Note = up.Note });
                d.Extension = up.Extension;
                d.Updated = d.Modified = when;
                // The first upload of a new document ends its pending state and bumps the folder's
                // Modified, so the folder page's date moves on too.
                if (d.Pending) { d.Pending = false; var f = s.Folders[d.FolderId]; f.Modified = StubState.Bump(f.Modified); }
                s.Uploads.Remove(upId);
                p.Send("document", v.DocUrl(d.Id), "documentContentUploaded", v.DocUrl(d.Id));
                return Created(c, v.DocUrl(d.Id), v.Document(d, uid), d.Modified);
            }
        });

        app.MapDelete("/api/uploads/{upId:int}", (HttpContext c, StubState s, int upId) =>
        {
            lock (s.Sync)
            {
                if (!s.Uploads.Remove(upId, out var up)) return Err(c, s, 404, "NotFound", $"Upload {upId} does not exist");
                // Dropping an upload that was creating a document also removes that document while
                // it is still pending; an upload for a new version is simply discarded.
                if (up.NewDocument && s.Docs.TryGetValue(up.DocId, out var d) && d.Pending) s.Docs.Remove(d.Id);
                return Results.NoContent();
            }
        });

        app.MapGet("/api/users/{uid:int}/offline-items", (HttpContext c, StubState s, Views v, int uid) =>
        {
            lock (s.Sync)
            {
                if (OwnUser(c, s, uid, out var u) is { } e) return e;
                // OfflineModified dates both the 304 check and the list answer.
                return NotModified(c, u.OfflineModified) ? Results.StatusCode(304) : Json(c, v.Offline(u), u.OfflineModified);
            }
        });

        app.MapPost("/api/users/{uid:int}/offline-items", async (HttpContext c, StubState s, Views v, Push p, int uid) =>
        {
            var body = await Body(c);
            // The first link whose href ends in a document id is used; any other links are
            // ignored.
            var docId = (body?["links"]?.AsArray() ?? []).Select(l => DocIdFromHref(l?["href"]?.GetValue<string>())).FirstOrDefault(x => x != null);
            lock (s.Sync)
            {
                if (OwnUser(c, s, uid, out var u) is { } e) return e;
                if (docId == null) return Err(c, s, 400, "BadRequest", "A link to a document is required");
                if (FindDoc(c, s, docId.Value, out var d) is { } e2) return e2;
                var item = u.Offline.FirstOrDefault(o => o.DocId == d.Id);
                // Marking a document that is already offline returns its existing item with 201,
                // and the limit is checked only for new items. With MaxOffline 5 and five items, a
                // sixth document gives 409, while one of the five gives 201.
                if (item == null)
                {
                    if (u.Offline.Count >= u.MaxOffline) return Err(c, s, 409, "OfflineLimitReached", $"At most {u.MaxOffline} offline items are allowed");
                    u.Offline.Add(item = new OfflineItem(s.NextId(), d.Id));
                    u.OfflineModified = StubState.Bump(u.OfflineModified);
                    p.Send("user", v.UserUrl(uid), "offlineItemCreated", v.OfflineUrl(uid, item.Id));
                }
                return Created(c, v.OfflineUrl(uid, item.Id), v.Offline(u), u.OfflineModified);
            }
        });

        app.MapDelete("/api/users/{uid:int}/offline-items/{oid:int}", (HttpContext c, StubState s, Views v, Push p, int uid, int oid) =>
        {
            lock (s.Sync)
            {
                if (OwnUser(c, s, uid, out var u) is { } e) return e;
                // The item is matched by its own id, not by the document's; no match gives 404.
                if (u.Offline.RemoveAll(o => o.Id == oid) == 0) return Err(c, s, 404, "NotFound", $"Offline item {oid} does not exist");
                u.OfflineModified = StubState.Bump(u.OfflineModified);
                p.Send("user", v.UserUrl(uid), "offlineItemDeleted", v.OfflineUrl(uid, oid));
                return Results.NoContent();
            }
        });

        app.MapGet("/api/users/{uid:int}/recent-items", (HttpContext c, StubState s, Views v, int uid) =>
        {
            lock (s.Sync)
            {
                if (OwnUser(c, s, uid, out var u) is { } e) return e;
                return NotModified(c, u.RecentsModified) ? Results.StatusCode(304) : Json(c, v.Recents(u), u.RecentsModified);
            }
        });

        app.MapPost("/api/users/{uid:int}/recent-items", async (HttpContext c, StubState s, Views v, Push p, int uid) =>
        {
            var body = await Body(c);
            // Only relations with rel "self" count, and the first of those that names a document
            // is used.
            var docId = (body?["relations"]?.AsArray() ?? []).Where(l => l?["rel"]?.GetValue<string>() == "self")
                .Select(l => DocIdFromHref(l?["href"]?.GetValue<string>())).FirstOrDefault(x => x != null);
            lock (s.Sync)
            {
                if (OwnUser(c, s, uid, out var u) is { } e) return e;
                if (docId == null) return Err(c, s, 400, "BadRequest", "A self relation to a document is required");
                if (FindDoc(c, s, docId.Value, out var d) is { } e2) return e2;
                AddRecent(s, u, d);
                p.Send("user", v.UserUrl(uid), "recentItemsChanged", v.UserUrl(uid) + "/recent-items");
                // Posting a document that is already recent moves it to the front with its old
                // item id.
                return Created(c, v.RecentUrl(uid, u.Recents[0].Id), v.Recents(u), u.RecentsModified);
            }
        });

        app.MapDelete("/api/users/{uid:int}/recent-items/{rid:int}", (HttpContext c, StubState s, Views v, Push p, int uid, int rid) =>
        {
            lock (s.Sync)
            {
                if (OwnUser(c, s, uid, out var u) is { } e) return e;
                if (u.Recents.RemoveAll(r => r.Id == rid) == 0) return Err(c, s, 404, "NotFound", $"Recent item {rid} does not exist");
                u.RecentsModified = StubState.Bump(u.RecentsModified);
                p.Send("user", v.UserUrl(uid), "recentItemsChanged", v.UserUrl(uid) + "/recent-items");
                return Results.NoContent();
            }
        });

        // B4: the marketing first-use call after each login.
        app.MapPost("/api/marketing/{product}/firstuse", (HttpContext c, string product) =>
        {
            // The call only logs the product and the user and changes no state.
            log.LogInformation("First use of {Product} by user {User}", product, Uid(c));
            return Results.NoContent();
        });
    }
}
