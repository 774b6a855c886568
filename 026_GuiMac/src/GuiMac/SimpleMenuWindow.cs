/*
 * Window controller registered with the Objective-C runtime for creation from native code by
 * handle; it adds no behavior of its own.
 */
using System;

using AppKit;
using Foundation;

namespace GuiMac
{
    [Register("SimpleMenuWindow")]
    public class SimpleMenuWindow : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public SimpleMenuWindow(IntPtr handle) : base(handle)
        {
        }

        void ReleaseDesignerOutlets()
        {

        }

        #endregion
    }
}
