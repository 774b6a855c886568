/*
 * Look-up button whose constructor tags it with the TermLookUp button type.
 */
namespace GuiMac
{
    public class ButtonLookUpTermDictionary : ButtonLookUpDictionary
    {
        public ButtonLookUpTermDictionary(string imageName) : base(imageName)
        {
            IntoWordsButtonType = ButtonType.TermLookUp;
        }
    }
}
