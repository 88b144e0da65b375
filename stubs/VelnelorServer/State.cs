// Stand-in for the Velnelor server, for building and running the desktop client here: the in-memory state
// (users, tokens, workspaces, folders, documents, recents, offline items, faults, analytics) and its seed.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Velnelor.StubServer;

public class User
{
    public int Id; public string FirstName = "", Surname = "", Email = "", AboutMe = "", TimeZone = "UTC";
    public string? Company, Role;
    public int UtcOffset;
    public List<(string Rel, string Value)> Contacts = new();
    public DateTime Modified;
    public List<RecentItem> Recents = new(); public DateTime RecentsModified; public int MaxRecents = 20;
    public List<OfflineItem> Offline = new(); public DateTime OfflineModified; public int MaxOffline = 50;
    public string DisplayName => FirstName + " " + Surname;
}
public record RecentItem(int Id, int DocId, DateTime DateAddedUtc);
public record OfflineItem(int Id, int DocId);

public class Workspace
{
    public int Id, RootFolderId; public string Title = "", Type = "workspace";
    public List<(string Name, string Value)> Settings = new();
    public Dictionary<int, bool> Members = new(); // userId → may edit
}
public class Folder { public int Id, WsId; public int? ParentId; public string Title = ""; public DateTime Created, Modified; }
public class DocVersion { public int N; public byte[] Bytes = []; public DateTime Created; public int UpdatedBy; public string Note = ""; }
public class DocLock { public int UserId; public DateTime Date; }
public class Doc
{
    public int Id, FolderId, WsId, OwnerId, Views; public string Title = "", Extension = "", Description = "";
    public DateTime Created, Updated, Modified; public bool OnlineOnly, Deleted, Pending;
    public List<DocVersion> Versions = new(); public DocLock? Lock;
    public string FileName => Title + "." + Extension;
    public DocVersion? Current => Versions.LastOrDefault();
}
public record Upload(int Id, int DocId, int UserId, string Extension, bool NewDocument) { public string Note { get; init; } = ""; }
public class Session { public int UserId; public string Refresh = ""; public bool Revoked; }
public record AccessToken(Session Session, DateTime Expires);
public class Fault { public string Route = ""; public string? Method; public int Status; public int? RetryAfter; public int Count = 1; }

public class StubState
{
    public readonly object Sync = new();
    public string Base = "http://127.0.0.1:5080";
    public int TokenLifetimeSeconds = 3600;
    public const int PageSize = 20;
    public Dictionary<int, User> Users = new();
    public Dictionary<int, Workspace> Workspaces = new();
    public Dictionary<int, Folder> Folders = new();
    public Dictionary<int, Doc> Docs = new();
    public Dictionary<int, Upload> Uploads = new();
    public Dictionary<string, (int UserId, string ClientId, string Redirect)> Codes = new();
    public Dictionary<string, AccessToken> Access = new();
    public Dictionary<string, Session> Sessions = new(); // by refresh token
    public List<Fault> Faults = new();
    public List<JsonObject> AnalyticsBatches = new();
    public JsonObject Manifest = new();
    int _next = 1000;
    public int NextId() => Interlocked.Increment(ref _next);

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    public static DateTime Now() { var n = DateTime.UtcNow; return new DateTime(n.Ticks - n.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc); }
    /// <summary>A new modification time, at least one second after the previous one so that If-Modified-Since sees it.</summary>
    public static DateTime Bump(DateTime prev) { var now = Now(); return now > prev ? now : prev.AddSeconds(1); }

    public static string Mime(string ext) => ext.ToLowerInvariant() switch
    {
        "txt" => "text/plain", "md" => "text/markdown", "csv" => "text/csv", "pdf" => "application/pdf", "png" => "image/png",
        "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        "xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        "pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        _ => "application/octet-stream"
    };

