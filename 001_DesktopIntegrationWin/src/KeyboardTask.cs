/*
 * Plain holder pairing a Windows keyboard with one key event, exposed as public fields the
 * constructor sets.
 */
using System.Runtime.CompilerServices;
using Shared;

namespace DesktopIntegrationWin
{
    internal class KeyboardTask
    {
        public KeyboardWin KeyboardWin;
        public KeyEvent KeyEvent;

        public KeyboardTask(KeyboardWin keyboard, KeyEvent keyEvent)
        {
            KeyboardWin = keyboard;
            KeyEvent = keyEvent;
        }
    }
}
