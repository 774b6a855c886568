/*
 * Lists four subview positions: header, footer, leading and trailing.
 */
namespace GuiMac.GUI_Classes.WordPrediction
{
    public enum WordPredictionSubviewType
    {
        Header,
        Footer,
        Leading,
        Trailing
    }
}
