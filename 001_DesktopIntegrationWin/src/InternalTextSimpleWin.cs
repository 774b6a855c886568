/*
 * Fallback text interface on InternalTextSimple that refuses every window in AcceptFocus and
 * KeepFocus, so it never claims or holds focus.
 */
using System;
using Shared;
using Point = Shared.Point;
using System.Runtime.CompilerServices;

namespace DesktopIntegrationWin
{
    class InternalTextSimpleWin : InternalTextSimple, IInternalTextWin
    {
        public bool AcceptFocus(IntPtr hwnd, string windowClass, string appName)
        {
            return false;
        }
        public bool KeepFocus(IntPtr hwnd, string windowClass, string appName)
        {
            return false;
        }

    }
}
