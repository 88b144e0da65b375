/*
 * Runs the Mac app's lifecycle around the shared core app. The constructor resolves IApp from a
 * static container. OpenFile records a path when it ends in ".hn". DidFinishLaunching passes that
 * path to Startup, then shows the main window titled with it. Only a path recorded before launch
 * finishes reaches Startup; otherwise it gets an empty string.
 */
using AppKit;
using Foundation;
using Velnelor.Desktop.Note.Core;
using Velnelor.Desktop.Note.Core.LoggingAndIoC;
using Velnelor.Desktop.Note.Core.UI;
using System.IO;

namespace Velnelor.Desktop.Note.Mac
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
	    private readonly IApp _theApp;

		MainWindowController mainWindowController;
        private string _fileName = string.Empty;

        public AppDelegate()
        {
	        _theApp = Container.ResolveInstance<IApp>();
        }

        /// <summary>
        /// A static initializer runs before any instance constructor, so the constructor can
        /// already resolve from this container.
        /// </summary>
        public static readonly IContainer Container = new Velnelor.Desktop.Note.Mac.OSSpecific.MacContainer();

        public override void DidFinishLaunching(NSNotification notification)
		{
            _theApp.Startup(_fileName);
            
            mainWindowController = new MainWindowController();
			mainWindowController.Window.MakeKeyAndOrderFront(this);
            mainWindowController.Window.SetTitleWithRepresentedFilename(_fileName);
        }

        public override bool OpenFile(NSApplication sender, string filename)
        {
            var file = new FileInfo(filename);
            // The extension check ignores case, so "a.HN" is accepted. Any other extension returns
            // false and leaves the stored name unchanged.
            if (file.Extension.ToLower() == ".hn")
            {
                _fileName = filename;
                return true;
            }
            else
                return false;
        }
    }
}
