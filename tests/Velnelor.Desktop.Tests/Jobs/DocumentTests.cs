using System.Text;
using System.Text.Json;
using AppKit;
using Microsoft.Extensions.DependencyInjection;
using Foundation;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Tests.Mac;
using Velnelor.StubServer;
using UserNotifications;

namespace Velnelor.Desktop.Tests.Jobs;

/// <summary>
/// The document jobs run from the page's runCommand (or a velnelor:// link) to their
/// result, in the Mac program against the stub server.
/// </summary>
public class DocumentTests
{
    /// <summary>
    /// The seeding callback adds one item per title with ids from NextId; First throws if a title
    /// is unknown.
    /// </summary>
    private static async Task<(MacProgram Program, IJavascriptAdaptor Page)> StartAsync(int userId = 12345, string[]? recents = null, string[]? offline = null)
    {
        var program = await MacProgram.StartAsync(userId, state =>
        {
            foreach (var title in recents ?? [])
                state.Users[userId].Recents.Add(new RecentItem(state.NextId(), state.Docs.Values.First(d => d.Title == title).Id, StubState.Now()));
            foreach (var title in offline ?? [])
                state.Users[userId].Offline.Add(new OfflineItem(state.NextId(), state.Docs.Values.First(d => d.Title == title).Id));
        });
        var userStore = MacProgram.Resolve<IUserSettingStore>();
        // A RecentItemsLink in the user's settings is taken as the sign-in having completed.
        MacProgram.WaitUntil(() => userStore.Get()?.RecentItemsLink != null, "the user is signed in");
        var page = MacProgram.Resolve<IJavascriptAdaptor>();
        page.PageReady();
        return (program, page);
    }

    /// <summary>
    /// True when the app's local recent-file store holds the document, looked up by its self link.
    /// </summary>
    private static bool InRecents(MacProgram program, Doc doc) =>
        MacProgram.Resolve<IRecentFileStore>().Get(new Uri(SelfLink(program, doc))) != null;

    /// <summary>The content of the document's local copy, or null when there is none.</summary>
    private static string? LocalCopy(MacProgram program, Doc doc)
    {
        // Null either when no desktop file is recorded or when the recorded file no longer exists.
        var path = MacProgram.Resolve<IMetaDataStore>().GetLatestDesktopFileFor(new Uri(SelfLink(program, doc)))?.FilePath;
        return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
    }

    private static bool Offline(MacProgram program, Doc doc) =>
        MacProgram.Resolve<IOfflineFileStore>().Get(new Uri(SelfLink(program, doc))) != null;

    /// <summary>
    /// Reads the stub's documents without the lock; First throws if the title is unknown.
    /// </summary>
    private static Doc Doc(MacProgram program, string title) => program.State.Docs.Values.First(d => d.Title == title);

    /// <summary>
    /// For example the base URL followed by "/api/documents/7" for document 7.
    /// </summary>
    private static string SelfLink(MacProgram program, Doc doc) => program.BaseUrl + "/api/documents/" + doc.Id;

    /// <summary>
    /// Takes the most recently opened path under DataHome with the document's file name, so opens
    /// elsewhere are ignored; null when none.
    /// </summary>
    private static string? OpenedFile(MacProgram program, Doc doc) =>
        NSWorkspace.OpenedUrls.Select(u => u.Path).LastOrDefault(p => p != null && p.StartsWith(program.DataHome) && Path.GetFileName(p) == doc.FileName);

    private static string OpenForEdit(MacProgram program, IJavascriptAdaptor page, Doc doc)
    {
        page.RunCommand("openEdit", SelfLink(program, doc), "recents");
        // Also waits for the server to count the view, so the open is complete before the caller
        // edits the file.
        MacProgram.WaitUntil(() => OpenedFile(program, doc) != null && doc.Views == 1, "the document is opened");
        return OpenedFile(program, doc)!;
    }

