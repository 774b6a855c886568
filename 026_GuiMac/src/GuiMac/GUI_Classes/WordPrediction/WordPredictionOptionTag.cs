/*
 * Names word prediction controls by int value, numbered 0 to 19 in declaration order. Inserting or
 * reordering members therefore changes the numbers of all later members.
 */
namespace GuiMac.GUI_Classes.WordPrediction
{
    internal enum WordPredictionOptionTag : int
    {
        PaginationPreviousButton,
        PaginationNextButton,
        DragBar,
        DragIcon,
        LeftResize,
        RightResize,
        OptionsButton,
        TermsButton,
        CompactModeSwitch,
        ReadSuggestionsSwitch,
        TermsSwitch,
        EditTermsButton,
        TranslationSwitch,
        ResetFontSizeButton,
        FontSizeSlider,
        ResetWordsTermsRatioButton,
        WordsTermsRatioSlider,
        SwapTranslationButton,
        TranslationSourceButton,
        TranslationTargetButton
    }
}
