/*
 * Base for look-up buttons: it remembers an image name and shows or clears that image on demand,
 * while subclasses narrow the button type.
 */
using AppKit;

namespace GuiMac
{
    public class ButtonLookUpDictionary : MouseTrackableButton
    {
        readonly string _imageName;
        protected ButtonLookUpDictionary(string imageName)
        {
            _imageName = imageName;
            IntoWordsButtonType = ButtonType.LookUp;
        }

        public void ToggleImage(bool on)
        {
            Image = on ? NSImage.ImageNamed(_imageName) : null;
        }
    }
}
