/*
 * Window type registered with the Objective-C runtime so an instance can be created from native
 * code by handle; it adds no behavior.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GuiMac
{
    [Register("AccessibilityWindow")]
    public class AccessibilityWindow : NSWindow
    {

        // Called when created from unmanaged code
        public AccessibilityWindow(NativeHandle handle) : base(handle)
        {
        }
        void ReleaseDesignerOutlets()
        {
        }
        
    }
}
