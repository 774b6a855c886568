/*
 * Supplies the macOS toolbar items for the shared toolbar manager: each known button id is paired
 * with a localized label, an image name and, for some ids, a button type.
 */
using Shared;
using System.Collections.Generic;

namespace GuiMac
{
    public class ToolbarItemsManagerMac : ToolbarItemsManager
    {
        public ToolbarItemsManagerMac(ToolbarItemsConfig toolbarItemsConfig) : base(toolbarItemsConfig)
        {
        }

        protected override ToolbarItem CreateToolbarItem(ToolbarItemModel model)
        {
            // Speak is the only entry given two labels and two image names, play and pause. CdOrd
            // and Profile use the Menu type and ReadHighlighted uses the Label type, while the
            // rest use the constructor without a type. Ids not listed produce null rather than an
            // exception.
            return model.Id switch
            {
                BName.CdOrd => new ToolbarItem(model, Resources.CdOrdLabel, "home", ToolbarButtonType.Menu),

                BName.Profile => new ToolbarItem(model, Resources.ProfileLabel, "da-DK", ToolbarButtonType.Menu),

                BName.Speak => new ToolbarItem(
                    model,
                    Resources.translatePlay,
                    Resources.translatePause,
                    "play",
                    "pause"
                ),

                BName.ReadHighlighted => new ToolbarItem(model, Resources.translateRead, "tts_settings", ToolbarButtonType.Label),

                BName.Suggestion => new ToolbarItem(
                    model,
                    Resources.translateSuggestions,
                    "suggestion"
                ),

                BName.Grammar => new ToolbarItem(model, Resources.Grammar, "grammar"),

                BName.Dictionary => new ToolbarItem(model, Resources.DictionaryLabel, "dictionary"),

                BName.Pdf => new ToolbarItem(model, Resources.PDFLabel, "pdf"),

                BName.SpeechToText => new ToolbarItem(model, Resources.SpeechToText, "microphone"),

                BName.SaveFile => new ToolbarItem(model, Resources.SaveAsFileLabel, "save_sound"),

                BName.Ocr => new ToolbarItem(model, Resources.OCRLabel, "ocr"),

                BName.ScreenReader => new ToolbarItem(
                    model,
                    Resources.ImageReaderLabel,
                    "ocr_frame"
                ),

                BName.Settings => new ToolbarItem(
                    model,
                    Resources.SettingsLabel,
                    "settings_toolbar"
                ),

                BName.Collapse => new ToolbarItem(model, Resources.Collapse, "collapse"),

                // default
                _ => null
            };
        }
    }
}
