/*
 * Controls the main window. Every constructor calls LoadView, which makes a WKWebViewController
 * and installs its web view as the window's content. ExecuteJavaScript sends script to that view
 * on the main thread. AwakeFromNib attaches a delegate that ends the app when the window closes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Velnelor.Desktop.Common.Logging;
using log4net;
using WebKit;

namespace Velnelor.Desktop.Note.Mac
{
	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
        private WKWebView wkWebView;

	    private ILog logger = VelnelorDesktopLogger.GetALog<MainWindowController> ();

		public MainWindowController (IntPtr handle) : base (handle)
        {
           
            LoadView();
        }
        [Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
        {

            LoadView();
        }
		
        public MainWindowController () : base("MainWindow")
        {
            LoadView();
        }
 
		public override void AwakeFromNib()
        {
            logger.Info("awaking");
            Window.Delegate  = new MyWindowDelegate();
            base.AwakeFromNib();

        }

        /// <summary>
        /// Hides the base property and casts it. It throws InvalidCastException if the loaded
        /// window is not a MainWindow.
        /// </summary>
        public new MainWindow Window
        {
			get 
			{
                return  ((MainWindow)base.Window);
		    }
        }

        public void LoadView()
        {
	        WKWebViewController _mywkWebViewController = new WKWebViewController();
            wkWebView = (WKWebView)(_mywkWebViewController.View);
		
            Window.ContentView = wkWebView;
            Window.ContentViewController = _mywkWebViewController;
            // Fits the web view to the content area, replacing the initial frame set in
            // WKWebViewController.
            _mywkWebViewController.View.Frame = Window.ContentView.Bounds;
    	 }

        public void ExecuteJavaScript(string script)
        {
            // WebKit must be called on the main thread. Passing null as the completion discards
            // the script's result and any error.
            InvokeOnMainThread(delegate()
            {
                var nsString = new NSString(script);
                wkWebView.EvaluateJavaScript(nsString, null);
            });
        }

		class MyWindowDelegate : NSWindowDelegate
        {
			public override void WillClose (Foundation.NSNotification notification)
			{
				// Closing this window quits the whole application.
				NSApplication.SharedApplication.Terminate (this);
			}
		}
	}
}
