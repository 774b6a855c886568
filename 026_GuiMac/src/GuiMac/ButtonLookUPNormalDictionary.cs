/*
 * Look-up button whose constructor tags it with the NormalWordLookUp button type.
 */
namespace GuiMac
{
    public class ButtonLookUpNormalDictionary : ButtonLookUpDictionary
    {
        public ButtonLookUpNormalDictionary(string imageName) : base(imageName)
        {
            IntoWordsButtonType = ButtonType.NormalWordLookUp;
        }
    }
}
