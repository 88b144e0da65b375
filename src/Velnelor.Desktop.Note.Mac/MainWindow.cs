/*
 * Window class registered as "MainWindow" so nib-loaded windows bind to it. It adds nothing beyond
 * the base constructors.
 */
using System;

using Foundation;
using AppKit;

namespace Velnelor.Desktop.Note.Mac
{
	[Register("MainWindow")]
	public class MainWindow : NSWindow
    {
		public MainWindow(IntPtr handle) : base (handle) { }

		[Export("initWithCoder:")]
		public MainWindow(NSCoder coder) : base (coder) { }

		public override void AwakeFromNib()
        {
			base.AwakeFromNib();
        }
    }
}
