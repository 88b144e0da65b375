using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Tests.CoreUI;

public class UIResourcesTests
{
    [Theory]
    [InlineData("local://app/loading.html")]
    [InlineData("local://app/index.html")]
    [InlineData("local://app/dist/index.html")]
    public void UIFacadeServesThePagesTheShellsOpen(string url)
    {
        // Serving embedded resources uses none of the injected services.
        var facade = new UIFacade(null, null, null);
        facade.LoadEmbeddedResources();

        using var stream = facade.GetResourceStreamForUri(url);

        Assert.NotNull(stream);
        Assert.Contains("<html", new StreamReader(stream).ReadToEnd());
    }
}
