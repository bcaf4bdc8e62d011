/*
 * Starts the Cocoa app with AppDelegate handling launch and shutdown.
 */
using AppKit;

namespace GUI.Mac
{
	static class MainClass
	{
		static void Main(string[] args)
		{
			NSApplication.Init();
			NSApplication.SharedApplication.Delegate = new AppDelegate();
			NSApplication.Main(args);
		}
	}
}
