using System.Text.Json;
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Tests.Mac;
using Velnelor.StubServer;
using WebKit;

namespace Velnelor.Desktop.Tests.Jobs;

/// <summary>
/// Sign in, the user and workspaces, browsing, search, avatars, web links and sign out,
/// each from the page's bridge call (the program's IJavascriptAdaptor: the Mac bridge object keeps
/// the adaptor of the first program a process starts), a velnelor:// link or the start-up,
/// against the stub server.
/// </summary>
public class SignInAndBrowseTests
{
    /// <summary>
    /// Resolved anew on every use, so each call goes to whatever the running program's container
    /// returns.
    /// </summary>
    private static IJavascriptAdaptor Page => MacProgram.Resolve<IJavascriptAdaptor>();

    /// <summary>
    /// The JsonDocument is never disposed, which keeps the returned element readable for the rest
    /// of the test.
    /// </summary>
    private static JsonElement Json(string answer) => JsonDocument.Parse(answer).RootElement;

    /// <summary>
    /// Both conditions must hold together. A null setting counts as not yet read because of the ?.
    /// operator.
    /// </summary>
    private static void UserRead() =>
        MacProgram.WaitUntil(() => MacProgram.Resolve<IUserSettingStore>().Get()?.DisplayName == "Alice Example"
            && MacProgram.Resolve<IWorkspacesStore>().ReadAll().Any(), "the user and the workspaces are read");

    /// <summary>
    /// The call must follow a space, so a longer name ending in the same text, such as
    /// xreloadWorkspaces(), does not match reloadWorkspaces().
    /// </summary>
    private static bool PageRan(string call) => MacProgram.Page.EvaluatedScripts.Any(s => s.Contains(" " + call));

    private static void OpenLink(MacProgram program, string url)
    {
        // HandleGetUrl reads the URL from a list descriptor, the shape of a get-URL Apple event;
        // the reply argument is passed as null.
        var evt = NSAppleEventDescriptor.ListDescriptor;
        evt.InsertDescriptor(NSAppleEventDescriptor.DescriptorWithString(url), 0);
        program.AppDelegate.HandleGetUrl(evt, null);
    }

    /// <summary>Puts the documents in the user's recents on the server and lets the page refresh the list.</summary>
    private static void Recent(MacProgram program, params string[] titles)
    {
        var state = program.State;
        // The server's handlers share these collections, so every change here is made under
        // state.Sync.
        lock (state.Sync)
        {
            // The recents go to user 12345, the user the sign-in tests pick with &user=12345.
            var user = state.Users[12345];
            // Titles that match no document add nothing, and the wait below then never reaches
            // titles.Length; a title matching two documents adds both.
            foreach (var doc in state.Docs.Values.Where(d => titles.Contains(d.Title)))
                user.Recents.Add(new RecentItem(state.NextId(), doc.Id, StubState.Now()));
            // The recents' modified stamp moves 60 days ahead and goes through StubState.Bump
            // before the refresh is asked for.
            user.RecentsModified = StubState.Bump(user.RecentsModified.AddDays(60));
        }
        Page.RunCommand("refreshRecentList", null, "recent");
        // The wait polls GetRecents until it holds exactly as many entries as titles were given.
        MacProgram.WaitUntil(() => Json(Page.GetRecents()).GetArrayLength() == titles.Length, "the recents are read");
    }

    /// <summary>
    /// A minimal scheme task: it keeps only the data passed to the latest DidReceiveData call and
    /// ignores the response, completion and errors. Bytes stays null if no data arrives.
    /// </summary>
    private sealed class LocalFileRequest(string url) : IWKUrlSchemeTask
    {
        /// <summary>
        /// No native object backs this task, so the handle is the default.
        /// </summary>
        public ObjCRuntime.NativeHandle Handle => default;
        public NSUrlRequest Request { get; } = new(new NSUrl(url));
        public byte[] Bytes { get; private set; }
        public void DidReceiveResponse(NSUrlResponse response) { }
        public void DidReceiveData(NSData data) => Bytes = data.ToArray();
        public void DidFinish() { }
        public void DidFailWithError(NSError error) { }
    }

    private static byte[] Served(string localFileUrl)
    {
        var request = new LocalFileRequest(localFileUrl);
        MacProgram.Page.Configuration.GetUrlSchemeHandler("localfile").StartUrlSchemeTask(MacProgram.Page, request);
        // Bytes is read as soon as StartUrlSchemeTask returns, with no wait.
        return request.Bytes;
    }

