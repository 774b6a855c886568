/*
 * Displays one toolbar item in the toolbar editor, with its image, title and an on/off switch.
 * SetItem must be called before the view appears. ViewWillAppear syncs the switch to the item's
 * Enabled flag and hides it for prediction, dictionary or grammar items the current settings do
 * not support. It then shows the regular image or a grayscale copy built when first needed.
 * Toggling the switch, or clicking anywhere on the row outside it, enables or disables the item,
 * updates the image and raises StateSwitchUpdated on the main thread.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;

namespace GuiMac.SettingsMenu.ItemControllers
{
    [Register("ToolbarEditorItemViewController")]
    public class ToolbarEditorItemViewController : ChildViewController<ToolbarEditorViewController>
    {
        private SettingsMenuViewController SettingsMenuViewController => Parent.Parent;
        
        /// <summary>
        /// Lets the row-wide click recognizer ignore clicks on the switch, so such a click isn't
        /// handled twice, once by the switch and again by OnViewClicked.
        /// </summary>
        private sealed class IgnoreClicksOnViewDelegate(NSView excludedView) : NSGestureRecognizerDelegate
        {
            /// <summary>
            /// The switch is held weakly. If it is gone or hidden, every click is accepted.
            /// </summary>
            readonly WeakReference<NSView> _excludedView = new(excludedView);
            public override bool ShouldAttemptToRecognize(NSGestureRecognizer gestureRecognizer, NSEvent theEvent)
            {
                if (!_excludedView.TryGetTarget(out var view) || view.Hidden)
                {
                    return true;
                }
                
                // Converts the window location into the switch's own coordinates (null means
                // window coordinates) before testing the bounds.
                var location = view.ConvertPointFromView(theEvent.LocationInWindow, null);
                return !view.Bounds.Contains(location);
            }
        }

        #region Private Variables

        ToolbarItem _toolbarItem;
        
        /// <summary>
        /// Both images are reset in each ViewWillAppear. The gray one is derived from the regular
        /// one at most once per appearance.
        /// </summary>
        NSImage _regularImage;
        NSImage _grayImage;
        /// <summary>
        /// Field holding the delegate assigned to the row's click recognizer.
        /// </summary>
        IgnoreClicksOnViewDelegate _clickDelegate;

        #endregion

        #region Events

        public event EventHandler<ToolbarItem> StateSwitchUpdated;

        #endregion

        #region Constructors

        public ToolbarEditorItemViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            ItemLabel.ReadTextEvent += ReadTextEventHandler;
            StateSwitch.Activated += OnStateSwitchActivated;
            _clickDelegate = new(StateSwitch);
            View.AddGestureRecognizer(new NSClickGestureRecognizer(OnViewClicked){Delegate = _clickDelegate});
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            
            // For some reason the Switch bool does not work so we have to use the state ints
            StateSwitch.Hidden = false; // Default
            // Example: an enabled item gives 1, and the switch is only assigned when its state is
            // not already 1.
            var state = _toolbarItem.Enabled ? 1 : 0;
            if (StateSwitch.State != state)
            {
                StateSwitch.State = state; // System crashes if setting it to same value
            }
            
            switch (_toolbarItem.Id)
            {
                case BName.WordPrediction:
                case BName.TextPrediction:
                    if (!SettingsMenuViewController.IsWordPredictionLanguageSupported)
                        StateSwitch.Hidden = true; // Dont show control because its not active
                    break;
                case BName.Dictionary:
                    if (!SettingsMenuViewController.IsDictionaryLanguageSupported)
                        StateSwitch.Hidden = true; // Dont show control because its not active
                    break;
                case BName.CheckGrammar:
                    // A null Grammar or an active one keeps the switch visible; only a non-null,
                    // inactive Grammar hides it.
                    if (SettingsMenuViewController.Grammar is { IsActive: false })
                        StateSwitch.Hidden = true; // Dont show control because its not active
                    break;
            }
            
            switch (_toolbarItem.Id)
            {
                case BName.Profile:
                    _regularImage = NSImage.ImageNamed(SettingsMenuViewController.ProfileInformation.Icon) ??
                                NSImage.ImageNamed("logo_intowords_blue");
                    break;
                default:
                {
                    _regularImage = NSImage.ImageNamed(_toolbarItem.Image) ??
                                NSImage.ImageNamed("logo_intowords_blue");
                    break;
                }
            }
            
            _grayImage = null;
            // A hidden switch always gets the grayscale image, even when the item is enabled.
            UpdateImage(_toolbarItem.Enabled && !StateSwitch.Hidden);

            ReTranslateGui();
        }

        #endregion

        private void ReTranslateGui()
        {
            ItemLabel.StringValue = _toolbarItem.Title;
        }

        public void SetItem(ToolbarItem toolbarItem)
        {
            _toolbarItem = toolbarItem;
        }

        private void ReadTextEventHandler(object sender, string e)
        {
            SettingsMenuViewController.ReadTextEventHandler(this, e);
        }

        private void UpdateImage(bool enabled)
        {
            if (enabled)
            {
                ItemImageView.Image = _regularImage;
            }
            else
            {
                // Built the first time a disabled state is shown, then reused until the next
                // appearance resets it.
                _grayImage ??= ImageUtils.ApplyGrayscaleToImage(_regularImage);
                ItemImageView.Image = _grayImage;
            }
        }

        private void OnViewClicked()
        {
            // Rows with a hidden switch ignore clicks, so an unsupported item can't be toggled
            // from the row.
            if (StateSwitch.Hidden)
                return;
            
            // PerformClick toggles the switch and fires its Activated event, which runs
            // OnStateSwitchActivated.
            StateSwitch.PerformClick(this);
        }
        
        private void OnStateSwitchActivated(object sender, EventArgs e)
        {
            // State 1 is On, the same integer value ViewWillAppear assigns.
            bool state = StateSwitch.State == 1;
            _toolbarItem.Enable(state);
            UpdateImage(state);
            // Queued on the main thread, so subscribers run after this handler has returned.
            BeginInvokeOnMainThread(() => StateSwitchUpdated?.Invoke(this, _toolbarItem));
        }

        #region Outlets

        [Outlet]
        NSImageView ItemImageView { get; set; }

        [Outlet]
        TrackableTextField ItemLabel { get; set; }

        [Outlet]
        NSSwitch StateSwitch { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ItemImageView != null)
            {
                ItemImageView.Dispose();
                ItemImageView = null;
            }

            if (ItemLabel != null)
            {
                ItemLabel.Dispose();
                ItemLabel = null;
            }

            if (StateSwitch != null)
            {
                StateSwitch.Dispose();
                StateSwitch = null;
            }
        }

        #endregion
    }
}
