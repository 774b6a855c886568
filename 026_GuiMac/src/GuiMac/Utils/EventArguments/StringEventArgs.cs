/*
 * Event data holding two strings, exposed as First and Second, both fixed once the arguments are
 * constructed.
 */
using System;

namespace GuiMac.Utils.EventArguments
{
    public class StringEventArgs : EventArgs
    {
        public string First { get; }
        public string Second { get; }
        public StringEventArgs(string first, string second)
        {
            First = first;
            Second = second;
        }
    }
}
