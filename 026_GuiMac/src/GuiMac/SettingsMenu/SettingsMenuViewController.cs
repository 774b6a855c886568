/*
 * Runs the settings window's content view: a sidebar of seven page buttons and a container that
 * shows one page controller at a time. ViewDidLoad builds each page controller from its storyboard
 * and sets its Parent to this controller. It also maps every page to its sidebar box and hooks up
 * the label and button events. ViewWillAppear styles the sidebar, restores the last shown page,
 * translates the texts and positions the window, so it depends on the dictionaries that
 * ViewDidLoad fills. Events raised by the pages flow out through the Trigger methods, and outside
 * state flows back into the pages through the ProfileChanged, HotkeysStateChanged and
 * ReadSuggestionsChanged handlers.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ObjCRuntime;
using GuiMac.Utils;
using GuiMac.GUI_Classes;
using License;
using Shared;
using Shared.Interfaces;
using Util;

namespace GuiMac.SettingsMenu
{
    public partial class SettingsMenuViewController : ChildViewController<ViewController>, ISettingsMenuGui
    {
        /// <summary>
        /// Log, ResourceManager, KeyboardLayoutManager and Profile are all read from the app
        /// delegate in the constructor and cannot be replaced from outside.
        /// </summary>
        public ILog Log { get; private set; }
        public IResourceManager ResourceManager { get; private set; }

        /// <summary>
        /// UserSettings and ToolbarItemsManager have public setters and are never assigned in this
        /// class, so they stay null until a caller sets them.
        /// </summary>
        public IUserSettings UserSettings { get; set; }
        public ToolbarItemsManager ToolbarItemsManager { get; set; }
        public IProfile Profile { get; private set; }
        /// <summary>
        /// Replaced only by ProfileChanged and null until that handler first runs.
        /// </summary>
        public ProfileInformation ProfileInformation { get; private set; }
        /// <summary>
        /// Grammar and the two language support flags are assigned together, only by SetValues.
        /// </summary>
        public IGrammar Grammar { get; private set; }
        public bool IsDictionaryLanguageSupported { get; private set; }
        public bool IsWordPredictionLanguageSupported { get; private set; }
        public IKeyboardLayoutManager KeyboardLayoutManager { get; private set; }
        /// <summary>
        /// Assigned in ViewDidLoad and null before the view has loaded.
        /// </summary>
        public NSStoryboard SettingsStoryboard { get; private set; }
        
        /// <summary>
        /// Raised by ReadTextEventHandler whenever any sidebar label asks for its text to be read,
        /// with this controller as the sender.
        /// </summary>
        public event EventHandler<string> ReadTextEvent;
        /// <summary>
        /// These six events are re-raised by the matching internal Trigger methods, with this
        /// controller as the sender.
        /// </summary>
        public event EventHandler<HotkeysState> HotkeysStateUpdated;
        public event EventHandler<bool> ReadToolTipsUpdated;
        public event EventHandler<bool> ReadSuggestionsUpdated;
        public event EventHandler<bool> SttPunctuationStateUpdated;
        public event EventHandler<bool> ImageSearchStateUpdated;
        public event EventHandler<ToolbarOrientation> ToolbarOrientationStateUpdated;
        
        private SettingsMenuGeneralViewController _generalViewController;
        private SettingsMenuOptionsViewController _optionsViewController;
        private SettingsMenuAccountViewController _accountViewController;
        private SettingsMenuShortcutsViewController _shortcutsViewController;
        private ToolbarEditorViewController _toolbarEditorViewController;
        private VoiceDownloadViewController _voiceDownloadViewController;
        private SettingsMenuAboutViewController _aboutViewController;
        /// <summary>
        /// Static, so the page the user last chose is shown again when a later instance of this
        /// controller appears. It starts as General.
        /// </summary>
        private static SettingsMenuPages _lastShownMenuPage = SettingsMenuPages.General;

        /// <summary>
        /// Both dictionaries use the same page keys. SetActiveMenuPage walks the boxes and indexes
        /// _viewControllers with each key, so every page must be present in both.
        /// </summary>
        private Dictionary<SettingsMenuPages, NSBox> _sideBarButtonBoxes;
        private Dictionary<SettingsMenuPages, ChildViewController<SettingsMenuViewController>> _viewControllers;

        /// <summary>
        /// Native handle constructor used when the controller is created from a storyboard; it only
        /// pulls shared services from the app delegate.
        /// </summary>
        public SettingsMenuViewController (NativeHandle handle) : base (handle)
        {
            ResourceManager = AppDelegate.GetAppDelegate().ResourceManager;
            Log = AppDelegate.Log;
            KeyboardLayoutManager = AppDelegate.KeyboardLayoutManager;
            Profile = AppDelegate.GetAppDelegate().ProfileHandler;
        }
        
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The page controllers come from the "SettingsMenu" storyboard, except the voice
            // download page, which lives in its own "VoiceDownload" storyboard.
            SettingsStoryboard = NSStoryboard.FromName("SettingsMenu", null);
            var voiceDownloadStoryboard = NSStoryboard.FromName("VoiceDownload", null);
            
            // Each "as" cast yields null if the storyboard returns a controller of another type.
            _generalViewController = SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuGeneralViewControllerId") as SettingsMenuGeneralViewController;
            _optionsViewController = SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuOptionsViewControllerId") as SettingsMenuOptionsViewController;
            _accountViewController = SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuAccountViewControllerId") as SettingsMenuAccountViewController;
            _shortcutsViewController = SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuShortcutsViewControllerId") as SettingsMenuShortcutsViewController;
            _toolbarEditorViewController = SettingsStoryboard.InstantiateControllerWithIdentifier("ToolbarEditorViewControllerId") as ToolbarEditorViewController;
            _voiceDownloadViewController = voiceDownloadStoryboard.InstantiateControllerWithIdentifier("VoiceDownloadViewControllerId") as VoiceDownloadViewController;
            _aboutViewController = SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuAboutViewControllerId") as SettingsMenuAboutViewController;

            //Build dictionary of settings menu pages and their corresponding view controllers
            _viewControllers = new Dictionary<SettingsMenuPages, ChildViewController<SettingsMenuViewController>>().Apply(it =>
            {
                it.Add(SettingsMenuPages.General, _generalViewController);
                it.Add(SettingsMenuPages.Options, _optionsViewController);
                it.Add(SettingsMenuPages.Account, _accountViewController);
                it.Add(SettingsMenuPages.Shortcuts, _shortcutsViewController);
                it.Add(SettingsMenuPages.Toolbar, _toolbarEditorViewController);
                it.Add(SettingsMenuPages.DownloadVoices, _voiceDownloadViewController);
                it.Add(SettingsMenuPages.About, _aboutViewController);

                // Giving each page this controller as Parent lets it reach the shared properties
                // and the internal Trigger methods.
                foreach (var part in it.Values)
                {
                    part.Parent = this;
                }
            });
            
            //Build dictionary of settings menu pages and their corresponding side-bar buttons
            _sideBarButtonBoxes = new Dictionary<SettingsMenuPages, NSBox>().Apply(it =>
            {
                // The boxes are designer outlets, which are only connected once the view has
                // loaded, so this map cannot be built in the constructor.
                it.Add(SettingsMenuPages.General, GeneralBox);
                it.Add(SettingsMenuPages.Options, OptionsBox);
                it.Add(SettingsMenuPages.Account, AccountBox);
                it.Add(SettingsMenuPages.Shortcuts, ShortcutsBox);
                it.Add(SettingsMenuPages.Toolbar, ToolbarBox);
                it.Add(SettingsMenuPages.DownloadVoices, DownloadVoicesBox);
                it.Add(SettingsMenuPages.About, AboutBox);
            });

            //Add event listeners for sidebar text fields
            TitleLabel.ReadTextEvent += ReadTextEventHandler;
            // Every label, the title label included, sends its read text request to the same
            // handler, which re-raises it once through ReadTextEvent.
            GeneralLabel.ReadTextEvent += ReadTextEventHandler;
            OptionsLabel.ReadTextEvent += ReadTextEventHandler;
            AccountLabel.ReadTextEvent += ReadTextEventHandler;
            ShortcutsLabel.ReadTextEvent += ReadTextEventHandler;
            ToolbarLabel.ReadTextEvent += ReadTextEventHandler;
            DownloadVoicesLabel.ReadTextEvent += ReadTextEventHandler;
            AboutLabel.ReadTextEvent += ReadTextEventHandler;
            
            //Assign events to the sidebar buttons
            GeneralButton.Activated += GeneralButton_Activated;
            // Each sidebar button is tied to a handler that shows one fixed page.
            OptionsButton.Activated += OptionsButton_Activated;
            AccountButton.Activated += AccountButton_Activated;
            ShortcutsButton.Activated += ShortcutsButton_Activated;
            ToolbarButton.Activated += ToolbarButton_Activated;
            DownloadVoicesButton.Activated += DownloadVoicesButton_Activated;
            AboutButton.Activated += AboutButton_Activated;
        }

        public override void ViewWillAppear()
        {
            // Styling is repeated on every appearance before the active page is marked, so that
            // AddActivePageIndication can override the white label colour of the active entry.
            TitleLabel.TextColor = NSColor.White;
            TitleLabel.Font = NSFont.SystemFontOfSize(16);
            
            SetupButtonBox(GeneralBox, GeneralLabel);
            SetupButtonBox(OptionsBox, OptionsLabel);
            SetupButtonBox(AccountBox, AccountLabel);
            SetupButtonBox(ShortcutsBox, ShortcutsLabel);
            SetupButtonBox(ToolbarBox, ToolbarLabel);
            SetupButtonBox(DownloadVoicesBox, DownloadVoicesLabel);
            SetupButtonBox(AboutBox, AboutLabel);
            
            // On first appearance this shows General; after that it shows whatever page was last
            // active, because the field is static.
            SetActiveMenuPage(_lastShownMenuPage);
            // Needs View.Window, which is available once the view is about to appear, because it
            // also sets the window title.
            ReTranslateGui();

            NSWindow window = View.Window;
            // Places this window below a point taken from the parent's LocationsWindow.Main.
            WindowToolkit.RelocateWindowBelowPoint(window, Parent.LocationsWindow.Main);
        }

        /// <summary>
        /// Fills the window title and the title label from the same resource. The sidebar captions
        /// are upper-cased here, so the resource strings themselves can keep normal casing.
        /// </summary>
        private void ReTranslateGui()
        {
            View.Window.Title = Resources.CdOrdLabel;
            
            TitleLabel.StringValue = Resources.CdOrdLabel;
            GeneralLabel.StringValue = Resources.menu_general.ToUpper();
            OptionsLabel.StringValue = Resources.menu_options.ToUpper();
            AccountLabel.StringValue = Resources.menu_account.ToUpper();
            ShortcutsLabel.StringValue = Resources.ShortCutsOnOff.ToUpper();
            ToolbarLabel.StringValue = Resources.translateToolbar.ToUpper();
            DownloadVoicesLabel.StringValue = Resources.LanguagePackageSettingsCaption.ToUpper();
            AboutLabel.StringValue = Resources.about.ToUpper();
        }

        /// <summary>
        /// The custom box type is what makes AppKit honour FillColor and CornerRadius, which the
        /// active page indication relies on.
        /// </summary>
        private void SetupButtonBox(NSBox box, NSTextField label)
        {
            box.BoxType = NSBoxType.NSBoxCustom;
            box.CornerRadius = 5;
            
            label.TextColor = NSColor.White;
            label.Font = NSFont.BoldSystemFontOfSize(12);

            // Captions wrap at 120 points, so a long translated caption spreads over several lines
            // instead of widening the sidebar.
            label.PreferredMaxLayoutWidth = 120;
            label.LineBreakMode = NSLineBreakMode.ByWordWrapping;
        }

        /// <summary>
        /// Marks a box as active with a white fill, blue label text (#106EBE) and the blue version
        /// of its icon.
        /// </summary>
        private void AddActivePageIndication(NSBox box)
        {
            var boxContents = GetBoxContents(box, true);
            
            box.FillColor = NSColor.White;
            boxContents.Label.TextColor = Utility.ColorFromHex("#106EBE");
            boxContents.ImageView.Image = boxContents.Image;
        }

        /// <summary>
        /// Returns a box to its inactive look: clear fill, white text and the white icon.
        /// </summary>
        private void RemoveActivePageIndication(NSBox box)
        {
            var boxContents = GetBoxContents(box, false);
            
            box.FillColor = NSColor.Clear;
            boxContents.Label.TextColor = NSColor.White;
            boxContents.ImageView.Image = boxContents.Image;
        }

        /// <summary>
        /// Maps a sidebar box to its label, its image view and the icon to show, where
        /// indicatedImage picks the blue (active) or white (inactive) image. Any box other than the
        /// seven sidebar boxes throws ArgumentOutOfRangeException.
        /// </summary>
        private SideBarBox GetBoxContents(NSBox box, bool indicatedImage)
        {
            if (box == GeneralBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("settings_menu_icon_general_blue") : NSImage.ImageNamed("settings_menu_icon_general_white");
                return new SideBarBox(GeneralLabel, GeneralImageView, image);
            }

            if (box == OptionsBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("settings_menu_icon_options_blue") : NSImage.ImageNamed("settings_menu_icon_options_white");
                return new SideBarBox(OptionsLabel, OptionsImageView, image);
            }

            if (box == AccountBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("settings_menu_icon_account_blue") : NSImage.ImageNamed("settings_menu_icon_account_white");
                return new SideBarBox(AccountLabel, AccountImageView, image);
            }

            if (box == ShortcutsBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("settings_menu_icon_shortcuts_blue") : NSImage.ImageNamed("settings_menu_icon_shortcuts_white");
                return new SideBarBox(ShortcutsLabel, ShortcutsImageView, image);
            }

            if (box == ToolbarBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("settings_menu_icon_edit_toolbar_blue") : NSImage.ImageNamed("settings_menu_icon_edit_toolbar_white");
                return new SideBarBox(ToolbarLabel, ToolbarImageView, image);
            }

            if (box == DownloadVoicesBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("settings_menu_icon_download_voices_blue") : NSImage.ImageNamed("settings_menu_icon_download_voices_white");
                return new SideBarBox(DownloadVoicesLabel, DownloadVoicesImageView, image);
            }

            if (box == AboutBox)
            {
                var image = indicatedImage ? NSImage.ImageNamed("info_blue") : NSImage.ImageNamed("info_white");
                return new SideBarBox(AboutLabel, AboutImageView, image);
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Shows one page and updates the highlight on every sidebar entry. For example, with
        /// Options, whatever is in the container is removed, the Options page view is added,
        /// OptionsBox turns white with blue text and the other six boxes are dimmed.
        /// </summary>
        private void SetActiveMenuPage(SettingsMenuPages settingsMenuPage)
        {
            // Removes every subview, so only one page view is ever in the container.
            foreach (var subview in SubviewContainer.Subviews)
            {
                subview.RemoveFromSuperview();
            }
            
            // If the page were missing from the map, newBox would stay null, no box would match,
            // and all entries would be dimmed with nothing shown.
            _sideBarButtonBoxes.TryGetValue(settingsMenuPage, out NSBox newBox);
            foreach (var it in _sideBarButtonBoxes)
            {
                if (newBox == it.Value)
                {
                    SubviewContainer.AddSubview(_viewControllers[it.Key].View);
                    AddActivePageIndication(it.Value);
                }
                else
                {
                    RemoveActivePageIndication(it.Value);
                }
            }

            // Saved after the switch, so the next appearance reopens this page.
            _lastShownMenuPage = settingsMenuPage;
        }
        
        #region ButtonEvents
        /// <summary>
        /// The seven button handlers differ only in the page they pass to SetActiveMenuPage.
        /// </summary>
        void GeneralButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.General);
        }
        
        void OptionsButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.Options);
        }
        
        void AccountButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.Account);
        }
        
        void ShortcutsButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.Shortcuts);
        }
        
        void ToolbarButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.Toolbar);
        }
        
        void DownloadVoicesButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.DownloadVoices);
        }
        
        void AboutButton_Activated(object sender, EventArgs e)
        {
            SetActiveMenuPage(SettingsMenuPages.About);
        }
        #endregion
        
        #region SettingsMenuEvents

        /// <summary>
        /// Passes a label's read text request on with this controller as the sender rather than the
        /// label.
        /// </summary>
        internal void ReadTextEventHandler(object sender, string e)
        {
            ReadTextEvent.Invoke(this, e);
        }

        /// <summary>
        /// The Trigger methods let the pages raise this controller's public events. Those that use
        /// "?." do nothing when there is no subscriber.
        /// </summary>
        internal void TriggerHotkeysStateUpdated(HotkeysState hotkeysState) {
            HotkeysStateUpdated?.Invoke(this, hotkeysState);
        }

        internal void TriggerReadToolTipsUpdated(bool readToolTips) {
            ReadToolTipsUpdated?.Invoke(this, readToolTips);
        }

        internal void TriggerReadSuggestionsUpdated(bool readSuggestions) {
            ReadSuggestionsUpdated?.Invoke(this, readSuggestions);
        }

        internal void TriggerSttPunctuationStateUpdated(bool state) {
            SttPunctuationStateUpdated?.Invoke(this, state);
        }

        internal void TriggerImageSearchStateUpdated(bool state) {
            ImageSearchStateUpdated?.Invoke(this, state);
        }
        
        internal void TriggerToolbarOrientationUpdated(ToolbarOrientation orientation) {
            ToolbarOrientationStateUpdated.Invoke(this, orientation);
        }
        
        #endregion
        
        #region UpdateSettingMenu

        /// <summary>
        /// Only stores the new profile information; no view is refreshed here.
        /// </summary>
        public void ProfileChanged(object sender, Shared.ProfileInformation profile)
        {
            ProfileInformation = profile;
        }

        /// <summary>
        /// Forwards to the shortcuts page, whose field is only set once ViewDidLoad has run.
        /// </summary>
        public void HotkeysStateChanged(object sender, HotkeysState hotkeysState)
        {
            _shortcutsViewController.UpdateHotkeysState(hotkeysState);
        }

        /// <summary>
        /// Forwards the new read suggestions state to the options page, which is likewise set only
        /// in ViewDidLoad.
        /// </summary>
        public void ReadSuggestionsChanged(object sender, bool state)
        {
            _optionsViewController.ReadSuggestionsChanged(state);
        }
        
        #endregion
        
        /// <summary>
        /// Stores the grammar and the two support flags as read-only properties; nothing in this
        /// class reads them.
        /// </summary>
        public void SetValues(IGrammar grammar, bool isDictionaryLanguageSupported, bool isWordPredictionLanguageSupported)
        {
            Grammar = grammar;
            IsDictionaryLanguageSupported = isDictionaryLanguageSupported;
            IsWordPredictionLanguageSupported = isWordPredictionLanguageSupported;
        }

        /// <summary>
        /// Holds one sidebar entry's label, its image view and the icon chosen for it, so that the
        /// add and remove indication methods can style any entry the same way.
        /// </summary>
        private class SideBarBox
        {
            public readonly NSTextField Label;
            public readonly NSImageView ImageView;
            public readonly NSImage Image;

            public SideBarBox(NSTextField label, NSImageView imageView, NSImage image)
            {
                Label = label;
                ImageView = imageView;
                Image = image;
            }
        }

        /// <summary>
        /// Identifies the sidebar pages and keys both lookup maps. The stored last page is one of
        /// these values.
        /// </summary>
        private enum SettingsMenuPages
        {
            General,
            Options,
            Account,
            Shortcuts,
            Toolbar,
            DownloadVoices,
            About
        }
    }
}
