/*
 * Windows adapter over the shared GenerelIntegration that accepts and keeps focus for every
 * window, with a SetFocus that does nothing.
 */
using System;
using DesktopIntegration;
using Shared;
using Point = Shared.Point;
using System.Runtime.CompilerServices;

namespace DesktopIntegrationWin
{
    public class GenerelIntegrationWin : GenerelIntegration, IInternalTextWin
    {
        private readonly ILog _log;

        public GenerelIntegrationWin(ILog log, IKeyboard systemKeyboard, IMouseLogger systemMouseLogger) : base(log, systemKeyboard, systemMouseLogger)
        {
            _log = log;
        }

        public bool AcceptFocus(IntPtr hwnd, string windowClass, string appName)
        {
            return true;
        }

        public bool KeepFocus(IntPtr hwnd, string windowClass, string appName)
        {
            return true;
        }

        /// <summary>
        /// A no-op: focus stays wherever it currently is.
        /// </summary>
        public override void SetFocus()
        {
        }

    }
}
