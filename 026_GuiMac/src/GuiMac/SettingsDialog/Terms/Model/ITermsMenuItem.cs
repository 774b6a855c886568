/*
 * Lets each terms menu item report the height its view needs.
 */
using System.Runtime.InteropServices;

namespace GuiMac.SettingsDialog.Terms.Model
{
    public interface ITermsMenuItem
    {
        NFloat GetViewHeight();
    }
}
