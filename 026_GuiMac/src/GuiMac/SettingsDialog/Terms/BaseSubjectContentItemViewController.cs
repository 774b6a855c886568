/*
 * Abstract base for item controllers under a subject content controller; each subclass implements
 * Show.
 */
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.Terms
{
    public abstract class BaseSubjectContentItemViewController : ChildViewController<TermsMenuSubjectContentViewController>
    {
        public BaseSubjectContentItemViewController(NativeHandle handle) : base(handle)
        {
        }

        public abstract void Show();
    }
}
