/*
 * Lists button kinds; Unknown comes first, so it is the default value.
 */
namespace GuiMac
{
    public enum ButtonType
    {
        Unknown,
        Trackable,
        Term,
        NormalWord,
        LookUp,
        NormalWordLookUp,
        TermLookUp,
        LookUpTerm,
        ShortCut,
        Translate
    }
}
