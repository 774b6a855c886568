/*
 * Slider cell that paints its track as a pill in UnfilledColor, then overlays the part from the
 * left end up to the current value in FilledColor.
 */
using System.Runtime.Versioning;
using AppKit;
using CoreGraphics;

namespace GuiMac.GUI_Classes;

[SupportedOSPlatform(platformName: "macos10.15")]
public class TwoToneSliderCell : NSSliderCell
{
    public NSColor FilledColor { get; set; } = NSColor.SystemBlue;
    public NSColor UnfilledColor { get; set; } = NSColor.LightGray;

    public override void DrawBar(CGRect aRect, bool flipped)
    {
        // Fraction of the range covered: with min 0, max 100, value 25 and a 200-point bar,
        // filledWidth is 50.
        var positionPercentage = (DoubleValue - MinValue) / (MaxValue - MinValue);
        var filledWidth = aRect.Width * positionPercentage;

        var barHeight = aRect.Height ;
        // A half-height radius fully rounds both ends; the filled overlay is skipped at the
        // minimum, where its width would be zero.
        var barRadius = barHeight / 2;

        var backgroundPath = NSBezierPath.FromRoundedRect(new CGRect(aRect.X, aRect.Y, aRect.Width, aRect.Height), barRadius, barRadius);
        UnfilledColor.SetFill();
        backgroundPath.Fill();

        if (filledWidth > 0)
        {
            // Draw filled part
            var filledPath = NSBezierPath.FromRoundedRect(new CGRect(aRect.X, aRect.Y, filledWidth, aRect.Height), barRadius, barRadius);
            FilledColor.SetFill();
            filledPath.Fill();
        }
    }
}
