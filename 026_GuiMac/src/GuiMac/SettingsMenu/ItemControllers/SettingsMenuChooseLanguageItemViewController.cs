/*
 * Shows one selectable language row with a flag image, a translated language name and a radio
 * button. The owner sets the language code with SetLanguage before the view appears.
 * ViewWillAppear loads the image named after that code, turns the radio on when the code equals
 * the parent's CurrentLanguage, and fills the label from the parent's language converter. Clicking
 * anywhere on the row raises StateRadioButtonUpdated with the language code. Read-aloud events are
 * passed up two parent levels.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac.SettingsMenu.ItemControllers
{
    [Register("SettingsMenuChooseLanguageItemViewController")]
    public class SettingsMenuChooseLanguageItemViewController : ChildViewController<SettingsMenuGeneralViewController>
    {
        #region Constructors

        public SettingsMenuChooseLanguageItemViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Variables

        public string Language { get; private set; }

        #endregion

        #region Events

        public event EventHandler<string> StateRadioButtonUpdated;

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            LanguageLabel.ReadTextEvent += ReadTextEventHandler;

            // The click recognizer covers the whole row, so the flag and the label respond like
            // the radio button.
            View.AddGestureRecognizer(new NSClickGestureRecognizer(OnViewClicked));
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Images are looked up by the language code itself. A code with no matching image
            // asset falls back to a generic logo image.
            FlagImageView.Image = NSImage.ImageNamed(Language) ?? NSImage.ImageNamed("logo_intowords_blue");

            // This can only switch the radio on; ViewWillAppear never turns it off.
            if (Language.Equals(Parent.CurrentLanguage))
            {
                SetRadioButtonState(true);
            }

            ReTranslateGui();
        }

        #endregion

        private void ReTranslateGui()
        {
            LanguageLabel.StringValue = Parent.LanguageConvert.ToDisplayNameFromISO(Language);
        }

        public void SetLanguage(string language)
        {
            Language = language;
        }

        public void SetRadioButtonState(bool state)
        {
            StateRadioButton.State = state ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        private void ReadTextEventHandler(object sender, string e)
        {
            // Forwards to the grandparent; if either parent link is null, nothing is forwarded.
            Parent?.Parent?.ReadTextEventHandler(this, e);
        }

        private void OnViewClicked()
        {
            StateRadioButtonUpdated(this, Language);
        }

        #region Outlets

        [Outlet]
        NSImageView FlagImageView { get; set; }

        [Outlet]
        TrackableTextField LanguageLabel { get; set; }

        [Outlet]
        NSButton StateRadioButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (FlagImageView != null)
            {
                FlagImageView.Dispose();
                FlagImageView = null;
            }

            if (LanguageLabel != null)
            {
                LanguageLabel.Dispose();
                LanguageLabel = null;
            }

            if (StateRadioButton != null)
            {
                StateRadioButton.Dispose();
                StateRadioButton = null;
            }
        }

        #endregion
    }
}
