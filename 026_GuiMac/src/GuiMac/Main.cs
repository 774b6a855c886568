using AppKit;

namespace GuiMac
{
	static class MainClass
	{
		/// <summary>
		/// Init must run before Main, which then runs the AppKit event loop.
		/// </summary>
		static void Main(string[] args)
		{
			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
