/*
 * Creates the main window at 1100 by 750 points, with a title bar, close, resize and minimise
 * controls, and buffered backing.
 */
using CoreGraphics;
using AppKit;

namespace Velnelor.Desktop.Mac.UI.Views;

internal static class VelnelorWindowFactory
{
    internal static uiWindow CreateMainWindow()
    {
        return new uiWindow(
            new CGRect(0, 0, 1100, 750),
            NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable | NSWindowStyle.Miniaturizable,
            NSBackingStore.Buffered,
            false);
    }
}
