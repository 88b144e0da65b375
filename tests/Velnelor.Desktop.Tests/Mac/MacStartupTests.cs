using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.MacUI;
using Velnelor.StubServer;

namespace Velnelor.Desktop.Tests.Mac;

/// <summary>
/// Issue 6: the Velnelor Mac program's start-up, as NSApplication.Main runs it, builds its
/// container, window and session, and the session signs in with the stored credentials.
/// </summary>
public class MacStartupTests
{
    [Fact]
    public async Task Start_up_signs_in_with_the_stored_credentials()
    {
        var server = await StubServerHost.StartAsync();
        var baseUrl = server.BaseUrl();
        var state = server.State();
        var session = new Session { UserId = 12345, Refresh = StubState.NewToken() };
        var accessToken = StubState.NewToken();
        lock (state.Sync)
        {
            state.Sessions[session.Refresh] = session;
            state.Access[accessToken] = new AccessToken(session, DateTime.UtcNow.AddHours(1));
        }
        // The program's files (settings, stores, credentials, log) go to a folder of this test.
        var dataHome = Directory.CreateTempSubdirectory().FullName;
        var variables = new Dictionary<string, string>
        {
            ["XDG_DATA_HOME"] = dataHome,
            ["VELNELOR_Velnelor__Api__ApiHost"] = baseUrl + "/api",
            ["VELNELOR_Velnelor__Api__LoginHost"] = baseUrl + "/login",
            ["VELNELOR_Velnelor__Api__TopLevelDomain"] = "test",
            ["VELNELOR_Velnelor__Api__PingUri"] = baseUrl + "/ping",
            ["VELNELOR_Velnelor__AutoUpdate__Location"] = baseUrl + "/updates/",
            ["VELNELOR_Velnelor__Analytics__Host"] = baseUrl + "/analytics/v1",
        };
        var previous = variables.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
        foreach (var (name, value) in variables)
            Environment.SetEnvironmentVariable(name, value);
        ModernDesktopContainer.Dispose();
        var app = NSApplication.SharedApplication;
        var appDelegate = new AppDelegate();
        try
        {
            appDelegate.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", app));
            // Credentials kept by an earlier run.
            ModernDesktopContainer.ResolveInstance<ICredentialsStore>()
                .SaveCredentials(new Credentials(accessToken, DateTime.UtcNow.AddHours(1), session.Refresh));
            appDelegate.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));

            // The user is saved once the entry point and the user have been read from the server.
            var userStore = ModernDesktopContainer.ResolveInstance<IUserSettingStore>();
            Assert.True(SpinWait.SpinUntil(() => userStore.Get()?.DisplayName == "Alice Example", TimeSpan.FromSeconds(30)));
            Assert.True(ModernDesktopContainer.ResolveInstance<IConnectionStatusPresenter>().SignedIn);
        }
        finally
        {
            // What quitting does; the page-script thread is ended with the window.
            ModernDesktopContainer.ResolveInstance<IApplicationSession>().Stop();
            ModernDesktopContainer.ResolveInstance<IUIView>().Shutdown();
            ModernDesktopContainer.Dispose();
            foreach (var (name, value) in previous)
                Environment.SetEnvironmentVariable(name, value);
            await server.StopAsync();
            Directory.Delete(dataHome, true);
        }
    }
}
