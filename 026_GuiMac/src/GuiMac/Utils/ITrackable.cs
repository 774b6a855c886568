/*
 * Implemented by elements that expose a ReadText action with no arguments.
 */
namespace GuiMac.Utils
{
    public interface ITrackable
    {
        void ReadText();
    }
}
