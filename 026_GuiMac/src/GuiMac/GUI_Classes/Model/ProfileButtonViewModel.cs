/*
 * Holds a button that is set once at construction and is read-only from outside.
 */
namespace GuiMac.GUI_Classes.Model
{
    public class ProfileButtonViewModel
    {
        public Button Button { get; private set; }

        public ProfileButtonViewModel(Button button)
        {
            Button = button;
        }
    }
}
