/*
 * Trackable button carrying a button-type tag, Trackable by default, settable only inside the
 * assembly.
 */
namespace GuiMac
{
    public class MouseTrackableButton : TrackableButton
    {
        public ButtonType IntoWordsButtonType { get; internal set; } = ButtonType.Trackable;
    }
}
