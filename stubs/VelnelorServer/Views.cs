// Stand-in for the Velnelor server, for building and running the desktop client here: builds the JSON
// shapes the client parses (SERVER.md §4) from the state, with absolute hrefs on the server's own base address.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Velnelor.StubServer;

public record Link(string rel, string href, string? title = null, string? type = null);

public class Views(StubState s)
{
    string B => s.Base;
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    public static string Rfc822(DateTime d) => d.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);

    public string UserUrl(int uid) => $"{B}/api/users/{uid}";
    public string DocUrl(int id) => $"{B}/api/documents/{id}";
    public string WsUrl(int ws) => $"{B}/api/workspaces/{ws}";
    public string WebDocUrl(Doc d) => $"{B}/web/workspace/{d.WsId}/files/{d.Id}";
    public string OfflineUrl(int uid, int oid) => $"{B}/api/users/{uid}/offline-items/{oid}";
    public string RecentUrl(int uid, int rid) => $"{B}/api/users/{uid}/recent-items/{rid}";
    bool IsRoot(Folder f) => f.ParentId == null;
    public string FolderUrl(Folder f) => IsRoot(f) ? $"{B}/api/workspaces/{f.WsId}/folders/root" : $"{B}/api/folders/{f.Id}";
    public string FolderPageUrl(Folder f, int page) => IsRoot(f)
        ? $"{B}/api/workspaces/{f.WsId}/pagedfolders/root?orderby=title" + (page > 1 ? $"&page={page}" : "")
        : $"{B}/api/folders/{f.Id}" + (page > 1 ? $"?page={page}" : "");

    public bool CanEdit(Doc d, int uid) => s.Workspaces[d.WsId].Members.GetValueOrDefault(uid);
    public bool ForeignLock(Doc d, int uid) => d.Lock != null && d.Lock.UserId != uid;

    public object Actor(int uid, string rel)
    {
        var u = s.Users[uid];
        return new { rel, name = u.DisplayName, email = u.Email, links = new[] { new Link("self", UserUrl(uid)), new Link("avatar", UserUrl(uid) + "/avatar") } };
    }

    public object User(User u) => new
    {
        links = new[]
        {
            new Link("self", UserUrl(u.Id)), new Link("avatar", UserUrl(u.Id) + "/avatar"), new Link("offline-items", UserUrl(u.Id) + "/offline-items"),
            new Link("recent-items", UserUrl(u.Id) + "/recent-items"), new Link("hub", $"{B}/api/hub")
        },
        profile = new
        {
            personal = new { firstName = u.FirstName, surname = u.Surname, displayName = u.DisplayName, aboutMe = u.AboutMe },
            company = u.Company == null ? null : new { name = u.Company, role = u.Role },
            contacts = u.Contacts.Select(c => new { value = c.Value, rel = c.Rel })
        },
        membership = new
        {
            workspaces = s.Workspaces.Values.Where(w => w.Members.ContainsKey(u.Id)).Select(w => new
            {
                title = w.Title, type = w.Type, settings = w.Settings.Select(x => new { name = x.Name, value = x.Value }),
                links = new[] { new Link("self", WsUrl(w.Id)), new Link("documentLibrary", FolderUrl(s.Folders[w.RootFolderId])) }
            })
        },
        internationalisation = new { timeZone = u.TimeZone, utcOffset = u.UtcOffset }
    };

    public object Lock(Doc d) => new
    {
        lockDate = Iso(d.Lock!.Date), lockType = "checkout", actors = new[] { Actor(d.Lock.UserId, "owner") },
        links = new[] { new Link("self", DocUrl(d.Id) + "/lock"), new Link("delete", DocUrl(d.Id) + "/lock") }
    };

    List<Link> ItemLinks(Doc d, int uid)
    {
        var links = new List<Link> { new("self", DocUrl(d.Id)) };
        if (!d.OnlineOnly) links.Add(new("content", DocUrl(d.Id) + "/content", d.FileName, StubState.Mime(d.Extension)));
        if (!d.OnlineOnly && CanEdit(d, uid) && !ForeignLock(d, uid)) links.Add(new("create-version", DocUrl(d.Id) + "/versions"));
        links.Add(new("alternate", WebDocUrl(d), d.Title, "text/html"));
        return links;
    }

    public object Document(Doc d, int uid, Upload? upload = null)
    {
        var ws = s.Workspaces[d.WsId];
        var folder = s.Folders[d.FolderId];
        var links = ItemLinks(d, uid);
        if (!d.OnlineOnly && CanEdit(d, uid)) links.Add(new("lock", DocUrl(d.Id) + "/lock"));
        links.Add(new("version-history", DocUrl(d.Id) + "/versions"));
        links.Add(new("viewed", DocUrl(d.Id) + "/viewed"));
        links.Add(new("parent", FolderUrl(folder), folder.Title));
        if (upload != null) links.Add(new("upload", $"{B}/api/uploads/{upload.Id}"));
        var actors = new List<object> { Actor(d.OwnerId, "owner") };
        if (d.Current != null) actors.Add(Actor(d.Current.UpdatedBy, "updated-by"));
        return new
        {
            title = d.Title, description = d.Description, extension = d.Extension, mimeType = StubState.Mime(d.Extension),
            processingStatus = "complete", size = (long)(d.Current?.Bytes.Length ?? 0), version = d.Current?.N ?? 0, views = d.Views,
            created = Iso(d.Created), updated = Rfc822(d.Updated),
            workspace = new { title = ws.Title, links = new[] { new Link("self", WsUrl(ws.Id)) } },
            actors, @lock = d.Lock == null ? null : Lock(d), links
        };
    }

    public object FolderPage(Folder f, int uid, int page)
    {
        var ws = s.Workspaces[f.WsId];
        var folders = s.Folders.Values.Where(x => x.ParentId == f.Id).OrderBy(x => x.Title, StringComparer.OrdinalIgnoreCase)
            .Select(x => (object)new { type = "folder", title = x.Title, displayName = x.Title, created = Iso(x.Created), updated = Iso(x.Modified),
                links = new[] { new Link("self", FolderUrl(x)) } });
        var docs = s.Docs.Values.Where(d => d.FolderId == f.Id && !d.Deleted && !d.Pending).OrderBy(d => d.Title, StringComparer.OrdinalIgnoreCase)
            .Select(d => (object)new { type = "document", title = d.Title, displayName = d.FileName, created = Iso(d.Created), updated = Iso(d.Updated),
                extension = d.Extension, mimeType = StubState.Mime(d.Extension), @lock = d.Lock == null ? null : Lock(d), links = ItemLinks(d, uid) });
        var all = folders.Concat(docs).ToList();
        var collectionLinks = new List<Link> { new("first", FolderPageUrl(f, 1)) };
        if (page * StubState.PageSize < all.Count) collectionLinks.Add(new("next", FolderPageUrl(f, page + 1)));
        if (page > 1) collectionLinks.Add(new("previews", FolderPageUrl(f, page - 1)));
        var links = new List<Link> { new("self", FolderPageUrl(f, page)) };
        if (ws.Members.GetValueOrDefault(uid)) links.Add(new("create-document", $"{B}/api/folders/{f.Id}/documents"));
        var ancestry = new List<object>();
        for (var p = f.ParentId; p != null; p = s.Folders[p.Value].ParentId)
            ancestry.Add(new { title = s.Folders[p.Value].Title, links = new[] { new Link("paged-folder", FolderUrl(s.Folders[p.Value])) } });
        return new
        {
            title = f.Title, displayName = f.Title, description = "", created = Iso(f.Created), updated = Iso(f.Modified), links,
            collection = new { links = collectionLinks, items = all.Skip((page - 1) * StubState.PageSize).Take(StubState.PageSize) },
            ancestry,
            workspace = new { title = ws.Title, type = ws.Type, links = new[] { new Link("self", WsUrl(ws.Id)), new Link("documentLibrary", FolderUrl(s.Folders[ws.RootFolderId])) } },
            actors = Array.Empty<object>()
        };
    }

    public object Offline(User u) => new
    {
        links = new[] { new Link("self", UserUrl(u.Id) + "/offline-items") },
        maxItems = u.MaxOffline,
        items = u.Offline.Select(o =>
        {
            var d = s.Docs[o.DocId];
            return new
            {
                type = "document",
                links = new[] { new Link("self", OfflineUrl(u.Id, o.Id)), new Link("delete", OfflineUrl(u.Id, o.Id)) },
                available = new { value = !d.Deleted && !d.OnlineOnly },
                target = new { document = new { title = d.Title, extension = d.Extension, size = (long)(d.Current?.Bytes.Length ?? 0),
                    links = new[] { new Link("self", DocUrl(d.Id)), new Link("alternate", WebDocUrl(d), d.Title, "text/html") } } }
            };
        })
    };

    public object Recents(User u) => new
    {
        links = new[] { new Link("self", UserUrl(u.Id) + "/recent-items") },
        maxItems = u.MaxRecents,
        items = u.Recents.Select(r =>
        {
            var d = s.Docs[r.DocId];
            return new
            {
                type = "document", title = d.Title, workspaceTitle = s.Workspaces[d.WsId].Title, contentType = StubState.Mime(d.Extension),
                extension = d.Extension, dateAddedUtc = Iso(r.DateAddedUtc),
                links = new[] { new Link("self", DocUrl(d.Id)), new Link("delete", RecentUrl(u.Id, r.Id)), new Link("alternate", WebDocUrl(d), d.Title, "text/html") }
            };
        })
    };

    public object Versions(Doc d) => new
    {
        links = new[] { new Link("self", DocUrl(d.Id) + "/versions") },
        versions = d.Versions.AsEnumerable().Reverse().Select(v => Version(d, v))
    };

    public object Version(Doc d, DocVersion v) => new
    {
        versionNumber = v.N, title = d.Title, description = v.Note, size = (long)v.Bytes.Length, created = Iso(v.Created), updated = Iso(v.Created),
        contentType = StubState.Mime(d.Extension), actors = new[] { Actor(v.UpdatedBy, "updated-by") },
        links = new[] { new Link("self", DocUrl(d.Id) + "/versions/" + v.N) }
    };

    public object Conflict(Doc d) => new
    {
        links = new[] { new Link("self", DocUrl(d.Id)), new Link("create-version", DocUrl(d.Id) + "/versions") },
        statusCode = 409, errorMessages = new[] { $"A document named '{d.Title}' already exists in this folder" }, errorCode = "DocumentAlreadyExists"
    };

    public JsonObject JsonHome()
    {
        const string rel = "http://api.velnelor.net/rel/", par = "http://api.velnelor.net/param/";
        return new JsonObject
        {
            ["resources"] = new JsonObject
            {
                [rel + "dashboard"] = new JsonObject { ["href"] = $"{B}/web/dashboard" },
                [rel + "createworkspace"] = new JsonObject { ["href"] = $"{B}/web/workspaces/new" },
                [rel + "searchpage"] = new JsonObject { ["href-template"] = $"{B}/web/search?q={{query-string}}", ["href-vars"] = new JsonObject { ["query-string"] = par + "query-string" } },
                [rel + "workspacepage"] = new JsonObject { ["href-template"] = $"{B}/web/workspace/{{workspace-id}}/", ["href-vars"] = new JsonObject { ["workspace-id"] = par + "workspace-id" } }
            }
        };
    }
}
