/*
 * Defines the app's main window type; its content-rect constructor sets the title and lets the
 * user drag the window by its background.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Mac.UI.Views;
using Microsoft.Extensions.Logging;
using ObjCRuntime;

namespace Velnelor.Desktop.Mac.UI
{
	public class uiWindow : NSWindow
	{
        /// <summary>
        /// Used by the native runtime to wrap an existing native window; it sets no title.
        /// </summary>
        public uiWindow(NativeHandle handle) : base(handle)
        {
        }

        public uiWindow(CGRect contentRect, NSWindowStyle style, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, style, bufferingType, deferCreation)
        {
            Title = "Jalroro Collaboration Portal";
            MovableByWindowBackground = true;
        }
    }
    
}
