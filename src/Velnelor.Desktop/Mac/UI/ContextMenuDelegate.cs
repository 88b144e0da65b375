/*
 * A menu delegate that runs a caller-supplied callback each time its menu is about to open;
 * highlight events are accepted and ignored.
 */
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Mac.UI;

[Register("ContextMenuDelegate")]
internal class ContextMenuDelegate : NSMenuDelegate
{
    private Action _actionOnOpen;

    [Export("init")]
    public ContextMenuDelegate()
    {
    }

    /// <summary>
    /// Used when the runtime wraps an existing native object; it only logs, and only the Action
    /// constructor sets _actionOnOpen.
    /// </summary>
    public ContextMenuDelegate(System.IntPtr ptr) : base(ptr)
    {
        var log = VelnelorDesktopLogger.GetALog<ContextMenuDelegate>();
        log.LogDebug("Called default ctor with ptr");
    }

    public ContextMenuDelegate(Action actionOnOpen)
    {
        _actionOnOpen = actionOnOpen;
    }

    [Export("menu:willHighlightItem:")]
    public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
    {
    }

    [Export("menuWillOpen:")]
    public override void MenuWillOpen(NSMenu menu)
    {
        _actionOnOpen();
    }
}
