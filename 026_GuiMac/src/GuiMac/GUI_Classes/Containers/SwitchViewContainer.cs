/*
 * Option container that holds a switch alongside its inherited image and label.
 */
using AppKit;

namespace GuiMac.GUI_Classes.Containers
{
    public class SwitchViewContainer  : OptionViewContainer
    {
        public NSSwitch Switch { get; set; }
    }
}
