/*
 * Shared palette of fixed AppKit colours for the Mac interface. Each colour is parsed once from an
 * RGB hex string, and the image tinting helpers and the separator view read these values.
 */
using AppKit;

namespace GuiMac.Utils;

public static class Colors
{
    /// <summary>
    /// Each six-digit string goes through Utility.ColorFromHex, which adds a fully opaque alpha
    /// byte. The values are built when the class is first used.
    /// </summary>
    public static readonly NSColor SignatureBlue = Utility.ColorFromHex("106EBE");
    public static readonly NSColor PowderBlue = Utility.ColorFromHex("CDDBEE");
    public static readonly NSColor AliceBlue = Utility.ColorFromHex("F3F7FC");
    public static readonly NSColor TealGreen = Utility.ColorFromHex("0F9797");
    public static readonly NSColor PaleGreen = Utility.ColorFromHex("F3FCFC");
    public static readonly NSColor MistGreen = Utility.ColorFromHex("E2F8F8");
    public static readonly NSColor CharcoalGrey = Utility.ColorFromHex("373C43");
    public static readonly NSColor GraphiteGrey = Utility.ColorFromHex("2B313B");
    public static readonly NSColor SlateGrey = Utility.ColorFromHex("61656B");
    public static NSColor LightGrey = Utility.ColorFromHex("DCDCDC");
    public static readonly NSColor CrimsonRed = Utility.ColorFromHex("D71C60");
    public static readonly NSColor AmberOrange = Utility.ColorFromHex("ED9702");
    public static NSColor PaleLavender = Utility.ColorFromHex("DFD5EE");
}
