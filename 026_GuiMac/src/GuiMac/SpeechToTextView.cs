using AppKit;
using ObjCRuntime;

namespace GuiMac
{
    [Foundation.Register("SpeechToTextView")]
    public class SpeechToTextView : ClickThroughOverlayView
    {
        public SpeechToTextView(NativeHandle handle) : base(handle)
        {
            // Note: this .ctor should not contain any initialization logic.
        }

        void ReleaseDesignerOutlets()
        {
        }

    }
}