    /// <summary>What the page does once it has been shown a file to upload and the user picks the folder.</summary>
    private static void UploadToRootFolder(MacProgram program, IJavascriptAdaptor page, string path)
    {
        var name = Path.GetFileNameWithoutExtension(path);
        // The name is JSON-serialized with its quotes, so "Minutes" matches only where it appears
        // as a string argument.
        MacProgram.WaitUntil(() => PageCalled("showVelnelorBrowse", JsonSerializer.Serialize(name)), "the page is asked where to upload the file");
        var apollo = program.State.Workspaces.Values.First(w => w.Title == "Project Apollo");
        // The root folder's contents carry createDocumentUri, the link the new document is created
        // through.
        var folder = JsonDocument.Parse(page.GetFolderContents($"{program.BaseUrl}/api/workspaces/{apollo.Id}/folders/root"));
        // The extension keeps its dot, for example ".txt".
        var upload = new { createDocumentLink = folder.RootElement.GetProperty("createDocumentUri").GetString(), filePath = path, title = name, extension = Path.GetExtension(path) };
        page.RunCommand("uploadDocument", JsonSerializer.Serialize(upload), "workspace");
    }

    /// <summary>
    /// True when any pending notification request has exactly this body.
    /// </summary>
    private static bool Notified(string body) => UNUserNotificationCenter.Current.Requests.Any(r => r.Content.Body == body);

    /// <summary>
    /// Looser than an exact argument match: a script counts if it contains the function with "("
    /// and the argument anywhere.
    /// </summary>
    private static bool PageCalled(string function, string argument) =>
        MacProgram.PageScripts.Any(s => s.Contains(function + "(") && s.Contains(argument));

    [Fact]
    public async Task OpenEdit_locks_downloads_opens_and_records_the_view_and_the_recent_item()
    {
        var (program, page) = await StartAsync();
        // The discard keeps the program alive until the test ends, when await using disposes it.
        await using var _ = program;
        var doc = Doc(program, "Project Plan");
        var selfLink = SelfLink(program, doc);

        page.RunCommand("openEdit", selfLink, "recents");

        MacProgram.WaitUntil(() => doc.Views == 1, "the view is registered");
        var path = OpenedFile(program, doc);
        Assert.StartsWith(program.DataHome, path);
        // The local copy must match the current version byte for byte, be writable and be locked
        // to the app's user 12345.
        Assert.Equal(doc.Current!.Bytes, File.ReadAllBytes(path!));
        Assert.False(new FileInfo(path!).IsReadOnly);
        Assert.Equal(12345, doc.Lock?.UserId);
        MacProgram.WaitUntil(() => MacProgram.Resolve<IRecentFileStore>().Get(new Uri(selfLink)) != null, "the recent item is stored");
        MacProgram.WaitUntil(() => PageCalled("refreshOpen", selfLink), "the page hears of the open");
    }

    [Fact]
    public async Task OpenEdit_of_a_document_locked_by_another_user_opens_it_read_only_and_says_who_holds_the_lock()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var doc = Doc(program, "Design Notes");
        var selfLink = SelfLink(program, doc);

        page.RunCommand("openEdit", selfLink, "recents");

