/*
 * Rounded, bordered box that briefly flashes white as feedback. The static Blink handler, attached
 * to a control inside the box, finds the enclosing BlinkBox and swaps its fill color for 200 ms
 * before restoring it.
 */
using System;
using AppKit;
using CoreFoundation;
using Foundation;
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac
{
    [Register("BlinkBox")]
    public class BlinkBox : NSBox
    {
        NSColor _originalColor;
        NSColor _defaultColor = Utility.ColorFromHex("#EFEFEF");
        NSColor _blinkColor = NSColor.White;
        // Called when created from unmanaged code
        public BlinkBox(NativeHandle handle) : base(handle)
        {
            Initialize();
        }

        void Initialize()
        {
            BoxType = NSBoxType.NSBoxCustom;

            BorderColor = NSColor.Gray;
            FillColor = _defaultColor;
            BorderWidth = 1;
            CornerRadius = 10;
            TitlePosition = NSTitlePosition.NSNoTitle;

            // Remembered so Blink can restore the default fill after the flash.
            _originalColor = FillColor;
        }

        void Blink()
        {
            if (_originalColor == null)
            {
                _originalColor = FillColor;
            }

            FillColor = _blinkColor;
            NeedsDisplay = true;

            // The delay is 200,000,000 nanoseconds, i.e. 200 ms, and the restore runs on the main
            // queue, where AppKit drawing belongs.
            DispatchQueue.MainQueue.DispatchAfter(
                new DispatchTime(DispatchTime.Now, 200000000),
                () =>
                {
                    FillColor = _originalColor;
                    NeedsDisplay = true;
                }
            );
        }

        public static void Blink(object sender, EventArgs e)
        {
            // The grandparent is tried first, then the direct parent; a sender in neither position
            // leaves every box unchanged.
            if (sender is NSView view && view.Superview?.Superview is BlinkBox box)
            {
                box.Blink();
            }
            else if (sender is NSView view2 && view2.Superview is BlinkBox box2)
            {
                box2.Blink();
            }
        }

        void ReleaseDesignerOutlets()
        {

        }
    }
}
