/*
 * Read-only text field that reports mouse-down and key-up events to subscribers through
 * FieldClicked and KeyClicked, after the base class has handled them.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GuiMac
{
    [Register("KeyTrackingTextField")]
    public class KeyTrackingTextField : NSTextField
    {
        public event EventHandler<NSEvent> FieldClicked;

        public event EventHandler<NSEvent> KeyClicked;

        public KeyTrackingTextField(NativeHandle handle) : base(handle)
        {
            // Not editable and without a focus ring, so it only displays text while still
            // receiving clicks and keys.
            Editable = false;
            FocusRingType = NSFocusRingType.None;
        }

        public override void MouseDown(NSEvent e)
        {
            base.MouseDown(e);
            FieldClicked(this, e);
        }

        public override void KeyUp(NSEvent e)
        {
            base.KeyUp(e);
            KeyClicked(this, e);
        }

        void ReleaseDesignerOutlets()
        {

        }
    }
}
