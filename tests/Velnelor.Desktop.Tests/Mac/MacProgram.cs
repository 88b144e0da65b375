using System.Reflection;
using AppKit;
using Foundation;
using Microsoft.AspNetCore.Builder;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Mac.UI;
using Velnelor.Desktop.MacUI;
using Velnelor.StubServer;
using WebKit;

namespace Velnelor.Desktop.Tests.Mac;

/// <summary>
/// The Velnelor Mac program started as NSApplication.Main starts it (the AppDelegate's launch
/// methods), against the stub server started in-process, with its files in a folder of its own.
/// </summary>
public sealed class MacProgram : IAsyncDisposable
{
    private readonly Dictionary<string, string> _previousVariables;

    private MacProgram(WebApplication server, string dataHome, Dictionary<string, string> previousVariables)
    {
        Server = server;
        DataHome = dataHome;
        _previousVariables = previousVariables;
    }

    public WebApplication Server { get; }
    public string BaseUrl => Server.BaseUrl();
    public StubState State => Server.State();
    public string DataHome { get; }
    public AppDelegate AppDelegate { get; } = new();

    /// <summary>
    /// Starts the program; with a user id, credentials of that user are stored first, as an
    /// earlier run leaves them, so the session signs in at start. The seed, if any, changes the
    /// server's state before the program starts. Settings are further VELNELOR_ variables (e.g.
    /// Velnelor__Timers__IntervalSlow), set for the program's run.
    /// </summary>
    public static async Task<MacProgram> StartAsync(int? signedInUserId = 12345, Action<StubState>? seed = null, IDictionary<string, string>? settings = null)
    {
        var server = await StubServerHost.StartAsync();
        seed?.Invoke(server.State());
        var baseUrl = server.BaseUrl();
        var dataHome = Directory.CreateTempSubdirectory().FullName;
        var variables = new Dictionary<string, string>
        {
            ["XDG_DATA_HOME"] = dataHome,
            // The stand-in keychain is a file in the user's home.
            ["HOME"] = dataHome,
            ["VELNELOR_Velnelor__Api__ApiHost"] = baseUrl + "/api",
            ["VELNELOR_Velnelor__Api__LoginHost"] = baseUrl + "/login",
            ["VELNELOR_Velnelor__Api__TopLevelDomain"] = "test",
            ["VELNELOR_Velnelor__Api__PingUri"] = baseUrl + "/ping",
            ["VELNELOR_Velnelor__Api__WebHomeUri"] = baseUrl + "/home",
            ["VELNELOR_Velnelor__AutoUpdate__Location"] = baseUrl + "/updates/",
            ["VELNELOR_Velnelor__Analytics__Host"] = baseUrl + "/analytics/v1",
            // The opener waits this long before opening a file; the tests need no wait.
            ["VELNELOR_Velnelor__Application__PreOpenDelayMs"] = "1",
        };
        foreach (var (name, value) in settings ?? new Dictionary<string, string>())
            variables["VELNELOR_" + name] = value;
        var previous = variables.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
        foreach (var (name, value) in variables)
            Environment.SetEnvironmentVariable(name, value);

        ModernDesktopContainer.Dispose();
        var program = new MacProgram(server, dataHome, previous);
        var app = NSApplication.SharedApplication;
        program.AppDelegate.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", app));
        if (signedInUserId is int userId)
        {
            var state = program.State;
            var session = new Session { UserId = userId, Refresh = StubState.NewToken() };
            var accessToken = StubState.NewToken();
            lock (state.Sync)
            {
                state.Sessions[session.Refresh] = session;
                state.Access[accessToken] = new AccessToken(session, DateTime.UtcNow.AddHours(1));
            }
            Resolve<ICredentialsStore>().SaveCredentials(new Credentials(accessToken, DateTime.UtcNow.AddHours(1), session.Refresh));
        }
        program.AppDelegate.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));
        return program;
    }

    public static T Resolve<T>() where T : class => ModernDesktopContainer.ResolveInstance<T>();

    /// <summary>
    /// The main window's web view, whose stand-in records the scripts the app runs in the page
    /// (the window controller is held only by the view facade).
    /// </summary>
    public static WKWebView Page =>
        (WKWebView)((uiWindowController)typeof(UIViewFacade).GetField("_uiWindowController", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(Resolve<IUIView>())).Window.ContentView;

    /// <summary>The scripts the program has run in its page.</summary>
    public static IReadOnlyList<string> PageScripts => Page.EvaluatedScripts;

    public static void WaitUntil(Func<bool> condition, string what, int seconds = 30)
    {
        Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds)), "Timed out waiting until " + what);
    }

    /// <summary>
    /// Quits the program and starts it again on the same server and files, as the user does; the
    /// action runs while it is closed.
    /// </summary>
    public void Restart(Action whileClosed)
    {
        Quit();
        try
        {
            whileClosed();
        }
        finally
        {
            var app = NSApplication.SharedApplication;
            AppDelegate.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", app));
            AppDelegate.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));
        }
    }

    private static void Quit()
    {
        // What quitting does; the page-script thread is ended with the window.
        Resolve<IApplicationSession>().Stop();
        Resolve<IUIView>().Shutdown();
        ModernDesktopContainer.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        Quit();
        foreach (var (name, value) in _previousVariables)
            Environment.SetEnvironmentVariable(name, value);
        await Server.StopAsync();
        // A command still running when the container is disposed may write one last file.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                Directory.Delete(DataHome, true);
                break;
            }
            catch (IOException) when (attempt < 20)
            {
                await Task.Delay(100);
            }
        }
    }
}
