/*
 * View that exposes a swap-languages button and the source and target language pop-up buttons.
 */
using AppKit;

namespace GuiMac.GUI_Classes;

public class TranslationConfigViewContainer : NSView
{
    public TrackableButton SwapLanguagesButton { get; set; }
    public NSPopUpButton SourceLanguageButton { get; set; }
    public NSPopUpButton TargetLanguageButton { get; set; }
}
