/*
 * Turns the text field delegate's Changed callback into a managed TextChanged event, so code can
 * react to edits without subclassing.
 */
using AppKit;

using Foundation;

using GuiMac.GUI_Classes.Controls;

using ObjCRuntime;

using System;
using UXMac.Security;
using WordPredictionCore;

namespace GuiMac.GUI_Classes.WordPrediction
{
    internal class TextFieldDelegate : NSTextFieldDelegate
    {
        public event EventHandler TextChanged;

        public override void Changed(NSNotification notification)
        {
            // The sender passed on is the notification's object, not this delegate.
            TextChanged?.Invoke(notification.Object, EventArgs.Empty);
        }
    }
}
