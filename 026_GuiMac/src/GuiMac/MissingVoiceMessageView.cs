/*
 * Class registered under its own name, with no behavior of its own.
 */
using Foundation;

namespace GuiMac
{
    [Register("MissingVoiceMessageView")]
    class MissingVoiceMessageView
    {
        void ReleaseDesignerOutlets()
        {

        }
    }
}
