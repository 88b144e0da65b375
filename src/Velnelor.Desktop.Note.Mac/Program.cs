/*
 * Entry point. AppKit must be initialized before Main starts the run loop.
 */
using AppKit;

namespace Velnelor.Desktop.Note.Mac
{
	static class MainClass
	{
		static void Main(string[] args)
        {
			NSApplication.Init ();
		    NSApplication.Main (args);
        }
	}
}
