/*
 * Shared enumerations with no behaviour of their own. Some of them declare aliases that share one
 * underlying value, which matters wherever values are turned into names or parsed back from them.
 */
using System;

namespace Shared
{
	public enum ToolbarButtonType
    {
		Button,
		Menu,
		Scale,
		Size,
		Sub,
		Profile,
		PopupMenu,
		Label,
		Submenu
	}

	/// <summary>
	/// Each non-zero value is a distinct bit, but the enum has no Flags attribute, so a combination
	/// such as 3 has no name.
	/// </summary>
	public enum PluginState
    {
		Unknown = 0x00,
		IsInstalled = 0x01,
		PreRequisitesMissing = 0x02,
		NotInstalled = 0x04,
		ErrorOccurred = 0x08,
	}

	/// <summary>
	/// MacOS and MacOs are aliases of Mac, so parsing any of the three names gives Mac, and
	/// Mac.ToString() may return any of them.
	/// </summary>
	public enum PlatForm
	{
		Windows,
		Mac,
		MacOS = Mac,
		MacOs = Mac
	}

	public enum KeyboardLayout
    {
		International,
		Danish,
		Dutch,
		Finnish,
		Norwegian,
		Swedish,
    }

	public enum InstallerFileType
	{
		Msi,
		Exe,
		Pkg,
		Zipped,
		ZippedPkg
	}

	public enum VoiceType
	{
		Unknown,
		SystemVoiceMac,
		Nuance,
		Online,
		SAPI,
		Dummy,
		Console,
		FAVORITE,
		BUILTIN,
		Neural,
		AutomaticHq,
		Eloquence,
		/// <summary>
		/// System and Remote both equal SystemVoiceMac, so ToString on that value may yield any of
		/// the three names; compare values rather than strings.
		/// </summary>
		System = SystemVoiceMac,
		// The voice that takes the macOS synthesizer's embedded commands (VoiceExtension).
		Remote = SystemVoiceMac
	}
}
