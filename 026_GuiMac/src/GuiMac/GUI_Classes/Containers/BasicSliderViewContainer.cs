/*
 * A plain view that exposes one slider through a settable property.
 */
using AppKit;

namespace GuiMac.GUI_Classes.Containers
{
    public class BasicSliderViewContainer : NSView
    {
        public NSSlider Slider { get; set; }
    }
}
