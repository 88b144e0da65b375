/*
 * Builds the About window in code: a fixed 600 by 450 titled, closable window holding three text
 * labels, an HTML license view and three buttons. A caller passes the version, support link,
 * license HTML, user name and domain to SetState. LoadWindow then builds the contents once through
 * WindowDidLoad, which fills the controls from those fields and wires the buttons to close the
 * window, open the support link and reveal the log folder named by the configuration resolved when
 * the controller is created.
 */
using System;
using AppKit;
using Foundation;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Core.LoggingAndIoC;
using ObjCRuntime;
using WebKit;

namespace Velnelor.Desktop.Mac.UI;

/// <summary>
/// Registers the class with the Objective-C runtime under this exported name.
/// </summary>
[Register("AboutViewControllerController")]
public class AboutViewControllerController;

public class AboutView : NSWindow
{
    public AboutView(NativeHandle handle) : base(handle)
    {
    }

    /// <summary>
    /// The rectangle is the content area, so the content view starts at 600 by 450 points, and the
    /// style has no resize or minimize options.
    /// </summary>
    public AboutView() : base(new CoreGraphics.CGRect(0, 0, 600, 450), NSWindowStyle.Titled | NSWindowStyle.Closable,
        NSBackingStore.Buffered, false)
    {
        Title = "About Jalroro Collaboration Portal";
    }
}

public class AboutViewController : NSWindowController
{
    private string _fileVersion;
    private string _supportUrl;
    private string _licenseHtml;
    private IConfiguration _configuration;
    private string _topLevelDomain;
    private string _currentUserName;

    private WKWebView _wkWebView;
    private NSTextField _lblVersionText;
    private NSTextField _lblTld;
    private NSTextField _lblUserName;
    private NSButton _btnClose;
    private NSButton _btnHelp;
    private NSButton _btnFindMyLogs;

    public AboutViewController() : base(new AboutView())
    {
        _configuration = ModernDesktopContainer.ResolveInstance<IConfiguration>();
    }

    /// <summary>
    /// The window is given to the base constructor rather than loaded from a nib, so nothing else
    /// calls WindowDidLoad; loading builds the contents once.
    /// </summary>
    public override void LoadWindow()
    {
        // The web view is created only in WindowDidLoad, so a non-null value means the contents
        // were already built.
        if (_wkWebView == null)
            WindowDidLoad();
    }

    /// <summary>
    /// These values are read only when WindowDidLoad fills the controls, so they must be set before
    /// the window loads; later calls do not change what is shown.
    /// </summary>
    public void SetState(string fileVersion, string supportUrl, string licenseContentsHtml, string currentUserName,
        string topLevelDomain)
    {
        _fileVersion = fileVersion;
        _supportUrl = supportUrl;
        _licenseHtml = licenseContentsHtml;
        _currentUserName = currentUserName;
        _topLevelDomain = topLevelDomain;
    }

    public override void WindowDidLoad()
    {
        base.WindowDidLoad();

        // AppKit measures y from the bottom edge, so subtracting from the height puts the labels
        // at the top: with a 450-point content view they sit at y 415, 390 and 365, the web view
        // spans y 55 to 360, and the 30-point buttons take y 15 to 45.
        var contentView = Window.ContentView;
        var width = contentView.Bounds.Width;
        var height = contentView.Bounds.Height;

        // Version label
        _lblVersionText = MakeLabel(new CoreGraphics.CGRect(20, height - 35, width - 40, 20));

        // TLD label
        _lblTld = MakeLabel(new CoreGraphics.CGRect(20, height - 60, width - 40, 20));

        // UserName label
        _lblUserName = MakeLabel(new CoreGraphics.CGRect(20, height - 85, width - 40, 20));

        // License webview
        var webFrame = new CoreGraphics.CGRect(20, 55, width - 40, height - 145);
        var configuration = new WKWebViewConfiguration();
        _wkWebView = new WKWebView(webFrame, configuration);
        _wkWebView.NavigationDelegate = new AboutNavigationDelegate();
        // Only the web view stretches with the content view; the labels and buttons keep fixed
        // positions.
        _wkWebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

        // Buttons
        _btnClose = MakeButton("Close", new CoreGraphics.CGRect(20, 15, 100, 30));
        _btnHelp = MakeButton("Help", new CoreGraphics.CGRect(130, 15, 100, 30));
        _btnFindMyLogs = MakeButton("Find Logs", new CoreGraphics.CGRect(240, 15, 120, 30));

        contentView.AddSubview(_lblVersionText);
        contentView.AddSubview(_lblTld);
        contentView.AddSubview(_lblUserName);
        contentView.AddSubview(_wkWebView);
        contentView.AddSubview(_btnClose);
        contentView.AddSubview(_btnHelp);
        contentView.AddSubview(_btnFindMyLogs);

        // Populate
        _lblVersionText.StringValue = _fileVersion ?? "";
        _lblTld.StringValue = _topLevelDomain ?? "";
        _lblUserName.StringValue = _currentUserName ?? "";
        // Relative links in the license HTML resolve against the process's current working
        // directory; an empty or null license leaves the view blank.
        if (!string.IsNullOrEmpty(_licenseHtml))
            _wkWebView.LoadHtmlString(_licenseHtml, new NSUrl(Environment.CurrentDirectory));

        _btnClose.Activated += (s, e) => Close();
        _btnHelp.Activated += (s, e) =>
        {
            if (!string.IsNullOrEmpty(_supportUrl))
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(_supportUrl));
        };
        _btnFindMyLogs.Activated += (s, e) =>
        {
            // Opening a directory's file URL through the workspace shows the folder in Finder;
            // nothing happens when the configuration or its path is null.
            if (_configuration?.LogFolderPath != null)
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromFilename(_configuration.LogFolderPath));
        };
    }

    private static NSTextField MakeLabel(CoreGraphics.CGRect frame)
    {
        // Makes the text field a borderless, transparent, read-only label.
        var lbl = new NSTextField(frame) { Editable = false, Bezeled = false, DrawsBackground = false, Selectable = false };
        return lbl;
    }

    private static NSButton MakeButton(string title, CoreGraphics.CGRect frame)
    {
        var btn = new NSButton(frame) { Title = title };
        btn.BezelStyle = NSBezelStyle.Rounded;
        return btn;
    }

    /// <summary>
    /// Hides the base property and returns the window as the AboutView given to the base
    /// constructor.
    /// </summary>
    public new AboutView Window => (AboutView)base.Window;

    protected override void Dispose(bool disposing)
    {
        // The web view is released only on an explicit dispose, and the field is cleared so it no
        // longer refers to it.
        if (disposing)
        {
            _wkWebView?.Dispose();
            _wkWebView = null;
        }

        base.Dispose(disposing);
    }
}
