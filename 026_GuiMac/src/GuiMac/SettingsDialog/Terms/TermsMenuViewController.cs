/*
 * Shows the terms lists for the category chosen in a pop-up, grouped by subject. The user can
 * search, select and deselect lists, and create, import, export and delete their own "my terms"
 * lists; selection changes are reported through ActivatedTermsListChanged. ReloadData picks an
 * online or local terms-list source, loads its lists, copies the profile's active terms, then runs
 * UpdateCategories, UpdateDataSources and BuildScrollView in that order. UpdateCategories fills
 * the pop-up. UpdateDataSources groups list view models by subject for the selected category, with
 * a synthetic my-terms subject first. BuildScrollView flattens the groups into rows and replaces
 * the collection view.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection.Metadata;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using ObjCRuntime;

using Terms;
using Shared;
using Shared.ViewModels;
using System.Collections.ObjectModel;
using GuiMac.Utils.CollectionViewUtils;
using GuiMac.Utils;
using Util;

using GuiMac.SettingsDialog.Terms.Model;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("TermsMenuViewController")]
    public partial class TermsMenuViewController : NSViewController, Shared.Interfaces.ITermsGui
    {
        /// <summary>
        /// Replaced on every ReloadData: the online controller when the my-terms service is in use,
        /// otherwise the local TermsListsController that DeleteMyTerms casts to.
        /// </summary>
        private ITermsLists _termsLists;
        /// <summary>
        /// Subjects of the current category, sorted with the profile locale's comparer, with the
        /// synthetic my-terms subject always inserted at index 0 after sorting.
        /// </summary>
        readonly List<TermsSubjectViewModel> _subjects = new();
        private ObservableCollection<TermsCategoryViewModel> _categories;
        /// <summary>
        /// Keyed by subject title; every subject in _subjects has an entry, possibly an empty list,
        /// and lists whose subject has no entry are dropped during grouping.
        /// </summary>
        readonly Dictionary<string, List<BaseTermsListViewModel>> _termsListViewModels = new();
        /// <summary>
        /// Ids of selected lists, each mapped to its system-term flag; rebuilt on every ReloadData
        /// as a copy of the profile's ActiveTerms, then edited in place by UpdateData.
        /// </summary>
        Dictionary<string, bool> _selectedTerms = new();

        /// <summary>
        /// Rows currently shown; rebuilt only when BuildScrollView is called with remake set,
        /// otherwise reused as they are.
        /// </summary>
        readonly List<SubjectItem> _subjectItems = new();
        /// <summary>
        /// Translated title that identifies the synthetic subject; BuildScrollView and the my-terms
        /// lookups find it by comparing subject titles against this value.
        /// </summary>
        internal readonly string MyTermsSubject = Resources.translatemyTerms;
        internal readonly string MyTermsCategory = "All";

        /// <summary>
        /// Last text that triggered a search, so pressing Enter again with the same text does not
        /// rebuild the list.
        /// </summary>
        string _lastSearchString = string.Empty;
        private AppDelegate _appDelegate;

        private IProfile _profileHandler;
        private IResourceManager _resourceManager;
        private Shared.Interfaces.IUserSettings _userSettings;
        /// <summary>
        /// Set when the client type is ClientType_IntoWords; GetMyTerms then reads words through
        /// MyTerms.ReadMyTerms instead of the online service.
        /// </summary>
        private bool _isOffline;
        private ILog _log;
        private string _profileLocale;
        /// <summary>
        /// Holds the NewCustomTermsItem created most recently; BuildScrollView replaces it on every
        /// pass that reaches the my-terms subject.
        /// </summary>
        private NewCustomTermsItem _newCustomTermsItem;

        private NSStoryboard _storyboard;
        private NSPopover _optionsPopover;
        private NSCollectionView _collectionView;
        private TermsMenuDataSource _collectionViewDataSource;

        /// <summary>
        /// Read live from the pop-up, so UpdateDataSources filters by whatever title is selected at
        /// the moment it runs.
        /// </summary>
        private string CurrentCategory { get { return CategoryPopUpButton.TitleOfSelectedItem; } }
        /// <summary>
        /// Reset to Resources.All on every reload and category change; with that value
        /// MakeTermsModel accepts lists of any subject in the current category.
        /// </summary>
        private string CurrentSubject { get; set; }

        /// <summary>
        /// Built anew on every read from _profileLocale; it orders subject titles in
        /// UpdateDataSources.
        /// </summary>
        public StringComparer StringComparer { get { return Util.ComparerUtil.GetLocalisedComparer(_profileLocale); } }

        public ViewController ToolBarViewController { get; set; }
        public NSViewController Parent { get; set; }

        public event EventHandler<ActivatedTermsList> ActivatedTermsListChanged;
        public event EventHandler TextChanged;
        public event EventHandler<SimpleReadRequest> GuiTextRequest;
        public event EventHandler SaveCurrentProfile;
        public event EventHandler<string> ReadTextEvent;

        /// <summary>
        /// Id given to the synthetic my-terms subject built by MakeMyTermsSubjectViewModel.
        /// </summary>
        internal const int MyTermsId = -1;

        public TermsMenuViewController(NativeHandle handle) : base(handle) { }

        public override void ViewDidLoad()
        {
            // The services are taken from the app delegate before ReloadData runs, because
            // ReloadData needs them. The storyboard is loaded first as well: the data source
            // created in BuildScrollView instantiates row controllers from it.
            base.ViewDidLoad();

            BackgroundView.WantsLayer = true;
            BackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;

            _appDelegate = AppDelegate.GetAppDelegate();
            _log = AppDelegate.Log;
            _profileHandler = _appDelegate.ProfileHandler;
            _resourceManager = _appDelegate.ResourceManager;
            _userSettings = _appDelegate.UserSettingsController;

            _isOffline = _resourceManager.GetClientType() == Shared.ClientType.ClientType_IntoWords;

            CategoryPopUpButton.Activated += CategoryPopUpButton_Activated;
            OptionsButton.Activated += OptionsButton_Activated;
            SearchTextField.Activated += SearchTextField_Activated;

            CategoryPopUpButton.ReadTextEvent += HandleReadTextEvent;
            OptionsButton.ReadTextEvent += HandleReadTextEvent;
            HeaderLabel.ReadTextEvent += HandleReadTextEvent;

            // Kept for the life of the controller; every row controller is instantiated from this
            // storyboard.
            _storyboard = NSStoryboard.FromName("Terms", default);
            // The first load passes false, so the my-terms subject starts collapsed unless a
            // search string is present.
            ReloadData(false);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Title and header texts are set on each appearance, so they follow the current
            // resource language.
            RetranslateGui();
            // Places this window over the parent's window frame; Parent must be set before the
            // view appears.
            GuiMac.GUI_Classes.WindowToolkit.RelocateWindowOnTopOfFrame(View.Window, Parent.View.Window.Frame);

        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Ends the application's current modal session when the view goes away, so a modal
            // loop running for this window returns.
            NSApplication.SharedApplication.StopModal();

            // Only when the parent window is the profile settings window does closing reopen the
            // settings on the suggestions page.
            if (Parent.View.Window.WindowController is ProfileSettingsWindowController)
            {
                ToolBarViewController.ReopenSettingsOnSuggestionsPage();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the collection view and data source built by BuildScrollView are released here;
            // outlets are handled by the designer part.
            if (disposing)
            {
                _collectionView?.Dispose();
                _collectionViewDataSource?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void RetranslateGui()
        {
            View.Window.Title = Resources.CdOrdLabel;
            HeaderLabel.StringValue = Resources.translateTerms;
        }

        /// <summary>
        /// Rebuilds the list view. With remake, a subject row is created only if it passes the
        /// search. The my-terms subject is tested by its own title, and any other subject needs at
        /// least one of its lists to match. Example: with search text present, every subject that
        /// passes is expanded. With an empty search, only the my-terms subject is expanded, and
        /// only if expandMyTerms is set.
        /// </summary>
        private void BuildScrollView(bool remake, bool expandMyTerms, bool resetSearch)
        {
            if (resetSearch)
            {
                ResetSearch();
            }

            // Read after the optional reset, so a reset search filters with an empty string.
            var searchString = SearchTextField.StringValue;

            if (remake)
            {
                _subjectItems.Clear();

                foreach (var subject in _subjects)
                {
                    var showSubject = false;
                    // Subjects with no entry leave listViewModels null and are then never shown
                    // unless they are the my-terms subject.
                    _termsListViewModels.TryGetValue(subject.Subject, out var listViewModels);

                    if (subject.Subject.Equals(MyTermsSubject))
                    {
                        if (SearchUtils.ShowInSearch(subject.Subject, searchString))
                        {
                            showSubject = true;
                        }
                    }
                    else
                    {
                        if (listViewModels != null)
                        {
                            foreach (var listViewModel in listViewModels)
                            {
                                if (SearchUtils.ShowInSearch(listViewModel, searchString))
                                {
                                    showSubject = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (showSubject)
                    {
                        CreateSubjectItem(subject, searchString);
                        // Last() is the item CreateSubjectItem has just appended, so the expansion
                        // applies to the subject added in this pass.
                        if (searchString.Length > 0 || (expandMyTerms && _subjectItems.Last().SubjectViewModel.Subject.Equals(MyTermsSubject)))
                        {
                            _subjectItems.Last().SetExpanded(true);
                        }
                    }
                }
            }

            // Rows are flattened in the order: subject header, then the new-list row for the
            // my-terms subject only, then the subject's content.
            var items = new List<ITermsMenuItem>();
            foreach (var subjectItem in _subjectItems)
            {
                items.Add(subjectItem);

                if (subjectItem.SubjectViewModel.Subject.Equals(MyTermsSubject))
                {
                    // A fresh new-list row is made on every build and attached to the subject
                    // item, even when remake is false.
                    CreateNewCustomTermsItem(subjectItem);
                    items.Add(_newCustomTermsItem);
                }

                if (subjectItem.Content != null)
                {
                    items.Add(subjectItem.Content);
                }
            }

            // Dispose/cleanup old
            if (_collectionView != null)
            {
                // The old view is detached from its data source and delegate and removed before
                // disposal, so it holds no references to the data source disposed next.
                _collectionView.DataSource = null;
                _collectionView.Delegate = null;
                _collectionView.RemoveFromSuperview();
                _collectionView.Dispose();
            }

            _collectionViewDataSource?.Dispose();

            // A new collection view is built each time rather than reloading the old one, and the
            // data source and delegate are paired with it.
            var newSubjectCollectionView = CollectionViewUtils.BuildCollectionView(TermsScrollView, 10f);
            var dataSource = new TermsMenuDataSource(items, InstantiateTermsMenuItemViewController, SelectHeight);
            newSubjectCollectionView.DataSource = dataSource;
            // Row heights come from the data source, which asks each item through SelectHeight, so
            // height changes are picked up by row index.
            newSubjectCollectionView.Delegate = new TermsMenuDelegate(row => dataSource.HeightAt(row), 5f);

            newSubjectCollectionView.ReloadData();
            _collectionView = newSubjectCollectionView;
            _collectionViewDataSource = dataSource;
        }

        /// <summary>
        /// Called by rows whose height changed. Items that are not in the current data source give
        /// a negative index and are ignored.
        /// </summary>
        public void NotifyItemHeightChanged(ITermsMenuItem item)
        {
            if (_collectionView is not null && _collectionViewDataSource is not null)
            {
                var index = _collectionViewDataSource.IndexOf(item);
                if (index >= 0)
                {
                    _collectionView?.NotifyItemHeightChanged(index, _collectionViewDataSource.HeightAt);
                }
            }
        }

        private NFloat SelectHeight(ITermsMenuItem item) => item.GetViewHeight();

        /// <summary>
        /// Content is attached before the item is stored, so the item always has content by the
        /// time BuildScrollView flattens it.
        /// </summary>
        private void CreateSubjectItem(TermsSubjectViewModel subjectViewModel, string searchString)
        {
            var item = new SubjectItem(this, subjectViewModel);
            CreateSubjectContent(item, searchString);
            _subjectItems.Add(item);
        }

        private void CreateSubjectContent(SubjectItem item, string searchString)
        {
            _termsListViewModels.TryGetValue(item.SubjectViewModel.Subject, out var viewModels);
            // A subject without an entry still gets content, with an empty list.
            var viewMod = viewModels ?? new List<BaseTermsListViewModel>();
            var content = new SubjectContent(this, item, viewMod);
            item.Content = content;
            // The content filters its own lists by the same search string that decided whether the
            // subject is shown.
            content.CreateItemList(searchString);
        }

        private void CreateNewCustomTermsItem(SubjectItem subjectItem)
        {
            var newCustomTermsItem = new NewCustomTermsItem(this, subjectItem);
            subjectItem.NewCustomTermsItem = newCustomTermsItem;
            _newCustomTermsItem = newCustomTermsItem;
        }

        /// <summary>
        /// Chooses the row controller by item type; other item types get null.
        /// </summary>
        private BaseTermsMenuItemViewController InstantiateTermsMenuItemViewController(ITermsMenuItem item)
        {
            if (item is SubjectItem subjectItem)
            {
                return InstantiateSubjectItemViewController(subjectItem);
            }
            else if (item is SubjectContent subjectContent)
            {
                return InstantiateSubjectContentViewController(subjectContent);
            }
            else if (item is NewCustomTermsItem newCustomTermsItem)
            {
                return InstantiateNewCustomTermsViewController(newCustomTermsItem);
            }
            else
            {
                return null;
            }
        }

        private TermsMenuSubjectItemViewController InstantiateSubjectItemViewController(SubjectItem item)
        {
            var vc = _storyboard.InstantiateControllerWithIdentifier("TermsMenuSubjectItemViewControllerId") as TermsMenuSubjectItemViewController;
            // Each instantiation subscribes the handler on a newly created controller, so
            // subscriptions are not shared between rows.
            vc.ExpandEvent += HandleExpandSubject;
            vc.Item = item;

            return vc;
        }

        private TermsMenuSubjectContentViewController InstantiateSubjectContentViewController(SubjectContent content)
        {
            var vc = _storyboard.InstantiateControllerWithIdentifier("TermsMenuSubjectContentViewControllerId") as TermsMenuSubjectContentViewController;
            // Selection changes in a content row go to HandleModelSelectedChanged, which records
            // them without reloading.
            vc.ModelSelectedChanged += HandleModelSelectedChanged;
            vc.Content = content;
            // BuildBox runs after Content is assigned, because the box is built from that content.
            vc.BuildBox();

            return vc;
        }

        private TermsMenuNewCustomTermsViewController InstantiateNewCustomTermsViewController(NewCustomTermsItem item)
        {
            var vc = _storyboard.InstantiateControllerWithIdentifier("TermsMenuNewCustomTermsViewControllerId") as TermsMenuNewCustomTermsViewController;
            vc.Item = item;

            return vc;
        }

        private void ReloadData(bool expandMyTerms)
        {
            // Resets the subject filter before the lists are regrouped.
            CurrentSubject = Resources.All;

            _profileLocale = _profileHandler.GetCurrentProfileLocale();

            if (_resourceManager.UseService(OnlineService.OnlineService_MyTerms))
            {
                _termsLists = new OnlineTermsListsController(_log, _resourceManager);
            }
            else
            {
                _termsLists = new TermsListsController(_log, _resourceManager);
            }

            // Only the first two characters of the locale are passed as the language, e.g. "en-US"
            // gives "en"; a locale shorter than two characters would throw here.
            _termsLists.InitTermsListsController(Resources.All, _profileLocale[..2], Resources.TermsLabel, Resources.OwnTermsLabel, "terms_intowordsDrawingImage");
            _termsLists.GetTermsLists(_profileLocale[..2]);
            // A copy, so selection edits in this controller do not write to the profile's
            // dictionary.
            _selectedTerms = new Dictionary<string, bool>(_appDelegate.ProfileHandler.ActiveTerms);

            // UpdateCategories must run before UpdateDataSources because CurrentCategory reads the
            // pop-up selection it sets.
            UpdateCategories();
            UpdateDataSources();
            BuildScrollView(true, expandMyTerms, false);
        }

        /// <summary>
        /// Refills the pop-up from the source's categories and restores the saved index when it
        /// lies in range, else selects the first item. An empty category list leaves nothing
        /// selected.
        /// </summary>
        private void UpdateCategories()
        {
            _categories = _termsLists.GetCategories();
            CategoryPopUpButton.RemoveAllItems();
            foreach (var category in _categories)
            {
                var item = new NSMenuItem(category.Category)
                {
                    Image = GetCategoryImage(category.Id)
                };

                CategoryPopUpButton.Menu.AddItem(item);
            }

            if (CategoryPopUpButton.ItemCount > 0)
            {
                var categoryIndex = _profileHandler.GetTermCategoryListIndex();

                if (categoryIndex >= 0 && categoryIndex < CategoryPopUpButton.ItemCount)
                {
                    CategoryPopUpButton.SelectItem(categoryIndex);
                }
                else
                {
                    CategoryPopUpButton.SelectItem(0);
                }
            }

            // Only images are displayed, but filtering still uses the selected item's title
            // through CurrentCategory.
            CategoryPopUpButton.ImagePosition = NSCellImagePosition.ImageOnly;
        }

        /// <summary>
        /// Maps category ids to image names; any id without its own case, including zero and
        /// negatives, gets the default image.
        /// </summary>
        private NSImage GetCategoryImage(int id)
        {
            switch (id)
            {
                case 1:
                    return NSImage.ImageNamed("education_school");
                case 2:
                    return NSImage.ImageNamed("education_school");
                case 3:
                    return NSImage.ImageNamed("education_college");
                case 4:
                    return NSImage.ImageNamed("education_vocational");
                case 5:
                    return NSImage.ImageNamed("education_university");
                case 6:
                    return NSImage.ImageNamed("education_school");
                case 7:
                    return NSImage.ImageNamed("education_college");
                case 8:
                    return NSImage.ImageNamed("education_vocational");
                default:
                    return NSImage.ImageNamed("education_school");
            }
        }

        /// <summary>
        /// Groups the source's lists for the selected category. Example: subjects A and B are in
        /// the current category and C is not. A and B get empty entries, while C and its lists are
        /// skipped. After sorting, the my-terms subject is put first. A list of subject A then
        /// joins A's entry. A MyTermsListViewModel from another category is routed to the my-terms
        /// entry.
        /// </summary>
        private void UpdateDataSources()
        {
            var listViewModels = _termsLists.GetTerms();
            var subjects = _termsLists.GetSubjects();

            _subjects.Clear();
            _termsListViewModels.Clear();

            foreach (var subject in subjects)
            {
                if (subject.Category == CurrentCategory)
                {
                    _subjects.Add(subject);
                    _termsListViewModels.Add(subject.Subject, new List<BaseTermsListViewModel>());
                }
            }

            // Sorting happens before the insert, so the my-terms subject stays first whatever its
            // title sorts to.
            _subjects.Sort((a, b) => StringComparer.Compare(a.Subject, b.Subject));

            var myTermsSubjectModel = MakeMyTermsSubjectViewModel();
            _subjects.Insert(0, myTermsSubjectModel);
            _termsListViewModels.Add(myTermsSubjectModel.Subject, new List<BaseTermsListViewModel>());

            foreach (var listViewModel in listViewModels)
            {
                if (listViewModel.Category == CurrentCategory)
                {
                    _termsListViewModels.TryGetValue(listViewModel.Subject, out var listViewModelList);
                    // The null-conditional drops lists whose subject has no entry in the current
                    // category.
                    listViewModelList?.Add(listViewModel);
                }
                else if (listViewModel is MyTermsListViewModel)
                {
                    _termsListViewModels.TryGetValue(Resources.translatemyTerms, out var listViewModelList);
                    listViewModelList?.Add(listViewModel);
                }
            }
        }

        private TermsSubjectViewModel MakeMyTermsSubjectViewModel()
        {
            var subject = new TermsSubjectViewModel
            {
                Id = MyTermsId,
                Subject = MyTermsSubject,
                Category = MyTermsCategory
            };

            return subject;
        }

        /// <summary>
        /// Returns a MyTermsModel for any my-terms list. A TermsListViewModel gets a TermsModel
        /// only when ignoreCategory is set, or when it is in the selected category and its subject
        /// matches CurrentSubject (or CurrentSubject is All). Otherwise the result is null.
        /// Selected reflects whether the id is in _selectedTerms.
        /// </summary>
        internal BaseTermsModel MakeTermsModel(BaseTermsListViewModel termsListViewModel, bool ignoreCategory)
        {
            var category = CategoryPopUpButton.TitleOfSelectedItem;
            BaseTermsModel termsModel = null;

            if (termsListViewModel is MyTermsListViewModel myTermsListViewModel)
            {
                termsModel = new MyTermsModel(_resourceManager, myTermsListViewModel);
            }
            else if (ignoreCategory || (termsListViewModel.Category == category && (termsListViewModel.Subject == CurrentSubject || CurrentSubject == Resources.All)))
            {
                if (termsListViewModel is TermsListViewModel { } _termsListViewModel)
                {
                    termsModel = new TermsModel(_resourceManager, _termsListViewModel);
                }
            }

            if (termsModel != null)
            {
                termsModel.Selected = _selectedTerms.ContainsKey(termsListViewModel.Id);
            }

            return termsModel;
        }

        private void ResetSearch()
        {
            SearchTextField.StringValue = string.Empty;
        }

        #region UI Actions

        /// <summary>
        /// Saves the new index to the profile, resets the subject filter, regroups the lists and
        /// rebuilds the list view with the search cleared.
        /// </summary>
        private void CategoryPopUpButton_Activated(object sender, EventArgs e)
        {
            var categoryIndex = (int)CategoryPopUpButton.IndexOfSelectedItem;
            _profileHandler.SaveTermCategoryListIndex(categoryIndex);

            CurrentSubject = Resources.All;

            UpdateDataSources();
            BuildScrollView(true, false, true);
        }

        private void OptionsButton_Activated(object sender, EventArgs e)
        {
            _log.LogStandard(GetType(), nameof(OptionsButton_Activated));

            if (sender is NSButton button)
            {
                CreateOptionsPopover(button);
            }
        }

        private void SearchTextField_Activated(object sender, EventArgs e)
        {
            _log.LogStandard(GetType(), nameof(SearchTextField_Activated));

            // Skipping identical text avoids rebuilding the collection view, and losing row state,
            // when Enter is pressed twice.
            if (_lastSearchString == SearchTextField.StringValue)
            {
                return;
            }
            _lastSearchString = SearchTextField.StringValue;

            BuildScrollView(true, false, false);
        }

        private void HandleExpandSubject(object sender, System.EventArgs e)
        {
        }

        #endregion

        #region Create Popover

        private void CreateOptionsPopover(NSButton button)
        {
            // Created on first use and then reused, so the option handlers are subscribed only
            // once.
            _optionsPopover ??= new NSPopover
                {
                    Behavior = NSPopoverBehavior.Transient,
                    ContentViewController = new TermsMenuOptionsPopoverViewController(this, _userSettings.GetReadToolTipsState()).Apply(it =>
                    {
                        it.ToggleReadTooltipsEvent += HandleToggleReadTooltipsEvent;
                        it.ClearSelectedTermsEvent += HandleClearSelectedTermsEvent;
                    })
                };

            _optionsPopover.Show(button.Bounds, button, NSRectEdge.MaxYEdge);
        }

        #endregion

        #region List update

        /// <summary>
        /// Forwards to UpdateData, which reloads by default and expands the my-terms subject after
        /// the reload.
        /// </summary>
        internal void MyTermUpdated(MyTermsModel terms, bool reloadData = true, bool toggleList = false)
        {
            UpdateData(terms.Id, terms.Selected, terms.IsSystemTerm, reloadData, toggleList);
        }

        /// <summary>
        /// Records the selection in _selectedTerms and notifies listeners. TryAdd keeps the
        /// existing flag when the id is already present, and removing an absent id does nothing.
        /// With toggleList set and the model active, listeners first get an inactive event and then
        /// an active one, so they see the list switched off and on again.
        /// </summary>
        private void UpdateData(string id, bool selected, bool isSystemTerm, bool reloadData, bool toggleList)
        {
            var model = new ActivatedTermsList(id, selected, isSystemTerm);

            if (selected)
            {
                _selectedTerms.TryAdd(id, isSystemTerm);
            }
            else if (_selectedTerms.ContainsKey(id))
            {
                _selectedTerms.Remove(id);
            }

            if (toggleList && model.Active)
            {
                model.Active = false;
                ActivatedTermsListChanged?.Invoke(this, model);
                model.Active = true;
            }

            ActivatedTermsListChanged?.Invoke(this, model);

            if (reloadData)
            {
                // ReloadData(true) keeps the my-terms subject expanded after the rebuild.
                ReloadData(true);
            }
        }

        /// <summary>
        /// Deletes through the online service when it is in use, otherwise through the local
        /// controller, whose type matches what ReloadData creates in that case. A failure only
        /// shows an alert. In both cases the list is then marked deselected and reported, and the
        /// view reloads.
        /// </summary>
        internal async System.Threading.Tasks.Task DeleteMyTerms(MyTermsModel terms)
        {
            if (_resourceManager.UseService(OnlineService.OnlineService_MyTerms))
            {
                var myTermsService = new Online.Services.MyTermsService(_log, _resourceManager);
                var (error, _) = await myTermsService.DeleteAsync(terms.Id);
                if (error != ErrorTypes.NoError)
                {
                    new NSAlert
                    {
                        MessageText = Resources.CdOrdLabel,
                        InformativeText = Resources.ErrorDeletingMyTerms,
                        AlertStyle = NSAlertStyle.Warning
                    }.RunSheetModal(View.Window);
                }
            }
            else
            {
                var onlineTermsListsController = (TermsListsController)_termsLists;
                if (!onlineTermsListsController.DeleteMyTermsList(terms.Id))
                {
                    _log.LogCritical(GetType(), "Could not delete my term");
                    new NSAlert
                    {
                        MessageText = Resources.CdOrdLabel,
                        InformativeText = Resources.ErrorDeletingMyTerms,
                        AlertStyle = NSAlertStyle.Warning
                    }.RunSheetModal(View.Window);
                }
            }

            terms.Selected = false;
            MyTermUpdated(terms, true);
        }

        #endregion

        #region My terms handling

        /// <summary>
        /// Opens the my-terms editor as a modal window. The zoom and minimise buttons are hidden,
        /// and the editor gets the current my-terms lists (an empty list if there is no entry) to
        /// load. An import file, when given, is loaded after that. RunModalForWindow blocks until
        /// the modal session is stopped.
        /// </summary>
        internal async System.Threading.Tasks.Task ShowMyTerms(MyTermsModel termsModel, string importFilePath = null)
        {
            var storyboard = NSStoryboard.FromName("Terms", default);
            var winCont = storyboard.InstantiateControllerWithIdentifier("MyTermWindowControllerId") as MyTermWindowController;
            var termsView = winCont.ContentViewController as MyTermViewController;
            termsView.ProfileLocale = _profileHandler.GetCurrentProfileLocale();

            winCont.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            winCont.Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;

            termsView.Init(this);
            _termsListViewModels.TryGetValue(MyTermsSubject, out var listViewModels);

            if (listViewModels == null)
            {
                listViewModels = new List<BaseTermsListViewModel>();
            }

            await termsView.LoadMyTerms(termsModel, listViewModels);

            if (importFilePath != null)
            {
                termsView.Import(importFilePath);
            }

            NSApplication.SharedApplication.RunModalForWindow(winCont.Window);
        }

        /// <summary>
        /// Reads the list's words (online or local) and hands them to the export overload.
        /// </summary>
        internal async void ExportMyTerms(MyTermsModel myTermsModel)
        {
            var myTerms = await GetMyTerms(myTermsModel);
            ExportMyTerms(myTermsModel.Name, myTerms);
        }

        /// <summary>
        /// Asks for a target path with the list name plus ".csv" as default; 1 is the panel's OK
        /// response. Each word becomes a line "key,value", e.g. word "apple" with value 3 gives
        /// "apple,3". Keys and values are written as they are, without quoting.
        /// </summary>
        internal async void ExportMyTerms(string myTermsName, global::Terms.MyTerms myTerms)
        {
            var saveDialog = new NSSavePanel
            {
                Message = Resources.export_my_terms_message,
                Prompt = Resources.translateExport,
                NameFieldStringValue = myTermsName.Trim() + ".csv"
            };

            if (saveDialog.RunModal() == 1)
            {
                try
                {
                    File.WriteAllLines(saveDialog.Filename, myTerms.Words.Select(x => x.Key + "," + x.Value).ToArray());
                }
                catch (Exception e)
                {
                    _log.LogException(GetType(), "Error exporting my terms", e);
                    new NSAlert
                    {
                        MessageText = Resources.CdOrdLabel,
                        InformativeText = "Error when exporting my terms",
                        AlertStyle = NSAlertStyle.Warning
                    }.RunSheetModal(View.Window);
                }
            }
        }

        /// <summary>
        /// Lets the user pick one txt or csv file, then opens the editor in add mode with that path
        /// to import. The list name is the file name without its extension: for "list.csv",
        /// LastIndexOf("csv") is 5, minus 1 for the dot gives 4, and name[..4] is "list".
        /// </summary>
        internal async void ImportMyTerms()
        {
            var importDialog = new NSOpenPanel();
            importDialog.Message = Resources.import_my_terms_message;
            importDialog.Prompt = Resources.translateImport;
            importDialog.CanChooseFiles = true;
            importDialog.CanChooseDirectories = false;
            importDialog.AllowedFileTypes = ["txt", "csv"];
            importDialog.AllowsMultipleSelection = false;

            if (importDialog.RunModal() == 1)
            {
                try
                {
                    var name = importDialog.Url.LastPathComponent;
                    var importFilePath = importDialog.Filename;

                    if (!string.IsNullOrEmpty(importDialog.Url.PathExtension))
                    {
                        name = name[..(name.LastIndexOf(importDialog.Url.PathExtension) - 1)];
                    }

                    var myTerms = new MyTermsModel(AppDelegate.GetAppDelegate().ResourceManager)
                    {
                        IsAddButton = true,
                        Name = name
                    };

                    await ShowMyTerms(myTerms, importFilePath);
                }
                catch (Exception e)
                {
                    _log.LogException(GetType(), "Error importing my terms", e);
                    new NSAlert
                    {
                        MessageText = Resources.CdOrdLabel,
                        InformativeText = "Error when importing my terms",
                        AlertStyle = NSAlertStyle.Warning
                    }.RunSheetModal(View.Window);
                }
            }
        }

        /// <summary>
        /// Online, words are read by list id from the service, and any error yields an empty word
        /// collection. When offline, the local ReadMyTerms fills the words instead.
        /// </summary>
        private async System.Threading.Tasks.Task<global::Terms.MyTerms> GetMyTerms(MyTermsModel model)
        {
            var myTerms = new global::Terms.MyTerms(_resourceManager, new global::Terms.GCWrapper());

            if (!_isOffline)
            {
                var myTermsService = new Online.Services.MyTermsService(_log, _resourceManager);
                var (error, result) = await myTermsService.ReadAsync(model.Id);

                if (error == ErrorTypes.NoError)
                {
                    foreach (var word in result.words)
                    {
                        myTerms.Words.Add(word.word, word.freq);
                    }
                }
            }
            else
            {
                myTerms.ReadMyTerms(model.Id);
            }

            return myTerms;
        }

        /// <summary>
        /// Titles of the lists grouped under the my-terms subject for the current category; empty
        /// if that subject has no entry.
        /// </summary>
        public List<string> GetMyTermsTitles()
        {
            var termsTitles = new List<string>();

            if (_termsListViewModels.TryGetValue(MyTermsSubject, out var listViewModels))
            {
                foreach (var _listViewModel in listViewModels)
                {
                    termsTitles.Add(_listViewModel.Title);
                }
            }

            return termsTitles;
        }

        #endregion

        #region Event handling

        public void HandleReadTextEvent(object sender, string textToRead)
        {
            ReadTextEvent(this, textToRead);
        }

        /// <summary>
        /// Records the change without a reload, so the list view keeps its current state.
        /// </summary>
        private void HandleModelSelectedChanged(object sender, BaseTermsModel model)
        {
            UpdateData(model.Id, model.Selected, model.IsSystemTerm, false, false);
        }

        private void HandleToggleReadTooltipsEvent(object sender, bool state)
        {
            _userSettings.ReadToolTipsUpdated(sender, state);
        }

        /// <summary>
        /// "No" is the first button and "Yes" the second; only the second clears the selection.
        /// </summary>
        private void HandleClearSelectedTermsEvent(object sender, EventArgs e)
        {
            var alert = new NSAlert
            {
                MessageText = Resources.CdOrdLabel,
                InformativeText = Resources.DeselectAllTerms,
            };

            alert.AddButton(Resources.No);
            alert.AddButton(Resources.Yes);

            long buttonPushed = alert.RunSheetModal(this.View.Window);

            switch (buttonPushed)
            {
                case (long)NSAlertButtonReturn.First:
                    break;
                case (long)NSAlertButtonReturn.Second:
                    ClearSelectedTerms();
                    break;
            }
        }

        /// <summary>
        /// Builds a model for every list with ignoreCategory set, so lists from all categories
        /// count, and reports each one as deactivated. ReloadData then copies the active terms from
        /// the profile again.
        /// </summary>
        private void ClearSelectedTerms()
        {
            var listViewModels = _termsLists.GetTerms();

            foreach (var listViewModel in listViewModels)
            {
                var model = MakeTermsModel(listViewModel, true);

                if (listViewModel != null)
                {
                    ActivatedTermsListChanged(this, new ActivatedTermsList(model.Id, false, model.IsSystemTerm));
                }
            }

            ReloadData(false);
        }

        #endregion

        #region ITermsGui

        /// <summary>
        /// The reload refills every view for the new language; ReloadData itself reads the locale
        /// again from the profile handler.
        /// </summary>
        public void ProfileLanguageChanged(object sender, string profileLanguage)
        {
            _profileLocale = profileLanguage;
            ReloadData(false);
        }

        /// <summary>
        /// Any change to the active-terms configuration reloads everything, with the my-terms
        /// subject collapsed.
        /// </summary>
        public void TermsConfigChanged(object sender, ActiveTermsListConfig termsConfig)
        {
            ReloadData(false);
        }

        public void ReadToolTipsChanged(object sender, bool readToolTips)
        {
            // Do nothing
        }

        #endregion ITermsGui
    }
}
