/*
 * Shows the settings page that turns keyboard shortcuts on or off, lists one editable row per
 * shortcut and restores default shortcuts. ViewDidLoad wires the label, switch and reset events
 * and builds the list. The list's data source creates each row's controller through
 * InstantiateListItemViewController, which records it so that ResetHotkeys and
 * RemoveFocusFromAllItems can reach every row later. The on/off state lives in _hotkeysState: the
 * parent can replace it through UpdateHotkeysState, ViewWillAppear copies it onto the switch, and
 * toggling the switch writes it back to the app delegate and to the parent.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using GuiMac.Utils;
using GuiMac.Utils.CollectionViewUtils;
using ObjCRuntime;
using Shared;
using Shared.Interfaces;

namespace GuiMac.SettingsMenu {
	[Register("SettingsMenuShortcutsViewController")]
	public partial class SettingsMenuShortcutsViewController : ChildViewController<SettingsMenuViewController> {
		#region Private Variables
		IUserSettings UserSettings { get { return Parent.UserSettings; } }
		public IKeyboardLayoutManager _keyboardLayoutManager { get { return Parent.KeyboardLayoutManager; } }
		/// <summary>
		/// Starts as a fresh object, but UpdateHotkeysState can swap in another one, and
		/// ViewWillAppear reads whichever object is current.
		/// </summary>
		HotkeysState _hotkeysState = new HotkeysState();
		/// <summary>
		/// Holds every row controller created since the list was last built, so a reset or focus
		/// change can reach rows the data source made.
		/// </summary>
		List<ItemControllers.SettingsMenuShortcutsListItemViewController> _shortcutListItemControllers = new List<ItemControllers.SettingsMenuShortcutsListItemViewController>();
		#endregion

		#region AppKit Overrides
		public SettingsMenuShortcutsViewController(NativeHandle handle) : base(handle) {
		}


		public override void ViewDidLoad() {
			base.ViewDidLoad();

			// A layer has to be requested before Layer.BackgroundColor can be set on it.
			TopView.WantsLayer = true;
			TopView.Layer.BackgroundColor = NSColor.White.CGColor;
			BackgroundView.WantsLayer = true;
			BackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;
			ScrollView.BorderType = NSBorderType.NoBorder;

			//Events
			HeaderLabel.ReadTextEvent += ReadTextEventHandler;
			EnableShortcutsLabel.ReadTextEvent += ReadTextEventHandler;
			ResetLabel.ReadTextEvent += ReadTextEventHandler;
			EnableShortcutsSwitch.Activated += EnableShortcutsSwitch_Activated;
			ResetButton.Activated += ResetButton_Activated;
			ResetButton.Activated += BlinkBox.Blink;

			BuildScrollView();
		}

		public override void ViewWillAppear() {
			base.ViewWillAppear();

			ReTranslateGui();

			RemoveFocusFromAllItems();

			// The switch is on only when State is exactly true; every other value shows it as off.
			EnableShortcutsSwitch.State = (_hotkeysState.State == true) ? 1 : 0;
		}
		#endregion

		#region Private Methods

		void ReTranslateGui() {
			HeaderLabel.StringValue = Resources.ShortCutsOnOff;
			EnableShortcutsLabel.StringValue = Resources.ShortCutsOnOff;
			ResetLabel.StringValue = Resources.RestoreSettings;
		}

		private ItemControllers.SettingsMenuShortcutsListItemViewController InstantiateListItemViewController(HotKeys hotkey) {
			// The cast with as gives null if the storyboard controller is of another type, and the
			// following lines would then fail.
			ItemControllers.SettingsMenuShortcutsListItemViewController viewController = Parent.SettingsStoryboard.InstantiateControllerWithIdentifier("SettingsMenuShortcutsListItemViewControllerId") as ItemControllers.SettingsMenuShortcutsListItemViewController;
			_shortcutListItemControllers.Add(viewController);
			viewController.Parent = this;
			viewController.Hotkey = hotkey;

			return viewController;
		}

		// One row for each shortcut the list item can name
		void BuildScrollView() {
			var hotkeys = new List<HotKeys> { HotKeys.Read, HotKeys.WordPrediction, HotKeys.ImageReader, HotKeys.ShowHideToolbar,
				HotKeys.PredictionOpt01, HotKeys.PredictionOpt02, HotKeys.PredictionOpt03, HotKeys.PredictionOpt04, HotKeys.PredictionOpt05,
				HotKeys.PredictionOpt06, HotKeys.PredictionOpt07, HotKeys.PredictionOpt08, HotKeys.PredictionOpt09, HotKeys.PredictionOpt10 };
			// The controller list is emptied before the rows are built again, so it keeps only the
			// rows of the current list.
			_shortcutListItemControllers.Clear();

			// With a row height of 30 and spacing of 10, the 14 shortcuts in the list need about
			// 14 × 30 + 13 × 10 = 550 points, not counting padding.
			var collectionView = CollectionViewUtils.BuildCollectionView(ScrollView, minimumLineSpacing: 10);
			collectionView.DataSource = new ControllerCollectionViewDataSource<HotKeys, ItemControllers.SettingsMenuShortcutsListItemViewController>(hotkeys, InstantiateListItemViewController);
			collectionView.Delegate = new StandardCollectionViewDelegate(rowHeight: 30, padding: 5);
			collectionView.ReloadData();
		}

		void ResetHotkeys() {
			// After the settings go back to their defaults, each row refreshes its own text,
			// because the rows do not update themselves.
			UserSettings.ResetHotKeys();

			foreach (ItemControllers.SettingsMenuShortcutsListItemViewController shortcutsListItemController in _shortcutListItemControllers) {
				shortcutsListItemController.SetItemTextFieldText();
			}
		}
		void ReadTextEventHandler(object sender, string e) {
			// Text-reading requests from this page go to the parent with this page as the sender;
			// nothing happens if there is no parent.
			Parent?.ReadTextEventHandler(this, e);
		}
		void ResetButton_Activated(object sender, EventArgs e) {
			// ResetHotkeys runs only if the user confirms; cancelling changes nothing.
			AlertWindowUtils.ShowModalConfirmation(Resources.RestoreShortKeys, ResetHotkeys, null);
		}
		void EnableShortcutsSwitch_Activated(object sender, EventArgs e) {
			// The switch counts as on only when its State is 1.
			_hotkeysState.State = EnableShortcutsSwitch.State == 1;
			var appDelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
			// The app delegate's resource manager is given this same object, so later changes to
			// it reach that copy too.
			appDelegate.ResourceManager.HotkeysState = _hotkeysState;

			Parent.TriggerHotkeysStateUpdated(_hotkeysState);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Replaces the state object but does not change the switch; the switch shows the new value
		/// the next time the page appears.
		/// </summary>
		internal void UpdateHotkeysState(HotkeysState hotkeysState) {
			_hotkeysState = hotkeysState;
		}

		public void RemoveFocusFromAllItems() {
			foreach (var itemController in _shortcutListItemControllers) {
				itemController.HideFocus();
			}
		}
		#endregion

		#region Outlets
		[Outlet]
		NSView BackgroundView { get; set; }

		[Outlet]
		TrackableTextField EnableShortcutsLabel { get; set; }

		[Outlet]
		NSSwitch EnableShortcutsSwitch { get; set; }

		[Outlet]
		NSView EnableShortcutsSwitchView { get; set; }

		[Outlet]
		TrackableTextField HeaderLabel { get; set; }

		[Outlet]
		BlinkBox ResetBox { get; set; }

		[Outlet]
		TrackableButton ResetButton { get; set; }

		[Outlet]
		TrackableTextField ResetLabel { get; set; }

		[Outlet]
		NSScrollView ScrollView { get; set; }

		[Outlet]
		NSView TopView { get; set; }

		/// <summary>
		/// Each outlet is disposed and set to null only if it is still set, so calling this twice
		/// does no harm.
		/// </summary>
		void ReleaseDesignerOutlets() {
			if (BackgroundView != null) {
				BackgroundView.Dispose();
				BackgroundView = null;
			}

			if (EnableShortcutsLabel != null) {
				EnableShortcutsLabel.Dispose();
				EnableShortcutsLabel = null;
			}

			if (EnableShortcutsSwitch != null) {
				EnableShortcutsSwitch.Dispose();
				EnableShortcutsSwitch = null;
			}

			if (EnableShortcutsSwitchView != null) {
				EnableShortcutsSwitchView.Dispose();
				EnableShortcutsSwitchView = null;
			}

			if (HeaderLabel != null) {
				HeaderLabel.Dispose();
				HeaderLabel = null;
			}

			if (ResetBox != null) {
				ResetBox.Dispose();
				ResetBox = null;
			}

			if (ResetButton != null) {
				ResetButton.Dispose();
				ResetButton = null;
			}

			if (ResetLabel != null) {
				ResetLabel.Dispose();
				ResetLabel = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose();
				ScrollView = null;
			}

			if (TopView != null) {
				TopView.Dispose();
				TopView = null;
			}
		}
		#endregion
	}
}