    [Fact]
    public async Task Sign_in_opens_the_sign_in_page_and_the_callback_code_signs_the_user_in()
    {
        // Started with null, the program has no stored credentials and is signed out, as the
        // sign-in flow below needs.
        await using var program = await MacProgram.StartAsync(null);
        Page.PageReady();
        // Opened URLs pile up across the process, so this count separates this test's openings
        // from earlier ones.
        var opened = NSWorkspace.OpenedUrls.Count;

        Page.RunCommand("runSignIn", null, null);
        MacProgram.WaitUntil(() => NSWorkspace.OpenedUrls.Count > opened, "the sign-in page is opened");
        var signInPage = NSWorkspace.OpenedUrls.Last().AbsoluteString;
        Assert.StartsWith(program.BaseUrl + "/login/request?response_type=code", signInPage);
        // The stub's sign-in page redirects to the app's callback link with a code.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var callback = (await browser.GetAsync(signInPage + "&user=12345")).Headers.Location!.ToString();
        OpenLink(program, callback);

        MacProgram.WaitUntil(() => PageRan("refreshOnSignIn()"), "the page is refreshed on sign-in");
        UserRead();
        Assert.Equal("Alice Example", Json(Page.GetUserData()).GetProperty("displayName").GetString());
        var stored = MacProgram.Resolve<ICredentialsStore>().GetStoredCredentials();
        // On the server, the stored access token must map to a session of user 12345.
        lock (program.State.Sync)
            Assert.Equal(12345, program.State.Access[stored.AccessToken].Session.UserId);

        // The keychain item keeps the user signed in across a restart; no credentials file is written.
        program.Restart(() => { });
        MacProgram.WaitUntil(() => MacProgram.Resolve<IConnectionStatusPresenter>().SignedIn, "the user is signed in again");
        Assert.False(File.Exists(MacProgram.Resolve<IConfiguration>().CredentialFilePath));
    }

    [Fact]
    public async Task A_callback_without_a_code_leaves_the_app_signed_out()
    {
        await using var program = await MacProgram.StartAsync(null);

        // The link has no code= query. The asserts run straight away, with no wait, and the server
        // must hold no session.
        OpenLink(program, "velnelor://login-callback/F577986E-61E1-43BB-A664-9BDFDBAA86DA");

        Assert.Null(MacProgram.Resolve<ICredentialsStore>().GetStoredCredentials());
        Assert.False(MacProgram.Resolve<IConnectionStatusPresenter>().SignedIn);
        Assert.Empty(program.State.Sessions);
    }

    [Fact]
    public async Task After_a_refused_sign_in_code_the_next_sign_in_goes_through()
    {
        await using var program = await MacProgram.StartAsync(null);
        Page.PageReady();
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // While signed out, refreshWorkspaces opens the sign-in page, and this helper returns the
        // redirect's callback link.
        async Task<string> SignInCallback()
        {
            var opened = NSWorkspace.OpenedUrls.Count;
            Page.RunCommand("refreshWorkspaces", null, "browse");
            MacProgram.WaitUntil(() => NSWorkspace.OpenedUrls.Count > opened, "the sign-in page is opened");
            return (await browser.GetAsync(NSWorkspace.OpenedUrls.Last().AbsoluteString + "&user=12345")).Headers.Location!.ToString();
        }

        var callback = await SignInCallback();
        // Keeps the text up to and including "code=" (IndexOf plus 5 characters) and appends
        // "refused", so ...?code=abc&x becomes ...?code=refused.
        OpenLink(program, callback.Substring(0, callback.IndexOf("code=") + 5) + "refused");
        // A fresh sign-in after the refused code must still go through, which UserRead then waits
        // for.
        OpenLink(program, await SignInCallback());

        UserRead();
    }

    [Fact]
    public async Task An_expired_access_token_is_refreshed_and_the_call_made_again()
    {
        await using var program = await MacProgram.StartAsync();
        var credentials = MacProgram.Resolve<ICredentialsStore>();
        UserRead();
        Page.PageReady();
        var expiredToken = credentials.GetStoredCredentials().AccessToken;
        using var http = new HttpClient();
        (await http.PostAsync(program.BaseUrl + "/__expire", null)).EnsureSuccessStatusCode();
        lock (program.State.Sync)
            program.State.Workspaces.Values.First(w => w.Title == "Marketing").Title = "Marketing EMEA";

        Page.RunCommand("refreshWorkspaces", null, "browse");

        // Contains checks the raw JSON text, so the new title proves that a call with a refreshed
        // token succeeded.
        MacProgram.WaitUntil(() => Page.GetAllWorkspaces().Contains("Marketing EMEA"), "the workspaces are read with a new token");
        Assert.NotEqual(expiredToken, credentials.GetStoredCredentials().AccessToken);
    }

