using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Tests.CoreUI;

public class UIResourcesTests
{
    [Fact]
    public void UIFacadeServesThePageTheShellsOpen()
    {
        // Serving embedded resources uses none of the injected services.
        var facade = new UIFacade(null, null, null);
        // The embedded resources are loaded first, or the lookup below has nothing to serve.
        facade.LoadEmbeddedResources();

        using var stream = facade.GetResourceStreamForUri("local://app/index.html");

        Assert.NotNull(stream);
        Assert.Contains("<html", new StreamReader(stream).ReadToEnd());
    }
}
