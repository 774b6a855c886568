/*
 * Drives a terms editing view whose controls are labelled from translated resources and whose
 * outlets are exposed through getters. ViewDidLoad configures the search field and marks the view
 * loaded. ViewWillAppear then subscribes the parent's read-text handler to the tracked labels and
 * buttons, once only, and re-applies the translated texts. The parent must be assigned before the
 * view appears; otherwise tracking is skipped for that appearance and retried on the next. Until
 * the view has loaded, the search string accessors return empty or do nothing, so they can be
 * called before the outlets exist.
 */
using AppKit;
using Foundation;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;
using Util;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("MyTermContentViewController")]
    public class MyTermContentViewController : NSViewController
    {
        #region Private Fields

        /// <summary>
        /// Set at the end of ViewDidLoad. It guards the search accessors so they don't touch
        /// SearchField before the view has loaded.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Keeps InitTracking from subscribing the parent's handler again when the view reappears,
        /// which would make each ReadTextEvent call it twice.
        /// </summary>
        private bool _trackingInitialized;
        private Shared.ILog _log;

        #endregion
        
        #region Public Properties
        
        /// <summary>
        /// Receives every tracked control's ReadTextEvent through HandleReadTextEvent. While it is
        /// null, InitTracking does nothing.
        /// </summary>
        public MyTermViewController Parent { get; set; }

        #endregion

        #region Constructors
        
        public MyTermContentViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            
            _log = AppDelegate.Log;

            // With SendsWholeSearchString on, the field sends its action when the search is
            // committed (Return or the search button) rather than while the user types.
            var searchFieldCell = SearchField.Cell;
            searchFieldCell.SendsWholeSearchString = true;
            searchFieldCell.SendsSearchStringImmediately = false;

            // Set last, so the search accessors only treat the view as loaded once the cell setup
            // above has run.
            _loaded = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            
            // Runs on every appearance; the guard inside InitTracking makes repeat calls return at
            // once.
            InitTracking();
            RetranslateGui();
        }
        
        #endregion

        /// <summary>
        /// Re-reads every label and button text from Resources each time the view appears.
        /// </summary>
        private void RetranslateGui()
        {
            AddWordsLabel.StringValue = Resources.translateNewTermName;
            AddWordsInfoLabel.StringValue = Resources.translateUseComaTermsMessage;
            WordListLabel.StringValue = Resources.translateCurrentTermsList;
            CancelButton.Title = Resources.CancelButton;
            AddWordButton.Title = Resources.Add;
            ExportButton.Title = Resources.translateExport; 
            SaveButton.Title = Resources.SaveLabel;
            SelectAllButton.Title = Resources.translateSelectAll;
            DeleteButton.Title = Resources.translateDeleteSelected;
        }

        #region Tracking

        /// <summary>
        /// Subscribes the parent's handler to the nine tracked controls at most once per
        /// controller. The search field and the text view are not subscribed.
        /// </summary>
        private void InitTracking()
        {
            var parent = Parent;
            // A null parent returns without setting the flag, so tracking is attempted again on
            // the next ViewWillAppear.
            if (parent == null || _trackingInitialized) return;

            AddWordsLabel.ReadTextEvent += parent.HandleReadTextEvent;
            AddWordsInfoLabel.ReadTextEvent += parent.HandleReadTextEvent;
            WordListLabel.ReadTextEvent += parent.HandleReadTextEvent;
            CancelButton.ReadTextEvent += parent.HandleReadTextEvent;
            AddWordButton.ReadTextEvent += parent.HandleReadTextEvent;
            ExportButton.ReadTextEvent += parent.HandleReadTextEvent;
            SaveButton.ReadTextEvent += parent.HandleReadTextEvent;
            SelectAllButton.ReadTextEvent += parent.HandleReadTextEvent;
            DeleteButton.ReadTextEvent += parent.HandleReadTextEvent;

            _trackingInitialized = true;
        }

        #endregion


        /// <summary>
        /// Sets the select-all checkbox state and passes the same state value to ViewUtils, which
        /// sets the image on the checkbox.
        /// </summary>
        public void SetSelectedWordItemsState(NSCellStateValue state)
        {
            SelectAllButton.State = state;
            
            ViewUtils.SetCheckBoxImage(SelectAllButton, state);
        }
        
        public string GetSearchString()
        {
            // Before ViewDidLoad this returns an empty string instead of reading the search field.
            return !_loaded ? string.Empty : SearchField.StringValue;
        }

        /// <summary>
        /// Does nothing before ViewDidLoad has run.
        /// </summary>
        public void ResetSearch()
        {
            if (_loaded)
            {
                SearchField.StringValue = string.Empty;
            }
        }

        /// <summary>
        /// Returns the fixed value -120 whatever the view's state or size.
        /// </summary>
        public double GetSearchFieldViewOffset()
        {
            return -120;
        }

        /// <summary>
        /// These getters return the outlets directly, so callers get null before the view has
        /// loaded or after ReleaseDesignerOutlets has run.
        /// </summary>
        public TrackableButton GetCancelButton()
        {
            return CancelButton;
        }

        public TrackableButton GetAddWordButton()
        {
            return AddWordButton;
        }

        public TrackableButton GetExportButton()
        {
            return ExportButton;
        }

        public TrackableButton GetSaveButton()
        {
            return SaveButton;
        }

        public TrackableButton GetSelectAllButton()
        {
            return SelectAllButton;
        }

        public TrackableButton GetDeleteButton()
        {
            return DeleteButton;
        }

        public NSTextView GetTermsContentTextView()
        {
            return TermsContentTextView;
        }

        public NSSearchField GetSearchField()
        {
            return SearchField;
        }

        #region Outlets

        [Outlet]
        TrackableButton AddWordButton { get; set; }

        [Outlet]
        TrackableTextField AddWordsInfoLabel { get; set; }

        [Outlet]
        TrackableTextField AddWordsLabel { get; set; }

        [Outlet]
        TrackableButton CancelButton { get; set; }

        [Outlet]
        TrackableButton DeleteButton { get; set; }

        [Outlet]
        TrackableButton ExportButton { get; set; }

        [Outlet]
        TrackableButton SaveButton { get; set; }

        [Outlet]
        NSSearchField SearchField { get; set; }

        [Outlet]
        TrackableButton SelectAllButton { get; set; }

        [Outlet]
        NSTextView TermsContentTextView { get; set; }

        [Outlet]
        TrackableTextField WordListLabel { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its property. The null checks make a second
        /// call a no-op.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AddWordButton != null)
            {
                AddWordButton.Dispose();
                AddWordButton = null;
            }

            if (AddWordsInfoLabel != null)
            {
                AddWordsInfoLabel.Dispose();
                AddWordsInfoLabel = null;
            }

            if (AddWordsLabel != null)
            {
                AddWordsLabel.Dispose();
                AddWordsLabel = null;
            }

            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }

            if (DeleteButton != null)
            {
                DeleteButton.Dispose();
                DeleteButton = null;
            }

            if (ExportButton != null)
            {
                ExportButton.Dispose();
                ExportButton = null;
            }

            if (SaveButton != null)
            {
                SaveButton.Dispose();
                SaveButton = null;
            }

            if (SelectAllButton != null)
            {
                SelectAllButton.Dispose();
                SelectAllButton = null;
            }

            if (TermsContentTextView != null)
            {
                TermsContentTextView.Dispose();
                TermsContentTextView = null;
            }

            if (WordListLabel != null)
            {
                WordListLabel.Dispose();
                WordListLabel = null;
            }

            if (SearchField != null)
            {
                SearchField.Dispose();
                SearchField = null;
            }
        }

        #endregion
    }
}
