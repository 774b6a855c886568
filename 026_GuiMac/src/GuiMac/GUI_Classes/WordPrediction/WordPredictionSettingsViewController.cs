/*
 * Builds and runs a floating, borderless settings panel for word prediction that sits next to the
 * parent word prediction window. ViewDidLoad builds every option container once, each with an
 * icon, a label and a control. ViewWillAppear styles the window and stacks the visible containers
 * into ContentView, depending on whether terms are active and translation is available. It then
 * loads control states from the parent's settings, fills in the label texts, sizes the window to
 * its widest content and places it beside the parent. Switch and button clicks go through the
 * private ItemAction event to OnItemAction, which dispatches by Tag to handlers that change the
 * settings or the TranslationManager and raise the public events. Change notifications from
 * outside re-sync the controls and rebuild the layout; Parent, SuggestionViewManager and
 * TranslationManager must be set before the view appears.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using GuiMac.GUI_Classes.Containers;
using GuiMac.Managers;
using GuiMac.Utils;
using GuiMac.Utils.SliderManagers;
using ObjCRuntime;
using Shared;
using Shared.EventClasses;
using Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GuiMac.GUI_Classes.WordPrediction
{
	/// <summary>
	/// Exposes the class to the Objective-C runtime under this name so a storyboard or nib can
	/// create it through the NativeHandle constructor.
	/// </summary>
	[Register ("WordPredictionSettingsViewController")]
	public class WordPredictionSettingsViewController : NSViewController, IWordPredictionSettingsMenuGui
	{
		/// <summary>
		/// Holds the latest hotkey state passed in through HotkeysStateChanged.
		/// </summary>
		private HotkeysState _hotkeysState = new HotkeysState();
		/// <summary>
		/// The container stacked most recently in ContentView. AddView anchors the next view to it,
		/// and BuildContentView pins ContentView's bottom to it once every view has been added.
		/// </summary>
		private NSView _lastConstrainedViewContainer;
		/// <summary>
		/// Filled only by CreateSwitchViewContainer and CreateButtonViewContainer, so after
		/// CreateViews it holds six containers: four switches and two reset buttons.
		/// ResizeWindowToFitContent measures all of them, including any that BuildContentView
		/// leaves out.
		/// </summary>
		private readonly List<OptionViewContainer> _viewContainers = new List<OptionViewContainer>();
		private SwitchViewContainer _termsSwitchContainer;
		private ButtonViewContainer _resetWordTermsRatioButtonContainer;
		private SwitchViewContainer _translationSwitchContainer;
		private TranslationConfigViewContainer _translationConfigContainer;
		private SwitchViewContainer _compactModeSwitchContainer;
		private SwitchViewContainer _readSuggestionsSwitchContainer;
		private ButtonViewContainer _resetFontSizeButtonContainer;
		private BasicSliderViewContainer _fontSizeSliderContainer;
		private SliderAndLabelsViewContainer _wordsTermsRatioSliderContainer;
		private TrackableButton _editTermsButton;
		private NSImageView _termsNotConfiguredWarningView;
		private GeneralSliderManager _fontSizeSliderManager;
		private RatioSliderManager _wordsTermsRatioSliderManager;

		/// <summary>
		/// Slider track colours for TwoToneSliderCell; the ratio slider pairs blue with green and
		/// the font size slider pairs blue with pale blue.
		/// </summary>
		private readonly NSColor _sliderBlueColor = Colors.SignatureBlue;
		private readonly NSColor _sliderGreenColor = Colors.TealGreen;
		private readonly NSColor _sliderPaleColor = Colors.PowderBlue;

		/// <summary>
		/// Layout constants in points, passed to the AddView extension or used in
		/// ResizeWindowToFitContent's width sum.
		/// </summary>
		private const int LabelActionControlMinSpacing = 20;
		private const int ContainerMargin = 20;
		private const int StandardContainerHeight = 58;
		private const int SliderContainerHeight = 45;
		private const int TranslationConfigContainerHeight = 32;
		private const int TranslationSpacingViewHeight = 16;
		private const int SeparatorHeight = 1;
		private const int ImageSize = 20;
		private const int ButtonSize = 20;
		private const int PopUpButtonHeight = 32;
		private const int PopUpButtonWidth = 100;
		private const int RedDotSize = 6;
		/// <summary>
		/// Works out to 15 points between an option's icon and its label.
		/// </summary>
		private const int LabelLeadingMargin = LabelActionControlMinSpacing - 5;
		private const int SliderContainerLabelsTopMargin = 0;
		private const int SliderContainerImageViewsTopMargin = 4;
		private const int BottomMargin = 8;
		private const int ExtraButtonLeadingMargin = 16;
		private const int RedDotLeadingMargin = 2;
		private const int ScaleLabelsFontSize = 10;

		/// <summary>
		/// The font size slider covers 10 to 24; 14 is the value applied by the reset button.
		/// </summary>
		private static int SliderFontSizeDefault => 14;
		private static int SliderFontSizeMin => 10;
		private static int SliderFontSizeMax => 24;

		public event EventHandler<HotkeysState> HotkeysStateUpdated;
		public event EventHandler<bool> ReadSuggestionsUpdated;
		public event EventHandler<bool> TermsStateUpdated;
		public event EventHandler<bool> TranslationStateUpdated;
		public event EventHandler<WordPredictionSettings> CompactStateUpdated;
		public event EventHandler<WordPredictionSettings> WordPredictionSettingsUpdated;

		/// <summary>
		/// Shared click event for all switches and buttons. Each Create method subscribes the
		/// controls to its current delegate value, so OnItemAction must already be attached when
		/// CreateViews runs.
		/// </summary>
		private event EventHandler ItemAction;

		public WordPredictionViewController Parent { get; set; }
		public SuggestionViewManager SuggestionViewManager { get; set; }
		public TranslationManager TranslationManager { get; set; }

		/// <summary>
		/// UpdateEditTermsButtonAndTermsNotConfiguredWarning returns early while this is false,
		/// because the lookups it makes go through these injected properties.
		/// </summary>
		private bool Initialized => Parent != null
									&& SuggestionViewManager != null
									&& TranslationManager != null
									;

		private AppDelegate AppDelegate => AppDelegate.GetAppDelegate();

		/// <summary>
		/// These shortcuts all read through Parent, so they throw if Parent has not been assigned.
		/// </summary>
		private ILog Log => Parent.Log;

		private ActiveProgram ActiveProgram => Parent.ActiveProgram;

		private WordPredictionSettings Settings => Parent.WordPredictionSettings;

		private IUserSettings UserSettings => Parent.UserSettings;

		/// <summary>
		/// Goes through the IResourceManager interface to ask whether the translation options
		/// should be offered; BuildContentView and ResizeWindowToFitContent both depend on it.
		/// </summary>
		private bool HasAccessToTranslation => ((IResourceManager)AppDelegate.ResourceManager).HasAccessToTranslation();

		/// <summary>
		/// True when the profile has at least one active term; when it is false, the red warning
		/// dot next to the edit button is shown.
		/// </summary>
		private bool HasActiveTerms => AppDelegate.ProfileHandler.ActiveTerms.Count > 0;

		/// <summary>
		/// Asset names for button images; both reset buttons share the same image.
		/// </summary>
		internal readonly string EditTermsButtonImageName = "edit";
		internal readonly string RedDotButtonImageName = "red_dot";
		internal readonly string SwapLanguagesButtonImageName = "language_switch";
		internal readonly string ResetTermsPercentageButtonImageName = "reset_small";
		internal readonly string ResetFontSizeButtonImageName = "reset_small";

		/// <summary>
		/// Connected by the designer and released in ReleaseDesignerOutlets; every option view is
		/// stacked inside it.
		/// </summary>
		[Outlet]
		private NSView ContentView { get; set; }

		public WordPredictionSettingsViewController (NativeHandle handle) : base (handle)
		{
			// Subscribed here, before ViewDidLoad runs CreateViews, so the ItemAction value handed
			// to each control already includes OnItemAction.
			ItemAction += OnItemAction;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// Only creates the controls; they are placed in ContentView later, in
			// BuildContentView.
			CreateViews();
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear();

			// The window is made borderless, floating and transparent so that only the rounded
			// white layer of ContentView is visible.
			View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			View.Window.StyleMask = NSWindowStyle.Borderless;
			View.Window.Level = NSWindowLevel.Floating;
			View.Window.IsOpaque = false;
			View.Window.BackgroundColor = NSColor.Clear;

			// WantsLayer gives ContentView a backing layer; without it, Layer would have nothing
			// to set the corner radius and background on.
			ContentView.WantsLayer = true;
			ContentView.Layer.CornerRadius = 4;
			ContentView.Layer.MasksToBounds = true;
			ContentView.Layer.BackgroundColor = NSColor.White.CGColor;

			// Order matters here: the containers are stacked first, then states are set.
			// ReTranslateGui fills the labels, which start empty, before ResizeWindowToFitContent
			// measures their text, and the window is placed only once its final width is known.
			BuildContentView();
			SetStates();
			UpdateEditTermsButtonAndTermsNotConfiguredWarning();
			ReTranslateGui();
			ResizeWindowToFitContent();
			Relocate();

			// A new delegate is attached each time the view appears, then the parent is told that
			// the panel is opening.
			View.Window.Delegate = new WordPredictionSettingsWindowDelegate (View.Window);
			Parent.SettingsWindowIsAboutToOpen();
		}

		/// <summary>
		/// Labels are created with empty text, and this sets them from Resources. It must run
		/// before ResizeWindowToFitContent, because the width is measured from these strings.
		/// </summary>
		private void ReTranslateGui()
		{
			_compactModeSwitchContainer.Label.StringValue = Resources.translateHorizontalSuggestions;
			_readSuggestionsSwitchContainer.Label.StringValue = Resources.ReadFromWordlistLabel;
			_termsSwitchContainer.Label.StringValue = Resources.translateTerms;
			_translationSwitchContainer.Label.StringValue = Resources.translateTranslation;
			_resetFontSizeButtonContainer.Label.StringValue = Resources.translateFontSize;
			_resetWordTermsRatioButtonContainer.Label.StringValue = Resources.translateTermsRatio;
			_wordsTermsRatioSliderContainer.LeftLabel.StringValue = Resources.translateRegularSuggestion;
			_wordsTermsRatioSliderContainer.RightLabel.StringValue = Resources.translateTechnicalTerm;
		}

		private void ReadTextEventHandler(object sender, string text)
		{
			// Forwards text from labels and buttons to the parent to be read aloud; it does
			// nothing while Parent is null.
			Parent?.ReadUiElementText(text);
		}

		/// <summary>
		/// Sets the content width to the largest of three measures and keeps the current height.
		/// For a switch row with a 100-point label and a 38-point switch, the width is
		/// 20+20+15+20+100+0+20+38 = 233. The font size reset row adds 36 and uses 20 for the
		/// button, so a 60-point label gives 211. Translation access alone forces at least 300.
		/// With terms active and ratio labels of 70, 30 and 80, the ratio width is 40+3×80 = 280.
		/// Max throws if _viewContainers is empty, which is why CreateViews must run first.
		/// </summary>
		private void ResizeWindowToFitContent()
		{
			// Max width of labels + max widths of controls
			var width = _viewContainers.Max(c =>
			{
				var labelWidth = ((NSString)c.Label.StringValue).StringSize(new NSStringAttributes() { Font = c.Label.Font }).Width;
				var controlWidth = c switch
				{
					SwitchViewContainer switchViewContainer => switchViewContainer.Switch.IntrinsicContentSize.Width,
					ButtonViewContainer => 20,
					_ => 0
				};

				// Only the font size reset row gets the extra 36 points of indent in this measure.
				var optionsIndent = c.OptionTag == (int)WordPredictionOptionTag.ResetFontSizeButton ? 36 : 0;

				return ContainerMargin + ImageSize + LabelLeadingMargin + ContainerMargin + labelWidth + optionsIndent + 20 + controlWidth;
			});

			// Max width of translation config 
			var translationConfigWidth = HasAccessToTranslation ? 300 : 0;

			// Max width for three labels of terms ratio slider + margins
			var termsRatioWidth = 0.0;

			// The ratio slider's labels are measured only when terms are active, because that is
			// the only case in which BuildContentView shows the slider.
			if (Settings.IsTermsActive)
			{
				var leftWidth = ((NSString)_wordsTermsRatioSliderContainer.LeftLabel.StringValue).StringSize(
					new NSStringAttributes() { Font = _wordsTermsRatioSliderContainer.LeftLabel.Font }).Width;

				var centerWidth = ((NSString)_wordsTermsRatioSliderContainer.CenterLabel.StringValue).StringSize(
					new NSStringAttributes() { Font = _wordsTermsRatioSliderContainer.CenterLabel.Font }).Width;

				var rightWidth = ((NSString)_wordsTermsRatioSliderContainer.RightLabel.StringValue).StringSize(
					new NSStringAttributes() { Font = _wordsTermsRatioSliderContainer.RightLabel.Font }).Width;

				var maxLabelWidth = Math.Max(leftWidth, Math.Max(centerWidth, rightWidth));

				termsRatioWidth = 40 + (maxLabelWidth * 3);
			}

			// Choose the widest among widths of the elements above
			var newWidth = Math.Max(width, Math.Max(translationConfigWidth, termsRatioWidth));

			View.Window.SetContentSize(new CGSize(newWidth, View.Window.ContentView.Frame.Height));
		}

		private void Relocate()
		{
			// Places the panel next to the parent's window; it is called again after compact mode
			// changes.
			WindowToolkit.RelocateWindowNextToTargetWindow(View.Window, Parent.View.Window);
		}

		private void SetStates()
		{
			SetCompactSwitchState();
			SetReadSuggestionsSwitchState();
			SetTermsSwitchState();
			SetTranslationSwitchState();

			// The `is { }` pattern skips this block when the font size container has not been
			// created yet.
			if (_fontSizeSliderContainer is { } slider)
			{
				// The stored size is clamped only for display and Settings.FontSize is left
				// unchanged; for example, a stored 30 puts the slider at 24 and a stored 8 puts it
				// at 10.
				var value = Settings.FontSize;

				if (value > SliderFontSizeMax)
				{
					value = SliderFontSizeMax;
				}
				else if (value < SliderFontSizeMin)
				{
					value = SliderFontSizeMin;
				}

				slider.Slider.DoubleValue = value;
				UpdateFontSizeLabel();
			}

			// The ratio slider and the language pop-ups are refreshed even when BuildContentView
			// hides them, so they are correct when they are shown again.
			UpdateTermsRatioSlider();
			UpdateTranslationConfigButtons();
			UpdateEditTermsButtonAndTermsNotConfiguredWarning();
		}

		/// <summary>
		/// Initializes the view containers for each individual option.
		/// Every view container contains a label and an action control.
		/// In addition, some containers contain icon views and/or red dot views.
		/// No layout is done here, except setting constraints of elements in view containers.
		/// </summary>
		private void CreateViews()
		{
			// Clear previous view containers, if any
			_viewContainers.Clear();

			// ...then re-create them

			// Terms

			_termsSwitchContainer = CreateSwitchViewContainer("terms", WordPredictionOptionTag.TermsSwitch, ItemAction);

			// The icon asset name is passed as it stands; the reset button's tooltip comes from
			// Resources.
			_resetWordTermsRatioButtonContainer = CreateButtonViewContainer(
				"words_terms_ratio_ratio",
				WordPredictionOptionTag.ResetWordsTermsRatioButton,
				ItemAction,
				ResetTermsPercentageButtonImageName,
				Resources.translateResetTermsRatio);

			// Terms ratio slider

			_wordsTermsRatioSliderContainer = CreateSliderAndLabelsViewContainer(WordPredictionOptionTag.WordsTermsRatioSlider);
			// Makes the ratio slider snap to its tick marks, so WordsTermsRatioValueUpdated only
			// receives tick values, which SuggestionViewManager then turns into a percentage.
			_wordsTermsRatioSliderContainer.Slider.AllowsTickMarkValuesOnly = true;

			// The ratio manager drives the slider together with its centre label and calls
			// WordsTermsRatioValueUpdated when the value changes.
			_wordsTermsRatioSliderManager = new RatioSliderManager(
				_wordsTermsRatioSliderContainer.Slider,
				_wordsTermsRatioSliderContainer.CenterLabel,
				WordsTermsRatioValueUpdated);

			// Translation

			_translationSwitchContainer = CreateSwitchViewContainer(
				"translation",
				WordPredictionOptionTag.TranslationSwitch,
				ItemAction);

			// Translation config

			CreateTranslationConfigView(ItemAction);

			// Switches

			_compactModeSwitchContainer = CreateSwitchViewContainer(
				"horizontal_suggestions",
				WordPredictionOptionTag.CompactModeSwitch,
				ItemAction);

			// Creating the terms switch before this also created the edit terms button and warning
			// dot, in BuildControlViewContainer.
			_readSuggestionsSwitchContainer = CreateSwitchViewContainer(
				"read_suggestions",
				WordPredictionOptionTag.ReadSuggestionsSwitch,
				ItemAction);

			// Font size

			_resetFontSizeButtonContainer = CreateButtonViewContainer(
				"font_size",
				WordPredictionOptionTag.ResetFontSizeButton,
				ItemAction,
				ResetFontSizeButtonImageName,
				Resources.translateReset);

			// Font size slider

			_fontSizeSliderContainer = CreateSliderViewContainer(WordPredictionOptionTag.FontSizeSlider);

			// No label is passed for the font size slider. The manager keeps values between 10 and
			// 24 and reports them to FontSizeSliderValueUpdated.
			_fontSizeSliderManager = new GeneralSliderManager(
				_fontSizeSliderContainer.Slider,
				null,
				FontSizeSliderValueUpdated,
				SliderFontSizeMin,
				SliderFontSizeMax);
		}

		/// <summary>
		/// Builds the content view by adding single views for each option, based on active state.
		/// </summary>
		private void BuildContentView()
		{
			// Clear subviews, if any

			ContentView.RemoveConstraints(ContentView.Constraints);
			// Every subview is removed, including old separators and spacers. The stored
			// containers are kept and added again below, so the layout can be rebuilt whenever a
			// switch changes what is visible.
			ContentView.Subviews.ToList().ForEach(v => v.RemoveFromSuperview());
			// Reset so that the first view added is not anchored to a view from the previous
			// build.
			_lastConstrainedViewContainer = null;

			// ...then re-create them

			// Switches

			AddView(_termsSwitchContainer, StandardContainerHeight);
			// The ratio reset row and the ratio slider are shown only while terms are active.
			if (Settings.IsTermsActive)
			{
				AddView(_resetWordTermsRatioButtonContainer, StandardContainerHeight);
				AddView(_wordsTermsRatioSliderContainer, SliderContainerHeight);
			}

			// A separator is anchored below the previous container but is not recorded as the last
			// view, so the next container is anchored to that same previous container.
			AddSeparatorView();

			if (HasAccessToTranslation)
			{
				AddView(_translationSwitchContainer, StandardContainerHeight);
				// `== true` treats a missing TranslationManager as translation disabled, so the
				// config row and its 16-point spacer are left out.
				if (TranslationManager?.GetTranslationsEnabled() == true)
				{
					AddView(_translationConfigContainer, TranslationConfigContainerHeight);
					AddSpacingView(TranslationSpacingViewHeight);
				}

				AddSeparatorView();
			}

			AddView(_compactModeSwitchContainer, StandardContainerHeight);

			AddSeparatorView();

			AddView(_readSuggestionsSwitchContainer, StandardContainerHeight);

			AddView(_resetFontSizeButtonContainer, StandardContainerHeight);
			AddView(_fontSizeSliderContainer, SliderContainerHeight);


			// Pins ContentView's bottom 8 points below the last stacked container, closing the
			// vertical chain so the content height follows the stacked rows.
			if (_lastConstrainedViewContainer != null)
			{
				// Create bottom constraint after last view
				NSLayoutConstraint.ActivateConstraints(new[]
				{
					ContentView.BottomAnchor.ConstraintEqualTo(
						_lastConstrainedViewContainer.BottomAnchor, BottomMargin)
				});
			}
		}
		
		/// <summary>
		/// Adds the view to ContentView through the AddView extension, passing the last stacked
		/// view as its reference, the given height, and constants of 0 and ContainerMargin (20). If
		/// registerAsLastConstrained is set, the view becomes the reference for the next call.
		/// </summary>
		private void AddView(NSView view, float height, bool registerAsLastConstrained = true)
		{
			view.AddView(
				ContentView,
				null,
				null,
				_lastConstrainedViewContainer,
				null,
				null,
				null,
				height,
				null,
				0,
				null,
				ContainerMargin,
				null,
				ContainerMargin,
				null,
				false,
				false,
				false,
				false);

			if (registerAsLastConstrained)
			{
				_lastConstrainedViewContainer = view;
			}
		}

		private void AddSeparatorView()
		{
			AddView(SeparatorView.Create(), SeparatorHeight, registerAsLastConstrained: false);
		}

		private void AddSpacingView(float height)
		{
			// A spacer is a plain empty view that does register as the last view, so the next row
			// starts below its height.
			AddView(new NSView(), height);
		}

		/// <summary>
		/// The tag is stored on the switch, where OnItemAction reads it to dispatch clicks, and on
		/// the container, where ResizeWindowToFitContent reads it.
		/// </summary>
		private SwitchViewContainer CreateSwitchViewContainer(string imageAsset, WordPredictionOptionTag tag, EventHandler actionHandler)
		{
			var container = new SwitchViewContainer();

			var switchControl = new TrackableSwitch()
			{
				Tag = (int)tag,
				EnableCursor = true
			};
			switchControl.Activated += actionHandler;

			container.OptionTag = (int)tag;
			container.Switch = switchControl;

			BuildControlViewContainer(container, switchControl, imageAsset, tag);

			_viewContainers.Add(container);

			return container;
		}

		/// <summary>
		/// Besides clicks, reset buttons forward hover events and read-aloud text to the parent;
		/// the tooltip comes from the caller.
		/// </summary>
		private ButtonViewContainer CreateButtonViewContainer(
			string imageAsset,
			WordPredictionOptionTag tag,
			EventHandler actionHandler,
			string buttonImage,
			string tooltip)
		{
			var container = new ButtonViewContainer();

			var buttonControl = new TrackableButton()
			{
				Bordered = false,
				Title = string.Empty,
				ImagePosition = NSCellImagePosition.ImageOnly,
				Image = NSImage.ImageNamed(buttonImage),
				Tag = (int)tag,
				EnableCursor = true,
				ToolTip = tooltip
			};
			buttonControl.Activated += actionHandler;
			buttonControl.MouseEnterEvent += MouseEnterEvent;
			buttonControl.MouseExitEvent += MouseExitEvent;

			buttonControl.ReadTextEvent += ReadTextEventHandler;

			container.OptionTag = (int)tag;
			container.Button = buttonControl;

			// Fixed at 20×20, which matches the 20 points that ResizeWindowToFitContent allows for
			// a ButtonViewContainer control.
			BuildControlViewContainer(
				container,
				buttonControl,
				imageAsset,
				tag,
				actionControlWidth: 20,
				actionControlHeight: 20);

			_viewContainers.Add(container);

			return container;
		}

		/// <summary>
		/// Builds a view container:
		/// Icon at leading edge, label next to the icon, action control at trailing edge.
		/// Action control has constraints for height and width if specified, otherwise no restrictions,
		/// except for vertical center and trailing edge.
		/// </summary>
		/// <param name="container">The containing view</param>
		/// <param name="actionControl">A clickable view</param>
		/// <param name="imageAsset">The icon image for the label</param>
		/// <param name="tag">Determines if it's the terms switch</param>
		/// <param name="actionControlWidth">Constant value for width of the action control</param>
		/// <param name="actionControlHeight">Constant value for height of the action control</param>
		private void BuildControlViewContainer(
			OptionViewContainer container,
			NSView actionControl,
			string imageAsset,
			WordPredictionOptionTag tag,
			float? actionControlWidth = null,
			float? actionControlHeight = null)
		{
			var imageView = new NSImageView()
			{
				ImageScaling = NSImageScale.ProportionallyUpOrDown,
				Image = NSImage.ImageNamed(imageAsset),
			};

			// Starts empty; ReTranslateGui sets its text.
			var label = new TrackableLabel("");
			label.ReadTextEvent += ReadTextEventHandler;

			container.ImageView = imageView;
			container.Label = label;

			imageView.AddView(
				container,
				null,
				container,
				null,
				null,
				null,
				null,
				ImageSize,
				ImageSize,
				null,
				null,
				0,
				null,
				null,
				null,
				false,
				false,
				false,
				false);

			actionControl.AddView(
				container,
				null,
				container,
				null,
				null,
				null,
				null,
				actionControlHeight,
				actionControlWidth,
				null,
				null,
				null,
				null,
				0,
				null,
				false,
				false,
				false,
				false);

			// The label is anchored LabelLeadingMargin (15) after the icon and is centred using
			// the container.
			label.AddView(
				container,
				null,
				container,
				null,
				null,
				imageView,
				null,
				null,
				null,
				null,
				null,
				LabelLeadingMargin,
				null,
				null,
				null,
				false,
				false,
				false,
				false);

			// Only the terms switch row gets the extra edit button and warning dot, placed just
			// after its label.
			if (tag == WordPredictionOptionTag.TermsSwitch)
			{
				// Create a terms edit button
				CreateEditTermsButton(container, label, WordPredictionOptionTag.EditTermsButton, ItemAction);
				// Returns early while the injected properties are missing, which can be the case
				// during ViewDidLoad; ViewWillAppear and SetStates call it again.
				UpdateEditTermsButtonAndTermsNotConfiguredWarning();
			}
		}

		/// <summary>
		/// A slider with three bold 10-point labels above it; ResizeWindowToFitContent measures
		/// them with that same font. Only the left and right labels forward their text to be read
		/// aloud.
		/// </summary>
		private SliderAndLabelsViewContainer CreateSliderAndLabelsViewContainer(WordPredictionOptionTag tag)
		{
			var container = new SliderAndLabelsViewContainer();

			var slider = CreateSlider(container, tag);

			var labelCenter = new TrackableLabel("");
			var labelLeft = new TrackableLabel("");
			var labelRight = new TrackableLabel("");

			labelLeft.ReadTextEvent += ReadTextEventHandler;
			labelRight.ReadTextEvent += ReadTextEventHandler;

			container.Slider = slider;
			container.CenterLabel = labelCenter;
			container.LeftLabel = labelLeft;
			container.RightLabel = labelRight;

			labelCenter.Font = NSFont.BoldSystemFontOfSize(ScaleLabelsFontSize);
			labelLeft.Font = NSFont.BoldSystemFontOfSize(ScaleLabelsFontSize);
			labelRight.Font = NSFont.BoldSystemFontOfSize(ScaleLabelsFontSize);

			labelCenter.AddView(
				container,
				slider,
				null,
				slider,
				null,
				null,
				null,
				null,
				null,
				SliderContainerLabelsTopMargin,
				null,
				null,
				null,
				null,
				null,
				false,
				false,
				false,
				false);

			labelLeft.AddView(
				container,
				null,
				null,
				slider,
				null,
				null,
				null,
				null,
				null,
				SliderContainerLabelsTopMargin,
				null,
				0,
				null,
				null,
				null,
				false,
				false,
				false,
				false);

			labelRight.AddView(
				container,
				null,
				null,
				slider,
				null,
				null,
				null,
				null,
				null,
				SliderContainerLabelsTopMargin,
				null,
				null,
				null,
				0,
				null,
				false,
				false,
				false,
				false);

			return container;
		}

		/// <summary>
		/// The two font size icons are created every time but are attached beside the slider only
		/// for the FontSizeSlider tag.
		/// </summary>
		private BasicSliderViewContainer CreateSliderViewContainer(WordPredictionOptionTag tag)
		{
			var container = new BasicSliderViewContainer();

			var slider = CreateSlider(container, tag);

			var imageViewSmall = new NSImageView(){Image = NSImage.ImageNamed("font_size_small")};
			var imageViewLarge = new NSImageView(){Image = NSImage.ImageNamed("font_size_large")};

			container.Slider = slider;

			if (tag == WordPredictionOptionTag.FontSizeSlider)
			{
				imageViewSmall.AddView(
					container,
					null,
					null,
					slider,
					null,
					null,
					null,
					ImageSize,
					ImageSize,
					SliderContainerImageViewsTopMargin,
					null,
					0,
					null,
					null,
					null,
					false,
					false,
					false,
					false);

				imageViewLarge.AddView(
					container,
					null,
					null,
					slider,
					null,
					null,
					null,
					ImageSize,
					ImageSize,
					SliderContainerImageViewsTopMargin,
					null,
					null,
					null,
					0,
					null,
					false,
					false,
					false,
					false);
			}

			return container;
		}

		private NSSlider CreateSlider(NSView container, WordPredictionOptionTag tag)
		{
			var slider = new TrackableSlider()
			{
				Tag = (int)tag,
				EnableCursor = true,
			};

			// The two-tone cell is used only on macOS 10.15 and later; older systems keep the
			// slider's default cell and colours.
			if (NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 15, 0)))
			{
				NSColor filledColor;
				NSColor unfilledColor;

				if (tag == WordPredictionOptionTag.WordsTermsRatioSlider)
				{
					filledColor = _sliderBlueColor;
					unfilledColor = _sliderGreenColor;
				}
				else
				{
					filledColor = _sliderBlueColor;
					unfilledColor = _sliderPaleColor;
				}

				slider.Cell = new TwoToneSliderCell
				{
					FilledColor = filledColor,
					UnfilledColor = unfilledColor
				};
			}

			// Adds the slider to the container with zero constants; the labels and icons are then
			// anchored to it.
			slider.AddView(
				container,
				container,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				0,
				null,
				0,
				null,
				0,
				null,
				false,
				false,
				false,
				false);

			return slider;
		}

		/// <summary>
		/// Builds the row for source language, swap button and target language. It is stored in
		/// _translationConfigContainer and shown only while translation is available and enabled.
		/// </summary>
		private void CreateTranslationConfigView(EventHandler actionHandler)
		{
			var container = new TranslationConfigViewContainer();

			// Swap languages button
			// Center in superview
			var buttonSwapLanguages = new TrackableButton()
			{
				Bordered = false,
				Title = string.Empty,
				ImagePosition = NSCellImagePosition.ImageOnly,
				Image = NSImage.ImageNamed(SwapLanguagesButtonImageName),
				Tag = (int)WordPredictionOptionTag.SwapTranslationButton,
				EnableCursor = true
			};
			buttonSwapLanguages.Activated += actionHandler;
			buttonSwapLanguages.MouseEnterEvent += MouseEnterEvent;
			buttonSwapLanguages.MouseExitEvent += MouseExitEvent;

			// Source language button
			// Place at the leading edge, fixed width
			var buttonSourceLanguage = new TrackablePopUpButton
			{
				Bordered = true,
				Title = string.Empty,
				ImagePosition = NSCellImagePosition.ImageLeading,
				BezelStyle = NSBezelStyle.TexturedSquare,
				Tag = (int)WordPredictionOptionTag.TranslationSourceButton,
				EnableCursor = true
			};
			// The initializer already set the bezel style, but that setting lives in the cell, and
			// replacing the cell here resets it; that is why BezelStyle is set again after
			// AddView.
			buttonSourceLanguage.Cell = new TruncatedPopUpButtonCell();

			buttonSourceLanguage.Activated += actionHandler;
			buttonSourceLanguage.MouseEnterEvent += MouseEnterEvent;
			buttonSourceLanguage.MouseExitEvent += MouseExitEvent;

			// Target language button
			// Place at the trailing edge, fixed width
			var buttonTargetLanguage = new TrackablePopUpButton
			{
				Bordered = true,
				Title = string.Empty,
				ImagePosition = NSCellImagePosition.ImageLeading,
				BezelStyle = NSBezelStyle.TexturedSquare,
				Tag = (int)WordPredictionOptionTag.TranslationTargetButton,
				EnableCursor = true
			};
			buttonTargetLanguage.Cell = new TruncatedPopUpButtonCell();

			buttonTargetLanguage.Activated += actionHandler;
			buttonTargetLanguage.MouseEnterEvent += MouseEnterEvent;
			buttonTargetLanguage.MouseExitEvent += MouseExitEvent;

			container.SwapLanguagesButton = buttonSwapLanguages;
			container.SourceLanguageButton = buttonSourceLanguage;
			container.TargetLanguageButton = buttonTargetLanguage;

			buttonSwapLanguages.AddView(
				container,
				container,
				container,
				null,
				null,
				null,
				null,
				ButtonSize,
				ButtonSize,
				null,
				null,
				null,
				null,
				null,
				null,
				false,
				false,
				false,
				false);

			// Each language pop-up is fixed at 100×32 points.
			buttonSourceLanguage.AddView(
				container,
				null,
				container,
				null,
				null,
				null,
				null,
				PopUpButtonHeight,
				PopUpButtonWidth,
				null,
				null,
				0,
				null,
				null,
				null,
				false,
				false,
				false,
				false);
			buttonSourceLanguage.BezelStyle = NSBezelStyle.TexturedSquare;

			buttonTargetLanguage.AddView(
				container,
				null,
				container,
				null,
				null,
				null,
				null,
				PopUpButtonHeight,
				PopUpButtonWidth,
				null,
				null,
				null,
				null,
				0,
				null,
				false,
				false,
				false,
				false);
			buttonTargetLanguage.BezelStyle = NSBezelStyle.TexturedSquare;

			_translationConfigContainer = container;
		}

		/// <summary>
		/// Creates the grey edit button and a hidden 6-point red dot anchored to it, and stores
		/// both in fields so UpdateEditTermsButtonAndTermsNotConfiguredWarning can toggle them
		/// later.
		/// </summary>
		private TrackableButton CreateEditTermsButton(
			NSView superview,
			NSView leadingAnchorTo,
			WordPredictionOptionTag tag,
			EventHandler actionHandler)
		{
			var editTermsButton = new TrackableButton()
			{
				Bordered = false,
				Title = string.Empty,
				ImagePosition = NSCellImagePosition.ImageOnly,
				Tag = (int)tag,
				Image = NSImage.ImageNamed(EditTermsButtonImageName).ColorGrey(),
				EnableCursor = true
			};

			editTermsButton.Activated += actionHandler;
			editTermsButton.MouseEnterEvent += MouseEnterEvent;
			editTermsButton.MouseExitEvent += MouseExitEvent;
			editTermsButton.ReadTextEvent += ReadTextEventHandler;

			var termsNotConfiguredWarningView = new NSImageView()
			{
				ImageScaling = NSImageScale.ProportionallyUpOrDown,
				Image = NSImage.ImageNamed(RedDotButtonImageName),
				Hidden = true
			};

			editTermsButton.AddView(
				superview,
				null,
				superview,
				null,
				null,
				leadingAnchorTo,
				null,
				ButtonSize,
				ButtonSize,
				null,
				null,
				ExtraButtonLeadingMargin,
				null,
				null,
				null,
				false,
				false,
				false,
				false);

			// The dot is anchored to the edit button with a 2-point margin and is hidden until the
			// visibility rules say otherwise.
			termsNotConfiguredWarningView.AddView(
				superview,
				null,
				null,
				editTermsButton,
				null,
				editTermsButton,
				null,
				RedDotSize,
				RedDotSize,
				null,
				null,
				RedDotLeadingMargin,
				null,
				null,
				null,
				true,
				false,
				false,
				false);

			_editTermsButton = editTermsButton;
			_termsNotConfiguredWarningView = termsNotConfiguredWarningView;

			return editTermsButton;
		}

		/// <summary>
		/// Dispatches settings items to tag-specific methods, based on sender's Tag attribute
		/// </summary>
		private void OnItemAction(object sender, EventArgs e)
		{
			// Switches report their on/off state. Other buttons, pop-up buttons included, go
			// through HandleButton by tag. A sender of any other type is ignored.
			switch (sender)
			{
				case NSSwitch switchControl:
					// Tag holds the enum value assigned when the control was created, so casting
					// it back picks the handler.
					var switchTag = (WordPredictionOptionTag)(int)switchControl.Tag;
					HandleSwitch(switchTag, switchControl.State == (nint)(long)NSCellStateValue.On);
					return;
				case NSButton buttonControl:
					var buttonTag = (WordPredictionOptionTag)(int)buttonControl.Tag;
					HandleButton(buttonTag);
					return;
			}
		}

		private void HandleSwitch(WordPredictionOptionTag tag, bool state)
		{
			// Logs every switch click before dispatching; tags without a switch handler fall
			// through and do nothing.
			Log.LogDebug(GetType(), $"Word Prediction Settings switch clicked: {tag} {state}");
			switch (tag)
			{
				case WordPredictionOptionTag.CompactModeSwitch:
					CompactModeSwitchActivated(state);
					break;
				case WordPredictionOptionTag.ReadSuggestionsSwitch:
					ReadSuggestionsSwitchActivated(state);
					break;
				case WordPredictionOptionTag.TermsSwitch:
					TermsSwitchActivated(state);
					break;
				case WordPredictionOptionTag.TranslationSwitch:
					TranslationSwitchActivated(state);
					break;
				case WordPredictionOptionTag.EditTermsButton:
				default:
					break;
			}
		}

		private void HandleButton(WordPredictionOptionTag tag)
		{
			// Logs every button click before dispatching; non-button tags fall through and do
			// nothing.
			Log.LogDebug(GetType(), $"Word Prediction Settings button clicked: {tag}");
			switch (tag)
			{
				case WordPredictionOptionTag.EditTermsButton:
					EditTermsButtonActivated();
					break;
				case WordPredictionOptionTag.ResetFontSizeButton:
					ResetFontSizeButtonActivated();
					break;
				case WordPredictionOptionTag.ResetWordsTermsRatioButton:
					ResetWordsTermsRatioButtonActivated();
					break;
				case WordPredictionOptionTag.SwapTranslationButton:
					TranslationSwapButtonActivated();
					break;
				case WordPredictionOptionTag.TranslationSourceButton:
					TranslationSourceButtonActivated();
					break;
				case WordPredictionOptionTag.TranslationTargetButton:
					TranslationTargetButtonActivated();
					break;
				case WordPredictionOptionTag.TranslationSwitch:
				case WordPredictionOptionTag.FontSizeSlider:
				case WordPredictionOptionTag.WordsTermsRatioSlider:
				default:
					break;
			}
		}

		private void CompactModeSwitchActivated(bool state)
		{
			// Writes to the shared settings object, raises both the compact and general settings
			// events, and then re-places the panel beside the parent.
			Settings.IsCompactMode = state;
			CompactStateUpdated?.Invoke(this, Settings);
			WordPredictionSettingsUpdated?.Invoke(this, Settings);
			Relocate();
		}

		private void ReadSuggestionsSwitchActivated(bool state)
		{
			ReadSuggestionsUpdated?.Invoke(this, state);
		}

		private void TermsSwitchActivated(bool state)
		{
			// After updating settings and raising events, the layout is rebuilt so the ratio rows
			// appear or disappear; the window width is not measured again.
			Settings.IsTermsActive = state;
			TermsStateUpdated?.Invoke(this, state);
			WordPredictionSettingsUpdated?.Invoke(this, Settings);
			BuildContentView();
		}

		private void TranslationSwitchActivated(bool state)
		{
			// Ignored when there is no TranslationManager; otherwise the layout is rebuilt so the
			// config row follows the new state.
			var translationManager = TranslationManager;
			if (translationManager == null) return;
			translationManager.SetTranslationsEnabled(state);
			TranslationStateUpdated?.Invoke(this, state);
			BuildContentView();
		}

		private void EditTermsButtonActivated()
		{
			// Asks the parent's parent to open the terms window, then refreshes the edit button's
			// look.
			Parent.Parent.OpenTermsWindow(Parent);
			UpdateEditTermsButtonState(_editTermsButton);
		}

		private void ResetFontSizeButtonActivated()
		{
			// Changing DoubleValue from code does not fire the slider's action, so the update
			// handler is called directly to save and apply the value.
			_fontSizeSliderContainer.Slider.DoubleValue = SliderFontSizeDefault;
			FontSizeSliderValueUpdated(SliderFontSizeDefault);
		}

		private void ResetWordsTermsRatioButtonActivated()
		{
			// Resets the split to 50 percent, updates the slider from that value and tells the
			// parent.
			Settings.TermsPercentage = 50;
			UpdateTermsRatioSlider();
			Parent.WordsTermsRatioUpdated();
		}

		private void UpdateTermsRatioSlider()
		{
			// Ticks run from 0 to the suggestion page size, with the effective base suggestions
			// per page also given to the manager; the label is refreshed afterwards.
			var pageSize = SuggestionViewManager.SliderPageSize;
			var baseSuggestions = SuggestionViewManager.CalculateEffectiveBaseSuggestionsPerPage();

			_wordsTermsRatioSliderManager.SetTickCount(0, pageSize, baseSuggestions);
			UpdateWordsTermsRatioLabel();
		}

		private void UpdateTranslationConfigButtons()
		{
			// Does nothing when there is no manager or no language list. Otherwise both pop-ups
			// are emptied first, so repeated SetStates calls do not add duplicate items.
			var translationManager = TranslationManager;
			var languages = translationManager?.Languages;
			if (languages == null) return;

			_translationConfigContainer.SourceLanguageButton.RemoveAllItems();
			_translationConfigContainer.TargetLanguageButton.RemoveAllItems();

			PopulateLanguagePopup(_translationConfigContainer.SourceLanguageButton, languages, translationManager.GetImageName, translationManager.IsSourceLanguage);
			PopulateLanguagePopup(_translationConfigContainer.TargetLanguageButton, languages, translationManager.GetImageName, translationManager.IsTargetLanguage);
		}

		/// <summary>
		/// Each item shows the display name and keeps the language code as its RepresentedObject,
		/// which the selection handlers read back. The flag image is looked up by country code and
		/// resized to 20. If several languages pass isSelected, the last one stays selected.
		/// </summary>
		private void PopulateLanguagePopup(
			NSPopUpButton popUpButton,
			IList<Language> languages,
			Func<string /* Language code */, string /* Image name */> getImageName,
			Func<string /* Language code */, bool /* Is selected language? */> isSelected)
		{
			foreach (var language in languages)
			{
				popUpButton.AddItem(language.DisplayName);
				popUpButton.LastItem.RepresentedObject = new NSString(language.LanguageCode);

				var image = NSImage.ImageNamed(getImageName(language.LanguageCountryCode));
				if (image is not null)
					popUpButton.LastItem.Image = image.ResizeImage(20);

				if (isSelected(language.LanguageCode))
					popUpButton.SelectItem(popUpButton.LastItem);
			}
		}

		/// <summary>
		/// Selects the first item whose stored code passes isSelected; when none does, the current
		/// selection is kept.
		/// </summary>
		private void SetSelectedLanguageInPopup(NSPopUpButton popUpButton, Func<string /* Language code */, bool /* Is selected language? */> isSelected)
		{
			foreach (var popUpButtonMenuItem in popUpButton.Menu.Items)
			{
				if (popUpButtonMenuItem.RepresentedObject is NSString code && isSelected(code))
				{
					popUpButton.SelectItem(popUpButtonMenuItem);
					return;
				}
			}
		}

		private void TranslationSwapButtonActivated()
		{
			// After the manager swaps the languages, only the selection in each pop-up is updated;
			// the items are not rebuilt.
			var translationManager = TranslationManager;
			if (translationManager == null) return;
			translationManager.SwapButtonActivated();
			SetSelectedLanguageInPopup(_translationConfigContainer.SourceLanguageButton, translationManager.IsSourceLanguage);
			SetSelectedLanguageInPopup(_translationConfigContainer.TargetLanguageButton, translationManager.IsTargetLanguage);
		}

		private void TranslationSourceButtonActivated()
		{
			var translationManager = TranslationManager;
			if (translationManager == null) return;
			// Reads the code stored in the chosen item and passes it to the manager.
			var languageCode = _translationConfigContainer.SourceLanguageButton.SelectedItem.RepresentedObject as NSString;
			translationManager.SetSourceLanguage(languageCode);
		}

		private void TranslationTargetButtonActivated()
		{
			var translationManager = TranslationManager;
			if (translationManager == null) return;
			var languageCode = _translationConfigContainer.TargetLanguageButton.SelectedItem.RepresentedObject as NSString;
			translationManager.SetTargetLanguage(languageCode);
		}

		/// <summary>
		/// Called by the slider manager and by the font size reset button. It saves the size,
		/// refreshes the tick display, raises the settings event and tells the parent.
		/// </summary>
		private void FontSizeSliderValueUpdated(int value)
		{
			Settings.FontSize = value;
			UpdateFontSizeLabel();
			WordPredictionSettingsUpdated?.Invoke(this, Settings);
			Parent.FontSizeUpdated();
		}

		private void WordsTermsRatioValueUpdated(int value)
		{
			// The slider's tick value is turned into a terms percentage by SuggestionViewManager
			// before it is saved.
			Settings.TermsPercentage = SuggestionViewManager.CalculateTermsPercentage(value);
			UpdateWordsTermsRatioLabel();
			Parent.WordsTermsRatioUpdated();
		}

		private void UpdateFontSizeLabel()
		{
			_fontSizeSliderManager.ShowTick();
		}

		private void UpdateWordsTermsRatioLabel()
		{
			_wordsTermsRatioSliderManager.ShowTick();
		}

		/// <summary>
		/// With terms off, the button and dot are both hidden. With terms on and no active terms,
		/// the dot shows and the tooltip becomes the no-terms warning. With terms on and active
		/// terms present, only the button shows, with the edit tooltip.
		/// </summary>
		private void UpdateEditTermsButtonAndTermsNotConfiguredWarning()
		{
			if (!Initialized)
			{
				return;
			}

			_editTermsButton.Hidden = !Settings.IsTermsActive;
			_termsNotConfiguredWarningView.Hidden = _editTermsButton.Hidden || HasActiveTerms;
			_editTermsButton.ToolTip = _termsNotConfiguredWarningView.Hidden ? Resources.EditTermListLabel : Resources.translateNoTermsWarning;
		}

		/// <summary>
		/// The methods below are called from outside to keep the panel in step with changes made
		/// elsewhere.
		/// </summary>
		public void HotkeysStateChanged(object sender, HotkeysState hotkeysState)
		{
			_hotkeysState = hotkeysState;
		}

		public void ReadSuggestionsChanged(object sender, bool state)
		{
			SetReadSuggestionsSwitchState();
		}

		public void TermsStateChanged(object sender, bool state)
		{
			// Re-syncs the switch and rebuilds the layout, because the ratio rows depend on the
			// terms state.
			SetTermsSwitchState();
			BuildContentView();
		}

		public void SelectedTermsChanged(object sender, EventArgs e)
		{
			UpdateEditTermsButtonAndTermsNotConfiguredWarning();
		}

		public void TranslationStateChanged()
		{
			// Re-syncs the switch, recomputes the ratio ticks and then rebuilds the layout to show
			// or hide the config row.
			SetTranslationSwitchState();
			UpdateTermsRatioSlider();
			BuildContentView();
		}

		private void SetCompactSwitchState()
		{
			// NSCellStateValue is converted through long to nint, because that is the type
			// NSSwitch.State uses.
			_compactModeSwitchContainer.Switch.State = (nint)(long)(Settings.IsCompactMode ? NSCellStateValue.On : NSCellStateValue.Off);
		}

		private void SetReadSuggestionsSwitchState()
		{
			_readSuggestionsSwitchContainer.Switch.State = (nint)(long)(Settings.ReadFromWordList ? NSCellStateValue.On : NSCellStateValue.Off);
		}

		private void SetTermsSwitchState()
		{
			_termsSwitchContainer.Switch.State = (nint)(long)(Settings.IsTermsActive ? NSCellStateValue.On : NSCellStateValue.Off);
		}

		private void SetTranslationSwitchState()
		{
			// Shown as Off when there is no TranslationManager.
			_translationSwitchContainer.Switch.State = (nint)(long)(TranslationManager?.GetTranslationsEnabled() == true
					? NSCellStateValue.On
					: NSCellStateValue.Off);
		}

		public void WordPredictionSettingsChanged(object sender, WordPredictionSettings settings)
		{
			// Re-applies every control from the current settings, including clamping the font size
			// and rebuilding the pop-ups.
			SetStates();
		}

		public void AboutToClose()
		{
			// Tells the parent that the panel is closing.
			Parent.SettingsWindowIsAboutToClose();
		}

		internal void UpdateEditTermsButtonState(NSButton button, bool forceHighlight = false)
		{
			// Passes to the button's state update whether the active program's GUI state is
			// IntoWords, along with the image name and the highlight flag.
			var isSupportProgramActive = ActiveProgram.GuiState == GuiState.IntoWords;

			button.UpdateButtonState(EditTermsButtonImageName, isSupportProgramActive, forceHighlight);
		}

		private void MouseExitEvent (object sender, System.EventArgs e)
		{
			// Hover events from buttons and pop-ups are forwarded to the parent.
			Parent.MouseExitEvent(sender, e);
		}

		private void MouseEnterEvent (object sender, System.EventArgs e)
		{
			Parent.MouseEnterEvent(sender, e);
		}

		private void ReleaseDesignerOutlets()
		{
			// Disposes the outlet and clears the reference to it.
			if (ContentView != null)
			{
				ContentView.Dispose();
				ContentView = null;
			}
		}
	}
}
