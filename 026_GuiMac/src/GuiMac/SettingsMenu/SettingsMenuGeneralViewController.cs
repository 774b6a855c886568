/*
 * Settings menu page that lists the GUI languages from the parent's ResourceManager as radio items
 * and changes the UI culture when one is chosen. ViewDidLoad reads the current language and builds
 * one item controller per supported language from the storyboard, adding each item's view to
 * LanguagesView. Choosing a language updates ResourceManager and the thread's UI culture, sets
 * every item's radio state and relabels the header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using AppKit;
using Foundation;
using GuiMac.SettingsMenu.ItemControllers;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;

namespace GuiMac.SettingsMenu
{
    /// <summary>
    /// The settings menu page where the language of the program is chosen.
    /// </summary>
    [Register("SettingsMenuGeneralViewController")]
    public class SettingsMenuGeneralViewController : ChildViewController<SettingsMenuViewController>
    {
        /// <summary>
        /// Kept so LanguageChosen can set the radio state of every item.
        /// </summary>
        private readonly List<SettingsMenuChooseLanguageItemViewController> _languageItemControllers = new List<SettingsMenuChooseLanguageItemViewController>();

        #region Constructors

        public SettingsMenuGeneralViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Variables

        public string CurrentLanguage { get; private set; }

        public LanguageConvert LanguageConvert { get; private set; }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            LanguageConvert = Utility.GetLanguageConvert();
            // Only the part before the first '-' or '_' is kept, so en-US or en_US both give en.
            CurrentLanguage = Parent.ResourceManager.GetCurrentUiCulture().Split('-', '_')[0];

            HeaderLabel.ReadTextEvent += ReadTextEventHandler;

            foreach (var language in Parent.ResourceManager.GetSupportGuiLanguage())
            {
                // Each item gets this page as Parent and reports a choice through
                // StateRadioButtonUpdated.
                var itemController = Parent.SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuChooseLanguageItemViewControllerId") as SettingsMenuChooseLanguageItemViewController;
                itemController.Parent = this;
                itemController.SetLanguage(language);
                itemController.StateRadioButtonUpdated += LanguageChosen;
                _languageItemControllers.Add(itemController);
                LanguagesView.AddSubview(itemController.View);
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            ReTranslateGui();
        }

        #endregion

        private void ReTranslateGui()
        {
            HeaderLabel.StringValue = Resources.menu_general;
        }

        /// <summary>
        /// The current thread's CurrentUICulture is set before ReTranslateGui runs, so the
        /// Resources strings it reads come back in the chosen language.
        /// </summary>
        private void LanguageChosen(object sender, string language)
        {
            CurrentLanguage = language;
            Parent.ResourceManager.SetCurrentUiCulture(language);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);

            foreach (var itemController in _languageItemControllers)
            {
                // An item is turned on only if its Language equals the chosen string exactly,
                // using an ordinal, case-sensitive comparison; all other items are turned off.
                itemController.SetRadioButtonState(itemController.Language.Equals(language));
            }

            ReTranslateGui();
        }

        private void ReadTextEventHandler(object sender, string e)
        {
            // Passes this page as the sender, not the label.
            Parent?.ReadTextEventHandler(this, e);
        }

        #region Outlets

        [Outlet]
        TrackableTextField HeaderLabel { get; set; }

        [Outlet]
        NSView LanguagesView { get; set; }

        #endregion
    }
}
