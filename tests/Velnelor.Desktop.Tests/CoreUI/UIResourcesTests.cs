using System.Reflection;
using System.Text.RegularExpressions;
using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Tests.CoreUI;

/// <summary>
/// Issue 9: the web UI assembly Velnelor.Desktop.Core.UI holds the local pages under the names
/// UIFacade looks up, and UIFacade serves them for the URLs the Windows and Mac shells open.
/// </summary>
public class UIResourcesTests
{
    private const string Prefix = "Velnelor.Desktop.Core.UI.app.";

    private static readonly Assembly UIAssembly = Assembly.Load("Velnelor.Desktop.Core.UI");

    private static UIFacade CreateFacade()
    {
        // Serving embedded resources uses none of the injected services.
        var facade = new UIFacade(null, null, null);
        facade.LoadEmbeddedResources();
        return facade;
    }

    private static byte[] ResourceBytes(string name)
    {
        using var stream = UIAssembly.GetManifestResourceStream(name);
        Assert.NotNull(stream);
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    private static string ReadAll(Stream stream)
    {
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    [Theory]
    [InlineData("index.html")]
    [InlineData("dist.index.html")]
    [InlineData("loading.html")]
    [InlineData("main.js")]
    [InlineData("style.css")]
    [InlineData("dist.main.js")]
    [InlineData("dist.style.css")]
    public void Resources_have_the_names_UIFacade_looks_up(string name)
    {
        Assert.Contains(Prefix + name, UIAssembly.GetManifestResourceNames());
    }

    [Fact]
    public void Windows_and_Mac_index_pages_are_the_same_page()
    {
        Assert.Equal(ResourceBytes(Prefix + "index.html"), ResourceBytes(Prefix + "dist.index.html"));
    }

    [Theory]
    [InlineData("local://app/loading.html", "loading.html")]
    [InlineData("local://app/index.html", "index.html")]
    [InlineData("local://app/dist/index.html", "dist.index.html")]
    [InlineData("local://app/index.html?type=document#top", "index.html")]
    [InlineData("index.html", "index.html")]
    [InlineData("loading.html", "loading.html")]
    [InlineData("local://app/main.js", "main.js")]
    [InlineData("local://app/dist/style.css", "dist.style.css")]
    public void GetResourceStreamForUri_serves_the_pages(string url, string name)
    {
        var facade = CreateFacade();

        using var stream = facade.GetResourceStreamForUri(url);

        Assert.NotNull(stream);
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        Assert.Equal(ResourceBytes(Prefix + name), memory.ToArray());
    }

    [Fact]
    public void GetResourceStreamForUri_returns_null_for_an_unknown_page()
    {
        var facade = CreateFacade();

        Assert.Null(facade.GetResourceStreamForUri("local://app/missing.html"));
    }

    [Fact]
    public void Start_and_loading_pages_are_html()
    {
        var facade = CreateFacade();

        Assert.Contains("<html", facade.HtmlStartPage);
        Assert.Contains("<html", facade.LoadingPageHtml);
        Assert.Contains("Starting", facade.LoadingPageHtml);
    }

    [Theory]
    [InlineData("local://app/index.html")]
    [InlineData("local://app/dist/index.html")]
    [InlineData("local://app/loading.html")]
    public void Scripts_and_styles_a_page_links_are_served(string pageUrl)
    {
        var facade = CreateFacade();
        var html = ReadAll(facade.GetResourceStreamForUri(pageUrl));
        var links = Regex.Matches(html, "(?:src|href)=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();

        Assert.NotEmpty(links);
        foreach (var link in links)
        {
            var url = new Uri(new Uri(pageUrl), link).AbsoluteUri;
            Assert.NotNull(facade.GetResourceStreamForUri(url));
        }
    }

    [Fact]
    public void Index_page_calls_pageReady_and_defines_the_functions_the_app_calls()
    {
        var facade = CreateFacade();
        var script = ReadAll(facade.GetResourceStreamForUri("local://app/main.js"));

        Assert.Contains("bridge('pageReady')", script);
        // UIPresenter's calls, and the Mac drag and drop and bridge callback.
        var functions = new[]
        {
            "bookmarkAdded", "bookmarkRemoved", "deleteDocument", "documentLocked", "documentUnlocked",
            "fileDragLeave", "fileDraggedOver", "folderContentsLoaded", "jitterChanged", "networkStatusChanged",
            "recentAdded", "recentListRefreshed", "recentRemoved", "refreshAllRecents", "refreshDocument",
            "refreshOnSignIn", "refreshOnSignOut", "refreshOpen", "refreshTraffic", "refreshUser",
            "reloadWorkspaces", "showAbout", "showDocumentLockedDialog", "showOnboarding", "showOpenDialog",
            "showSigningOutProgress", "showVelnelorBrowse", "updateAvailable", "uploadVersionSucceeded"
        };
        foreach (var name in functions)
        {
            Assert.Contains("window." + name + " = ", script);
        }
        Assert.Contains("window.velnelorBridge.dispatchCallback = ", script);
    }
}
