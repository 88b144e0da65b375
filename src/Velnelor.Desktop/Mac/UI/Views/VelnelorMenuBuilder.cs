using AppKit;
using Foundation;

namespace Velnelor.Desktop.Mac.UI.Views;

// Builds the minimum Cocoa main menu needed for text editing shortcuts
// (Cmd+C/X/V/A) and quitting (Cmd+Q) to work in the embedded WKWebView.
// Without a main menu AppKit still routes Cmd+Q to the app, but text
// editing shortcuts have no responders and are silently dropped.
internal static class VelnelorMenuBuilder
{
    /// <summary>
    /// Replaces any existing main menu.
    /// </summary>
    internal static void Build(NSApplication app)
    {
        var mainMenu = new NSMenu();
        app.MainMenu = mainMenu;

        // Application menu
        var appItem = new NSMenuItem();
        // AppKit shows the first top-level item as the application menu, so the quit item is
        // placed first and its title is not shown.
        mainMenu.AddItem(appItem);
        var appSubmenu = new NSMenu();
        appItem.Submenu = appSubmenu;
        // terminate: goes to NSApplication through the responder chain, so no target is set.
        appSubmenu.AddItem(new NSMenuItem(
            "Quit Velnelor",
            new ObjCRuntime.Selector("terminate:"),
            "q"));

        // Edit menu — standard text editing shortcuts
        var editItem = new NSMenuItem("Edit");
        mainMenu.AddItem(editItem);
        var editSubmenu = new NSMenu("Edit");
        editItem.Submenu = editSubmenu;
        // Nil-target actions reach the first responder, which is the focused web view content, so
        // these shortcuts act on its text.
        editSubmenu.AddItem(new NSMenuItem("Cut",
            new ObjCRuntime.Selector("cut:"), "x"));
        editSubmenu.AddItem(new NSMenuItem("Copy",
            new ObjCRuntime.Selector("copy:"), "c"));
        editSubmenu.AddItem(new NSMenuItem("Paste",
            new ObjCRuntime.Selector("paste:"), "v"));
        editSubmenu.AddItem(new NSMenuItem("Select All",
            new ObjCRuntime.Selector("selectAll:"), "a"));
    }
}
