/*
 * General helpers: access to the app's resource strings, a language converter, hex colour parsing
 * and URL opening.
 */
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using AppKit;
using Foundation;
using Shared;

namespace GuiMac.Utils;

using ResourceManager = System.Resources.ResourceManager;

public static class Utility
{
    public static ResourceManager GetResources()
    {
        // A new ResourceManager is created on each call, reading the "GuiMac.Resources" resources
        // from the assembly that holds Resources.
        return new ResourceManager("GuiMac.Resources", typeof(Resources).Assembly);
    }

    public static LanguageConvert GetLanguageConvert()
    {
        IResourceManager appResourceManager = AppDelegate.GetAppDelegate().ResourceManager;
        ResourceManager alResourceManager = GetResources();
        // The language map is built by the app delegate's resource manager using this assembly's
        // resources.
        return new LanguageConvert(appResourceManager.GetLanguageMap(alResourceManager));
    }

    public static NSColor ColorFromHex(string hex)
    {
        hex = hex.TrimStart('#');
        // Only a six-digit string gets an opaque "FF" alpha prefix. Eight digits are read as alpha
        // followed by RGB.
        if (hex.Length == 6)
        {
            hex = "FF" + hex;
        }

        if (uint.TryParse(hex, NumberStyles.HexNumber, null, out var value))
        {
            float red = 0, green = 0, blue = 0, alpha = 0;

            // Each byte is divided by 255. "#FF8000" becomes FFFF8000, which gives red 1, green
            // 128/255 ≈ 0.502, blue 0 and alpha 1. A string that does not parse gives black.
            red = (float)((value & 0x00FF0000) >> 16) / 255;
            green = (float)((value & 0x0000FF00) >> 8) / 255;
            blue = (float)(value & 0x000000FF) / 255;
            alpha = (float)((value & 0xFF000000) >> 24) / 255;

            return NSColor.FromRgba(red, green, blue, alpha);
        }
        else
        {
            return NSColor.Black;
        }
    }

    public static NSColor ColorFromHex(string hex, float opacityPercent)
    {
        hex = hex.TrimStart('#');
        if (hex.Length == 8)
        {
            hex = hex.Substring(2);
        }

        // The percentage is clamped to 0–100 and converted to an alpha byte: 50 gives 127, written
        // "7F", which replaces any alpha the input had.
        int alpha = (int)(Math.Clamp(opacityPercent, 0, 100) / 100.0f * 255);
        string fullHex = alpha.ToString("X2") + hex;

        return ColorFromHex(fullHex);
    }

    public static void OpenUrl(string url)
    {
        // The URL is passed to the macOS open command in a separate process.
        Process.Start("open", new[] { url });
    }

    public static void OpenUrl(IResourceManager resourceManager, OnlineService service, string profileLanguage)
    {
        // This overload gets the URL for the given online service and profile language from the
        // resource manager and opens it through NSWorkspace.
        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(resourceManager.GetCloudServiceUrl(service, profileLanguage)));
    }
}
