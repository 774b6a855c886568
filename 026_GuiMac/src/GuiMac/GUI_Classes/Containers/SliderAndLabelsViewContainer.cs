/*
 * View that groups a slider with three trackable labels, one each for the left, center and right.
 */
using AppKit;

namespace GuiMac.GUI_Classes.Containers
{
    public class SliderAndLabelsViewContainer: NSView
    {
        public NSSlider Slider { get; set; }
        public TrackableLabel CenterLabel { get; set; }
        public TrackableLabel LeftLabel { get; set; }
        public TrackableLabel RightLabel { get; set; }
    }
}
