using Foundation;

namespace GuiMac.SettingsMenu
{
    [Register ("SettingsMenuWindowController")]
    partial class SettingsMenuWindowController
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
