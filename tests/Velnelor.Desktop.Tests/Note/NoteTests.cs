using System.Text.Json;
using AppKit;
using Velnelor.Desktop.Note.Core;
using Velnelor.Desktop.Note.Mac;
using WebKit;

namespace Velnelor.Desktop.Tests.Note;

/// <summary>
/// Velnelor Note opens a .hn file, its page reads the note and saves edits into the file
/// (the page's calls go through the web view's prompt bridge, as in WKWebViewController). The
/// window and Info.plist are not used: their files are not beside the test program.
/// </summary>
public class NoteTests
{
    private static string Prompt(WKWebView view, params string[] call)
    {
        string answer = null;
        view.UIDelegate.RunJavaScriptTextInputPanel(view, JsonSerializer.Serialize(call), null, new WKFrameInfo(), result => answer = result);
        return answer;
    }

    [Fact]
    public void Opened_note_is_shown_and_its_edits_are_saved_to_the_file()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hn");
        File.WriteAllText(path, "first text");
        try
        {
            Assert.True(new AppDelegate().OpenFile(NSApplication.SharedApplication, path));
            // What DidFinishLaunching does before it opens the window.
            AppDelegate.Container.ResolveInstance<IApp>().Startup(path);
            var view = (WKWebView)new WKWebViewController().View;

            Assert.Equal("first text", Prompt(view, "getDocument"));
            Prompt(view, "runCommand", "save", "edited text", "editor");
            Assert.Equal("edited text", File.ReadAllText(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void A_file_that_is_not_a_note_is_refused()
    {
        Assert.False(new AppDelegate().OpenFile(NSApplication.SharedApplication, "/tmp/report.txt"));
    }
}
