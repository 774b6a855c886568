/*
 * What moved the caret: the program, the keyboard or the mouse.
 */
namespace Shared
{
    public enum CaretChangeSource
    {
        Program,
        Keyboard,
        Mouse
    }
}
