// Stand-in (macOS frameworks): AppKit's colours, fonts, appearances, paragraph styles and text attributes. A colour
// keeps its components, a font its size; the stand-in has no font files: text is measured from the point size.
using System;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        NSColor(NFloat red, NFloat green, NFloat blue, NFloat alpha)
        {
            CGColor = new CGColor(red, green, blue, alpha);
        }

        public CGColor CGColor { get; }

        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red / 255f, green / 255f, blue / 255f, 1);

        public static NSColor FromRgba(NFloat red, NFloat green, NFloat blue, NFloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor FromCalibratedRgba(NFloat red, NFloat green, NFloat blue, NFloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor Black { get; } = new NSColor(0, 0, 0, 1);

        public static NSColor White { get; } = new NSColor(1, 1, 1, 1);

        public static NSColor Clear { get; } = new NSColor(0, 0, 0, 0);

        public static NSColor Gray { get; } = new NSColor(0.5f, 0.5f, 0.5f, 1);

        public static NSColor LightGray { get; } = new NSColor(2 / 3f, 2 / 3f, 2 / 3f, 1);

        public static NSColor Red { get; } = new NSColor(1, 0, 0, 1);

        public static NSColor Blue { get; } = new NSColor(0, 0, 1, 1);

        public static NSColor SystemBlue { get; } = new NSColor(0, 122 / 255f, 1, 1);

        public static NSColor Highlight { get; } = new NSColor(1, 1, 1, 1);

        public static NSColor KeyboardFocusIndicator { get; } = new NSColor(0, 103 / 255f, 244 / 255f, 0.5f);

        public static NSColor SelectedTextBackground { get; } = new NSColor(179 / 255f, 215 / 255f, 1, 1);

        /// <summary>
        /// Set, SetFill and SetStroke do nothing here, unlike AppKit, which make the colour current
        /// in the graphics context.
        /// </summary>
        public void Set()
        {
        }

        public void SetFill()
        {
        }

        public void SetStroke()
        {
        }
    }

    public class NSFont : NSObject
    {
        NSFont(NFloat pointSize)
        {
            PointSize = pointSize;
        }

        public NFloat PointSize { get; }

        public static NFloat SystemFontSize => 13;

        public static NSFont SystemFontOfSize(NFloat fontSize) => new NSFont(fontSize);

        /// <summary>
        /// Gives the same regular font as SystemFontOfSize, with no bold weight.
        /// </summary>
        public static NSFont BoldSystemFontOfSize(NFloat fontSize) => new NSFont(fontSize);

        // The size of a line of text in this font, estimated from the point size.
        internal static CGSize Measure(string text, NSFont font)
        {
            var size = font?.PointSize ?? SystemFontSize;
            return new CGSize((text?.Length ?? 0) * size * 0.6, size * 1.2);
        }
    }

    public class NSAppearance : NSObject
    {
        public static NSString NameAqua { get; } = new NSString("NSAppearanceNameAqua");

        public static NSString NameLightContent { get; } = new NSString("NSAppearanceNameLightContent");

        /// <summary>
        /// Ignores the name and gives a new appearance, unlike AppKit, which gives the named
        /// appearance.
        /// </summary>
        public static NSAppearance GetAppearance(NSString name) => new NSAppearance();
    }

    public static class NSStringAttributeKey
    {
        public static NSString Font { get; } = new NSString("NSFont");

        public static NSString ForegroundColor { get; } = new NSString("NSColor");

        public static NSString ParagraphStyle { get; } = new NSString("NSParagraphStyle");

        public static NSString UnderlineStyle { get; } = new NSString("NSUnderline");

        public static NSString UnderlineColor { get; } = new NSString("NSUnderlineColor");
    }

    // Typed access to a dictionary of text attributes.
    public class NSStringAttributes
    {
        public NSStringAttributes()
        {
            Dictionary = new NSMutableDictionary();
        }

        public NSMutableDictionary Dictionary { get; }

        public NSFont Font
        {
            get => Dictionary[NSStringAttributeKey.Font] as NSFont;
            set => Dictionary[NSStringAttributeKey.Font] = value;
        }

        public NSColor UnderlineColor
        {
            get => Dictionary[NSStringAttributeKey.UnderlineColor] as NSColor;
            set => Dictionary[NSStringAttributeKey.UnderlineColor] = value;
        }

        public nint UnderlineStyle
        {
            get => (nint)Convert.ToInt64(Dictionary[NSStringAttributeKey.UnderlineStyle]?.ToString() ?? "0");
            set => Dictionary[NSStringAttributeKey.UnderlineStyle] = new NSNumber((long)value);
        }
    }

    public class NSParagraphStyle : NSObject
    {
        public NFloat FirstLineHeadIndent { get; set; }

        public NFloat HeadIndent { get; set; }

        public NFloat ParagraphSpacing { get; set; }

        public NSTextTab[] TabStops { get; set; } = new NSTextTab[0];
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public enum NSTextTabType : ulong
    {
        Left = 0
    }

    public class NSTextTab : NSObject
    {
        /// <summary>
        /// Both arguments are dropped, unlike AppKit, which keeps the tab's type and location.
        /// </summary>
        public NSTextTab(NSTextTabType type, NFloat location)
        {
        }
    }
}
