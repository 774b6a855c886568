/*
 * Option container that holds a trackable button alongside its inherited image and label.
 */
using AppKit;

namespace GuiMac.GUI_Classes.Containers
{
    public class ButtonViewContainer  : OptionViewContainer
    {
        public TrackableButton Button { get; set; }
    }
}