    [Fact]
    public async Task The_page_reads_the_user_and_the_workspaces_and_refreshes_them()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        Page.PageReady();

        Assert.Equal("Alice Example", Json(Page.GetUserData()).GetProperty("displayName").GetString());
        Assert.Equal(["Marketing", "Project Apollo"], Json(Page.GetWorkspacesForBrowse()).EnumerateArray().Select(w => w.GetProperty("title").GetString()));
        var state = program.State;
        lock (state.Sync)
            state.Workspaces.Values.First(w => w.Title == "Marketing").Members.Remove(12345);
        Page.RunCommand("refreshWorkspaces", null, "browse");

        MacProgram.WaitUntil(() => Json(Page.GetAllWorkspaces()).GetArrayLength() == 1, "the workspaces are refreshed");
        Assert.Equal("Project Apollo", Json(Page.GetAllWorkspaces())[0].GetProperty("title").GetString());
        Assert.True(PageRan("reloadWorkspaces()"));
    }

    [Fact]
    public async Task Browsing_pages_through_a_folder_and_remembers_the_location()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        Page.PageReady();
        var apollo = Json(Page.GetWorkspacesForBrowse()).EnumerateArray().First(w => w.GetProperty("title").GetString() == "Project Apollo");

        var root = Json(Page.GetFolderContents(apollo.GetProperty("documentLibraryUri").GetString()));
        Assert.Equal(["Archive", "Specs"], root.GetProperty("folders").EnumerateArray().Select(f => f.GetProperty("title").GetString()));
        // Index 0 is Archive, by the order asserted just above.
        var archiveUri = root.GetProperty("folders")[0].GetProperty("selfUri").GetString();
        var archive = Json(Page.GetFolderContents(archiveUri));
        Page.RunCommand("saveBrowseLocation", archiveUri, "");
        // The first page holds 20 documents; the script check below expects Report 23 on the next
        // page and not Report 20.
        Assert.Equal(20, archive.GetProperty("documents").GetArrayLength());
        // The third argument is a tag that comes back in folderContentsLoaded, and the wait below
        // matches on it.
        Page.RunCommand("loadFolderContents", archive.GetProperty("nextUri").GetString(), "page-2");

        MacProgram.WaitUntil(() => PageRan("folderContentsLoaded(\"page-2\""), "the next page is sent to the page");
        var script = MacProgram.Page.EvaluatedScripts.Last(s => s.Contains(" folderContentsLoaded(\"page-2\""));
        Assert.Contains("Report 23", script);
        Assert.DoesNotContain("Report 20", script);
        // The location saved before the second page loaded must still be the one read back.
        Assert.Equal(archiveUri, Page.GetLastBrowsedLocation());
    }

    [Fact]
    public async Task Search_finds_cached_workspaces_and_documents()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();

        // Nothing is cached yet but the workspaces.
        Assert.Equal("Project Apollo", Json(Page.Search("apollo")).GetProperty("workspaces")[0].GetProperty("title").GetString());
        // Once both documents are cached through the recents, searching "bob" must find only
        // Design Notes.
        Recent(program, "Project Plan", "Design Notes");
        var found = Json(Page.Search("bob")).GetProperty("documents");

        Assert.Equal("Design Notes", Assert.Single(found.EnumerateArray()).GetProperty("title").GetString());
    }

    [Fact]
    public async Task Avatars_of_the_user_and_of_document_actors_are_served_to_the_page()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        Page.PageReady();
        Recent(program, "Design Notes");

        MacProgram.WaitUntil(() => Json(Page.GetUserData()).TryGetProperty("avatarFilePath", out _), "the user's avatar is stored");
        // Bob's avatar path appears on the first recent only after it is stored, so this waits
        // instead of reading it once.
        MacProgram.WaitUntil(() => Json(Page.GetRecents())[0].TryGetProperty("ownerAvatarPath", out _), "Bob's avatar is stored");
        var bobsAvatar = Json(Page.GetRecents())[0].GetProperty("ownerAvatarPath").GetString();
        // The served bytes must equal the PNG built for each user id: 12345 for the user and 67890
        // for Bob.
        Assert.Equal(Png.Avatar(12345), Served(Json(Page.GetUserData()).GetProperty("avatarFilePath").GetString()));
        Assert.Equal(Png.Avatar(67890), Served(bobsAvatar));
        // The page must be given the user's URL, the avatar URL and the local path, in that order.
        MacProgram.WaitUntil(() => PageRan("refreshUser(\"" + program.BaseUrl + "/api/users/67890\",\"" + program.BaseUrl + "/api/users/67890/avatar\",\"" + bobsAvatar + "\")"),
            "the page is told of Bob's avatar");
    }

    [Fact]
    public async Task Web_links_are_read_from_json_home_and_open_the_web_pages()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        var links = MacProgram.Resolve<ILinkStore>();
        MacProgram.WaitUntil(() => links.Links.DashboardLink.AbsoluteUri.StartsWith(program.BaseUrl), "the web links are read");
        var opened = NSWorkspace.OpenedUrls.Count;
        // selfLink of Project Apollo is taken from the cached workspaces and passed back as the
        // command argument.
        var apollo = Json(Page.GetAllWorkspaces()).EnumerateArray().First(w => w.GetProperty("title").GetString() == "Project Apollo").GetProperty("selfLink").GetString();

        Page.RunCommand("openDashboard", null, "menu");
        Page.RunCommand("openSearch", "plan", "menu");
        Page.RunCommand("openWorkspaceLink", apollo, "Project Apollo");
        Page.RunCommand("openCreateWorkspaceLink", null, "menu");

        var web = program.BaseUrl + "/web/";
        // The workspace page uses the last path segment of selfLink, so a selfLink ending in
        // /workspaces/w7 opens web/workspace/w7/.
        Assert.Equal([web + "dashboard", web + "search?q=plan", web + "workspace/" + apollo.Split('/').Last() + "/", web + "workspaces/new"],
            NSWorkspace.OpenedUrls.Skip(opened).Select(u => u.AbsoluteString));
    }

    [Fact]
    public async Task Sign_out_logs_out_on_the_server_and_forgets_the_credentials()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        Page.PageReady();

        Page.RunCommand("runSignOut", null, "menu");

        // Single() requires exactly one session on the server, and that session must be revoked.
        MacProgram.WaitUntil(() => !MacProgram.Resolve<IConnectionStatusPresenter>().SignedIn && program.State.Sessions.Values.Single().Revoked, "signed out");
        Assert.True(PageRan("refreshOnSignOut()"));
        Assert.Null(MacProgram.Resolve<ICredentialsStore>().GetStoredCredentials());
        // A signed-out page gets an empty JSON object for the user.
        Assert.Equal("{}", Page.GetUserData());
    }

    [Fact]
    public async Task Quit_warns_first_and_ends_the_session_only_when_the_user_agrees()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        Page.PageReady();
        var exiting = 0;
        // The count is raised with Interlocked because the handler may run on another thread than
        // the test.
        MacProgram.Resolve<IMessageHub>().Subscribe<ApplicationExitingEvent>(_ => Interlocked.Increment(ref exiting));
        var warned = NSAlert.Shown.Count;

        NSAlert.NextResponse = 1001; // the second button, Cancel
        Page.RunCommand("runQuit", null, "menu");
        MacProgram.WaitUntil(() => NSAlert.Shown.Count > warned, "the warning is shown");
        // A missing exit event can't be polled for, so a fixed 500 ms gives any late event time to
        // arrive.
        Thread.Sleep(500);
        Assert.Equal(0, exiting);

        // This test sets no response for the second run, which must end with exactly one exit
        // event.
        Page.RunCommand("runQuit", null, "menu");
        MacProgram.WaitUntil(() => exiting == 1, "the program exits");
    }

    [Fact]
    public async Task A_revoked_grant_signs_out_and_wipes_the_local_data()
    {
        await using var program = await MacProgram.StartAsync();
        UserRead();
        Page.PageReady();
        Recent(program, "Project Plan");
        lock (program.State.Sync)
            program.State.Sessions.Values.Single().Revoked = true;

        Page.RunCommand("refreshWorkspaces", null, "browse");

        MacProgram.WaitUntil(() => !MacProgram.Resolve<IConnectionStatusPresenter>().SignedIn, "signed out");
        // The local data is wiped: both the recents and the workspaces come back as empty JSON
        // arrays.
        Assert.Equal("[]", Page.GetRecents());
        Assert.Equal("[]", Page.GetAllWorkspaces());
        Assert.Null(MacProgram.Resolve<ICredentialsStore>().GetStoredCredentials());
    }
}
