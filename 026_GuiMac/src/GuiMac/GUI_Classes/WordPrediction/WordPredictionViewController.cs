/*
 * Drives a floating macOS word-suggestion window that shows predicted words, term-list words and
 * an optional translation as clickable rows. It has two layouts: a vertical list with a header and
 * a paging footer, or a compact grid between two side bars. Incoming predictions go to a
 * SuggestionViewManager, which splits them into pages; UpdateWordList then fills the row controls
 * that GenerateUi built, and a click or a hotkey inserts a row's word at the caret of the current
 * IText. Window size, row and column counts and font size live in the shared
 * WordPredictionSettings object, which resizing writes back and the settings window reads. The row
 * controls sit in parallel lists indexed by row, so GenerateUi must run before any render or
 * update touches them, and layout failures fall back to TryReset, which rebuilds the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Shared;
using Shared.EventClasses;
using Shared.Interfaces;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System.Timers;
using GuiMac.Utils;
using Util;
using ElementType = SentenceParser.Element;

namespace GuiMac.GUI_Classes.WordPrediction
{
    /// <summary>
    /// Exposes the class to the Objective-C runtime under this name, which is how the native side
    /// creates it through the NativeHandle constructor below.
    /// </summary>
    [Register("WordPredictionViewController")]
    public class WordPredictionViewController : NSViewController, IWordPredictionGui
    {
        #region Private parameters
        /// <summary>
        /// Looked up on every access rather than cached; here it supplies the log and the resource
        /// manager used to check translation access.
        /// </summary>
        private AppDelegate AppDelegate => AppDelegate.GetAppDelegate();

        /// <summary>
        /// Replaced by a fresh NSBox on every RenderWordList, which is why it is not readonly; the
        /// row containers are laid out inside whichever box is current.
        /// </summary>
        private NSBox _mainList = new NSBox();
        /// <summary>
        /// Its text comes from Resources.NoPredictionsLabel; RenderWordList and both branches of
        /// HideWordListButtons set it hidden.
        /// </summary>
        private readonly NSTextField _noPredictionsLabel = new NSTextField();
        /// <summary>
        /// Enabled, editable and visible only in test mode, where RenderFooter places it between
        /// the resize handles and every edit triggers a demo prediction.
        /// </summary>
        private readonly NSTextField _testTextField = new NSTextField();
        private readonly NSBox _wordListWildcardFooter = new NSBox();

        /// <summary>
        /// List-mode bar across the top holding the drag area and the options and terms buttons;
        /// its HeaderHeight of 36 is half of the 72-point vertical offset used for list-mode window
        /// heights.
        /// </summary>
        private readonly NSView _wordListHeader = new NSView();
        private const int HeaderHeight = 36;
        /// <summary>
        /// List-mode bar across the bottom holding the paging controls and resize handles, or the
        /// test text field when in test mode.
        /// </summary>
        private readonly NSView _wordListFooter = new NSView();
        private const int FooterHeight = 36;

        /// <summary>
        /// Compact-mode left bar, CompactDragBarWidth wide, holding the drag area and the left
        /// resize handle.
        /// </summary>
        private readonly NSView _compactLeadingView = new NSView();
        /// <summary>
        /// Recreated on every compact render and removed at the start of the next RenderWordList,
        /// so old separators never stack up.
        /// </summary>
        private NSBox _compactLeadingSeparator;
        private const int CompactDragBarWidth = 18;

        /// <summary>
        /// Compact-mode right bar, CompactNavigationBarWidth wide, holding the options button, the
        /// right resize handle and, when there is room, the terms button.
        /// </summary>
        private readonly NSView _compactTrailingView = new NSView();
        private NSBox _compactTrailingSeparator;
        private const int CompactNavigationBarWidth = 28;

        /// <summary>
        /// A compact field is at least this multiple of the font size wide; at font size 14 that is
        /// 140 points, and FontSizeUpdated also uses it to work out the old minimum width.
        /// </summary>
        private const int CompactModeFieldWidthMultiplier = 10;
        
        /// <summary>
        /// These lists are parallel and indexed by row: entry i of each belongs to row i.
        /// GenerateUi fills each to WordListNumberOfWords entries, except the separator list, which
        /// holds one extra separator above the first row.
        /// </summary>
        private readonly List<NSView> _wordListContainers = new List<NSView>();
        private readonly List<ButtonWordList> _wordListWords = new List<ButtonWordList>();
        private readonly List<Label> _wordListShortcuts = new List<Label>();
        private readonly List<ButtonLookUpDictionary> _wordListLookupButtons = new List<ButtonLookUpDictionary>();
        private readonly List<NSBox> _wordListIndicators = new List<NSBox>();
        private readonly List<NSBox> _wordListSeparators = new List<NSBox>();
        /// <summary>
        /// Origin per row, kept so the hover handlers can choose the term or the normal background
        /// colour without fetching the suggestion again.
        /// </summary>
        private readonly List<WordOrigin> _wordListFieldOrigins = new List<WordOrigin>();
        /// <summary>
        /// Maps each hotkey to the row it currently activates; cleared and rebuilt on every
        /// UpdateWordList and read by HotkeyPressed.
        /// </summary>
        private readonly List<(HotKeys, int)> _hotkeyWordListIndexList = new List<(HotKeys, int)>();

        // Pagination
        private Label _paginationLabel = new Label("");
        /// <summary>
        /// CreateViews replaces both pagination buttons when the footer is built; these first
        /// instances only keep the fields non-null so UpdateWordList can set Enabled before any
        /// footer exists.
        /// </summary>
        private TrackableButton _paginationPreviousButton = new TrackableButton();
        private TrackableButton _paginationNextButton = new TrackableButton();

        private const int WildcardButtonSize = 21;

        /// <summary>
        /// Created by CreateViews for the list header or the compact trailing bar, so it stays null
        /// until one of those sections has been rendered.
        /// </summary>
        private TrackableButton _optionsButton;

        private TrackableButton _termsButton;

        private const int ColorIndicatorWidth = 2;

        private const int LeftMarginWordListRow = 0;

        private const int RightMarginWordListRow = 4;

        readonly string _optionsButtonImageName = "options";

        readonly string _termsButtonImageName = "terms";

        readonly string _dragIconImageName = "six_vertical_dots";

        readonly string _resizeIconImageName = "resize_handle";

        readonly string _paginationPreviousButtonImageName = "chevron_left";

        readonly string _paginationNextButtonImageName = "chevron_right";

        readonly string _lookupButtonImageName = "dictionary_search";

        private const int PaginationButtonSize = 16;
        private const int PaginationLabelHeight = 16;
        private const int PaginationLabelWidth = 50;

        private const int ResizeHandleSize = 10;

        private const float ResizeHandleMargin = 0.5f;

        /// <summary>
        /// The hotkeys whose ignore flag SetPredictionHotkeys switches as a group; the constructor
        /// fills it with MainList1 to MainList10.
        /// </summary>
        private readonly List<HotKeys> _predictionHotkeys = new List<HotKeys>();

        private ResizeHandleView _resizeHandleLeft;

        private ResizeHandleView _resizeHandleRight;

        /// <summary>
        /// One-shot 300 ms hover timer that triggers reading a word aloud; a System.Timers.Timer
        /// raises Elapsed on a thread-pool thread, not on the main thread.
        /// </summary>
        private readonly Timer _readTimer = new Timer();
        
        /// <summary>
        /// One-shot 200 ms timer started on each appearance; when it fires it raises TextChanged
        /// once, shortly after the window has been shown.
        /// </summary>
        private readonly Timer _delayedTextChangedTimer = new Timer();

        /// <summary>
        /// Shared by the list header and the compact leading bar; CreateViews replaces it for
        /// whichever of the two is being built.
        /// </summary>
        private DragableView _dragView;

        private DragableView _dragGridIcon;

        private const int HorizontalPaginationButtonsMargin = 4;

        private const int HeaderButtonsMargin = 8;

        private const int HorizontalHeaderButtonsMargin = 4;

        private const int SeparatorHeight = 1;

        private const int CompactViewSpacing = 5;

        private TranslationManager _translationManager;

        private const int ImageSize = 20;
        private const int DragGridIconWidth = 10;
        private const int TranslationImageLeadingPadding = 8;
        private const int TranslationImageTrailingPadding = 4;

        private const int TestTextFieldHeight = 20;

        private static readonly NSColor TextColor = Colors.CharcoalGrey;
        private static readonly NSColor ShortcutTextColor = Colors.GraphiteGrey;

        private static readonly NSColor BlueIndicatorColor = Colors.PowderBlue;
        private static readonly NSColor BlueHighlightColor = Colors.AliceBlue;

        private static readonly NSColor GreenIndicatorColor = Colors.TealGreen;
        private static readonly NSColor GreenBackgroundColor = Colors.PaleGreen;
        private static readonly NSColor GreenHighlightColor = Colors.MistGreen;
        private static readonly NSColor OrangeIndicatorColor = Colors.AmberOrange;
        private static readonly NSColor RowDividerColor = Colors.LightGrey;
        private static readonly NSColor MyWordsColor = Colors.PaleLavender;

        private BState _previousTopicWordPredictionState = BState.BUnknown;
        /// <summary>
        /// Whether shortcuts are switched on; decides if the prediction hotkeys are live and
        /// whether rows show their key as a label or in the tooltip.
        /// </summary>
        private bool _isShortCutsActive = true;
        /// <summary>
        /// Row currently under the mouse, or -1; UpdateWordListField uses it to keep that row
        /// highlighted when the list refreshes during a hover.
        /// </summary>
        private int _mainHighlightedTag = -1;
        private int _termsHighlightedTag = -1;

        private const int MainListTotalNumberOfWords = 30;
        /// <summary>
        /// List-mode width bounds in points; DefaultWidthListMode also seeds NormalWindowWidth when
        /// the settings have none.
        /// </summary>
        private const int DefaultWidthListMode = 194;
        private const int MinWindowWidthList = 194;
        private const int MaxWindowWidthList = 1200;

        /// <summary>
        /// Base words get a blue stripe in compact mode; in list mode the stripe is white, the same
        /// as the row background, so ordinary words show no visible stripe there.
        /// </summary>
        private NSColor BaseWordsIndicatorColor 
            => Compact ? BlueIndicatorColor : NSColor.White;
        private NSColor TranslationIndicatorColor 
            => BaseWordsIndicatorColor;
        private NSColor TermsIndicatorColor
            => GreenIndicatorColor;
        private NSColor AlternativeWordsIndicatorColor
            => OrangeIndicatorColor;

        private NSColor HeaderBackgroundColor
            => NSColor.White;
        private NSColor PagingBackgroundColor
            => NSColor.White;
        private NSColor BaseWordsBackgroundColor
            => NSColor.White;
        private NSColor TermsBackgroundColor
            => GreenBackgroundColor;
        private NSColor BaseWordsHighlightColor
            => BlueHighlightColor;
        private NSColor TermsHighlightColor
            => GreenHighlightColor;

        /// <summary>
        /// Both compact field bounds scale with the font; at size 14 the minimum is 10 × 14 = 140
        /// and the maximum 14 × 14 = 196 points.
        /// </summary>
        private int CompactModeMinimumFieldWidth
            => CompactModeFieldWidthMultiplier * WordlistFontSize;
        private int CompactModeMaximumFieldWidth
            => 14 * WordlistFontSize;

        /// <summary>
        /// Non-zero only in test mode, where the window is titled; the frame height minus the
        /// content height is the height of the title bar.
        /// </summary>
        private nfloat TitleBarHeight
            => IsTestMode ? View.Window.Frame.Height - View.Window.ContentLayoutRect.Height : 0;
        /// <summary>
        /// Rows are twice the font size tall, for example 28 points at size 14; the window height
        /// formulas below all build on this.
        /// </summary>
        private int WordListRowHeight
            => WordlistFontSize * 2;
        private nfloat WindowWidth
            => View.Window.Frame.Width;
        /// <summary>
        /// The flag and lookup icons step up from 16 to 20 points once the font size passes 14.
        /// </summary>
        private int FlagHeight
            => WordlistFontSize <= 14 ? 16 : 20;
        private int LookupImageSize
            => WordlistFontSize <= 14 ? 16 : 20;
        /// <summary>
        /// Zero when dictionary lookup is not allowed, which collapses the lookup column in every
        /// row.
        /// </summary>
        private int LookupButtonViewWidth
            => _allowDictionaryLookup ? LookupImageSize : 0;
        private int WordlistFontSize
            => WordPredictionSettings.FontSize;
        private int ShortcutFontSize
            => WordlistFontSize >= 16 ? 12 : 10;
        /// <summary>
        /// One page of suggestions plus the slots reserved for a translation; the translation
        /// always takes the last of these rows, at TranslationWordIndex.
        /// </summary>
        private int WordListNumberOfWords
            => _suggestionViewManager.PageSize + _suggestionViewManager.SlotsForTranslation;
        private int TranslationWordIndex
            => WordListNumberOfWords - 1;
        /// <summary>
        /// Works out the same as MinWindowWidthCompact, since 5 + 10 = 15; at size 14 it is 2 × 140
        /// + 15 + 18 + 28 = 341 points.
        /// </summary>
        private int CompactWindowDefaultWidth
            => 2 * CompactModeMinimumFieldWidth + 5 + 10 + CompactDragBarWidth + CompactNavigationBarWidth;
        private int MinWindowWidth
            => Compact ? MinWindowWidthCompact : DefaultWidthListMode; 
        private int MinWindowWidthCompact
            => 2 * CompactModeMinimumFieldWidth + 15 + CompactDragBarWidth + CompactNavigationBarWidth;
        private int MaxWindowWidth
            => Compact ? MaxWindowWidthCompact : MaxWindowWidthList; 
        /// <summary>
        /// Width of four columns at the maximum field width; at size 14 that is 4 × 196 + 5 × 5 +
        /// 18 + 28 = 855 points.
        /// </summary>
        private int MaxWindowWidthCompact
            => GetCompactWidthFromColumnCount(4, CompactModeMaximumFieldWidth);

        /// <summary>
        /// Compact: rows plus 5-point gaps around them, e.g. 2 rows at size 14 give 3 × 5 + 2 × 28
        /// = 71. List: each row plus its 1-point separator, plus the top separator, e.g. 10 rows at
        /// size 14 give 29 × 10 + 1 = 291.
        /// </summary>
        private nfloat MainListViewHeight => Compact ? (WordPredictionSettings.NumberOfRowsInCompactList + 1) * 5 + WordPredictionSettings.NumberOfRowsInCompactList * WordListRowHeight : (WordListRowHeight + 1) * WordListNumberOfWords + 1;

        /// <summary>
        /// Adds the 72 points of header and footer in list mode; compact mode has no vertical
        /// chrome, so the window is just the grid.
        /// </summary>
        private nfloat WindowHeight => WindowHeightOffset + MainListViewHeight;
        
        /// <summary>
        /// At size 14 with one translation slot, list mode allows at least 72 + 28 × 2 + 3 = 131
        /// points and compact mode at least 2 × 5 + 28 = 38.
        /// </summary>
        private nfloat MinWindowHeight => Compact
            ? ((MinNumberOfRows + 1) * 5) + (MinNumberOfRows * WordListRowHeight)
            : WindowHeightOffset + (WordListRowHeight * MinNumberOfRows) + ((MinNumberOfRows + 1) * 1);
        
        /// <summary>
        /// Same formulas with the row maximum: at size 14 with one translation slot, list mode
        /// reaches 72 + 28 × 10 + 11 = 363 points and compact mode 3 × 5 + 2 × 28 = 71.
        /// </summary>
        private nfloat MaxWindowHeight => Compact
            ? ((MaxNumberOfRows + 1) * 5) + (MaxNumberOfRows * WordListRowHeight)
            : WindowHeightOffset + (WordListRowHeight * MaxNumberOfRows) + ((MaxNumberOfRows + 1) * 1);

        /// <summary>
        /// The 72 points equal HeaderHeight plus FooterHeight.
        /// </summary>
        private nfloat WindowHeightOffset => Compact ? 0: 72; 
        /// <summary>
        /// List mode needs room for one suggestion row plus any translation slots; compact mode
        /// allows one or two rows.
        /// </summary>
        private nfloat MinNumberOfRows => Compact ? 1 : 1 + _suggestionViewManager.SlotsForTranslation;
        private nfloat MaxNumberOfRows => Compact ? 2 : 9 + _suggestionViewManager.SlotsForTranslation;
        
        /// <summary>
        /// Falls back to "da-DK" when there is no profile handler or it returns null; this is the
        /// language passed along when a hovered word is read.
        /// </summary>
        private string _profileLanguage => _profileHandler?.GetCurrentProfileLocale() ?? "da-DK";

        /// <summary>
        /// Test mode always uses the list layout, whatever the compact setting says.
        /// </summary>
        private bool Compact => WordPredictionSettings.IsCompactMode && !IsTestMode;
        
        // Reading of lists
        private ReadWordContext _wordToReadContext = null;

        // Data source
        private int _currentPageIndex;

        /// <summary>
        /// Holds the word and language waiting for the hover timer; it is set on mouse enter and
        /// cleared on mouse exit or once the word has been read.
        /// </summary>
        private class ReadWordContext
        {
            public string Word { get; set; }
            public string Language { get; set; }

            public ReadWordContext(string word, string language)
            {
                Word = word;
                Language = language;
            }

            /// <summary>
            /// Uses "DK" as the language when none is given.
            /// </summary>
            public ReadWordContext(string word) : this(word, "DK")
            {
            }
        }

        #endregion

        #region Properties

        public event EventHandler ButtonPushed;
        public ViewController Parent { get; set; }

        public event EventHandler WordPredictionAboutToClose;
        public event EventHandler TextChanged;
        public event EventHandler<bool> TermsStateUpdated;

        public ActiveProgram ActiveProgram { get; private set; }

        public IKeyboardLayoutManager KeyboardLayoutManager { get; set; }
        public Shared.EventClasses.WordPredictionSettings WordPredictionSettings
        {
            get => _wordPredictionSettings;
            set
            {
                _wordPredictionSettings = value;

                // Seeds missing widths so AdjustSizeOfWindow and FontSizeUpdated can read them;
                // the compact default depends on the current font size.
                WordPredictionSettings.NormalWindowWidth ??= DefaultWidthListMode;
                WordPredictionSettings.CompactWindowWidth ??= CompactWindowDefaultWidth;

                // Records the font size the compact width was sized for only the first time; from
                // then on FontSizeUpdated compares against it and updates it itself.
                if (_widthScaledToFontSize == 0)
                {
                    _widthScaledToFontSize = _wordPredictionSettings.FontSize;
                }
            }
        }

        public event EventHandler<WordPredictionConfig> WordPredictionConfigUpdating;

        public event EventHandler<Shared.EventClasses.WordPredictionSettings> WordPredictionSettingsUpdated;

        public IUserSettings UserSettings { get; set; }
        public ILog Log { get; private set; }

        public event EventHandler<ActivatedTermsList> ActivatedTermsListChanged;
        
        private bool _areTermsShown;
        public event EventHandler<HotKeyConfig> HotkeyConfigUpdated;
        public event EventHandler<SimpleReadRequest> GuiTextRequest;
        /// <summary>
        /// Every assignment rebuilds the whole row UI through GenerateUi, even when the value is
        /// unchanged.
        /// </summary>
        private bool AreTermsShown
        {
            get => _areTermsShown;
            set
            {
                _areTermsShown = value;
                GenerateUi();
            }
        }
        public event EventHandler<IText> TriggerPrediction;
        
        public event EventHandler<TranslationConfig> TranslationConfigUpdated;

        /// <summary>
        /// False when there is no translation manager or it has no configuration yet.
        /// </summary>
        private bool TranslationsEnabled => _translationManager?.TranslationConfig?.TranslationsEnabled == true;

        // Sidste prediction tekst
        private Prediction_DTO _predictionDto;

        public bool IsTestMode
        {
            // Test mode is stored on the ActiveProgram, so it reads false and ignores writes until
            // ActiveProgramsChanged has supplied one.
            get => ActiveProgram?.TestWordPrediction == BState.BTrue;
            set
            {
                if (ActiveProgram == null)
                {
                    return;
                }

                ActiveProgram.TestWordPrediction = value ? BState.BTrue : BState.BFalse;
                // Clearing the added flags makes the next GenerateUi rebuild header, footer and
                // side bars, because test mode changes what they contain.
                _headerAdded = false;
                _footerAdded = false;
                _leadingViewAdded = false;
                _trailingViewAdded = false;
                AdjustSizeOfWindow();
            }
        }

        // Config
        private WordPredictionConfig _wpConfig;

        private string _dictionaryLanguage;
        private bool _allowDictionaryLookup;
        private IDictionaryGui _dictionaryGui;
        private IProfile _profileHandler;

        /// <summary>
        /// Set by AboutToMinimize and AboutToClose and consumed once by ViewDidDisappear;
        /// _suppressAboutToCloseEvent comes from CloseWindow.
        /// </summary>
        private bool _aboutToMinimize;
        private bool _aboutToClose;
        private bool _suppressAboutToCloseEvent;

        private BState _previousState;

        /// <summary>
        /// Re-entry guard for TryReset, which render failures can call while a reset is already
        /// running.
        /// </summary>
        private bool _isResetting;

        // Globals for config
        private HotKeyConfig _hotkeyConfig;

        private bool _isReadingSuggestions;

        /// <summary>
        /// Drives the active look of the options button and whether the click-outside monitor is
        /// installed.
        /// </summary>
        private bool _isSettingsWindowOpen;
        private NSObject _settingsMouseMonitor;
        /// <summary>
        /// System uptime in seconds at which the click-outside monitor last closed the settings
        /// window; OptionsButtonActivated compares against it.
        /// </summary>
        private double _settingsClosedAt;

        private WordPredictionSettingsWindowController _wordPredictionSettingsWindowController;
        private WordPredictionSettingsViewController _wordPredictionSettingsViewController;
        private Shared.EventClasses.WordPredictionSettings _wordPredictionSettings;
        
        /// <summary>
        /// Font size the compact width was last scaled for; 0 means not yet recorded.
        /// </summary>
        private int _widthScaledToFontSize = 0;

        /// <summary>
        /// Each section is built once and then skipped until its flag is cleared by a mode change,
        /// a test mode toggle or TryReset.
        /// </summary>
        private bool _headerAdded;
        private bool _footerAdded;
        private bool _leadingViewAdded;
        private bool _trailingViewAdded;

        private SuggestionViewManager _suggestionViewManager;

        #endregion

        #region WL-know-the-Gui methods

        /// <summary>
        /// Registers MainList1 to MainList10 as the hotkeys that SetPredictionHotkeys toggles
        /// together.
        /// </summary>
        public WordPredictionViewController(NativeHandle handle) : base(handle)
        {
            _aboutToClose = false;
            _predictionHotkeys.Add(HotKeys.MainList1);
            _predictionHotkeys.Add(HotKeys.MainList2);
            _predictionHotkeys.Add(HotKeys.MainList3);
            _predictionHotkeys.Add(HotKeys.MainList4);
            _predictionHotkeys.Add(HotKeys.MainList5);
            _predictionHotkeys.Add(HotKeys.MainList6);
            _predictionHotkeys.Add(HotKeys.MainList7);
            _predictionHotkeys.Add(HotKeys.MainList8);
            _predictionHotkeys.Add(HotKeys.MainList9);
            _predictionHotkeys.Add(HotKeys.MainList10);
        }

        /// <summary>
        /// Log is assigned only here, so methods that log assume ViewDidLoad has already run.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Log = AppDelegate.Log;
        }

        public override void ViewDidAppear()
        {
            // Sizing comes first so GenerateUi lays the rows out against the final frame.
            AdjustSizeOfWindow();
            GenerateUi();
        }

        public override void ViewWillAppear()
        {
            // The window is styled for the current mode before every appearance, since test mode
            // can change between showings.
            base.ViewWillAppear();
            RetranslateGui();

            // A clear, non-opaque window lets the rounded corners of the view's layer show
            // through.
            View.Window.IsOpaque = false;
            View.Window.BackgroundColor = NSColor.Clear;
            View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;

            if (!IsTestMode)
            {
                // Normal use: a borderless floating panel with rounded, clipped corners and the
                // test field disabled and hidden.
                View.Window.StyleMask = NSWindowStyle.Borderless;
                View.Window.Level = NSWindowLevel.Floating;
                View.WantsLayer = true;
                View.Layer.CornerRadius = 4;
                View.Layer.MasksToBounds = true;
                _testTextField.Enabled = false;
                _testTextField.Editable = false;
                _testTextField.Hidden = true;
            }
            else
            {
                // The user has asked to test word prediction, so we show a title bar with a close button and use it as a window
                View.Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
                View.Window.Level = NSWindowLevel.Floating;
                View.WantsLayer = true;
                View.Layer.CornerRadius = 0;
                View.Layer.MasksToBounds = false;
                _testTextField.Enabled = true;
                _testTextField.Editable = true;
                _testTextField.Hidden = false;
                _testTextField.FocusRingType = NSFocusRingType.None;
                _testTextField.SelectText(this);
                // The delegate is attached once; later appearances reuse it, so the TextChanged
                // handler is never added twice.
                if (_testTextField.Delegate == null)
                {
                    var delegt = new TextFieldDelegate();
                    delegt.TextChanged += TestPredictDelegate_TextChanged;
                    _testTextField.Delegate = delegt;
                }

                // Requests a first demo prediction for whatever is already in the test field.
                TriggerPrediction?.Invoke(this, new WpDemoText("DK", _testTextField.StringValue));
            }

            // A new window delegate is installed on every appearance.
            View.Window.Delegate = new WordPredictionWindowDelegate(View.Window);

            AdjustSizeOfWindow();

            // Unsubscribing before subscribing keeps exactly one handler across repeated
            // appearances.
            _delayedTextChangedTimer.Elapsed -= HandleDelayedTextChangedTimer_Elapsed;
            _delayedTextChangedTimer.Elapsed += HandleDelayedTextChangedTimer_Elapsed;
            _delayedTextChangedTimer.Interval = 200;
            _delayedTextChangedTimer.AutoReset = false;
            _delayedTextChangedTimer.Start();

            // Passing true means ignore, so the prediction hotkeys become live while visible only
            // when shortcuts are active.
            SetPredictionHotkeys(!_isShortCutsActive);
        }
        
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // AppKit frames start at the bottom-left, so the stored Y is the top edge (origin plus
            // height); AdjustSizeOfWindow subtracts the height again, which keeps the top edge
            // fixed when the height changes.
            Parent.LocationsWindow.Prediction.X = (int) View.Window.Frame.Location.X;
            Parent.LocationsWindow.Prediction.Y = (int)View.Window.Frame.Location.Y + (int)View.Window.Frame.Height;

            // Prediction hotkeys are ignored while the window is hidden.
            SetPredictionHotkeys(true);
        }

        protected override void Dispose(bool disposing)
        {
            // Timers are stopped before disposal so no Elapsed callback runs against a disposed
            // controller.
            if (disposing)
            {
                _readTimer?.Stop();
                _readTimer?.Dispose();
                _delayedTextChangedTimer?.Stop();
                _delayedTextChangedTimer?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Must run after WordPredictionSettings is set, because the suggestion manager is built
        /// from the current settings, and before anything uses _suggestionViewManager.
        /// </summary>
        public void Init(IDictionaryGui dictionaryGui, ITranslate translate, IProfile profileHandler)
        {
            _translationManager = new TranslationManager();

            // Without translation access the manager is still created but never initialised or
            // wired to events.
            if (AppDelegate.ResourceManager.HasAccessToTranslation())
            {
                _translationManager.Init(Log, translate);
                _translationManager.TranslateConfigUpdated +=
                    (sender, config) => { TranslationConfigUpdated?.Invoke(sender, config); };
                _translationManager.LookupTranslation += LookupTranslation;

                profileHandler.TranslationConfigChanged += TranslationConfigChanged;

                // The settings controller may have been linked before Init ran, so it is handed
                // the new translation manager here.
                if (_wordPredictionSettingsViewController != null)
                {
                    _wordPredictionSettingsViewController.TranslationManager = _translationManager;
                }
            }

            _suggestionViewManager = new SuggestionViewManager(WordPredictionSettings, _translationManager);

            _dictionaryGui = dictionaryGui;
            _profileHandler = profileHandler;
        }

        /// <summary>
        /// Links the settings window both ways and shares this controller's managers with it; the
        /// suggestion manager is only non-null if Init has already run.
        /// </summary>
        public void SetWordPredictionSettingsControllers(
            WordPredictionSettingsWindowController wordPredictionSettingsWindowController,
            WordPredictionSettingsViewController wordPredictionSettingsViewController)
        {
            _wordPredictionSettingsWindowController = wordPredictionSettingsWindowController;
            _wordPredictionSettingsViewController = wordPredictionSettingsViewController;

            wordPredictionSettingsViewController.Parent = this;
            wordPredictionSettingsViewController.SuggestionViewManager = _suggestionViewManager;
            wordPredictionSettingsViewController.TranslationManager = _translationManager;
        }

        private async void LookupTranslation(object sender, (string Origin, string Translation) args)
        {
            // A dictionary search starts only when both the original and the translation are
            // non-empty.
            if (!string.IsNullOrEmpty(args.Origin) && !string.IsNullOrEmpty(args.Translation))
            {
                await _dictionaryGui.Search(this, args.Origin, args.Translation);
            }
        }

        /// <summary>
        /// Replaces the selection, or the word around the caret, with a translation; unlike
        /// InsertWord it adds no trailing space.
        /// </summary>
        private void InsertTranslation(string translationToInsert)
        {
            if (string.IsNullOrWhiteSpace(translationToInsert))
            {
                Log.LogCritical(GetType(), "Translation to insert is empty.");
                return;
            }

            if (_predictionDto == null)
            {
                Log.LogCritical(GetType(), "Prediction DTO not set.");
                return;
            }

            var txtToUse = _predictionDto.Text;
            // The target text is focused first so the replacement lands in it.
            _predictionDto.Text.SetFocus();
            // For the one source program checked here, text that reports itself non-editable is
            // left untouched.
            if (txtToUse.SourceProgram() == Programs.Pages && !txtToUse.Editable)
            {
                Log.LogDebug(GetType(), "Word not editable... skipping...");
                return;
            }

            // With a selection the cursor is its end; a cursor position of 0 inserts nothing at
            // all.
            var cursorPos = _predictionDto.Text.HasSelection ? _predictionDto.Text.Selection.End : _predictionDto.Text.Caret;
            if (cursorPos > 0)
            {
                if (txtToUse.HasSelection)
                {
                    // A selection is replaced as it is; TextChanged is not raised on this path.
                    txtToUse.Replace(txtToUse.Selection.Start, txtToUse.Selection.End, translationToInsert);
                }
                else
                {
                    // The parser only sees the text from the start up to 100 characters past the
                    // cursor, enough to cover the word around it.
                    var docLen = txtToUse.Document.End;

                    // Now we get a parser
                    var parser = new SentenceParser.TextParser(txtToUse.Text(0, Math.Min(cursorPos + 100, docLen)));

                    // The cursor is clamped to the document end before the iterator is built.
                    cursorPos = Math.Min(cursorPos, docLen);
                    // Now we find the beginning and the end of the active element at the cursor
                    var iter = parser.CreateIterator(cursorPos, ElementType.word);
                    if (iter.Next())
                    {
                        // A cursor up to one position past To still counts as inside the word and
                        // replaces it; if no word is found there, nothing is inserted but
                        // TextChanged is still raised.
                        if (iter.From <= cursorPos && cursorPos <= iter.To + 1)
                        {
                            txtToUse.Replace(iter.From, iter.To, translationToInsert);
                        }
                    }

                    Log.LogDebug(GetType(), "Translation inserted: " + translationToInsert);
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void CloseWindow(bool suppressAboutToCloseEvent)
        {
            // Does nothing for a window that is not visible. Passing true stops ViewDidDisappear
            // from raising WordPredictionAboutToClose for this close.
            if (!View.Window.IsVisible)
                return;

            _suppressAboutToCloseEvent = suppressAboutToCloseEvent;
            View.Window.Close();
        }

        public override void ViewDidDisappear()
        {
            ClearWordList();
            // WordPredictionAboutToClose is raised only for a close flagged by AboutToClose that
            // is not a minimise, not suppressed and not in test mode; all three flags are then
            // reset for the next time.
            if (_aboutToClose && !_aboutToMinimize && !_suppressAboutToCloseEvent && !IsTestMode)
                WordPredictionAboutToClose?.Invoke(this, EventArgs.Empty);
            _suppressAboutToCloseEvent = false;
            _aboutToClose = false;
            _aboutToMinimize = false;

            // Leaving test mode ends the modal session the test window runs in and resets
            // IsTestMode, so the next showing uses the normal style.
            if (IsTestMode)
            {
                IsTestMode = false;
                NSApplication.SharedApplication.StopModal();
            }

            CalculateSizeOfWindow();
        }

        #endregion

        #region Event handlers

        public void ProfileChanged(object sender, ProfileInformation profile)
        {
            // Size, paging and row count all depend on the new profile's settings, so the window
            // is resized, the manager reset and the rows rebuilt and refilled in that order.
            AdjustSizeOfWindow();
            _suggestionViewManager.Reset(WordPredictionSettings);
            GenerateUi();
            UpdateWordList();
        }

        public void HotkeyConfigChanged(object sender, HotKeyConfig config)
        {
            // The last prediction is replayed so shortcut labels and the hotkey map use the new
            // key bindings.
            _hotkeyConfig = config;
            
            if (_predictionDto != null)
                PredictionUpdated(_predictionDto);
        }

        public void HotkeyPressed(HotKeys hotkey)
        {
            Log.LogDebug(GetType(), "called: " + hotkey.ToString());
            // Projecting to a nullable tuple makes FirstOrDefault return null when nothing
            // matches, instead of a default tuple whose index 0 would activate the first row.
            var tag = _hotkeyWordListIndexList
                .Select(p => new (HotKeys, int)?(p))
                .FirstOrDefault(p => p.HasValue && p.GetValueOrDefault().Item1 == hotkey)?.Item2;
            if (!tag.HasValue)
            {
                return;
            }

            var value = tag.GetValueOrDefault();
            Log.LogVariable(GetType(), "value", value.ToString());

            ButtonWordList wordButtonToActivate = null;
            // Guards against a mapped index beyond the current row count.
            if (value >= 0 && value <= WordListNumberOfWords - 1)
            {
                Log.LogDebug(GetType(), "Found main list word");
                wordButtonToActivate = _wordListWords[value];
            }

            // Empty rows are skipped, so a hotkey for an unfilled row does nothing.
            if (wordButtonToActivate == null || wordButtonToActivate.Title == null || wordButtonToActivate.Title.Length == 0)
            {
                return;
            }

            Log.LogVariable(GetType(), "button.Title", wordButtonToActivate.Title);

            Log.LogDebug(GetType(), "Activating");
            WordActivated(wordButtonToActivate);
        }

        public void WordPredictionConfigChanged(object sender, WordPredictionConfig wpConfig)
        {
            _wpConfig = wpConfig;
        }

        public void ReadSuggestionsChanged(object sender, bool state)
        {
            _isReadingSuggestions = state;
        }

        public void TermsStateChanged(object sender, bool state)
        {
            // Only repaints the terms button; the suggestions themselves are not refreshed here.
            UpdateTermsButtonState();
        }

        /// <summary>
        /// Turning translation on or off changes the row count, so the profile is saved and the
        /// settings and suggestion views told first, then limits are recomputed before the window
        /// is resized and the rows rebuilt.
        /// </summary>
        public void TranslationStateChanged(object sender, bool state)
        {
            if (_translationManager != null)
            {
                TranslationConfigChanged(sender, _translationManager.TranslationConfig);
            }

            _profileHandler.SaveCurrentProfile(this, EventArgs.Empty);
            _wordPredictionSettingsViewController.TranslationStateChanged();
            _suggestionViewManager.TranslationStateChanged();

            SetWindowLimits();
            
            AdjustSizeOfWindow();
            _suggestionViewManager.Reset(WordPredictionSettings);
            GenerateUi();
            UpdateWordList();
        }

        /// <summary>
        /// Only clears the section flags; the sections are rebuilt the next time GenerateUi runs.
        /// </summary>
        public void CompactStateChanged(object sender, WordPredictionSettings e)
        {
            _headerAdded = false;
            _footerAdded = false;
            _leadingViewAdded = false;
            _trailingViewAdded = false;
        }

        public void WordPredictionSettingsChanged(object sender, WordPredictionSettings settings)
        {
            WordPredictionSettingsChanged(false, settings);
        }

        private void WordPredictionSettingsChanged(bool resizing, WordPredictionSettings settings)
        {
            WordPredictionSettings = settings;
            // During a live resize the drag is already sizing the window, so AdjustSizeOfWindow is
            // skipped and only the content is rebuilt.
            if (resizing == false)
            {
                AdjustSizeOfWindow();
            }
            _suggestionViewManager.Reset(WordPredictionSettings);
            GenerateUi();
            UpdateWordList();
        }

        public void TermsConfigChanged(object sender, ActiveTermsListConfig config)
        {
            // The terms list is shown whenever at least one terms list is active.
            AreTermsShown = config.GetActiveTerms().Count > 0;
        }

        public void ShouldShowTermsList(object sender, bool shouldShow)
        {
            ShowTermsList(shouldShow);
        }

        public void PredictionChanged(object sender, Prediction_DTO predictions)
        {
            // Predictions can arrive from other threads, so the update is moved onto the main
            // thread before any view is touched.
            InvokeOnMainThread(() =>
            {
                PredictionUpdated(predictions);
            });
        }

        public void ContextChanged(object sender, IText text)
        {
            Log.LogDebug(GetType(), "enter");
            // A new text context starts with an empty word list; rows are hidden when the text has
            // no caret.
            _predictionDto = new Prediction_DTO(text, new WordList());

            ClearWordList();
            HideWordListButtons(!text.HasCaret);

            Log.LogDebug(GetType(), "exit");
        }

        public void ActiveProgramsChanged(object sender, ActiveProgram activeProgram)
        {
            // Null updates are ignored, keeping the previous program and with it the test mode
            // flag.
            if (activeProgram == null) return;
            ActiveProgram = activeProgram;
        }

        public void HotkeysStateChanged(object sender, HotkeysState hotkeysState)
        {
            _isShortCutsActive = hotkeysState.GetActiveState();
            // Each step has its own try, so a failure setting hotkeys still lets the list
            // re-render with or without shortcut labels.
            try
            {
                // Hotkeys stay ignored while the window is hidden, even with shortcuts on.
                SetPredictionHotkeys(!_isShortCutsActive || !View.Window.IsVisible);
            }
            catch (Exception ex)
            {
                Log.LogException(GetType(), "HotkeysStateChanged: Could not set hotkeys", ex);
            }

            try
            {
                RenderWordList();
            }
            catch (Exception ex)
            {
                Log.LogException(GetType(), "HotkeysStateChanged: Could not render word list", ex);
            }
        }

        /// <summary>
        /// async void: the list refresh runs only after Configure has finished, and any exception
        /// from it is not seen by the caller.
        /// </summary>
        public async void TranslationConfigChanged(object sender, TranslationConfig translationConfig)
        {
            if (_translationManager != null)
            {
                await _translationManager.Configure(translationConfig);
                _suggestionViewManager.Reset((TranslateContext)null);
                UpdateWordList();
            }
        }

        public void TranslationChanged(object sender, TranslateContext translateContext)
        {
            // Runs on the main thread and updates the translation manager, the suggestion manager
            // and then the list before telling the settings view.
            InvokeOnMainThread(() =>
            {
                _translationManager?.TranslationChanged(translateContext);

                _suggestionViewManager.Reset(translateContext);

                UpdateWordList();
                _wordPredictionSettingsViewController.WordPredictionSettingsChanged(sender, WordPredictionSettings);
            });
        }

        public void AllowDictionaryLookupChanged(object sender, (bool Allow, string Language) languageSupported)
        {
            // Lookup availability changes the width of the lookup column, so the rows are rebuilt.
            _allowDictionaryLookup = languageSupported.Allow;
            _dictionaryLanguage = languageSupported.Language;

            GenerateUi();
        }

        #endregion

        #region Local event handlers
        internal void AboutToMinimize()
        {
            _aboutToMinimize = true;
        }

        internal void AboutToClose()
        {
            // Marks the next disappearance as a close and closes the settings window along with
            // this one.
            _aboutToClose = true;
            _wordPredictionSettingsWindowController.Close();
        }

        internal void SettingsWindowIsAboutToClose()
        {
            // Undoes SettingsWindowIsAboutToOpen: the options button loses its active look, the
            // click monitor is removed and this window becomes key again.
            _isSettingsWindowOpen = false;
            UpdateOptionsButtonState();

            if (_settingsMouseMonitor != null)
            {
                NSEvent.RemoveMonitor(_settingsMouseMonitor);
                _settingsMouseMonitor = null;
            }

            View.Window.MakeKeyAndOrderFront(this);
        }

        internal void SettingsWindowIsAboutToOpen()
        {
            _isSettingsWindowOpen = true;
            UpdateOptionsButtonState();

            // While settings are open, a local monitor watches left and right clicks in this app;
            // a click in any other window closes settings and records the time, and returning the
            // event lets the click still reach its target.
            _settingsMouseMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown, ev =>
            {
                if (ev.Window != _wordPredictionSettingsWindowController.Window)
                {
                    _settingsClosedAt = NSProcessInfo.ProcessInfo.SystemUptime;
                    _wordPredictionSettingsWindowController.Close();
                }

                return ev;
            });
        }

        #endregion

        #region Common event handling

        internal void DidMove()
        {
            Log.LogDebug(GetType(),
                $"DID MOVE {Parent.LocationsWindow.Prediction.X} - {Parent.LocationsWindow.Prediction.Y}");

            // Stores the top-left corner (Y is origin plus height, since AppKit frames start at
            // the bottom) and lets the parent persist it.
            Parent.LocationsWindow.Prediction.X = (int)View.Window.Frame.X;
            Parent.LocationsWindow.Prediction.Y = (int)View.Window.Frame.Y + (int)View.Window.Frame.Height;

            Parent.DidMove();

            Log.LogDebug(GetType(),
                $"DID MOVE {Parent.LocationsWindow.Prediction.X} - {Parent.LocationsWindow.Prediction.Y}");
        }

        private void ShowTermsList(bool termsShown)
        {
            // Setting AreTermsShown already rebuilds the rows; the window is then resized and the
            // rows laid out once more.
            AreTermsShown = termsShown;
            AdjustSizeOfWindow();
            RenderWordList();
        }

        internal void RaiseWordPredictionConfigUpdated(WordPredictionConfig config)
        {
            WordPredictionConfigUpdating?.Invoke(this, config);
        }

        #endregion

        #region Rendering
        
        /// <summary>
        /// Rescales a saved compact width to a new font size while keeping its column count.
        /// Example, size 14 to 16 at width 341: columns = (341 − 18 − 28 − 5) / 145 = 2; field =
        /// (341 − 46 − 15) / 2 = 140, scaled 140 / 14 × 16 = 160, clamped to 160..224; new width =
        /// 2 × 160 + 15 + 46 = 381.
        /// </summary>
        internal void FontSizeUpdated()
        {
            int newWordlistFontSize = WordPredictionSettings.FontSize;

            if (_widthScaledToFontSize > 0 && newWordlistFontSize != _widthScaledToFontSize)
            {
                int existingWidth = WordPredictionSettings.CompactWindowWidth ?? CompactWindowDefaultWidth;
                int minimumFieldWidthForPreviousFontSize = CompactModeFieldWidthMultiplier * _widthScaledToFontSize;
                int columns = GetCompactColumnCountFromWidth(existingWidth, minimumFieldWidthForPreviousFontSize);
                // The division by columns is integer division done before the scaling, so the
                // field width is truncated first.
                int adjustedFieldWidth = (int)Math.Round((double)((existingWidth - CompactDragBarWidth - CompactNavigationBarWidth - ((columns + 1) * CompactViewSpacing)) / columns) / _widthScaledToFontSize * newWordlistFontSize);
                adjustedFieldWidth = Math.Clamp(adjustedFieldWidth, CompactModeMinimumFieldWidth, CompactModeMaximumFieldWidth);
                int updatedWidth = GetCompactWidthFromColumnCount(columns, adjustedFieldWidth);
                WordPredictionSettings.CompactWindowWidth = updatedWidth;
            }

            // From here on the baseline is the current size, so a repeated call with the same size
            // leaves the compact width alone.
            _widthScaledToFontSize = newWordlistFontSize;

            AdjustSizeOfWindow();
            RenderWordList();
            UpdateWordList();
            WordPredictionSettingsChanged(false, WordPredictionSettings);
            _wordPredictionSettingsViewController.WordPredictionSettingsChanged(this, WordPredictionSettings);
            WordPredictionSettingsUpdated?.Invoke(this, WordPredictionSettings);
            DidMove();
        }
        
        internal void WordsTermsRatioUpdated()
        {
            // Re-splits suggestions after the words-to-terms ratio changed; the settings event
            // here is raised without a null check, so it needs a subscriber.
            _suggestionViewManager.Reset(WordPredictionSettings);
            WordPredictionSettingsUpdated.Invoke(this, WordPredictionSettings);
            UpdateWordList(); 
        }

        private void RetranslateGui()
        {
            View.Window.Title = Resources.CdOrdLabel;
        }

        private void SetWindowLimits()
        {
            // Limits depend on mode, font size and translation slots, so this runs after every
            // GenerateUi and translation change.
            View.Window.MinSize = new CGSize(MinWindowWidth, MinWindowHeight);
            View.Window.MaxSize = new CGSize(MaxWindowWidth, MaxWindowHeight);
            
            Log.LogDebug(GetType(), 
                $"SetWindowLimits: " +
                $"MinWidth={MinWindowWidth}, " +
                $"MaxWidth={MaxWindowWidth}, " +
                $"MinHeight={MinWindowHeight}, " +
                $"MaxHeight={MaxWindowHeight}");
        }

        private void TestPredictDelegate_TextChanged(object sender, EventArgs e)
        {
            // Every edit in the test field requests a new demo prediction for its full current
            // text.
            TriggerPrediction?.Invoke(this, new WpDemoText("DK", _testTextField.StringValue));
        }

        #region Render the interface

        /// <summary>
        /// Tears down all row controls, builds WordListNumberOfWords fresh rows, then renders the
        /// sections and rows and applies window limits.
        /// </summary>
        private void GenerateUi()
        {
            foreach (var button in _wordListWords)
            {
                // Handlers are detached before disposal so a disposed control cannot call back
                // into this controller.
                button.Activated -= WordListWordActivated;
                button.MouseEnterEvent -= WordListButtonMouseEnterEvent;
                button.MouseExitEvent -= WordListButtonMouseExitEvent;
                button.RemoveFromSuperview();
                button.Dispose();
            }

            foreach (var button in _wordListLookupButtons)
            {
                button.Activated -= WordListLookupButton_Activated;
                button.Activated -= TranslationLookupButton_Activated;
                button.MouseEnterEvent -= LookupWordListEnterEvent;
                button.MouseExitEvent -= LookupWordListExitEvent;
                button.RemoveFromSuperview();
                button.Dispose();
            }

            foreach (var view in _wordListContainers)
            {
                view.RemoveFromSuperview();
                view.Dispose();
            }

            foreach (var box in _wordListSeparators)
            {
                box.RemoveFromSuperview();
                box.Dispose();
            }

            foreach (var box in _wordListIndicators)
            {
                box.RemoveFromSuperview();
                box.Dispose();
            }

            foreach (var lbl in _wordListShortcuts)
            {
                lbl.RemoveFromSuperview();
                lbl.Dispose();
            }

            _wordListContainers.Clear();
            _wordListShortcuts.Clear();
            _wordListWords.Clear();
            _wordListSeparators.Clear();
            _wordListIndicators.Clear();
            _wordListLookupButtons.Clear();
            _wordListFieldOrigins.Clear();

            // Separator 0 sits above the first row; separator i + 1 sits under row i, which is the
            // layout GetSurroundingSeparators relies on.
            var lastSeparatorBox = new NSBox();
            _wordListSeparators.Add(lastSeparatorBox);

            for (int i = 0; i < WordListNumberOfWords; i++)
            {
                var container = new NSView();
                _wordListContainers.Add(container);

                var wordButton = new ButtonWordList(ButtonType.NormalWord)
                {
                    Bordered = false,
                    Alignment = NSTextAlignment.Left,
                    FocusRingType = NSFocusRingType.None,
                    EnableCursor = true,
                };
                _wordListWords.Add(wordButton);

                var rowSeparatorBox = new NSBox();
                _wordListSeparators.Add(rowSeparatorBox);

                var indicatorSeparatorBox = new NSBox();
                _wordListIndicators.Add(indicatorSeparatorBox);

                var shortcutLabel = new Label("") 
                { 
                    Alignment = NSTextAlignment.Center,
                    BackgroundColor = NSColor.Clear
                };
                _wordListShortcuts.Add(shortcutLabel);

                // Every row gets a lookup button here; UpdateWordListField later decides which
                // click handler it uses.
                var lookupButton = new ButtonLookUpNormalDictionary(_lookupButtonImageName)
                {
                    Bordered = false, 
                    ImagePosition = NSCellImagePosition.ImageOnly,
                    ImageScaling = NSImageScale.ProportionallyDown,
                    EnableCursor = true
                };
                
                lookupButton.Cell.Image.Size = new CGSize(16, 16); 
                lookupButton.Cell.FocusRingType = NSFocusRingType.None;
                _wordListLookupButtons.Add(lookupButton);

                // Rows start as plain words until UpdateWordListField fills them.
                _wordListFieldOrigins.Add(WordOrigin.Word);
            }

            // The sections are built before the rows because the rows anchor to the header and the
            // compact side bars.
            RenderHeader();
            RenderLeadingView();
            RenderTrailingView();
            RenderFooter();

            RenderWordList();

            SetWindowLimits();
        }

        #endregion

        #region Word List / Action handling
        
        private async void WordListLookupButton_Activated(object sender, EventArgs e)
        {
            if (!(sender is NSButton button))
                return;

            // The lookup button's Tag is its row index, so the word comes from the word button of
            // the same row.
            var word = _wordListWords[(int)button.Tag].Title;
            Log.LogDebug(GetType(), "Word list lookup clicked: " + word);

            if (!string.IsNullOrEmpty(word))
            {
                await _dictionaryGui.Search(this, word, _dictionaryLanguage);
            }
        }

        private async void TranslationLookupButton_Activated(object sender, EventArgs e)
        {
            if (!(sender is NSButton button))
            {
                return;
            }

            // Delegates to the translation manager; nothing happens when there is none.
            _translationManager?.TranslationLookupButtonActivated();
        }

        #endregion

        #region Tech

        void SetIgnoreHotkey(HotKeys key, bool ignore)
        {
            // No-op until a hotkey configuration has arrived.
            if (_hotkeyConfig == null) return;

            HotkeyModel hotkey = _hotkeyConfig.GetHotkey(key);
            hotkey.Ignore = ignore;
            _hotkeyConfig.UpdateHotkey(key, hotkey);
        }

        void SetPredictionHotkeys(bool ignore)
        {
            // HotkeyConfigUpdated is not raised while no configuration is loaded.
            if (_hotkeyConfig == null) return;

            foreach (HotKeys key in _predictionHotkeys)
                SetIgnoreHotkey(key, ignore);

            // raise event
            HotkeyConfigUpdated?.Invoke(this, _hotkeyConfig);
        }

        CGRect CalculateSizeOfWindow()
        {
            var frameRect = new CGRect();
            // Compact height is the grid height from the row setting; list height includes header
            // and footer. Width is the window's current width.
            frameRect.Height = Compact
                ? ((int)WordPredictionSettings.NumberOfRowsInCompactList + 1) * 5 + (int)WordPredictionSettings.NumberOfRowsInCompactList * WordListRowHeight
                : WindowHeight;
            frameRect.Width = WindowWidth;

            frameRect.X = 0;
            frameRect.Y = 0;

            // From macOS 11 on, the returned rectangle's Y is −7 instead of 0.
            if (NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(11, 0, 0)))
            {
                frameRect.Y = -7;
            }

            return frameRect;
        }

        void AdjustSizeOfWindow()
        {
            // Skipped until the parent and its saved locations exist.
            if (Parent == null || Parent.LocationsWindow == null)
            {
                return;
            }

            var sizeOfWindow = CalculateSizeOfWindow();

            // Width comes from the saved width for the current mode, falling back to the current
            // window width.
            sizeOfWindow.Width = Compact
                ? WordPredictionSettings.CompactWindowWidth ?? WindowWidth
                : WordPredictionSettings.NormalWindowWidth ?? WindowWidth;

            var frame = View.Window.Frame;
            // Adds the title bar height, which is non-zero only in test mode.
            frame.Height = sizeOfWindow.Height + TitleBarHeight;
            frame.Width = sizeOfWindow.Width;
            // The window redraws during SetFrame only if it is already on screen.
            bool shouldDisplay = View.Window.IsVisible;
            View.Window.SetFrame(frame, shouldDisplay);

            // The saved Y is the top edge, so subtracting the new frame height gives the bottom
            // edge for the new size.
            var loc = new Shared.Point
            {
                X = Parent.LocationsWindow.Prediction.X,
                Y = Parent.LocationsWindow.Prediction.Y - (int)View.Window.Frame.Height
            };

            WindowToolkit.RelocateWindow(View.Window, loc, true, 0, true);
        }

        /// <summary>
        /// Finds the suggestion behind a row. A Tag of 1 or more is used directly as an index into
        /// the page's full list; when Tag equals Count the indexer throws and the empty catch lets
        /// the title search run. Tag 0 is always resolved by a case-insensitive title match.
        /// </summary>
        Shared.WordEntry GetWordEntry(NSButton button, out int index)
        {
            var wordsFromPrediction = _suggestionViewManager.GetSuggestions(_currentPageIndex)?.GetFullList()
                ?? new List<Shared.WordEntry>();

            index = -1;
            if (wordsFromPrediction?.Count <= 0)
            {
                return null;
            }

            if (button.Tag >= 1 && wordsFromPrediction.Count >= button.Tag)
            {
                try
                {
                    index = (int)button.Tag;
                    return wordsFromPrediction[index];
                }
                catch
                {
                }
            }

            var entry = wordsFromPrediction.Find(t => string.Compare(t.Word, button.Title, true) == 0);
            index = wordsFromPrediction.IndexOf(entry);
            return entry;
        }

        void WordActivated(NSButton button)
        {
            // Empty rows do nothing; otherwise the visible title is what gets inserted, and the
            // entry is only used to tell translations apart.
            if (button.Title == string.Empty)
            {
                return;
            }

            var wordObject = GetWordEntry(button, out var index);
            InsertWord(button.Title, wordObject, index);
        }

        #endregion

        #region Window rendering
        /// <summary>
        /// Rebuilds the main box and lays out the existing rows, as a single column under the
        /// header in list mode or as a grid between the side bars in compact mode. Any exception
        /// triggers TryReset.
        /// </summary>
        private void RenderWordList()
        {
            try
            {
                View.WantsLayer = true;
                View.Layer.BackgroundColor = BaseWordsBackgroundColor.CGColor;

                _compactLeadingSeparator?.RemoveFromSuperview();
                _compactTrailingSeparator?.RemoveFromSuperview();

                // Removing the old box also removes every constraint attached to it, including the
                // fixed width set by ResizeStarted.
                _mainList.RemoveFromSuperview();

                _mainList = new NSBox();
                _mainList.BoxType = NSBoxType.NSBoxCustom;
                _mainList.CornerRadius = 0;
                _mainList.BorderWidth = 0;
                _mainList.FillColor = BaseWordsBackgroundColor;

                if (!Compact)
                {
                    _mainList.AddView(View,
                        heightConstraint: MainListViewHeight);
                }
                else
                {
                    _mainList.AddView(View,
                        leadingAnchorView: _compactLeadingView,
                        trailingAnchorView: _compactTrailingView,
                        heightConstraint: MainListViewHeight);
                }

                _mainList.TitlePosition = NSTitlePosition.NoTitle;
                _mainList.ContentViewMargins = new CGSize(0, 0);

                _noPredictionsLabel.Editable = false;
                _noPredictionsLabel.Bordered = false;
                _noPredictionsLabel.BackgroundColor = NSColor.White;
                _noPredictionsLabel.Selectable = false;
                _noPredictionsLabel.TextColor = NSColor.LightGray;
                _noPredictionsLabel.StringValue = Resources.NoPredictionsLabel;
                _noPredictionsLabel.Hidden = true;
                _noPredictionsLabel.Alignment = NSTextAlignment.Right;
                _noPredictionsLabel.Font = NSFont.SystemFontOfSize(WordlistFontSize);

                if (Compact)
                {
                    _termsButton?.RemoveFromSuperview();
                    // In compact mode the terms button only fits in the trailing bar with two rows
                    // or a font size of 22 or more.
                    if (WordPredictionSettings.NumberOfRowsInCompactList >= 2 || WordPredictionSettings.FontSize >= 22)
                    {
                        _termsButton.AddView(_compactTrailingView,
                            topAnchorView: _compactTrailingView,
                            trailingAnchorView: _optionsButton,
                            widthConstraint: 20,
                            heightConstraint: 20,
                            topAnchorOffset: 4);
                    }
                }

                UpdateOptionsButtonState();
                UpdateTermsButtonState();

                // Every row control is detached first so the anchors below start from scratch.
                foreach (var wordListContainer in _wordListContainers)
                {
                    wordListContainer.RemoveFromSuperview();
                }
                foreach (var wordListIndicator in _wordListIndicators)
                {
                    wordListIndicator.RemoveFromSuperview();
                }
                foreach (var wordListShortcut in _wordListShortcuts)
                {
                    wordListShortcut.RemoveFromSuperview();
                }
                foreach (var wordListButton in _wordListLookupButtons)
                {
                    wordListButton.RemoveFromSuperview();
                }
                foreach (var wordListWord in _wordListWords)
                {
                    wordListWord.RemoveFromSuperview();
                }
                foreach (var wordListSeparator in _wordListSeparators)
                {
                    wordListSeparator.RemoveFromSuperview();
                }

                var containerView = _mainList;
                var subviews = _wordListContainers.ToList();
                var indicators = _wordListIndicators.ToList();
                var wordShortcuts = _wordListShortcuts.ToList();
                var wordLookups = _wordListLookupButtons.ToList();
                var wordList = _wordListWords.ToList();

                // A control list shorter than the container list means GenerateUi did not finish,
                // so the view is rebuilt instead.
                if (indicators.Count < subviews.Count
                    || wordShortcuts.Count < subviews.Count 
                    || wordLookups.Count < subviews.Count
                    || wordList.Count < subviews.Count)
                {
                    Log.LogDebug(GetType(), "RenderWordList: Try Reset");
                    TryReset();
                    return;
                }

                if (!Compact)
                {
                    var separatorBoxes = _wordListSeparators.ToList();

                    // List mode needs one separator more than rows, for the one above the first
                    // row.
                    if (separatorBoxes.Count <= subviews.Count)
                    {
                        Log.LogDebug(GetType(), "RenderWordList: Try Reset");
                        TryReset();
                        return;
                    }

                    // The top separator hangs under the header; each row then hangs under the
                    // separator above it.
                    var lastSeparatorBox = separatorBoxes[0];
                    AddWordListSeparator(lastSeparatorBox, containerView, _wordListHeader);

                    NSView previousSubview = lastSeparatorBox;

                    for (int i = 0; i < subviews.Count; i++)
                    {
                        var subview = subviews[i];
                        var wordIndicatorView = indicators[i];
                        var wordShortcutLabel = wordShortcuts[i];
                        var lookupButton = wordLookups[i];
                        var wordButton = wordList[i];
                        var separator = separatorBoxes[i + 1];

                        var reverseLookup = wordShortcutLabel;
                        var alignTrailingLookupButton = false;

                        var reverseWordEntry = lookupButton;
                        var alignTrailingWordEntry = false;

                        subview.AddView(containerView, topAnchorView: previousSubview, trailingAnchorView: containerView, leadingAnchorView: null, heightConstraint: WordListRowHeight,
                            isFirst: previousSubview == null,
                            bottomAnchorView: null, trailingAnchorOffset: 0, leadingAnchorOffset: 0, topAnchorOffset: 0, bottomAnchorOffset: 0, isLast: true, alignLeading: true);

                        subview.WantsLayer = true;
                        subview.Layer.BorderWidth = 0;
                        AddColorIndicator(wordIndicatorView, subview);

                        AddShortcutLabel(wordShortcutLabel, subview, i);

                        AddLookupButton(lookupButton, subview, reverseLookup, alignTrailingLookupButton, i);

                        AddWordEntryButton(wordButton, subview, wordIndicatorView, reverseWordEntry, alignTrailingWordEntry, i);

                        AddWordListSeparator(separator, containerView, subview);
                        previousSubview = separator;
                    }
                }
                else // Compact mode
                {
                    // Row i sits at column i % columns and grid row i / columns; with 3 columns, i
                    // = 4 is column 1, row 1, anchored below container 1 and beside container 3.
                    var numberOfColumns = WordPredictionSettings.NumberOfColumnsInCompactList;
                    var numberOfRows = WordPredictionSettings.NumberOfRowsInCompactList;

                    for (int i = 0; i < subviews.Count; i++)
                    {
                        var subview = subviews[i];
                        var wordIndicatorView = indicators[i];
                        var lookupButton = wordLookups[i];
                        var wordButton = wordList[i];

                        var column = i % numberOfColumns;
                        var row = i / numberOfColumns;

                        // The first column anchors to the main box's leading edge and the last
                        // column to its trailing edge; the columns between hang off their
                        // neighbours.
                        var alignTrailing = column == 0;
                        var getTopAnchor = row == 0;

                        var topAnchorOrdinal = i - numberOfColumns;
                        var leadingAnchorOrdinal = i - 1;

                        var termsAnchorOrdinal = column == numberOfColumns - 1;

                        var topAnchorView = getTopAnchor ? _mainList : subviews[topAnchorOrdinal];
                        var leadingAnchorView = alignTrailing ? _mainList : subviews[leadingAnchorOrdinal];
                        var trailingAnchorView = termsAnchorOrdinal ? _mainList : null;
                        var alignLeadingAnchor = alignTrailing;

                        subview.AddView(containerView, topAnchorView: topAnchorView, trailingAnchorView: trailingAnchorView, leadingAnchorView: leadingAnchorView,
                            heightConstraint: WordListRowHeight, isFirst: getTopAnchor,
                            bottomAnchorView: null, topAnchorOffset: CompactViewSpacing, bottomAnchorOffset: CompactViewSpacing,
                            leadingAnchorOffset: CompactViewSpacing, trailingAnchorOffset: CompactViewSpacing,
                            isLast: termsAnchorOrdinal, alignLeading: alignTrailing);

                        subview.WantsLayer = true;
                        subview.Layer.BorderWidth = 0;
                        AddColorIndicator(wordIndicatorView, subview);

                        AddLookupButton(lookupButton, subview, subview, true, i);
                        var reverseWordEntry = lookupButton;
                        AddWordEntryButton(wordButton, subview, wordIndicatorView, reverseWordEntry, false, i);
                    }
                    // Vertical lines mark where the side bars meet the grid.
                    _compactLeadingSeparator = AddVerticalSeparator(View, _compactLeadingView, false);
                    _compactTrailingSeparator = AddVerticalSeparator(View, _compactTrailingView, true);

                    // Every field in a row is given the width of the first, so the columns share
                    // the space evenly; the indexing expects at least rows × columns containers.
                    for (int row = 0; row < numberOfRows; row++)
                    {
                        var viewInFirstColumn = subviews[row * numberOfColumns];
                        for (int i = 1; i < numberOfColumns; i++)
                        {
                            subviews[row * numberOfColumns + i].WidthAnchor.ConstraintEqualTo(viewInFirstColumn.WidthAnchor).Active = true;
                        }
                    }
                }

                // Layout is forced now so frames are valid before rows are hidden and shortcut
                // labels are later measured.
                View.LayoutSubtreeIfNeeded();

                // Rows start hidden; UpdateWordList shows them when it has suggestions.
                HideWordListButtons(true);

                RetranslateGui();
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "RenderWordlist failed", e);
                TryReset();
            }
        }

        private void AddColorIndicator(NSBox view, NSView superview)
        {
            // Two-point stripe along the leading edge; it starts in the background colour until
            // UpdateWordListField gives it the origin colour.
            view.AddView(superview, 
                topAnchorView: superview, 
                bottomAnchorView: superview, 
                leadingAnchorView: superview, 
                widthConstraint: 2, 
                leadingAnchorOffset: 0, 
                isFirst: true, 
                isLast: true,
                alignLeading: true);
            
            view.BoxType = NSBoxType.NSBoxCustom;
            view.FillColor = BaseWordsBackgroundColor;
            view.BorderColor = BaseWordsBackgroundColor;
        }

        private void AddShortcutLabel(Label view, NSView superview, int index)
        {
            // Starts at zero width; UpdateWordListField widens it to the measured text when a
            // shortcut is shown.
            view.AddView(
                superview,
                centerYAnchorView: superview,
                trailingAnchorView: superview,
                widthConstraint: 0,
                trailingAnchorOffset: 4,
                alignTrailing: true);
            view.Tag = index;
            view.WantsLayer = true;
            view.Cell.BackgroundColor = NSColor.Clear;
            view.Alignment = NSTextAlignment.Center;
            view.StringValue = string.Empty;
            view.Font = NSFont.SystemFontOfSize(WordlistFontSize);
            view.TextColor = ShortcutTextColor;
        }

        private void AddLookupButton(ButtonLookUpDictionary view, NSView superview, NSView trailingAnchorTo, bool alignTrailing, int index)
        {
            // Width is LookupButtonViewWidth, so the column collapses when lookup is off; removing
            // then adding each handler keeps exactly one subscription across re-renders.
            view.AddView(
                superview,
                topAnchorView: superview,
                bottomAnchorView: superview,
                leadingAnchorView: null,
                trailingAnchorView: trailingAnchorTo,
                widthConstraint: LookupButtonViewWidth,
                isFirst: true,
                isLast: true,
                alignTrailing: alignTrailing);
            view.Tag = index;
            view.WantsLayer = true;
            view.Cell.BackgroundColor = NSColor.Clear;
            view.Alignment = NSTextAlignment.Center;
            view.MouseEnterEvent -= LookupWordListEnterEvent;
            view.MouseExitEvent -= LookupWordListExitEvent;
            view.MouseEnterEvent += LookupWordListEnterEvent;
            view.MouseExitEvent += LookupWordListExitEvent;
        }

        private void AddWordEntryButton(ButtonWordList view, NSView superview, NSView leadingAnchorTo, NSView trailingAnchorTo, bool alignTrailing, int index)
        {
            // The word fills the space between the stripe and the next control; the lowered
            // horizontal compression resistance lets a long word truncate with an ellipsis instead
            // of pushing the shortcut or lookup controls out.
            view.AddView(
                superview,
                topAnchorView: superview,
                bottomAnchorView: superview,
                leadingAnchorView: leadingAnchorTo,
                trailingAnchorView: trailingAnchorTo,
                isFirst: true,
                isLast: true,
                alignTrailing: alignTrailing);

            view.Title = string.Empty;
            view.Tag = index;
            view.Activated -= WordListWordActivated;
            view.MouseEnterEvent -= WordListButtonMouseEnterEvent;
            view.MouseExitEvent -= WordListButtonMouseExitEvent;
            view.Activated += WordListWordActivated;
            view.MouseEnterEvent += WordListButtonMouseEnterEvent;
            view.MouseExitEvent += WordListButtonMouseExitEvent;
            view.Cell.BackgroundColor = NSColor.Clear;
            view.Image = NSImage.ImageNamed("blank.png");
            view.ImagePosition = NSCellImagePosition.ImageLeading;
            view.Font = NSFont.SystemFontOfSize(WordlistFontSize);
            view.ContentTintColor = TextColor;
            view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            view.SetContentCompressionResistancePriority(250f, NSLayoutConstraintOrientation.Horizontal);
        }

        private void AddWordListSeparator(NSBox view, NSView superview, NSView topAnchorTo)
        {
            // One-point line across the list beneath topAnchorTo, raised with ZPosition 2 above
            // the row backgrounds.
            view.AddView(
                superview,
                topAnchorView: topAnchorTo,
                leadingAnchorView: superview,
                trailingAnchorView: superview,
                heightConstraint: 1,
                alignLeading: true,
                alignTrailing: true);
            view.BoxType = NSBoxType.NSBoxCustom;
            view.FillColor = RowDividerColor;
            view.BorderColor = RowDividerColor;
            view.WantsLayer = true;
            view.Layer.ZPosition = 2;
        }

        private NSBox AddVerticalSeparator(NSView superview, NSView leadingAnchorTo, bool alignLeading)
        {
            // One-point vertical line at the edge of a compact side bar; alignLeading picks which
            // edge it attaches to.
            var view = new NSBox();
            view.AddView(
                superview,
                topAnchorView: null,
                leadingAnchorView: leadingAnchorTo,
                bottomAnchorView: null,
                trailingAnchorView: null,
                widthConstraint: 1,
                topAnchorOffset: 0,
                bottomAnchorOffset: 0,
                isLast: false,
                alignLeading: alignLeading);
            view.BoxType = NSBoxType.NSBoxCustom;
            view.BorderColor = RowDividerColor;
            view.FillColor = RowDividerColor;
            view.WantsLayer = true;
            view.Layer.ZPosition = 2;

            return view;
        }

        #endregion

        #region Word prediction list handling

        /// <summary>
        /// Fills the rows from the current page: base suggestions take rows from 0, term
        /// suggestions follow directly after them, and a translation always goes to the last row.
        /// With a page size of 9 and one slot there are 10 rows, and a translation lands in row 9.
        /// </summary>
        private void UpdateWordList()
        {
            try
            {
                Log.LogDebug(GetType(), "enter");
                // A pending hover read is cancelled because the row it refers to is about to
                // change.
                _readTimer.Stop();
                Log.LogDebug(GetType(), "Timer stopped");

                ClearWordList();
                _hotkeyWordListIndexList.Clear();

                HideWordListButtons(_suggestionViewManager.IsEmpty);

                // All shortcut and lookup widths collapse here and are reopened only for filled
                // rows.
                foreach (var label in _wordListShortcuts)
                {
                    label.ChangeWidthConstraint(0);
                }

                foreach (var lookupButton in _wordListLookupButtons)
                {
                    lookupButton.ChangeWidthConstraint(0);
                }

                SuggestionsPage suggestionsPage = _suggestionViewManager.GetSuggestions(_currentPageIndex);
                if (suggestionsPage != null)
                {
                    var baseSuggestions = suggestionsPage.BaseSuggestions.ToList();
                    var termSuggestions = suggestionsPage.TermSuggestions.ToList();

                    // Stripes are cleared first so unused rows show none.
                    for (int i = 0; i < WordListNumberOfWords; ++i)
                    {
                        _wordListIndicators[i].FillColor = NSColor.Clear;
                        _wordListIndicators[i].BorderColor = NSColor.Clear;
                    }

                    var currentListIndex = 0;

                    for (int i = 0; i < baseSuggestions.Count; ++i)
                    {
                        UpdateWordListField(baseSuggestions[i], currentListIndex);
                        currentListIndex++;
                    }

                    for (int i = 0; i < termSuggestions.Count; ++i)
                    {
                        UpdateWordListField(termSuggestions[i], currentListIndex);
                        currentListIndex++;
                    }

                    var translation = suggestionsPage.Translation;
                    if (translation != null)
                    {
                        UpdateWordListField(translation, TranslationWordIndex);
                    }
                    else if (TranslationsEnabled && currentListIndex <= TranslationWordIndex && TranslationWordIndex < _wordListContainers.Count)
                    {
                        _wordListFieldOrigins[TranslationWordIndex] = WordOrigin.Translation;
                        _wordListContainers[TranslationWordIndex].Layer.BackgroundColor = BaseWordsBackgroundColor.CGColor;
                        _wordListIndicators[TranslationWordIndex].FillColor = TranslationIndicatorColor;
                        _wordListIndicators[TranslationWordIndex].BorderColor = TranslationIndicatorColor;
                        AddTranslationImage(TranslationWordIndex);
                    }
                }

                // Previous is enabled for pages 1 to LastPageIndex and Next for pages before
                // LastPageIndex; an index outside those ranges leaves the buttons as they were.
                if (_currentPageIndex == 0)
                {
                    _paginationPreviousButton.Enabled = false;
                }
                else if (_currentPageIndex > 0 && _currentPageIndex <= _suggestionViewManager.LastPageIndex)
                {
                    _paginationPreviousButton.Enabled = true;
                }

                if (_currentPageIndex == _suggestionViewManager.LastPageIndex)
                {
                    _paginationNextButton.Enabled = false;
                }
                else if (_currentPageIndex < _suggestionViewManager.LastPageIndex)
                {
                    _paginationNextButton.Enabled = true;
                }

                UpdatePaginationLabel();
                Log.LogDebug(GetType(), "exit");
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "UpdateWordList failed", e);
                TryReset();
            }
        }

        private void UpdateWordListField(WordEntry item, int listIndex)
        {
            try
            {
                // Writes one suggestion into row listIndex: title, colours, origin, lookup
                // handler, highlight, hotkey and separators; any exception triggers TryReset.
                _wordListWords[listIndex].Title = item.Word;
                _wordListIndicators[listIndex].FillColor = GetWordIndicatorColor(item);
                _wordListIndicators[listIndex].BorderColor = GetWordIndicatorColor(item);

                _wordListWords[listIndex].Tag = listIndex;
                _wordListLookupButtons[listIndex].Tag = listIndex;

                _wordListFieldOrigins[listIndex] = item.WordOrigin;
                _wordListLookupButtons[listIndex].ChangeWidthConstraint(LookupButtonViewWidth);

                var backgroundColor = item.WordOrigin == WordOrigin.Term ? TermsBackgroundColor : BaseWordsBackgroundColor;
                _wordListContainers[listIndex].Layer.BackgroundColor = backgroundColor.CGColor;

                var addedTranslationImage = false;
                if (item.WordOrigin == WordOrigin.Translation)
                {
                    addedTranslationImage = AddTranslationImage(listIndex);
                }

                if (!addedTranslationImage)
                {
                    _wordListWords[listIndex].Image = NSImage.ImageNamed("blank.png");
                }

                if (_allowDictionaryLookup)
                {
                    // Both handlers are removed before one is added, so a row that switches
                    // between translation and word never fires both.
                    _wordListLookupButtons[listIndex].Activated -= WordListLookupButton_Activated;
                    _wordListLookupButtons[listIndex].Activated -= TranslationLookupButton_Activated;
                    if (item.WordOrigin == WordOrigin.Translation)
                    {
                        _wordListLookupButtons[listIndex].Activated += TranslationLookupButton_Activated;
                    }
                    else
                    {
                        _wordListLookupButtons[listIndex].Activated += WordListLookupButton_Activated;
                    }
                }

                // Keeps the hover highlight and lookup icon when the row under the mouse is
                // refreshed.
                if (_mainHighlightedTag == listIndex)
                {
                    var color = item.WordOrigin == WordOrigin.Term ? TermsHighlightColor : BaseWordsHighlightColor;
                    _wordListContainers[listIndex].Layer.BackgroundColor = color.CGColor;
                    _wordListLookupButtons[listIndex].ToggleImage(CanShowDictionaryButton(item.Word));
                }
                else if (_wordListLookupButtons[listIndex].Image != null)
                {
                    _wordListLookupButtons[listIndex].ToggleImage(false);
                }

                // Translation rows always use InsertTranslation; rows 0 to 8 get MainList1 to
                // MainList9, and later rows get no hotkey.
                HotKeys? insertWordHotKey = item.WordOrigin == WordOrigin.Translation
                    ? HotKeys.InsertTranslation 
                    : listIndex switch
                    {
                        0 => HotKeys.MainList1,
                        1 => HotKeys.MainList2,
                        2 => HotKeys.MainList3,
                        3 => HotKeys.MainList4,
                        4 => HotKeys.MainList5,
                        5 => HotKeys.MainList6,
                        6 => HotKeys.MainList7,
                        7 => HotKeys.MainList8,
                        8 => HotKeys.MainList9,
                        _ => null
                    };

                if (insertWordHotKey != null)
                {
                    var hotKey = insertWordHotKey.Value;
                    _hotkeyWordListIndexList.Add((hotKey, listIndex));

                    // List mode shows the key in a label sized to fit its text; compact mode has
                    // no label column and puts it in the tooltip as "word [key]".
                    if (!Compact)
                    {
                        var hotkeyString = _isShortCutsActive ? GetShortcutDisplayString(hotKey) : string.Empty;
                        _wordListShortcuts[listIndex].StringValue = hotkeyString;
                        _wordListShortcuts[listIndex].Font = NSFont.SystemFontOfSize(ShortcutFontSize);
                        _wordListShortcuts[listIndex].SizeToFit();
                        var width = _wordListShortcuts[listIndex].Frame.Width;
                        _wordListShortcuts[listIndex].ChangeWidthConstraint(width);
                        _wordListWords[listIndex].ToolTip = string.Empty;
                    }
                    else
                    {
                        _wordListWords[listIndex].ToolTip = _isShortCutsActive 
                            ? item.Word + " [" + GetShortcutDisplayString(hotKey) + "]"
                            : item.Word;
                    }
                }
                else
                {
                    _wordListWords[listIndex].ToolTip = string.Empty;
                }

                // Filled rows show the separators above and below them, which HideSeparators hid
                // earlier.
                if (!(item.Word.Length == 0))
                {
                    var (lastSeparatorBox, rowSeparatorBox) = GetSurroundingSeparators(listIndex);
                    if (lastSeparatorBox != null) lastSeparatorBox.Hidden = false;
                    if (rowSeparatorBox != null) rowSeparatorBox.Hidden = false;
                }
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "UpdateWordListField failed", e);
                TryReset();
            }
        }
        
        private bool AddTranslationImage(int listIndex)
        {
            // Puts the target-language flag, scaled to FlagHeight and padded 8 and 4 points, in
            // front of the row's text. Returns false when the row does not exist or no flag image
            // is available, so the caller sets the blank image instead.
            if (_wordListWords.Count <= listIndex)
            {
                return false;
            }

            var (lastSeparatorBox, rowSeparator) = GetSurroundingSeparators(listIndex);
            if (lastSeparatorBox != null) lastSeparatorBox.Hidden = false;
            if (rowSeparator != null) rowSeparator.Hidden = false;

            var image = _translationManager?.GetTargetLanguageImage();
            if (image != null)
            {
                _wordListWords[listIndex].Image = image.ResizeImage(FlagHeight).PadImage(TranslationImageLeadingPadding, TranslationImageTrailingPadding);
                return true;
            }

            return false;
        }

        private void UpdatePaginationLabel()
        {
            // Shown one-based, for example "1 / 3" on the first of three pages.
            _paginationLabel.StringValue = $"{(_currentPageIndex + 1)} / {_suggestionViewManager.PageCount}";
        }

        private void HideWordListButtons(bool hide)
        {
            try
            {
                // Hiding keeps only the translation row when translations are on, so its flag
                // placeholder survives an empty prediction. Showing enables every row and shortcut
                // but leaves lookup icons to the hover handlers.
                Log.LogDebug(GetType(), "HideWordListButtons, hide: " + hide);

                if (hide)
                {
                    for (int i = 0; i < _wordListContainers.Count; i++)
                    {
                        var view = _wordListContainers[i];
                        var enable = i == TranslationWordIndex && TranslationsEnabled;
                        view.Hidden = !enable;
                    }

                    for (int i = 0; i < _wordListWords.Count; i++)
                    {
                        var button = _wordListWords[i];
                        var enable = i == TranslationWordIndex && TranslationsEnabled;
                        button.Enabled = enable;
                        button.Hidden = !enable;
                    }

                    for (int i = 0; i < _wordListShortcuts.Count; i++)
                    {
                        var button = _wordListShortcuts[i];
                        button.Enabled = false;
                        button.Hidden = true;
                    }

                    HideSeparators();

                    for (int i = 0; i < _wordListIndicators.Count; i++)
                    {
                        var box = _wordListIndicators[i];
                        var enable = i == TranslationWordIndex && TranslationsEnabled;
                        box.Hidden = !enable;
                    }

                    for (int i = 0; i < _wordListLookupButtons.Count; i++)
                    {
                        _wordListLookupButtons[i].ToggleImage(false);
                    }

                    if (_predictionDto != null)
                    {
                        var hasCaret = _predictionDto.Text.HasCaret;
                        Log.LogDebug(GetType(), "hasCaret: " + hasCaret);
                        _noPredictionsLabel.Hidden = true;
                    }
                }
                else
                {
                    _noPredictionsLabel.Hidden = true;
                    foreach (var v in _wordListContainers)
                    {
                        v.Hidden = false;
                    }

                    foreach (var button in _wordListWords)
                    {
                        button.Enabled = true;
                        button.Hidden = false;
                    }

                    foreach (var button in _wordListShortcuts)
                    {
                        button.Enabled = true;
                        button.Hidden = false;
                    }

                    foreach (var v in _wordListIndicators)
                    {
                        v.Hidden = false;
                    }
                }

                Log.LogDebug(GetType(), "exit");
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "HideWordListButtons failed", e);
                TryReset();
            }
        }

        private void ClearWordList()
        {
            try
            {
                // Resets every row to an empty plain word and restores the blank image on the
                // translation row, without changing visibility.
                for (int i = 0; i < _wordListContainers.Count; i++)
                {
                    _wordListContainers[i].Layer.BackgroundColor = BaseWordsBackgroundColor.CGColor;
                    _wordListFieldOrigins[i] = WordOrigin.Word;
                }

                foreach (var button in _wordListWords)
                {
                    button.Title = string.Empty;
                }

                var translationButton = _wordListWords.ElementAtOrDefault(TranslationWordIndex);
                if (translationButton != null)
                {
                    translationButton.Image = NSImage.ImageNamed("blank.png");
                }

                foreach (var label in _wordListShortcuts)
                {
                    label.StringValue = string.Empty;
                }

                foreach (var button in _wordListLookupButtons)
                {
                    button.Title = string.Empty;
                    button.ToggleImage(false);
                }

                HideSeparators();
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "ClearWordList failed", e);
                TryReset();
            }
        }

        private NSColor GetWordIndicatorColor(WordEntry entry)
        {
            // Alternative words get the orange stripe whatever their origin; otherwise the colour
            // follows the origin, and unknown origins are treated as base words.
            if (entry.WordClass == WordClass.Alternative)
            {
                return AlternativeWordsIndicatorColor;
            }

            switch (entry.WordOrigin)
            {
                case WordOrigin.Word:
                    return BaseWordsIndicatorColor;
                case WordOrigin.MyWord:
                    return MyWordsColor;
                case WordOrigin.Term:
                    return TermsIndicatorColor;
                case WordOrigin.Spell:
                    return BaseWordsIndicatorColor;
                case WordOrigin.Translation:
                    return TranslationIndicatorColor;
                default:
                    return BaseWordsIndicatorColor;
            }
        }

        private void RenderHeader()
        {
            // List-mode only; in compact mode the header is detached and the flag set so it is not
            // looked at again until cleared.
            if (_headerAdded)
            {
                return;
            }

            if (Compact)
            {
                _wordListHeader.RemoveFromSuperview();
                _headerAdded = true;
                return;
            }

            try
            {
                _wordListHeader.WantsLayer = true;
                _wordListHeader.Layer.BackgroundColor = HeaderBackgroundColor.CGColor;

                // Old controls are detached before CreateViews replaces the fields, so no stale
                // control stays in the view.
                _dragView?.RemoveFromSuperview();
                _dragGridIcon?.RemoveFromSuperview();
                _optionsButton?.RemoveFromSuperview();
                _termsButton?.RemoveFromSuperview();
                _wordListHeader?.RemoveFromSuperview();

                CreateViews(WordPredictionSubviewType.Header);

                _wordListHeader.AddView(View, heightConstraint: HeaderHeight);
                _dragView.AddView(_wordListHeader);
                _dragGridIcon.AddView(_wordListHeader, trailingAnchorView: _wordListHeader, leadingAnchorView: null, widthConstraint: DragGridIconWidth * 2, heightConstraint: DragGridIconWidth, leadingAnchorOffset: HeaderButtonsMargin);
                _optionsButton.AddView(_wordListHeader, topAnchorView: _wordListHeader, trailingAnchorView: _wordListHeader, leadingAnchorView: null, widthConstraint: 20, heightConstraint: 20, trailingAnchorOffset: HeaderButtonsMargin);
                _termsButton.AddView(_wordListHeader, topAnchorView: _wordListHeader, trailingAnchorView: _optionsButton, leadingAnchorView: null, widthConstraint: 20, heightConstraint: 20, trailingAnchorOffset: HorizontalHeaderButtonsMargin);

                // Settings cannot be opened from test mode.
                if (IsTestMode)
                {
                    _optionsButton.Enabled = false;
                }

                _headerAdded = true;
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "RenderHeader failed", e);
                TryReset();
            }
        }

        private void RenderFooter()
        {
            // Builds pagination in normal mode, or the test field between the resize handles in
            // test mode.
            if (_footerAdded)
            {
                return;
            }

            if (Compact)
            {
                _wordListFooter.RemoveFromSuperview();
                _footerAdded = true;
                return;
            }

            try
            {
                _wordListFooter.WantsLayer = true;
                _wordListFooter.Layer.BackgroundColor = PagingBackgroundColor.CGColor;

                _testTextField?.RemoveFromSuperview();
                _resizeHandleRight?.RemoveFromSuperview();
                _resizeHandleLeft?.RemoveFromSuperview();
                _paginationLabel?.RemoveFromSuperview();
                _paginationPreviousButton?.RemoveFromSuperview();
                _paginationNextButton?.RemoveFromSuperview();
                _wordListFooter?.RemoveFromSuperview();

                CreateViews(WordPredictionSubviewType.Footer);

                var wordListFooterHeight = FooterHeight;
                _wordListFooter.AddView(View, widthConstraint: 0, heightConstraint: wordListFooterHeight, trailingAnchorOffset: 0, bottomAnchorOffset: 0);
                AddLeftResizeHandle(_wordListFooter);
                AddRightResizeHandle(_wordListFooter);
                if (!IsTestMode)
                {
                    _paginationLabel.AddView(
                        _wordListFooter,
                        trailingAnchorView: _wordListFooter,
                        leadingAnchorView: _wordListFooter,
                        heightConstraint: PaginationLabelHeight,
                        widthConstraint: PaginationLabelWidth);

                    _paginationPreviousButton.AddView(
                        _wordListFooter,
                        trailingAnchorView: _wordListFooter,
                        leadingAnchorView: _paginationLabel,
                        widthConstraint: PaginationButtonSize,
                        heightConstraint: PaginationButtonSize,
                        trailingAnchorOffset: HorizontalPaginationButtonsMargin);

                    _paginationNextButton.AddView(
                        _wordListFooter,
                        trailingAnchorView: _wordListFooter,
                        leadingAnchorView: _paginationLabel,
                        widthConstraint: PaginationButtonSize,
                        heightConstraint: PaginationButtonSize,
                        trailingAnchorOffset: HorizontalPaginationButtonsMargin);
                }
                else
                {
                    _testTextField.AddView(
                        _wordListFooter,
                        centerXAnchorView: _wordListFooter,
                        centerYAnchorView: _wordListFooter,
                        leadingAnchorView: _resizeHandleLeft,
                        trailingAnchorView: _resizeHandleRight,
                        heightConstraint: TestTextFieldHeight);

                    _testTextField.PlaceholderString = Resources.translateWriteTestText;
                }

                _wordListFooter.WantsLayer = true;
                // ZPosition 1 keeps the footer drawn above the rows.
                _wordListFooter.Layer.ZPosition = 1;
                _footerAdded = true;
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "RenderFooter failed", e);
                TryReset();
            }
        }

        private void RenderLeadingView()
        {
            // Compact-only counterpart of RenderHeader for the left bar.
            if (_leadingViewAdded)
            {
                return;
            }

            if (!Compact)
            {
                _compactLeadingView.RemoveFromSuperview();
                _leadingViewAdded = true;
                return;
            }

            try
            {
                _compactLeadingView.WantsLayer = true;
                _compactLeadingView.Layer.BackgroundColor = HeaderBackgroundColor.CGColor;

                _dragView?.RemoveFromSuperview();
                _dragGridIcon?.RemoveFromSuperview();
                _resizeHandleLeft?.RemoveFromSuperview();
                _compactLeadingView.RemoveFromSuperview();

                CreateViews(WordPredictionSubviewType.Leading);

                _compactLeadingView.AddView(View, widthConstraint: CompactDragBarWidth);
                AddLeftResizeHandle(_compactLeadingView);
                _dragView.AddView(_compactLeadingView, topAnchorView: _compactLeadingView, trailingAnchorView: _resizeHandleLeft, leadingAnchorView: null);
                _dragGridIcon.AddView(_compactLeadingView, topAnchorView: _compactLeadingView, trailingAnchorView: _compactLeadingView, leadingAnchorView: _compactLeadingView, widthConstraint: DragGridIconWidth * 2, heightConstraint: DragGridIconWidth);
                _leadingViewAdded = true;
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "RenderLeadingView failed", e);
                TryReset();
            }
        }

        private void RenderTrailingView()
        {
            // Compact-only right bar; the terms button is added later by RenderWordList when there
            // is room.
            if (_trailingViewAdded)
            {
                return;
            }

            if (!Compact)
            {
                _compactTrailingView.RemoveFromSuperview();
                _trailingViewAdded = true;
                return;
            }

            try
            {
                _compactTrailingView.WantsLayer = true;
                _compactTrailingView.Layer.BackgroundColor = HeaderBackgroundColor.CGColor;

                _optionsButton?.RemoveFromSuperview();
                _termsButton?.RemoveFromSuperview();
                _resizeHandleRight?.RemoveFromSuperview();
                _compactTrailingView.RemoveFromSuperview();

                CreateViews(WordPredictionSubviewType.Trailing);

                _compactTrailingView.AddView(View, widthConstraint: CompactNavigationBarWidth);
                _compactTrailingView.WantsLayer = true;
                _compactTrailingView.Layer.ZPosition = 1;

                AddRightResizeHandle(_compactTrailingView);
                
                _optionsButton.AddView(_compactTrailingView, 
                    topAnchorView: _compactTrailingView,
                    trailingAnchorView: _compactTrailingView,
                    widthConstraint: 20,
                    heightConstraint: 20,
                    topAnchorOffset: HorizontalHeaderButtonsMargin,
                    trailingAnchorOffset: HorizontalHeaderButtonsMargin);

                _trailingViewAdded = true;
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "RenderTrailingView failed", e);
                TryReset();
            }
        }

        private void CreateViews(WordPredictionSubviewType viewType)
        {
            // Creates fresh controls for one section and wires their handlers. Sections share
            // fields: header and leading bar share the drag controls, header and trailing bar the
            // options and terms buttons, footer and side bars the resize handles. This works
            // because only one layout's sections are built at a time.
            if (viewType == WordPredictionSubviewType.Header || viewType == WordPredictionSubviewType.Leading)
            {
                _dragView = new DragableView
                {
                    Tag = (int)WordPredictionOptionTag.DragableArea,
                    EnableCursor = true
                };

                _dragGridIcon = new DragableView
                {
                    Image = NSImage.ImageNamed(_dragIconImageName),
                    Tag = (int)WordPredictionOptionTag.GridIcon,
                    EnableCursor = true,
                    ToolTip = Resources.translateDragToMove
                };
                _dragGridIcon.MouseEnterEvent += MouseEnterEvent;
                _dragGridIcon.MouseExitEvent += MouseExitEvent;
                _dragGridIcon.ReadTextEvent += ReadTextEventHandler;
            }

            if (viewType == WordPredictionSubviewType.Header || viewType == WordPredictionSubviewType.Trailing)
            {
                _optionsButton = new TrackableButton
                {
                    Image = NSImage.ImageNamed(_optionsButtonImageName),
                    BezelStyle = NSBezelStyle.SmallSquare,
                    Bordered = false,
                    Tag = (int)WordPredictionOptionTag.OptionsButton,
                    EnableCursor = true,
                    ToolTip = Resources.translateWordSuggestionSettings
                };
                _optionsButton.MouseEnterEvent += MouseEnterEvent;
                _optionsButton.MouseExitEvent += MouseExitEvent;
                _optionsButton.Activated += OptionsButtonActivated;
                _optionsButton.ReadTextEvent += ReadTextEventHandler;

                _termsButton = new TrackableButton()
                {
                    Image = NSImage.ImageNamed(_termsButtonImageName),
                    BezelStyle = NSBezelStyle.SmallSquare,
                    Bordered = false,
                    Tag = (int)WordPredictionOptionTag.TermsButton,
                    EnableCursor = true,
                    ToolTip = Resources.TermsLabel
                };
                _termsButton.MouseEnterEvent += MouseEnterEvent;
                _termsButton.MouseExitEvent += MouseExitEvent;
                _termsButton.Activated += TermsButtonActivated;
                _termsButton.ReadTextEvent += ReadTextEventHandler;
            }

            if (viewType == WordPredictionSubviewType.Footer
                || viewType == WordPredictionSubviewType.Leading)
            {
                _resizeHandleLeft = new ResizeHandleView
                {
                    ResizeFromLeft = true,
                    Tag = (int)WordPredictionOptionTag.ResizeHandleLeft,
                };
                // The left handle resizes from the left edge; both handles feed the same
                // ResizeStarted, ResizeLive and ResizeEnded handlers.
                _resizeHandleLeft.ResizeStarted += ResizeStarted;
                _resizeHandleLeft.ResizeLive += ResizeLive;
                _resizeHandleLeft.ResizeEnded += ResizeEnded;
            }

            if (viewType == WordPredictionSubviewType.Footer 
                || viewType == WordPredictionSubviewType.Trailing)
            {
                _resizeHandleRight = new ResizeHandleView
                {
                    Image = NSImage.ImageNamed(_resizeIconImageName),
                    Tag = (int)WordPredictionOptionTag.ResizeHandleRight,
                };
                _resizeHandleRight.ResizeStarted += ResizeStarted;
                _resizeHandleRight.ResizeLive += ResizeLive;
                _resizeHandleRight.ResizeEnded += ResizeEnded;
            }

            if (viewType == WordPredictionSubviewType.Footer)
            {
                // New label and button instances replace the fields, so later calls to
                // UpdateWordList write to the controls that are on screen.
                _paginationLabel = new Label("").Apply(it =>
                {
                    it.Alignment = NSTextAlignment.Center;
                    it.BackgroundColor = NSColor.Blue;
                });
                UpdatePaginationLabel();

                _paginationPreviousButton = new TrackableButton()
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Bordered = false,
                    Image = NSImage.ImageNamed(_paginationPreviousButtonImageName),
                    ImagePosition = NSCellImagePosition.ImageOnly,
                    Enabled = false,
                    FocusRingType = NSFocusRingType.None,
                    Tag = (int)WordPredictionOptionTag.PaginationPreviousButton,
                    EnableCursor = true,
                }.Apply(it =>
                {
                    it.Cell.BackgroundColor = PagingBackgroundColor;
                    it.MouseEnterEvent += MouseEnterEvent;
                    it.MouseExitEvent += MouseExitEvent;
                    it.Activated += WordListPreviousButtonActivated;
                });

                _paginationNextButton = new TrackableButton()
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Bordered = false,
                    Image = NSImage.ImageNamed(_paginationNextButtonImageName),
                    ImagePosition = NSCellImagePosition.ImageOnly,
                    Enabled = false,
                    FocusRingType = NSFocusRingType.None,
                    Tag = (int)WordPredictionOptionTag.PaginationNextButton,
                    EnableCursor = true,
                }.Apply(it =>
                {
                    it.Cell.BackgroundColor = PagingBackgroundColor;
                    it.MouseEnterEvent += MouseEnterEvent;
                    it.MouseExitEvent += MouseExitEvent;
                    it.Activated += WordListNextButtonActivated;
                });
            }
        }

        private void AddLeftResizeHandle(NSView superView)
        {
            // Ten-point handle half a point in from the bottom-left corner of the given bar.
            _resizeHandleLeft.AddView(superView, heightConstraint: ResizeHandleSize, widthConstraint: ResizeHandleSize, bottomAnchorOffset: ResizeHandleMargin, leadingAnchorOffset: ResizeHandleMargin);
        }

        private void AddRightResizeHandle(NSView superView)
        {
            _resizeHandleRight.AddView(superView, heightConstraint: ResizeHandleSize, widthConstraint: ResizeHandleSize, bottomAnchorOffset: ResizeHandleMargin, trailingAnchorOffset: ResizeHandleMargin);
        }

        #endregion

        #region Common on event call handling

        private void PredictionUpdated(Prediction_DTO predictionDto)
        {
            Log.LogDebug(GetType(), "enter");
            if (_translationManager != null)
            {
                var _ = _translationManager.TranslatedText;
            }

            // Every new prediction starts on page 0; with a selection in the text the rows are
            // hidden and emptied, otherwise the first page is shown.
            _suggestionViewManager.Reset(predictionDto);
            // Kept so later insertions and hotkey replays act on this text.
            _predictionDto = predictionDto;
            _currentPageIndex = 0;

            if (predictionDto.Text.HasSelection)
            {
                HideWordListButtons(true);
                ClearWordList();
            }
            else
            {
                UpdateWordList();
            }

            Log.LogDebug(GetType(), "exit");
        }

        /// <summary>
        /// Convert string to enum
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="str">string to convert to enum</param>
        /// <returns>Returns the converted value.</returns>
        private T ConvertStringToEnum<T>(string str) where T : struct
        {
            // Throws ArgumentException for non-enum types or an empty string; for an enum type a
            // null string fails on Length. Enum.TryParse also accepts numeric strings, so "5"
            // parses even without such a member.
            if (!typeof(T).IsEnum || str.Length == 0)
            {
                throw new ArgumentException();
            }

            if (!Enum.TryParse(str, out T temp))
            {
                throw new FormatException();
            }

            return temp;
        }

        /// <summary>
        /// Try Convert string to enum
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="str">string to convert to enum</param>
        /// <param name="result">The converted value.</param>
        /// <returns>Returns true if string can be converted else false.</returns>
        private bool TryParseConvertStringToEnum<T>(string str, out T result) where T : struct
        {
            // Same checks as ConvertStringToEnum, but failures return false and leave result at
            // its default.
            result = new T();
            if (!typeof(T).IsEnum || str.Length == 0)
            {
                return false;
            }

            return Enum.TryParse(str, out result);
        }

        private string GetShortcutDisplayString(HotKeys hotkey)
        {
            string result = "";

            // Empty when no configuration is loaded or the hotkey is inactive, which leaves the
            // shortcut label blank.
            if (_hotkeyConfig == null)
                return result;

            HotkeyModel currentHotkey = _hotkeyConfig.GetHotkey(hotkey);

            result = currentHotkey.Active ? currentHotkey.HotKeyAsString(KeyboardLayoutManager) : String.Empty;

            return result;
        }

        #endregion

        #region Word List / Action event handling

        private void WordListWordActivated(object sender, EventArgs e)
        {
            // Only buttons are handled; the click goes through the same path as a hotkey.
            if (!(sender is NSButton button))
                return;

            Log.LogDebug(GetType(), "Word list word clicked: " + button.Title + " : " + button.Tag);
            WordActivated(button);
        }

        private void InsertWord(string word, WordEntry entry, int index)
        {
            // Translations go to InsertTranslation; everything else is inserted with a trailing
            // space unless dictation mode is on. Requires both _predictionDto and _wpConfig to be
            // set.
            if (entry?.WordOrigin == WordOrigin.Translation)
            {
                InsertTranslation(word);
                return;
            }

            var txtToUse = _predictionDto.Text;
            _predictionDto.Text.SetFocus();
            var predictionWithSpace = _wpConfig.DictationMode ? word : word + " ";

            if (txtToUse.SourceProgram() == Programs.Pages && !txtToUse.Editable)
            {
                Log.LogDebug(GetType(), "Word not editable... skipping...");
                return;
            }

            // Nothing is inserted without a caret, so a selection alone never receives a word.
            if (_predictionDto.Text.HasCaret)
            {
                var cursorPos = _predictionDto.Text.Caret;
                if (cursorPos >= 0)
                {
                    var docLen = txtToUse.Document.End;

                    // Now we get a parser
                    var parser = new SentenceParser.TextParser(txtToUse.Text(0, Math.Min(cursorPos + 100, docLen)));

                    // Now we find the beginning and the end of the active element at the cursor
                    var iter = parser.CreateIterator(cursorPos, ElementType.word);
                    // A caret between From and To replaces that word; anywhere else the prediction
                    // is inserted at the caret without replacing anything.
                    if (iter.Next() && iter.From <= cursorPos && cursorPos <= iter.To)
                    {
                        txtToUse.Replace(iter.From, iter.To, predictionWithSpace);
                    }
                    else
                    {
                        txtToUse.Replace(cursorPos, cursorPos, predictionWithSpace);
                    }

                    Log.LogDebug(GetType(), "Word inserted: " + predictionWithSpace);
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void WildcardButtonClicked(object sender, EventArgs e)
        {
            // Inserts the button's title at the caret without replacing text, under the same
            // editable and caret checks as InsertWord.
            var button = sender as NSButton;
            if (button == null)
            {
                return;
            }

            Log.LogDebug(GetType(), "Wildcard button clicked: " + button.Title);

            _predictionDto.Text.SetFocus();
            if (_predictionDto.Text.SourceProgram() == Programs.Pages && !_predictionDto.Text.Editable)
            {
                return;
            }

            if (_predictionDto.Text.HasCaret)
            {
                var cursorPos = _predictionDto.Text.Caret;
                if (cursorPos >= 0)
                {
                    _predictionDto.Text.Replace(cursorPos, cursorPos, button.Title);

                    Log.LogDebug(GetType(), "Wildcard inserted: " + button.Title);
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void WordListNextButtonActivated(object sender, EventArgs e)
        {
            Log.LogDebug(GetType(), "Next button clicked at page: " + _currentPageIndex);
            // The bounds are checked before moving, so clicks at either end change nothing.
            if (_currentPageIndex >= _suggestionViewManager.LastPageIndex)
            {
                // Last page reached already
                return;
            }

            ++_currentPageIndex;
            Log.LogDebug(GetType(), "Changing to page: " + _currentPageIndex);
            UpdateWordList();
        }

        private void WordListPreviousButtonActivated(object sender, EventArgs e)
        {
            Log.LogDebug(GetType(), "Previous button clicked at page: " + _currentPageIndex);
            if (_currentPageIndex <= 0)
            {
                // First page reached already
                return;
            }

            --_currentPageIndex;
            Log.LogDebug(GetType(), "Changing to page: " + _currentPageIndex);
            UpdateWordList();
        }

        internal void MouseExitEvent(object sender, EventArgs e)
        {
            // NSPopUpButton derives from NSButton, so it is excluded first; non-button draggable
            // views get an image highlight instead.
            if (sender is NSPopUpButton)
                return;

            if (!(sender is NSButton button))
            {
                if (!(sender is DragableView dragView))
                    return;

                UpdateImage(dragView, false);
                return;
            }

            UpdateButtonState(button, false);
        }

        internal void MouseEnterEvent(object sender, EventArgs e)
        {
            if (sender is NSPopUpButton)
                return;

            if (!(sender is NSButton button))
            {
                if (!(sender is DragableView dragView))
                    return;

                UpdateImage(dragView, true);
                return;
            }

            UpdateButtonState(button, true);
        }

        private void UpdateButtonState(NSButton button, bool forceHighlight)
        {
            // Disabled buttons keep their look. The tag selects the image to highlight, including
            // tags of controls in the settings view, which use that controller's image names.
            if (!button.Enabled)
                return;

            switch ((WordPredictionOptionTag)(int)button.Tag)
            {
                case WordPredictionOptionTag.PaginationPreviousButton:
                    button.UpdateImageHighlight(_paginationPreviousButtonImageName, forceHighlight);
                    break;
                case WordPredictionOptionTag.PaginationNextButton:
                    button.UpdateImageHighlight(_paginationNextButtonImageName, forceHighlight);
                    break;
                case WordPredictionOptionTag.OptionsButton:
                    UpdateOptionsButtonState(forceHighlight);
                    break;
                case WordPredictionOptionTag.TermsButton:
                    UpdateTermsButtonState(forceHighlight);
                    break;
                case WordPredictionOptionTag.EditTermsButton:
                    _wordPredictionSettingsViewController.UpdateEditTermsButtonState(button, forceHighlight);
                    break;
                case WordPredictionOptionTag.ResetFontSizeButton:
                    button.UpdateImageHighlight(_wordPredictionSettingsViewController.ResetFontSizeButtonImageName, forceHighlight);
                    break;
                case WordPredictionOptionTag.ResetWordsTermsRatioButton:
                    button.UpdateImageHighlight(_wordPredictionSettingsViewController.ResetTermsPercentageButtonImageName, forceHighlight);
                    break;
                case WordPredictionOptionTag.SwapTranslationButton:
                    button.UpdateImageHighlight(_wordPredictionSettingsViewController.SwapLanguagesButtonImageName, forceHighlight);
                    break;
            }
        }

        private void UpdateImage(NSImageView view, bool highlight)
        {
            var tag = (int)view.Tag;
            switch ((WordPredictionOptionTag)(tag))
            {
                case WordPredictionOptionTag.GridIcon:
                    view.UpdateImageHighlight(_dragIconImageName, highlight);
                    break;
            }
        }

        private void WordListButtonMouseExitEvent(object sender, EventArgs e)
        {
            try
            {
                // Restores the row's normal background, green for terms, and cancels any pending
                // read.
                if (sender is ButtonWordList button)
                {
                    ToggleDictionaryButton(button, false);
                    var backgroundColor = _wordListFieldOrigins[(int)button.Tag] == WordOrigin.Term ? TermsBackgroundColor : BaseWordsBackgroundColor;
                    _wordListContainers[(int)button.Tag].Layer.BackgroundColor = backgroundColor.CGColor;
                    HandleReadExitFromMouseEnter(button);
                }
            }
            catch (Exception exception)
            {
                Log.LogException(GetType(), "WordListButtonMouseExitEvent failed", exception);
            }
        }

        private void WordListButtonMouseEnterEvent(object sender, EventArgs e)
        {
            try
            {
                if (sender is ButtonWordList button)
                {
                    // Empty rows are neither highlighted nor read.
                    if (string.IsNullOrEmpty(button.Title))
                        return;

                    ToggleDictionaryButton(button, true);
                    var backgroundColor = _wordListFieldOrigins[(int) button.Tag] == WordOrigin.Term ? TermsHighlightColor : BaseWordsHighlightColor;
                    _wordListContainers[(int)button.Tag].Layer.BackgroundColor = backgroundColor.CGColor;
                    HandleReadFromMouseEnter(button, _profileLanguage);
                }
            }
            catch (Exception exception)
            {
                Log.LogException(GetType(), "WordListButtonMouseEnterEvent failed", exception);
            }
        }

        private void LookupWordListEnterEvent(object sender, EventArgs e)
        {
            // Moving onto the lookup button keeps its icon visible for the word in the same row
            // and highlights it.
            if (sender is ButtonLookUpDictionary button)
            {
                ToggleDictionaryButton(button, true);
                ((NSButton)button).UpdateImageHighlight(_lookupButtonImageName, true);
            }
        }

        private void LookupWordListExitEvent(object sender, EventArgs e)
        {
            if (sender is ButtonLookUpDictionary button)
            {
                ((NSButton)button).UpdateImageHighlight(_lookupButtonImageName, false);
                button.ToggleImage(false);
            }
        }

        private void SetButtonCellBackColor(NSButtonCell buttonCell, NSColor color)
        {
            if (buttonCell == null || color == null)
                return;

            buttonCell.BackgroundColor = color;
        }

        private void HandleReadFromMouseEnter(NSButton button, string language, NSColor color = null)
        {
            // A colour is applied only when one is given; reading starts only when reading
            // suggestions is on, after the 300 ms timer.
            if (button == null)
            {
                return;
            }

            // Make sure we have a word to read in the first place
            if (button.Title == string.Empty)
            {
                return;
            }

            SetButtonCellBackColor(button.Cell, color);

            if (!_isReadingSuggestions)
            {
                return;
            }

            _wordToReadContext = new ReadWordContext(button.Title, language);
            CreateReadTimer();
        }

        private void ToggleDictionaryButton(ButtonLookUpDictionary button, bool on)
        {
            try
            {
                // Tag is the row index; if the lookup fails the icon is hidden.
                string title = _wordListWords[(int) button.Tag].Title;
                button.ToggleImage(on && CanShowDictionaryButton(title));
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "Could not set lookup image", e);
                button.ToggleImage(false);
            }
        }

        private bool CanShowDictionaryButton(string text)
        {
            return !string.IsNullOrEmpty(text) && _allowDictionaryLookup;
        }

        private void ToggleDictionaryButton(ButtonWordList button, bool on)
        {
            // Records the hovered row so a refresh keeps its highlight, then shows or hides the
            // lookup icon for it.
            if (button == null)
                return;

            _mainHighlightedTag = (int)button.Tag;
            _termsHighlightedTag = -1;

            button.SwitchImage(_wordListLookupButtons, on && CanShowDictionaryButton(button.Title));
        }

        private void HandleReadExitFromMouseEnter(NSButton button, NSColor color = null)
        {
            // Cancels reading and clears the highlight tags so the next refresh draws rows
            // unhighlighted.
            Log.LogDebug(GetType(), "Mouse exit timer stopped");
            _readTimer.Stop();
            _wordToReadContext = null;
            _mainHighlightedTag = -1;
            _termsHighlightedTag = -1;

            SetButtonCellBackColor(button?.Cell, color);
        }

        #endregion All word list/action event handling

        #region Read the word from list handling

        /// <summary>
        /// Creates the read timer.
        /// </summary>
        private void CreateReadTimer()
        {
            Log.LogDebug(GetType(), "Timer is started");
            // Disabling first makes each hover restart the countdown from zero; the handler is
            // removed before it is added so only one stays attached.
            _readTimer.Enabled = false;
            _readTimer.Interval = 300;
            _readTimer.AutoReset = false;
            _readTimer.Start();
            _readTimer.Elapsed -= HandleReadTimer_Elapsed;
            _readTimer.Elapsed += HandleReadTimer_Elapsed;
        }

        /// <summary>
        /// Timer elapsed has been reached.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">The instance containing the event data.</param>
        private void HandleReadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The field is read once into a local because mouse exit can clear it on the main
            // thread while this runs on a timer thread.
            _readTimer.Stop();
            var wordToReadContext = _wordToReadContext;
            if (wordToReadContext == null)
                return;

            Log.LogDebug(GetType(), "Timer has run out");
            Log.LogDebug(GetType(), "about to read: " + wordToReadContext.Word);

            Parent.InvokeGuiTextRequest(new SimpleReadRequest(wordToReadContext.Language, wordToReadContext.Word, false));
            _wordToReadContext = null;
        }

        private void HandleDelayedTextChangedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Raised once per start because AutoReset is false.
            TextChanged?.Invoke(this, EventArgs.Empty);
            _delayedTextChangedTimer.Stop();
        }

        /// <summary>
        /// Read the specified element
        /// </summary>
        /// <param name="text">The element.</param>
        internal void ReadUiElementText(string text)
        {
            Parent.ReadUiElementText(this, text);
        }

        private void ReadTextEventHandler(object sender, string text)
        {
            ReadUiElementText(text);
        }

        #endregion

        #region Action handling

        private void OptionsButtonActivated(object sender, EventArgs e)
        {
            // A click while settings are visible closes them. If the click-outside monitor has
            // just closed them, the same click reaches this handler within 0.2 seconds and is
            // ignored instead of reopening the window.
            if (_wordPredictionSettingsWindowController.Window.IsVisible)
            {
                _wordPredictionSettingsWindowController.Close();
                return;
            }

            // Fix ensuring window doesn't reopen when user clicks button to dismiss, which in debug seemed to give two clicks
            if (NSProcessInfo.ProcessInfo.SystemUptime - _settingsClosedAt > 0.2)
            {
                _wordPredictionSettingsWindowController.ShowWindow(this);
                _wordPredictionSettingsWindowController.Window.MakeKeyAndOrderFront(this);
                _wordPredictionSettingsWindowController.Window.OrderFrontRegardless();
                _wordPredictionSettingsWindowController.Window.Level = NSWindowLevel.Floating;
            }
        }

        private void TermsButtonActivated(object sender, EventArgs e)
        {
            // Toggles terms in the shared settings, repaints the button, then passes the new value
            // to TermsStateUpdated and WordPredictionSettingsUpdated.
            WordPredictionSettings.IsTermsActive = !WordPredictionSettings.IsTermsActive;
            UpdateTermsButtonState();
            TermsStateUpdated(sender, WordPredictionSettings.IsTermsActive);
            WordPredictionSettingsUpdated?.Invoke(this, WordPredictionSettings);
        }

        private void RemoveMainListTrailingConstraintAndSetWidth()
        {
            // Swaps the main box's trailing constraints for a fixed width equal to its current
            // width, so a compact drag does not stretch the grid; the next RenderWordList replaces
            // the box and drops this constraint.
            var constraintsToRemove = View.Constraints.Where(c => (c.FirstItem == _mainList && c.FirstAttribute == NSLayoutAttribute.Trailing) || (c.SecondItem == _mainList && c.SecondAttribute == NSLayoutAttribute.Trailing)).ToList();
            foreach (var constraintToRemove in constraintsToRemove)
            {
                constraintToRemove.Active = false;
            }

            _mainList.WidthAnchor.ConstraintEqualTo(_mainList.Frame.Width).Active = true;
        }

        private void ResizeStarted(object sender, EventArgs e)
        {
            // A resize always returns to the first page, since the page size can change.
            _currentPageIndex = 0;
            
            if (Compact)
            {
                RemoveMainListTrailingConstraintAndSetWidth();
            }
        }

        private void ResizeLive(object sender, EventArgs e)
        {
            Resize(ended: false);
        }

        private void ResizeEnded(object sender, EventArgs e)
        {
            Resize(ended: true);
            Log.LogDebug(GetType(), 
                $"ResizeEnded, " +
                $"Width: {View.Window.Frame.Width}, " +
                $"MinWindowWidth: {MinWindowWidth}, " +
                $"Columns: {WordPredictionSettings.NumberOfColumnsInCompactList}");
        }

        private void Resize(bool ended)
        {
            // Derives rows (and columns in compact mode) from the dragged size and stores them
            // with the width. List mode at size 14 with one slot: height 363 gives (363 − 72) / 29
            // = 10 entries, so 9 rows. Compact: rows = (h − 5) / 33 clamped to 1..2, so 71 gives
            // 2.
            var h = Math.Clamp((double)View.Window.Frame.Height, MinWindowHeight, MaxWindowHeight);

            if (!Compact)
            {
                var heightWithoutOffset = h - WindowHeightOffset;
                var rowHeight = WordListRowHeight + 1;

                var numberOfEntries = (int)(heightWithoutOffset / rowHeight);
                WordPredictionSettings.NumberOfRowsInMainList = numberOfEntries - _suggestionViewManager.SlotsForTranslation;
                WordPredictionSettings.NormalWindowWidth = (int?)View.Window.Frame.Width;
            }
            else
            {
                var rows = Math.Clamp((int)((h - 5) / ((WordListRowHeight) + 5)), 1, 2);

                var w = Math.Clamp((double)View.Window.Frame.Width, MinWindowWidth, MaxWindowWidth);
                var columns = GetCompactColumnCountFromWidth(w, CompactModeMinimumFieldWidth);

                WordPredictionSettings.NumberOfRowsInCompactList = rows;
                WordPredictionSettings.NumberOfColumnsInCompactList = columns;
                WordPredictionSettings.CompactWindowWidth = (int?)View.Window.Frame.Width;
            }

            // DidMove runs before the settings are applied, so the saved top edge is current when
            // AdjustSizeOfWindow repositions the window.
            if (ended)
            {
                DidMove();
            }

            WordPredictionSettingsChanged(resizing: !ended, settings: WordPredictionSettings);

            if (ended)
            {
                _wordPredictionSettingsViewController.WordPredictionSettingsChanged(this, WordPredictionSettings);
                WordPredictionSettingsUpdated?.Invoke(this, WordPredictionSettings);
            }

            UpdateWordList();
        }

        private int GetCompactColumnCountFromWidth(double width, int minimumFieldWidth)
        {
            // Columns that fit at the given minimum field width, clamped to 2..4; at size 14, 341
            // points give (341 − 51) / 145 = 2 and 700 points give 4.
            return Math.Clamp((int)((width - CompactDragBarWidth - CompactNavigationBarWidth - CompactViewSpacing) / (minimumFieldWidth + CompactViewSpacing)), 2, 4);
        }

        private int GetCompactWidthFromColumnCount(int columnCount, int fieldWidth = -1)
        {
            // Inverse of the column count: fields, one gap more than there are columns, and both
            // bars; 2 columns of 140 give 280 + 15 + 46 = 341.
            int minimumFieldWidth = fieldWidth == -1 ? CompactModeMinimumFieldWidth : fieldWidth;
            return columnCount * minimumFieldWidth + (columnCount + 1) * CompactViewSpacing + CompactDragBarWidth + CompactNavigationBarWidth;
        }

        private void UpdateOptionsButtonState(bool forceHighlight = false)
        {
            // Null until the header or trailing bar has been built; the button looks active while
            // settings are open.
            if (_optionsButton == null)
            {
                return;
            }

            var isActive = _isSettingsWindowOpen;

            _optionsButton.UpdateButtonState(_optionsButtonImageName, isActive, forceHighlight);
        }

        private void UpdateTermsButtonState(bool forceHighlight = false)
        {
            if (_termsButton == null)
            {
                return;
            }

            var isActive = WordPredictionSettings.IsTermsActive;

            _termsButton.UpdateButtonState(_termsButtonImageName, isActive, forceHighlight);
        }

        private (NSBox, NSBox) GetSurroundingSeparators(int wordFieldIndex)
        {
            // Separator i lies above row i and separator i + 1 below it; indexes outside the list
            // come back as null.
            var leadingSeparatorIndex = wordFieldIndex;
            var trailingSeparatorIndex = wordFieldIndex + 1;
            var leadingSeparator = leadingSeparatorIndex >= 0 && leadingSeparatorIndex < _wordListSeparators.Count ? _wordListSeparators[leadingSeparatorIndex] : null;
            var trailingSeparator = trailingSeparatorIndex >= 0 && trailingSeparatorIndex < _wordListSeparators.Count ? _wordListSeparators[trailingSeparatorIndex] : null;
            return (leadingSeparator, trailingSeparator);
        }

        private void HideSeparators()
        {
            // Keeps only the outer separators visible; First and Last need at least one separator,
            // which GenerateUi always adds.
            for (int i = 1; i < _wordListSeparators.Count - 1; ++i)
            {
                _wordListSeparators[i].Hidden = true;
            }

            _wordListSeparators.First().Hidden = false;
            _wordListSeparators.Last().Hidden = false;
        }

        private void TryReset()
        {
            // Clears the section flags so the next build recreates them, then, if visible and not
            // already resetting, rebuilds the rows and content on the main thread; the guard stops
            // failures inside GenerateUi from starting another reset.
            _headerAdded = false;
            _footerAdded = false;
            _leadingViewAdded = false;
            _trailingViewAdded = false;

            Log.LogStandard(GetType(), "TryReset");

            if (!View.Window.IsVisible)
            {
                return;
            }

            if (_isResetting)
            {
                // Don't allow re entry
                return;
            }

            _isResetting = true;

            try
            {
                InvokeOnMainThread(() =>
                {
                    GenerateUi();
                    UpdateWordList();
                });
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "Reset failed", e);
            }
            finally
            {
                _isResetting = false;
            }
        }

        #endregion

        #endregion


        private void ReleaseDesignerOutlets()
        {
        }
    }
}