    public static StubState Seed()
    {
        var s = new StubState();
        var t0 = Now().AddDays(-30);
        s.Users[12345] = new User { Id = 12345, FirstName = "Alice", Surname = "Example", Email = "alice@example.test", AboutMe = "Project lead",
            Company = "Example Ltd", Role = "Editor", TimeZone = "Europe/London", UtcOffset = 0, Contacts = { ("phone", "+44 20 0000 0001") } };
        s.Users[67890] = new User { Id = 67890, FirstName = "Bob", Surname = "Sample", Email = "bob@example.test", TimeZone = "America/New_York",
            UtcOffset = -300, MaxOffline = 3 };
        foreach (var u in s.Users.Values) u.Modified = u.RecentsModified = u.OfflineModified = t0;

        Workspace Ws(string title, (int, bool)[] members, params (string, string)[] settings)
        {
            var ws = new Workspace { Id = s.NextId(), Title = title, Settings = settings.ToList() };
            foreach (var (u, edit) in members) ws.Members[u] = edit;
            ws.RootFolderId = NewFolder(ws.Id, null, title).Id;
            return s.Workspaces[ws.Id] = ws;
        }
        Folder NewFolder(int ws, int? parent, string title)
        {
            var id = s.NextId();
            return s.Folders[id] = new Folder { Id = id, WsId = ws, ParentId = parent, Title = title, Created = t0, Modified = t0 };
        }
        Doc NewDoc(Folder f, string title, string ext, int owner, int age)
        {
            var d = new Doc { Id = s.NextId(), FolderId = f.Id, WsId = f.WsId, OwnerId = owner, Title = title, Extension = ext,
                Created = t0.AddDays(age), Description = "Seeded document " + title };
            var text = ext == "csv" ? $"item,amount\n{title},{d.Id % 97 * 10}\n" : $"{title}\n\nWorkspace: {s.Workspaces[f.WsId].Title}\nFolder: {f.Title}\nOwner: {s.Users[owner].DisplayName}\n";
            d.Versions.Add(new DocVersion { N = 1, Bytes = Encoding.UTF8.GetBytes(text), Created = d.Created, UpdatedBy = owner });
            d.Updated = d.Modified = d.Created;
            return s.Docs[d.Id] = d;
        }

        var apollo = Ws("Project Apollo", [(12345, true), (67890, true)], ("allowDesktop", "true"));
        var root = s.Folders[apollo.RootFolderId];
        var specs = NewFolder(apollo.Id, root.Id, "Specs");
        var archive = NewFolder(apollo.Id, root.Id, "Archive");
        NewDoc(root, "Project Plan", "txt", 12345, 1);
        NewDoc(root, "Budget", "csv", 12345, 2);
        NewDoc(root, "Design Notes", "md", 67890, 3).Lock = new DocLock { UserId = 67890, Date = t0.AddDays(4) };
        NewDoc(root, "Whiteboard", "txt", 67890, 5).OnlineOnly = true;
        NewDoc(root, "Old Plan", "txt", 12345, 6).Deleted = true;
        NewDoc(specs, "Requirements", "md", 12345, 7);
        NewDoc(specs, "API Outline", "txt", 67890, 8);
        for (var i = 1; i <= 23; i++) NewDoc(archive, $"Report {i:00}", "txt", 12345, 9);

        var marketing = Ws("Marketing", [(12345, false), (67890, true)]);
        var mroot = s.Folders[marketing.RootFolderId];
        var campaigns = NewFolder(marketing.Id, mroot.Id, "Campaigns");
        NewDoc(mroot, "Brand Guide", "md", 67890, 10);
        NewDoc(campaigns, "Spring Launch", "csv", 67890, 11);

        s.Manifest = new JsonObject
        {
            ["VersionWindows"] = "0.0.0.1", ["VersionMac"] = "0.0.0.1",
            ["InstallerWin32Msi"] = "VelnelorDesktop-0.0.0.1-x86.msi", ["InstallerWin64Msi"] = "VelnelorDesktop-0.0.0.1-x64.msi",
            ["InstallerWinExe"] = "VelnelorDesktop-0.0.0.1.exe", ["InstallerOSX"] = "VelnelorDesktop-0.0.0.1.pkg", ["CmdArgs"] = "",
            // Six ascending bounds each (ms), as the client's delay generator takes them; short, for tests.
            ["JitterForPushReconnect"] = new JsonArray(100, 200, 300, 500, 1000, 2000),
            ["JitterForApiSaturation"] = new JsonArray(100, 200, 300, 500, 1000, 2000),
            ["JitterForMetaDataUpdate"] = new JsonArray(10, 20, 50, 100, 200, 300)
        };
        return s;
    }
}
