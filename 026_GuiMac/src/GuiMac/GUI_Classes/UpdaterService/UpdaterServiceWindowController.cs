/*
 * Window controller for the update window, loaded from the storyboard. CreateUpdaterWindow reads
 * its content controller; it adds no behaviour of its own.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace GuiMac.GUI_Classes.UpdaterService
{
    [Register("UpdaterServiceWindowController")]
    public class UpdaterServiceWindowController : NSWindowController
    {
        public UpdaterServiceWindowController(NativeHandle handle) : base(handle)
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
