using System.Runtime.InteropServices;

namespace GuiMac
{
	/// <summary>
	/// Calls into the macOS system libraries.
	/// </summary>
	public static class Native
	{
		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "AXIsProcessTrusted")]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern bool AXIsProcessTrusted();

		/// <summary>
		/// True when the user has allowed this program to control the computer (Accessibility in Privacy settings).
		/// </summary>
		public static bool IsProcessTrusted()
		{
			return AXIsProcessTrusted();
		}
	}
}