        MacProgram.WaitUntil(() => OpenedFile(program, doc) != null, "the document is opened");
        // Design Notes is held by user 67890, so the copy is made read-only.
        Assert.True(new FileInfo(OpenedFile(program, doc)!).IsReadOnly);
        Assert.Equal(67890, doc.Lock?.UserId);
        MacProgram.WaitUntil(() => PageCalled("refreshOpen", selfLink), "the page hears of the open");
        // The document details given to the page name the lock holder.
        Assert.Contains("Bob Sample", page.GetDocument(selfLink));
        MacProgram.WaitUntil(() => UNUserNotificationCenter.Current.Requests.Any(r => r.Content.Title == "'Bob Sample' has locked this file"), "the lock is reported");
    }

    [Fact]
    public async Task A_velnelor_document_link_opens_the_document_read_only()
    {
        var (program, _) = await StartAsync();
        await using var __ = program;
        var doc = Doc(program, "Budget");
        var link = NSAppleEventDescriptor.ListDescriptor;
        // The link is wrapped in a list descriptor as the Apple event handler receives it;
        // readOnly=true asks for a read-only open.
        link.InsertDescriptor(NSAppleEventDescriptor.DescriptorWithString($"velnelor://documents/{doc.Id}?readOnly=true"), 0);

        // HandleGetUrl is given no reply descriptor.
        program.AppDelegate.HandleGetUrl(link, null!);

        MacProgram.WaitUntil(() => OpenedFile(program, doc) != null, "the document is opened");
        Assert.True(new FileInfo(OpenedFile(program, doc)!).IsReadOnly);
        // A read-only open takes no lock but still registers a view.
        Assert.Null(doc.Lock);
        MacProgram.WaitUntil(() => doc.Views == 1, "the view is registered");
    }

    [Fact]
    public async Task SendLock_and_sendUnLock_lock_and_unlock_the_document()
    {
        var (program, page) = await StartAsync(recents: ["Requirements"]);
        await using var _ = program;
        var doc = Doc(program, "Requirements");
        var selfLink = SelfLink(program, doc);
        // Waiting for the listing first means the commands act on a document the app already
        // knows.
        MacProgram.WaitUntil(() => InRecents(program, doc), "the document is listed");

        page.RunCommand("sendLock", selfLink, "recents");
        MacProgram.WaitUntil(() => PageCalled("documentLocked", selfLink), "the page hears of the lock");
        Assert.Equal(12345, doc.Lock?.UserId);

        page.RunCommand("sendUnLock", selfLink, "recents");
        MacProgram.WaitUntil(() => PageCalled("documentUnlocked", selfLink), "the page hears of the unlock");
        Assert.Null(doc.Lock);
    }

    [Fact]
    public async Task Recents_refresh_at_sign_in_on_refreshRecentList_and_on_a_push_and_sendRecentRemove_removes_one()
    {
        var (program, page) = await StartAsync(recents: ["Budget"]);
        await using var _ = program;
        var alice = program.State.Users[12345];
        MacProgram.WaitUntil(() => InRecents(program, Doc(program, "Budget")), "the sign-in lists the recent item");

        lock (program.State.Sync)
        {
            alice.Recents.Add(new RecentItem(program.State.NextId(), Doc(program, "Requirements").Id, StubState.Now()));
            // RecentsModified is bumped together with the new item so the server's list counts as
            // changed when refreshRecentList reads it.
            alice.RecentsModified = StubState.Bump(alice.RecentsModified);
        }
        page.RunCommand("refreshRecentList", "", "recents");
        MacProgram.WaitUntil(() => InRecents(program, Doc(program, "Requirements")), "refreshRecentList lists the new item");

        // Another device of the same user views a document: the server pushes recentItemsChanged.
        var token = StubState.NewToken();
        // A token for the same user, as another device of theirs.
        lock (program.State.Sync)
            program.State.Access[token] = new AccessToken(new Session { UserId = 12345 }, DateTime.UtcNow.AddHours(1));
        // No base address: the request uses the absolute self link.
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new("Bearer", token);
        (await http.PostAsync(SelfLink(program, Doc(program, "API Outline")) + "/viewed", null)).EnsureSuccessStatusCode();
        MacProgram.WaitUntil(() => InRecents(program, Doc(program, "API Outline")), "the push lists the viewed item");

        page.RunCommand("sendRecentRemove", SelfLink(program, Doc(program, "Budget")), "recents");
        MacProgram.WaitUntil(() => !InRecents(program, Doc(program, "Budget")), "the item is removed locally");
        // The removal must reach the server's list as well as the local store; the check runs
        // under the lock.
        MacProgram.WaitUntil(() => { lock (program.State.Sync) return alice.Recents.All(r => r.DocId != Doc(program, "Budget").Id); }, "the item is removed on the server");
    }

    [Fact]
    public async Task Saving_an_opened_document_uploads_a_new_version()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var doc = Doc(program, "Project Plan");
        var path = OpenForEdit(program, page, doc);

        // Saving the opened file is what starts the upload.
        File.WriteAllText(path, "Project Plan\n\nRevised.\n");

        MacProgram.WaitUntil(() => PageCalled("uploadVersionSucceeded", SelfLink(program, doc)), "the page hears of the upload");
        // Version 2 follows the seeded version 1, and the extension is unchanged.
        Assert.Equal(2, doc.Current!.N);
        Assert.Equal("Project Plan\n\nRevised.\n", System.Text.Encoding.UTF8.GetString(doc.Current.Bytes));
        Assert.Equal("txt", doc.Extension);
    }

    [Fact]
    public async Task Saving_a_document_another_user_has_locked_meanwhile_reports_the_conflict_and_uploads_nothing()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var doc = Doc(program, "Budget");
        var path = OpenForEdit(program, page, doc);
        // The lock is taken after the open, so the save meets a conflict the app did not see when
        // it opened the file.
        lock (program.State.Sync)
            doc.Lock = new DocLock { UserId = 67890, Date = StubState.Now() };

        File.AppendAllText(path, "Extra,1\n");

        MacProgram.WaitUntil(() => Notified("Someone else is editing Budget.csv"), "the conflict is reported");
        // The save must leave the pending local events, so it is not retried later.
        MacProgram.WaitUntil(() => !MacProgram.Resolve<ILocalEventStore>().HasUnprocessedLocalEvents(), "the save is no longer pending");
        // Still version 1: nothing was uploaded.
        Assert.Equal(1, doc.Current!.N);
    }

    [Fact]
    public async Task Saving_a_document_whose_edit_permission_is_lost_during_the_upload_reports_it_and_abandons_the_upload()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var doc = Doc(program, "Requirements");
        var path = OpenForEdit(program, page, doc);
        lock (program.State.Sync)
            program.State.Faults.Add(new Fault { Route = "/api/uploads/*", Method = "POST", Status = 403 });

        File.AppendAllText(path, "- one more\n");

        MacProgram.WaitUntil(() => Notified("You no longer have permission to edit Requirements.md"), "the lost permission is reported");
        // The upload that was started must be deleted on the server, leaving none.
        MacProgram.WaitUntil(() => { lock (program.State.Sync) return program.State.Uploads.Count == 0; }, "the started upload is deleted");
        Assert.Equal(1, doc.Current!.N);
    }

    [Fact]
    public async Task A_dropped_file_uploaded_to_a_folder_becomes_a_new_document_there()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var path = Path.Combine(program.DataHome, "Minutes.txt");
        File.WriteAllText(path, "Minutes of the kick-off\n");
        var pasteboard = NSPasteboard.CreateWithUniqueName();
        var item = new NSPasteboardItem();
        // The pasteboard carries the file as a file URL of type public.file-url, as a Finder drag
        // does.
        item.SetStringForType(NSUrl.FromFilename(path).AbsoluteString, "public.file-url");
        pasteboard.WriteObjects([item]);

        // The drop is accepted; the upload then goes through the same folder choice as a picked
        // file.
        Assert.True(MacProgram.Page.PerformDragOperation(new NSDraggingInfo(pasteboard)));
        UploadToRootFolder(program, page, path);

        // Documents still pending on the server do not count until the upload completes.
        MacProgram.WaitUntil(() => program.State.Docs.Values.Any(d => d.Title == "Minutes" && !d.Pending), "the document is created");
        var doc = Doc(program, "Minutes");
        // The new document lands in its workspace's root folder.
        Assert.Equal(program.State.Workspaces[doc.WsId].RootFolderId, doc.FolderId);
        Assert.Equal("Minutes of the kick-off\n", Encoding.UTF8.GetString(doc.Current!.Bytes));
        MacProgram.WaitUntil(() => InRecents(program, doc), "the new document is listed");
    }

    [Fact]
    public async Task A_chosen_file_whose_name_exists_in_the_folder_becomes_a_new_version_of_that_document()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        // The file sits in its own folder but shares the name of the existing Project Plan.txt.
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(program.DataHome, "upload")).FullName, "Project Plan.txt");
        File.WriteAllText(path, "Project Plan\n\nFrom the desk.\n");
        // The open panel returns this path the next time it is shown.
        NSOpenPanel.NextChoice = path;

        page.RunCommand("showUploadFileSelection", "", "workspace");
        UploadToRootFolder(program, page, path);

        var doc = Doc(program, "Project Plan");
        MacProgram.WaitUntil(() => doc.Current!.N == 2, "the new version is uploaded");
        Assert.Equal("Project Plan\n\nFrom the desk.\n", Encoding.UTF8.GetString(doc.Current!.Bytes));
        // Exactly one Project Plan remains: the upload became a new version, not a second
        // document.
        Assert.Single(program.State.Docs.Values, d => d.Title == "Project Plan");
    }

    [Fact]
    public async Task SendOfflineAdd_keeps_a_current_copy_and_sendOfflineRemove_drops_it()
    {
        var (program, page) = await StartAsync(recents: ["Budget"]);
        await using var _ = program;
        var doc = Doc(program, "Budget");
        var selfLink = SelfLink(program, doc);
        MacProgram.WaitUntil(() => InRecents(program, doc), "the document is listed");

        page.RunCommand("sendOfflineAdd", selfLink, "recents");
        // Offline means both the offline-store entry and a local copy equal to the server's
        // current version.
        MacProgram.WaitUntil(() => Offline(program, doc) && LocalCopy(program, doc) == Encoding.UTF8.GetString(doc.Current!.Bytes), "the document is kept offline");
        MacProgram.WaitUntil(() => PageCalled("bookmarkAdded", selfLink), "the page hears of the bookmark");

        // Another user uploads a new version; the server pushes documentContentUploaded.
        lock (program.State.Sync)
        {
            // A version 2 by user 67890 is added and the modification date is bumped, as a real
            // upload would do.
            doc.Versions.Add(new DocVersion { N = 2, Bytes = Encoding.UTF8.GetBytes("item,amount\nBudget,999\n"), Created = StubState.Now(), UpdatedBy = 67890 });
            doc.Updated = doc.Modified = StubState.Bump(doc.Modified);
        }
        // Push.Send is given the subscription type, subscription id, message type and object id.
        program.Server.Services.GetRequiredService<Push>().Send("document", selfLink, "documentContentUploaded", selfLink);
        MacProgram.WaitUntil(() => LocalCopy(program, doc) == "item,amount\nBudget,999\n", "the offline copy is brought up to date");

        page.RunCommand("sendOfflineRemove", selfLink, "recents");
        MacProgram.WaitUntil(() => PageCalled("bookmarkRemoved", selfLink), "the page hears of the removal");
        Assert.False(Offline(program, doc));
        // The removal must also empty the user's offline list on the server.
        Assert.Empty(program.State.Users[12345].Offline);
    }

    [Fact]
    public async Task SendOfflineAdd_beyond_the_users_offline_limit_is_reported()
    {
        // User 67890 starts with three offline documents, so adding Budget must be refused.
        var (program, page) = await StartAsync(67890, recents: ["Budget"], offline: ["Project Plan", "Requirements", "API Outline"]);
        await using var _ = program;
        var doc = Doc(program, "Budget");
        MacProgram.WaitUntil(() => InRecents(program, doc), "the document is listed");

        page.RunCommand("sendOfflineAdd", SelfLink(program, doc), "recents");

        MacProgram.WaitUntil(() => NSAlert.Shown.Any(a => a.Contains("you can only bookmark up to")), "the limit is reported");
        Assert.False(Offline(program, doc));
        // The server's offline list still holds the three seeded items.
        Assert.Equal(3, program.State.Users[67890].Offline.Count);
    }

    [Fact]
    public async Task An_offline_document_deleted_on_the_server_is_removed_locally()
    {
        var (program, page) = await StartAsync(offline: ["Budget"]);
        await using var _ = program;
        var doc = Doc(program, "Budget");
        MacProgram.WaitUntil(() => LocalCopy(program, doc) != null, "the offline document is downloaded at sign-in");

        lock (program.State.Sync)
        {
            // The document is marked deleted and the offline list's modification date is bumped,
            // so the next bookmark refresh sees the change.
            doc.Deleted = true;
            program.State.Users[12345].OfflineModified = StubState.Bump(program.State.Users[12345].OfflineModified);
        }
        page.RunCommand("refreshBookmarks", "", "bookmarks");

        // Both the offline entry and the local copy must be gone.
        MacProgram.WaitUntil(() => !Offline(program, doc) && LocalCopy(program, doc) == null, "the local copy is removed");
    }

    [Fact]
    public async Task OpenEditOffline_opens_the_offline_copy_for_editing()
    {
        var (program, page) = await StartAsync(offline: ["Budget"]);
        await using var _ = program;
        var doc = Doc(program, "Budget");
        MacProgram.WaitUntil(() => LocalCopy(program, doc) != null, "the offline document is downloaded at sign-in");

        page.RunCommand("openEditOffline", SelfLink(program, doc), "bookmarks");

        MacProgram.WaitUntil(() => OpenedFile(program, doc) != null && doc.Views == 1, "the offline copy is opened");
        MacProgram.WaitUntil(() => { lock (program.State.Sync) return program.State.Users[12345].Recents.Any(r => r.DocId == doc.Id); }, "the recent item is added");
        // The path opened is the one recorded for the offline copy, so the copy itself is opened
        // rather than a new download.
        Assert.Equal(MacProgram.Resolve<IMetaDataStore>().GetLatestDesktopFileFor(new Uri(SelfLink(program, doc))).FilePath, OpenedFile(program, doc));
        Assert.False(new FileInfo(OpenedFile(program, doc)!).IsReadOnly);

        // A document the page still lists but that has no offline copy here is reported.
        var reported = UNUserNotificationCenter.Current.Requests.Count(r => r.Content.Body == "Please try again later");
        // Project Plan has no offline copy here.
        page.RunCommand("openEditOffline", SelfLink(program, Doc(program, "Project Plan")), "bookmarks");
        MacProgram.WaitUntil(() => UNUserNotificationCenter.Current.Requests.Count(r => r.Content.Body == "Please try again later") > reported, "the failure is reported");
    }

    [Fact]
    public async Task OpenLocal_opens_the_local_file()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var path = Path.Combine(program.DataHome, "Notes on it.txt");
        File.WriteAllText(path, "notes");

        // The path is passed escaped, so its spaces become %20 and the app must unescape it.
        page.RunCommand("openLocal", Uri.EscapeDataString(path), "recents");

        // Checked at once, with no wait: the file is expected to be opened before RunCommand
        // returns.
        Assert.Contains(NSWorkspace.OpenedUrls, u => u.Path == path);
    }

    [Fact]
    public async Task Opening_a_document_deleted_on_the_server_reports_it_and_opens_nothing()
    {
        var (program, page) = await StartAsync();
        await using var _ = program;
        var doc = Doc(program, "Old Plan");

        // Old Plan is the document the test expects the server to report as deleted.
        page.RunCommand("openRead", SelfLink(program, doc), "recents");

        MacProgram.WaitUntil(() => PageCalled("deleteDocument", SelfLink(program, doc)), "the page drops the document");
        // Once the page has dropped the document, the notification must already be present, and no
        // copy may have been opened.
        Assert.True(Notified("File could not be downloaded, someone has deleted it"));
        Assert.Null(OpenedFile(program, doc));
    }
}
