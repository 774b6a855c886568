/*
 * Edits one keyboard shortcut row in the shortcuts settings list. The owner sets Hotkey. When the
 * view appears, the row shows its translated action name and the current key combination, taken
 * from user settings or from the default when no stored entry exists. Clicking the field removes
 * focus from all rows and highlights this one. A key press is turned into a key code and
 * modifiers, checked for availability and written back through UserSettings. Settings are reached
 * through two parent links, so both must be set before the view appears.
 */
using AppKit;
using DesktopIntegrationMac;
using Foundation;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;
using Shared.Interfaces;

namespace GuiMac.SettingsMenu.ItemControllers
{
    [Register("SettingsMenuShortcutsListItemViewController")]
    public class SettingsMenuShortcutsListItemViewController : ChildViewController<SettingsMenuShortcutsViewController>
    {
        #region Private Properties

        /// <summary>
        /// Resolved through the grandparent on each access, so it throws a NullReferenceException
        /// if either parent is null.
        /// </summary>
        private IUserSettings UserSettings => Parent.Parent.UserSettings;

        #endregion

        #region Public Properties

        /// <summary>
        /// The action this row edits. A value the switch in RetranslateGui doesn't list gets an
        /// empty label.
        /// </summary>
        public HotKeys Hotkey { get; set; }
   
        #endregion

        #region Constructors

        public SettingsMenuShortcutsListItemViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            ItemLabel.ReadTextEvent += ReadTextEventHandler;
            ItemTextField.FieldClicked += FieldClicked;
            ItemTextField.KeyClicked += KeyClicked;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            RetranslateGui();
            SetItemTextFieldText();
        }

        #endregion

        private void RetranslateGui()
        {
            // Maps each known action to its resource label. Any value not listed gets an empty
            // string.
            switch (Hotkey)
            {
                case HotKeys.Read: ItemLabel.StringValue = Resources.Read; break;
                case HotKeys.WordPrediction: ItemLabel.StringValue = Resources.WordPrediction; break;
                case HotKeys.ImageReader: ItemLabel.StringValue = Resources.ImageReader; break;
                case HotKeys.ShowHideToolbar: ItemLabel.StringValue = Resources.ShowHideToolbar; break;
                case HotKeys.PredictionOpt01: ItemLabel.StringValue = Resources.PredictionOpt01; break;
                case HotKeys.PredictionOpt02: ItemLabel.StringValue = Resources.PredictionOpt02; break;
                case HotKeys.PredictionOpt03: ItemLabel.StringValue = Resources.PredictionOpt03; break;
                case HotKeys.PredictionOpt04: ItemLabel.StringValue = Resources.PredictionOpt04; break;
                case HotKeys.PredictionOpt05: ItemLabel.StringValue = Resources.PredictionOpt05; break;
                case HotKeys.PredictionOpt06: ItemLabel.StringValue = Resources.PredictionOpt06; break;
                case HotKeys.PredictionOpt07: ItemLabel.StringValue = Resources.PredictionOpt07; break;
                case HotKeys.PredictionOpt08: ItemLabel.StringValue = Resources.PredictionOpt08; break;
                case HotKeys.PredictionOpt09: ItemLabel.StringValue = Resources.PredictionOpt09; break;
                case HotKeys.PredictionOpt10: ItemLabel.StringValue = Resources.PredictionOpt10; break;
                default: ItemLabel.StringValue = string.Empty; break;
            }
        }

        private void FieldClicked(object sender, NSEvent e)
        {
            // RemoveFocusFromAllItems runs first, so this row's highlight is applied last.
            Parent.RemoveFocusFromAllItems();
            ShowFocus();
        }

        private void KeyClicked(object sender, NSEvent e)
        {
            RegisterHotkeyShortcut(e);
        }

