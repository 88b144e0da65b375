/*
 * Initialises AppKit, then runs the Cocoa main event loop.
 */
using AppKit;

namespace Mac
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
