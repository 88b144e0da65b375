/*
 * Checks the program's background work end to end: push updates, auto-update, hand-over from a
 * second instance, analytics, timers, health checks and recovery after a restart. Each test starts
 * the Mac program against the stub server and makes changes on the server side. Some changes come
 * through HTTP clients holding tokens the test writes itself. Others change the stub's state under
 * its Sync lock or send to push clients directly. The test then polls for the app's visible
 * reaction: a recorded page script, a URL opened through NSWorkspace, a local file or a
 * server-side record. Page-call waits take a mark, the script count before the action, so calls
 * recorded earlier cannot satisfy them.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AppKit;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Health;
using Velnelor.Desktop.Core.IPC;
using Velnelor.Desktop.Core.Memory;
using Velnelor.Desktop.Core.Performance;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.Push.Models;
using Velnelor.Desktop.Core.Settings;
using Velnelor.Desktop.Core.Startup;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Tests.Mac;
using Velnelor.StubServer;

namespace Velnelor.Desktop.Tests.Jobs;

/// <summary>
/// Push updates, auto-update, analytics, a second instance, the timers and
/// housekeeping, with the Mac program started against the stub server.
/// </summary>
public class BackgroundJobTests
{
    /// <summary>An HTTP client of the stub server signed in as the user, as another device of theirs.</summary>
    private static HttpClient ClientAs(MacProgram program, int userId)
    {
        // Writes the token straight into the stub's Access map, valid for one hour, so requests
        // with it are accepted without a sign-in flow; the session gets its own refresh token.
        var state = program.State;
        var token = StubState.NewToken();
        lock (state.Sync)
            state.Access[token] = new AccessToken(new Session { UserId = userId, Refresh = StubState.NewToken() }, DateTime.UtcNow.AddHours(1));
        // The base address lets callers pass relative paths such as
        // "/api/users/12345/offline-items".
        var client = new HttpClient { BaseAddress = new Uri(program.BaseUrl) };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Single throws unless exactly one stub document has the title; the lookup runs under the
    /// stub's lock.
    /// </summary>
    private static string DocumentUrl(MacProgram program, string title)
    {
        lock (program.State.Sync)
            return $"{program.BaseUrl}/api/documents/{program.State.Docs.Values.Single(d => d.Title == title).Id}";
    }

    /// <summary>The contents of the program's local copies of the file name.</summary>
    private static string[] LocalCopies(MacProgram program, string fileName)
    {
        // Searches every subdirectory of DataHome and reads each match; an IOException from the
        // scan or a read gives an empty array, so the polling caller simply checks again.
        try
        {
            return Directory.GetFiles(program.DataHome, fileName, SearchOption.AllDirectories).Select(File.ReadAllText).ToArray();
        }
        catch (IOException)
        {
            return [];
        }
    }

    /// <summary>Waits until the app has called the page function with these leading arguments, after the first scripts.</summary>
    private static void WaitForPageCall(int after, string function, params object[] arguments)
    {
        // Builds the function name, "(" and the JSON of each argument joined by commas, with no
        // closing parenthesis, so calls with further arguments also match; for example
        // "networkStatusChanged", false gives networkStatusChanged(false, and with no arguments
        // any call of the function matches.
        var call = function + "(" + string.Join(",", arguments.Select(a => JsonSerializer.Serialize(a)));
        // Skip(after) ignores the scripts recorded before the mark.
        MacProgram.WaitUntil(() => MacProgram.PageScripts.Skip(after).Any(s => s.Contains(call)), "the page hears " + call);
    }

    [Fact]
    public async Task Each_pushed_message_type_leads_to_its_refresh_and_page_call()
    {
        await using var program = await MacProgram.StartAsync();
        MacProgram.Resolve<IJavascriptAdaptor>().PageReady();
        var push = program.Server.Services.GetRequiredService<Push>();
        var userUrl = program.BaseUrl + "/api/users/12345";
        // Each connection's subscriptions are read under a lock on that connection; waiting here
        // keeps the later user-level pushes from being sent before the app listens for them.
        MacProgram.WaitUntil(() => push.Connections.Values.Any(c => { lock (c) return c.Subscriptions.Contains(userUrl); }), "the app subscribes to the user");
        // Alice is the app's own user on another device; Bob is a second user, 67890.
        using var alice = ClientAs(program, 12345);
        using var bob = ClientAs(program, 67890);
        var plan = DocumentUrl(program, "Project Plan");

        // Added to offline on another device: offlineItemCreated → the document is fetched and bookmarked.
        var mark = MacProgram.PageScripts.Count;
        // The offline item names the document by a self link; the response is kept because its
        // Location header identifies the item deleted at the end.
        var added = await alice.PostAsJsonAsync("/api/users/12345/offline-items", new { links = new[] { new { rel = "self", href = plan } } });
        added.EnsureSuccessStatusCode();
        WaitForPageCall(mark, "bookmarkAdded", plan);
        // The document subscription must exist before Bob's upload and lock, whose pushes are sent
        // for the document.
        MacProgram.WaitUntil(() => push.Connections.Values.Any(c => { lock (c) return c.Subscriptions.Contains(plan); }), "the app subscribes to the document");

        // Bob uploads a version: documentContentUploaded → the offline copy is refreshed.
        mark = MacProgram.PageScripts.Count;
        // Bob's client needs a relative path, so the base URL is stripped from the absolute self
        // link; the created version's JSON carries its upload link under rel "upload".
        var version = await (await bob.PostAsJsonAsync(plan.Replace(program.BaseUrl, "") + "/versions", new { })).Content.ReadFromJsonAsync<JsonObject>();
        var upload = version!["links"]!.AsArray().First(l => (string?)l!["rel"] == "upload")!["href"]!.GetValue<string>();
        // The multipart field is named "content" with the file name "Project Plan.txt"; the
        // expected offline copy then reads "Bob's plan".
        using var content = new MultipartFormDataContent { { new ByteArrayContent("Bob's plan"u8.ToArray()), "content", "Project Plan.txt" } };
        (await bob.PostAsync(upload, content)).EnsureSuccessStatusCode();
        WaitForPageCall(mark, "refreshDocument", plan);
        // Polls every local copy named "Project Plan.txt" until one holds Bob's text.
        MacProgram.WaitUntil(() => LocalCopies(program, "Project Plan.txt").Contains("Bob's plan"), "the offline copy has Bob's version");

        // Bob locks it: documentMetaDataChanged (documentCheckedOut) → documentLocked.
        mark = MacProgram.PageScripts.Count;
        (await bob.PostAsync(plan + "/lock", null)).EnsureSuccessStatusCode();
        WaitForPageCall(mark, "documentLocked", plan);

        // Viewed on another device: recentItemsChanged → the recent list is read again.
        var budget = DocumentUrl(program, "Budget");
        // The mark is taken again before each action, so each wait sees only the scripts that
        // follow that action.
        mark = MacProgram.PageScripts.Count;
        (await alice.PostAsync(budget + "/viewed", null)).EnsureSuccessStatusCode();
        WaitForPageCall(mark, "recentAdded", budget);

        // Removed from offline on another device: offlineItemDeleted → the bookmark goes.
        mark = MacProgram.PageScripts.Count;
        (await alice.DeleteAsync(added.Headers.Location)).EnsureSuccessStatusCode();
        // Deleting the item by its Location header stands in for a removal on another device.
        WaitForPageCall(mark, "bookmarkRemoved", plan);
    }

    [Fact]
    public async Task A_newer_version_in_the_manifest_is_downloaded_announced_and_installed()
    {
        await using var program = await MacProgram.StartAsync(12345, state =>
        {
            state.Manifest["VersionMac"] = "9.9.9.9";
            state.Manifest["InstallerOSX"] = "VelnelorDesktop-9.9.9.9.pkg";
        }, new Dictionary<string, string> { ["Velnelor__Features__AutoUpdateEnabled"] = "true" });
        MacProgram.Resolve<IJavascriptAdaptor>().PageReady();

        // Mark 0 scans every script since start; updateAvailable with no arguments matches any
        // call.
        WaitForPageCall(0, "updateAvailable");
        var package = Path.Combine(program.DataHome, "Velnelor", "Velnelor", "AutoUpdate", "updatepackage.pkg");
        // The stub's package is one text line naming the installer and version, so its content
        // shows the right file was downloaded to this path.
        Assert.Equal("Stub update package VelnelorDesktop-9.9.9.9.pkg, version 9.9.9.9\n", File.ReadAllText(package));

        // What the next start does first: the Mac updater opens the installer package.
        MacProgram.Resolve<IAutoUpdater>().PerformUpdateIfNeeded();
        // The opened package is observed through the URLs that NSWorkspace records.
        Assert.Contains(NSWorkspace.OpenedUrls, url => url.Path == package);
    }

    /// <summary>The configuration as the Windows program has it: IsMac false, so messages go over the named pipe.</summary>
    public class WindowsConfiguration : DispatchProxy
    {
        /// <summary>
        /// DispatchProxy.Create builds a type that implements IConfiguration and derives from
        /// WindowsConfiguration, so the cast is needed to hand it the wrapped configuration.
        /// </summary>
        public static IConfiguration Of(IConfiguration configuration)
        {
            var proxy = Create<IConfiguration, WindowsConfiguration>();
            ((WindowsConfiguration)(object)proxy)._configuration = configuration;
            return proxy;
        }

        /// <summary>
        /// Set by Of right after the proxy is created.
        /// </summary>
        private IConfiguration _configuration = null!;

        /// <summary>
        /// get_IsMac is the compiled name of the IsMac getter and yields a boxed false; every other
        /// member is forwarded by reflection, so exceptions reach callers wrapped in
        /// TargetInvocationException.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == "get_IsMac" ? false : method.Invoke(_configuration, args);
    }

    /// <summary>The second instance finds the running one (what IProcessWrapper tells the Windows program's start-up).</summary>
    private class RunningInstanceExists : IProcessWrapper
    {
        /// <summary>
        /// Reports another process for any session id, so the command-line adapter takes the path
        /// of a second instance.
        /// </summary>
        public bool AnotherProcessExistsIn(int sessionId) => true;
    }

    [Fact]
    public async Task A_second_instance_hands_its_arguments_over_the_named_pipe_to_the_running_one()
    {
        await using var program = await MacProgram.StartAsync();
        MacProgram.Resolve<IJavascriptAdaptor>().PageReady();
        var configuration = WindowsConfiguration.Of(MacProgram.Resolve<IConfiguration>());
        // The running side listens with the program's own message adaptor, so handed-over
        // arguments reach the Mac program's handlers.
        using var running = new InterProcessMessenger(configuration, MacProgram.Resolve<IInterProcessMessageAdaptor>());
        running.Listen();
        var restored = 0;
        // Counts window restores; Interlocked is used because the handler may run on another
        // thread than the test.
        MacProgram.Resolve<IMessageHub>().Subscribe<UIShowClickedEvent>(_ => Interlocked.Increment(ref restored));
        // The second messenger gets no adaptor; only the second instance's adapter uses it.
        using var secondMessenger = new InterProcessMessenger(configuration, null!);
        var secondInstance = new CommandLineAdapter(secondMessenger, MacProgram.Resolve<IVelnelorDesktopLogger>(), new RunningInstanceExists());

        // A document link from the web: queued, then downloaded and opened by the fast timer.
        int budget;
        lock (program.State.Sync)
            budget = program.State.Docs.Values.Single(d => d.Title == "Budget").Id;
        // Only URLs opened after this count are checked, so earlier opens are not mistaken for
        // this one.
        var openedBefore = NSWorkspace.OpenedUrls.Count;
        secondInstance.Process(["velnelor://documents/" + budget]);
        // The stub's "Budget" document arrives as Budget.csv.
        MacProgram.WaitUntil(() => NSWorkspace.OpenedUrls.Skip(openedBefore).Any(url => url.Path?.EndsWith("/Budget.csv") == true), "the document is opened");

        // A file to upload: the page shows where to put it and the window comes back.
        var file = Path.Combine(program.DataHome, "Minutes.txt");
        File.WriteAllText(file, "Minutes");
        secondInstance.Process(["UploadFile", file]);
        // Expects the path, the title without extension and the extension with its dot; for
        // Minutes.txt that is "Minutes" and ".txt".
        WaitForPageCall(0, "showVelnelorBrowse", file, "Minutes", ".txt");
        MacProgram.WaitUntil(() => restored == 1, "the window is restored");

        // Started again at log-in: the running one only shows its window.
        try
        {
            // AutoStart is expected to raise the show event a second time.
            secondInstance.Process(["AutoStart"]);
            MacProgram.WaitUntil(() => restored == 2, "the window is restored again");
        }
        finally
        {
            // The static setting is put back to false whatever happens, so it cannot carry into
            // other tests in the same process.
            CommandLineSettings.AutoStart = false;
        }
    }

    [Fact]
    public async Task Recorded_events_are_sent_decorated_in_batches_when_analytics_are_on()
    {
        await using var program = await MacProgram.StartAsync(12345, null, new Dictionary<string, string>
        {
            ["Velnelor__Features__AnalyticsEnabled"] = "true",
        });
        // Flattens the body.batch array of every recorded batch into single messages, deep-cloned
        // under the lock so they can be read after it is released.
        JsonNode[] Sent()
        {
            lock (program.State.Sync)
                return program.State.AnalyticsBatches.SelectMany(b => b["body"]!["batch"]!.AsArray()).Select(m => m!.DeepClone()).ToArray();
        }
        // The first sent message with this event name, or null if none has been sent yet.
        JsonNode? Track(string name) => Sent().FirstOrDefault(m => (string?)m["event"] == name);
        var store = MacProgram.Resolve<IAnalyticStore>();

        // The sign-in is recorded, then the open for edit, whose stored data repeats the
        // fileSize and fileExtension of its decoration; signing out sends them all.
        MacProgram.WaitUntil(() => MacProgram.Resolve<IUserSettingStore>().Get()?.RecentItemsLink != null, "the user is read");
        var page = MacProgram.Resolve<IJavascriptAdaptor>();
        page.PageReady();
        var doc = program.State.Docs.Values.First(d => d.Title == "Project Plan");
        page.RunCommand("openEdit", program.BaseUrl + "/api/documents/" + doc.Id, "recents");
        // The open-for-edit event must be stored before sign-out, which sends everything recorded
        // so far.
        MacProgram.WaitUntil(() => store.GetEvents().Any(e => e.EventType == AnalyticEventType.DesktopOpenEdit), "the open for edit is recorded");
        page.RunCommand("runSignOut", null, "menu");

        MacProgram.WaitUntil(() => Track("DesktopSignOutClicked") != null, "the sign-out event is sent");
        var identify = Sent().First(m => (string?)m["type"] == "identify");
        var signIn = Track("DesktopSignInAttempt")!;
        // The expected user id is the app user 12345 followed by "regression", the environment
        // value asserted for the sign-in event.
        Assert.Equal("12345regression", (string?)identify["userId"]);
        Assert.Equal("1.0.0", (string?)identify["traits"]!["Desktop App Version"]);
        Assert.Equal("12345regression", (string?)signIn["userId"]);
        Assert.Equal("mac", (string?)signIn["properties"]!["client"]);
        Assert.Equal("regression", (string?)signIn["properties"]!["environment"]);
        Assert.Equal("txt", (string?)Track("DesktopOpenEdit")!["properties"]!["fileExtension"]);
        // Events leave the local store once they have been sent.
        MacProgram.WaitUntil(() => !store.GetEvents().Any(), "the sent events leave the store");
    }

    [Fact]
    public async Task The_timers_ping_reconnect_push_and_clean_up_on_their_schedules()
    {
        // Shortened timer intervals let several fast and slow ticks pass within the test.
        await using var program = await MacProgram.StartAsync(12345, null, new Dictionary<string, string>
        {
            ["Velnelor__Timers__IntervalFast"] = "200",
            ["Velnelor__Timers__IntervalSlow"] = "500",
        });
        MacProgram.Resolve<IJavascriptAdaptor>().PageReady();
        using var http = new HttpClient { BaseAddress = new Uri(program.BaseUrl) };
        var push = program.Server.Services.GetRequiredService<Push>();
        var userUrl = program.BaseUrl + "/api/users/12345";
        // Returns the ids of push connections whose subscriptions include the user, each read
        // under that connection's lock.
        string[] Subscribed() => push.Connections.Where(c => { lock (c.Value) return c.Value.Subscriptions.Contains(userUrl); }).Select(c => c.Key).ToArray();

        // Push is connected again on the slow timer, with the user's subscription.
        MacProgram.WaitUntil(() => Subscribed().Length > 0, "push is connected");
        var first = Subscribed()[0];
        // A different connection id carrying the same subscription shows that push connected
        // again.
        MacProgram.WaitUntil(() => Subscribed().Any(id => id != first), "push is connected again");

        // The connectivity ping: the page hears the network go and come back.
        (await http.PostAsJsonAsync("/__faults", new { route = "/ping*", status = 503, count = 0 })).EnsureSuccessStatusCode();
        // The stub answers matching /ping routes with 503, which the app reports to the page as
        // offline.
        WaitForPageCall(0, "networkStatusChanged", false);
        // Taken before the faults are removed, so the later "online" call cannot be matched by
        // anything earlier.
        var mark = MacProgram.PageScripts.Count;
        (await http.DeleteAsync("/__faults")).EnsureSuccessStatusCode();
        WaitForPageCall(mark, "networkStatusChanged", true);

        // Housekeeping: content that no recent, offline or changed document keeps is removed.
        var stray = Directory.CreateDirectory(Path.Combine(program.DataHome, "Velnelor", "Velnelor", "Files", "stray")).FullName;
        File.WriteAllText(Path.Combine(stray, "Old.txt"), "old");
        MacProgram.WaitUntil(() => !Directory.Exists(stray), "the stray content is removed");
    }

    [Fact]
    public async Task A_copy_changed_while_the_program_was_closed_is_uploaded_at_the_next_start()
    {
        // Setting PreOpenDelayMs to 0 keeps the delay before opening out of the test.
        await using var program = await MacProgram.StartAsync(12345, null, new Dictionary<string, string> { ["Velnelor__Application__PreOpenDelayMs"] = "0" });
        var plan = DocumentUrl(program, "Project Plan");
        MacProgram.Resolve<IJavascriptAdaptor>().RunCommand("openEdit", plan, "recent");
        // Waits until the opened copy is recorded with a content hash, so the later comparison has
        // a baseline.
        MacProgram.WaitUntil(() => !string.IsNullOrEmpty(MacProgram.Resolve<IMetaDataStoreReader>().GetLatestDesktopFileFor(new Uri(plan))?.ContentHash), "the opened copy is recorded");
        var copy = MacProgram.Resolve<IMetaDataStoreReader>().GetLatestDesktopFileFor(new Uri(plan)).FilePath;

        // The copy is overwritten in the callback given to Restart, so the running program never
        // observes the save.
        program.Restart(() => File.WriteAllText(copy, "Edited while closed"));

        // Reads the stub's current version of Project Plan as UTF-8 under the lock.
        string Current()
        {
            lock (program.State.Sync)
                return Encoding.UTF8.GetString(program.State.Docs.Values.Single(d => d.Title == "Project Plan").Current!.Bytes);
        }
        MacProgram.WaitUntil(() => Current() == "Edited while closed", "the change is uploaded");
    }

    [Fact]
    public async Task The_health_checks_run_when_the_session_starts()
    {
        await using var program = await MacProgram.StartAsync();
        var monitor = MacProgram.Resolve<IHealthMonitor>();

        // Two distinct check names within the last minute are taken as the memory and disk checks
        // having both run.
        MacProgram.WaitUntil(() => monitor.GetHealthHistory(TimeSpan.FromMinutes(1)).Select(e => e.HealthCheckName).Distinct().Count() == 2, "the memory and disk checks have run");
        Assert.DoesNotContain(monitor.GetHealthHistory(TimeSpan.FromMinutes(1)).ToList(), e => e.Status == HealthStatus.Unhealthy);

        // The performance monitor keeps a bounded history however long the program runs.
        var performance = MacProgram.Resolve<IPerformanceMonitor>();
        // Records 20000 metrics, twice the asserted bound of 10000, so the count can only pass if
        // old entries are dropped.
        for (var i = 0; i < 20000; i++)
            performance.RecordMetric("GC_Gen0Collections", i, "count", "GC");
        Assert.True(performance.GetStatistics().TotalOperations <= 10000);
    }

    [Fact]
    public async Task A_pushed_message_of_an_unknown_type_is_ignored_and_the_next_one_handled()
    {
        await using var program = await MacProgram.StartAsync();
        MacProgram.Resolve<IJavascriptAdaptor>().PageReady();
        var push = program.Server.Services.GetRequiredService<Push>();
        MacProgram.WaitUntil(() => !push.Connections.IsEmpty, "push is connected");
        var userUrl = program.BaseUrl + "/api/users/12345";
        // Sent straight through the hub to every client; "RecentItemsChanged" differs from the
        // handled recentItemsChanged only in its capital first letter, and the test expects it to
        // be ignored.
        await program.Server.Services.GetRequiredService<IHubContext<PushHub>>().Clients.All.SendAsync("Receive",
            new JsonObject { ["subscriptionType"] = "user", ["subscriptionId"] = userUrl, ["messageType"] = "RecentItemsChanged", ["objectId"] = userUrl }.ToJsonString());

        using var alice = ClientAs(program, 12345);
        var budget = DocumentUrl(program, "Budget");
        (await alice.PostAsync(budget + "/viewed", null)).EnsureSuccessStatusCode();
        // A genuine view after the odd message must still reach the page.
        WaitForPageCall(0, "recentAdded", budget);
        // The odd message must neither add a connection nor disconnect the app.
        Assert.True(push.Connections.Count == 1 && MacProgram.Resolve<IVelnelorApiPushFacade>().Status == VelnelorPushConnectionStatus.Connected);
    }
}
