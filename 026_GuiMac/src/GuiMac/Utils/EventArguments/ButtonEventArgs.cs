/*
 * Carries a single BName value as event data, set once when the arguments are constructed.
 */
using System;
using Shared;

namespace GuiMac.Utils.EventArguments
{
    public class ButtonEventArgs : EventArgs
    {
        public BName ButtonId { get; }
        public ButtonEventArgs(BName buttonId)
        {
            ButtonId = buttonId;
        }
    }
}
