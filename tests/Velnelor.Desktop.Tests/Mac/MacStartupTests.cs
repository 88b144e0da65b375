using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Tests.Mac;

/// <summary>
/// The Velnelor Mac program's start-up, as NSApplication.Main runs it, builds its
/// container, window and session, and the session signs in with the stored credentials.
/// </summary>
public class MacStartupTests
{
    [Fact]
    public async Task Start_up_signs_in_with_the_stored_credentials()
    {
        await using var program = await MacProgram.StartAsync();

        var userStore = MacProgram.Resolve<IUserSettingStore>();
        MacProgram.WaitUntil(() => userStore.Get()?.DisplayName == "Alice Example", "the user is read");
        Assert.True(MacProgram.Resolve<IConnectionStatusPresenter>().SignedIn);
    }
}
