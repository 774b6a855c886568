/*
 * Container view that pairs a trackable button with a switch and adds both as subviews without
 * setting frames or constraints.
 */
using AppKit;

namespace GuiMac.Utils;

public class ButtonSwitchView : NSView
{
    public TrackableButton Button { get; private set; }
    
    public NSSwitch Switch { get; private set; }

    public ButtonSwitchView(TrackableButton button, NSSwitch buttonSwitch)
    {
	    Button = button;
	    Switch = buttonSwitch;
		AddSubview(button);
		AddSubview(buttonSwitch);
    }
}
