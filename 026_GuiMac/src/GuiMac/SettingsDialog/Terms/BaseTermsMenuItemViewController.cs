/*
 * Abstract base for terms menu item controllers; adds nothing to NSViewController beyond the
 * handle constructor.
 */
using AppKit;
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.Terms
{
    public abstract class BaseTermsMenuItemViewController : NSViewController
    {
        public BaseTermsMenuItemViewController(NativeHandle handle) : base(handle)
        {
        }
    }
}
