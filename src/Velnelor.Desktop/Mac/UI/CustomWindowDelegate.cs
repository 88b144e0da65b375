/*
 * Window delegate that sets the app's activation policy to Prohibited when its window closes,
 * removing the app from the Dock.
 */
using AppKit;
using Foundation;

namespace Velnelor.Desktop.Mac.UI
{
    internal class CustomWindowDelegate : NSWindowDelegate
    {
        public override void WillMiniaturize(NSNotification notification)
        {
        }

        public override void WillClose(NSNotification notification)
        {
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;
        }
    }
}