        // We already know what the new shortcut is and need to compare it with the old shortcut.
        // The easest way to do that is to retrieve the old hotkeys from user settings at this point.
        // This is not the fastest way but because we are creating a new shortcut it is ok.
        private void RegisterHotkeyShortcut(NSEvent e)
        {
            // Holds either the stored model or the default model. Its fields are overwritten below
            // before it is passed to UpdateHotkey.
            var oldHotkey = FindHotKeyModel();
            var newHotkeyCode = KeyboardMac.TranslateCode(e);
            var newHotkeyModifier = KeyboardMac.TranslateModifier(e);

            // Pressing the combination that is already assigned returns here, so the field keeps
            // keyboard focus and nothing is saved.
            if (oldHotkey.HotkeyCode == newHotkeyCode && oldHotkey.Modifiers == newHotkeyModifier)
            {
                // If they are the same no changes needs to be made
                return;
            }

            // Setting the key code to none means it is not used for this key
            if (newHotkeyCode == KeyCode.None)
            {
                // Clearing the modifiers stores a cleared shortcut as None with no modifiers, and
                // it skips the availability check.
                newHotkeyModifier = 0;
            }
            else if (!UserSettings.IsHotkeyShortcutAvailable(newHotkeyCode, newHotkeyModifier))
            {
                // On a clash an alert is shown, the stored shortcut stays as it was, and the field
                // keeps focus.
                AlertWindowUtils.ShowModal(Resources.CdOrdLabel, Resources.IllegalHotKey);
                return;
            }

            // Only reached when the combination has changed and is either None or available.
            oldHotkey.HotkeyCode = newHotkeyCode;
            oldHotkey.Modifiers = newHotkeyModifier;

            UserSettings.UpdateHotkey(oldHotkey);

            // The text is rebuilt from the updated model using the parent's keyboard layout
            // manager.
            ItemTextField.StringValue = oldHotkey.HotKeyAsString(Parent._keyboardLayoutManager);

            // Passing null makes the window itself first responder, which ends key capture in the
            // field; then the highlight is removed from every row.
            ItemTextField.Window.MakeFirstResponder(null);

            Parent.RemoveFocusFromAllItems();
        }

        public void SetItemTextFieldText()
        {
            var hotkey = FindHotKeyModel();
            ItemTextField.StringValue = hotkey.HotKeyAsString(Parent._keyboardLayoutManager);
        }

        /// <summary>
        /// Linear search over the stored hotkeys; the first entry whose HotKey matches is returned.
        /// </summary>
        private HotkeyModel FindHotKeyModel()
        {
            foreach (var value in UserSettings.GetHotKeys().Values)
            {
                if (value.HotKey == Hotkey) return value;
            }

            // If we don't have a value for it return default value
            return UserSettings.GetDefaultHotKey(Hotkey);
        }

        /// <summary>
        /// Layer backing is switched on before styling so that Layer exists to be styled.
        /// </summary>
        private void ShowFocus()
        {
            ItemTextField.WantsLayer = true;
            ItemTextField.Layer.BackgroundColor = NSColor.SelectedTextBackground.CGColor;
            ItemTextField.Layer.CornerRadius = 4;
            ItemTextField.Layer.BorderWidth = 1;
            ItemTextField.Layer.BorderColor = NSColor.KeyboardFocusIndicator.CGColor;
        }

        /// <summary>
        /// Undoes ShowFocus by clearing the colours and setting the radius and border to zero.
        /// </summary>
        public void HideFocus()
        {
            ItemTextField.WantsLayer = true;
            ItemTextField.Layer.BackgroundColor = NSColor.Clear.CGColor;
            ItemTextField.Layer.CornerRadius = 0;
            ItemTextField.Layer.BorderWidth = 0;
            ItemTextField.Layer.BorderColor = NSColor.Clear.CGColor;

        }

        private void ReadTextEventHandler(object sender, string e)
        {
            // Forwards to the grandparent; if either parent link is null, nothing is forwarded.
            Parent?.Parent?.ReadTextEventHandler(this, e);
        }

        #region Outlets

        [Outlet]
        TrackableTextField ItemLabel { get; set; }

        [Outlet]
        KeyTrackingTextField ItemTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ItemLabel != null)
            {
                ItemLabel.Dispose();
                ItemLabel = null;
            }

            if (ItemTextField != null)
            {
                ItemTextField.Dispose();
                ItemTextField = null;
            }
        }

        #endregion
    }
}
