/*
 * Shows the terms lists and the user's own word lists as selectable tiles, filters the terms lists
 * by category, subject and search text, and reports each activation or deactivation to listeners.
 * The constructor picks an online or local controller, and GetTermsLists copies its data into four
 * observable collections whose default views carry the filters. Selection lives in two id lists,
 * and MarkSelectedTerms copies them onto the view models' Selected and ActiveTerms flags after
 * changes. Hover handlers arm a one-shot one-second timer that raises ReadTooltipsText, and
 * closing only hides the window.
 */
using Online.Services;
using Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GuiWInFrame.ExtensionMethods;
using GuiWInFrame.Properties;
using Shared.ViewModels;
using MyTerms = Terms.MyTerms;
using GCWrapper = Terms.GCWrapper;
using OnlineTermsListsController = Terms.OnlineTermsListsController;
using TermsListsController = Terms.TermsListsController;

namespace GuiWInFrame
{
    /// <summary>
    /// Interaction logic for TermsListWindow.xaml
    /// </summary>
    public partial class TermsListWindow : ITermsGui
    {
        /// <summary>
        /// Raised by ReadTimer_Elapsed; System.Timers.Timer raises Elapsed on a thread-pool thread
        /// unless a synchronizing object is set, and none is set here, so handlers run off the UI
        /// thread.
        /// </summary>
        public event EventHandler<string>? ReadTooltipsText;
        /// <summary>
        /// Raised only when an id actually enters or leaves _selectedTerms, carrying the id and
        /// true for added or false for removed.
        /// </summary>
        public event EventHandler<ActivatedTermsList>? ActivatedTermsListChanged;
        /// <summary>
        /// Same contract as ActivatedTermsListChanged, but for the string ids in _selectedMyTerms.
        /// </summary>
        public event EventHandler<ActivatedMyTermsList>? ActivatedMyTermsListChanged;

        /// <summary>
        /// Raised after each selection change; the my-terms checkbox, image and delete handlers
        /// raise it twice per action, once inside TriggerActivatedMyTermListChanged and once
        /// themselves.
        /// </summary>
        public event EventHandler? TextChanged;
        public event EventHandler<SimpleReadRequest>? GuiTextRequest;
        /// <summary>
        /// Raised from Window_Closing only while the window is still visible.
        /// </summary>
        public event EventHandler? SaveCurrentProfile;

        /// <summary>
        /// These instances are bound once in the constructor and their default views hold the
        /// filters, so GetTermsLists clears and refills them instead of replacing them; a new
        /// instance would not carry the binding or the filter.
        /// </summary>
        private ObservableCollection<TermsListViewModel> _termsCollection = new ObservableCollection<TermsListViewModel>();
        private ObservableCollection<TermsCategoryViewModel> _categoriesCollection = new ObservableCollection<TermsCategoryViewModel>();
        private ObservableCollection<TermsSubjectViewModel> _subjectsCollection = new ObservableCollection<TermsSubjectViewModel>();
        private ObservableCollection<MyTermsListViewModel> _myTermsCollection = new ObservableCollection<MyTermsListViewModel>();

        /// <summary>
        /// Used both as the insert position of the Add tile in _myTermsCollection and, as the
        /// string "0", as that tile's Id; MyTermsImage_MouseUp opens the add window for any image
        /// whose Tag reads "0".
        /// </summary>
        private const int AddButtonIndex = 0;
        /// <summary>
        /// Default views of the bound collections; the constructor attaches TermsFilter and
        /// SubjectFilter, and each Refresh call re-runs the filter against the current filter
        /// strings.
        /// </summary>
        private readonly CollectionView? _subjectCollectionView;
        private readonly CollectionView? _termsCollectionView;
        private readonly CollectionView? _myTermsCollectionView;

        private readonly ILog _log;

        private readonly IResourceManager  _resourceManager;

        /// <summary>
        /// Holds whichever implementation the constructor chose; the edit and delete handlers cast
        /// it to TermsListsController only when UseService(OnlineService.Terms) is false, the same
        /// check under which the constructor created that type.
        /// </summary>
        public readonly ITermsLists _termsListsController;

        /// <summary>
        /// Subject value meaning no subject filter; TermsFilter ignores a subject equal to it, and
        /// SubjectFilter keeps any subject containing it so that entry survives category filtering.
        /// </summary>
        private readonly string _defaultSubjectFilterString = "All";
        private string? _categoryFilterString;
        /// <summary>
        /// Starts at "All"; SubjectButton_Click stores "" for the All button instead, and
        /// TermsFilter treats null, "" and "All" alike as no subject filter.
        /// </summary>
        private string? _subjectFilterString = "All";
        /// <summary>
        /// Applied only when the user presses Return or the search button, not on each keystroke.
        /// </summary>
        private string? _searchString;

        private readonly Timer _timer;
        private string? _textToRead;
        private string? _profileLanguage;
        /// <summary>
        /// Language code the lists are loaded for; the constructor replaces the "" start value, and
        /// ProfileLanguageChanged compares the prefix of a profile language against it.
        /// </summary>
        private string? _userLanguage = "";

        /// <summary>
        /// Source of truth for activated terms-list ids; the Selected flags on the view models are
        /// recomputed from it by MarkSelectedTerms.
        /// </summary>
        private List<int> _selectedTerms = new List<int>();
        /// <summary>
        /// Ids of activated my-terms lists, held as strings because the my-terms view models and
        /// tags use string ids.
        /// </summary>
        private List<string?> _selectedMyTerms = new List<string?>();


        public TermsListWindow(ILog log, IResourceManager resourceManager, string? userLanguage)
        {
            _userLanguage = userLanguage;
            this._log = log;
            this._resourceManager = resourceManager;
            // AutoReset false makes each Start fire Elapsed at most once, 1000 ms later; the
            // mouse-leave handlers call Stop, so text is read only when the pointer stays a full
            // second on an element.
            _timer = new Timer { AutoReset = false, Enabled = false, Interval = 1000 };
            _timer.Elapsed += ReadTimer_Elapsed;

            this.InitializeComponent();

            // Only the online controller has ServiceCallError wired; the local controller instead
            // gets the label resources and a default image path.
            if (resourceManager.UseService(OnlineService.Terms))
            {
                _termsListsController = new OnlineTermsListsController(log, resourceManager, Resource.All);
                _termsListsController.ServiceCallError += TermsLists_ServiceCallError;
            }
            else
            {
                _termsListsController = new TermsListsController(resourceManager, userLanguage!, Resource.TermsLabel, Resource.OwnTermsLabel, Resource.All, "/Resources/default_terms_image.png");
            }

            _categoriesCollection.Clear();
            _subjectsCollection.Clear();
            _termsCollection.Clear();

            // Fills the collections before they are bound below, so the controls have data on
            // first display.
            GetTermsLists();

            termsListView.ItemsSource = _termsCollection;
            SubjectView.ItemsSource = _subjectsCollection;
            CategoryComboBox.ItemsSource = _categoriesCollection;
            CategoryComboBox.DisplayMemberPath = "Category";
            myTermsListView.ItemsSource = _myTermsCollection;

            // The cast holds because the default view of an ObservableCollection is a
            // ListCollectionView, which derives from CollectionView; grouping by Publisher is
            // added only if the view supports it, while the filter is set regardless.
            _termsCollectionView = (CollectionView?) CollectionViewSource.GetDefaultView(termsListView.ItemsSource);
            if (_termsCollectionView.CanGroup)
            {
                PropertyGroupDescription groupBySubject = new PropertyGroupDescription("Publisher");
                _termsCollectionView.GroupDescriptions.Add(groupBySubject);
            }
            _termsCollectionView.Filter = TermsFilter;
            _subjectCollectionView = (CollectionView?)CollectionViewSource.GetDefaultView(SubjectView.ItemsSource);
            _subjectCollectionView.Filter = SubjectFilter;
            // No filter is set on the my-terms view; it is only refreshed after selection changes.
            _myTermsCollectionView = (CollectionView?)CollectionViewSource.GetDefaultView(myTermsListView.ItemsSource);
        }

        /// <summary>
        /// Reloads the lists only when the language part of the profile language differs from the
        /// current one.
        /// </summary>
        public void ProfileLanguageChanged(object? sender, string profileLanguage)
        {
            _log.LogDebug(GetType(), "event called");
            _profileLanguage = profileLanguage;

            // Keeps the part before the first hyphen, e.g. "sv-SE" gives "sv" and "en" stays "en".
            var newUserLanguage = profileLanguage.Split('-')[0];

            // only get terms lists for specific language
            if (!_userLanguage!.Equals(newUserLanguage))
            {
                // After the reload all three views are refreshed so the filters and grouping apply
                // to the new items.
                _userLanguage = newUserLanguage;
                GetTermsLists();
                MarkSelectedTerms();
                
                _termsCollectionView?.Refresh();
                _myTermsCollectionView?.Refresh();
                _subjectCollectionView?.Refresh();
            }

        }

        public void TermsConfigChanged(object? sender, ActiveTermsListConfig? termsConfig)
        {
            _log.LogDebug(GetType(), "event called");
            // Replaces the whole terms selection with the config's ids and raises no activation
            // events, unlike the click handlers that go through TriggerActivatedTermListChanged.
            _selectedTerms = termsConfig.GetActiveTerms();
            MarkSelectedTerms();
            _termsCollectionView?.Refresh();
            
        }

        public void MyTermsConfigChanged(object? sender, ActiveMyTermsListConfig myTermsConfig)
        {
            _log.LogDebug(GetType(), "event called");
            // Same as TermsConfigChanged for my terms; MarkSelectedTerms already refreshes the
            // subject view, so only the my-terms view is refreshed here.
            _selectedMyTerms = myTermsConfig.GetActiveMyTerms();
            MarkSelectedTerms();
            _myTermsCollectionView?.Refresh();
        }

        public void ReadToolTipsChanged(object? sender, bool state)
        {

        }

        private void TermsLists_ServiceCallError(object? sender, ErrorTypes error)
        {
            _log.LogDebug(GetType(), $"Error: {error}");
            // Only Unauthenticated is acted on, by having the App redo the login on the window's
            // dispatcher thread; every other error type is only logged.
            if (error == ErrorTypes.Unauthenticated)
            {
                Dispatcher.Invoke(() =>
                {
                    var thisApp = (App)Application.Current;
                    thisApp.RedoLogin();
                });
            }
        }

        internal void MyTermsListUpdated(string? id)
        {
            // Removing and then re-adding the id leaves it active either way: if it was active,
            // listeners get a removal followed by an addition for it; if it was not, only the
            // addition fires. The lists are then reloaded.
            TriggerActivatedMyTermListChanged(id!, false);
            TriggerActivatedMyTermListChanged(id!, true);
            GetTermsLists();
        }


        /// <summary>
        /// Loads lists for _userLanguage through the controller, then rebuilds each collection from
        /// the controller getters; MarkSelectedTerms at the end sets the selection flags of the
        /// refilled items from the two id lists.
        /// </summary>
        private void GetTermsLists()
        {
            _termsListsController.GetTermsLists(_userLanguage);
            var allTerms = _termsListsController.GetTerms();
            _termsCollection.Clear();
            foreach (var term in allTerms)
            {
                _termsCollection.Add(term);
            }

            var allSubjects = _termsListsController.GetSubjects();
            _subjectsCollection.Clear();

            foreach (var subject in allSubjects)
            {
                _subjectsCollection.Add(subject);
            }

            var allCategories = _termsListsController.GetCategories();
            _categoriesCollection.Clear();
            foreach (var category in allCategories)
            {
                _categoriesCollection.Add(category);
            }

            var allMyTerms = _termsListsController.GetMyTerms();
            _myTermsCollection.Clear();
            foreach (var myTerm in allMyTerms)
            {
                _myTermsCollection.Add(myTerm);
            }

            // The Add tile is inserted after the clear and refill, so it is always first and
            // present exactly once, with IsAddButton set.
            _myTermsCollection.Insert(AddButtonIndex, new MyTermsListViewModel()
                                                                           {
                                                                               Id = AddButtonIndex.ToString(),
                                                                               Image = "/Resources/terms_create.png",
                                                                               Selected = false,
                                                                               Title = "Add",
                                                                               IsAddButton = true,
                                                                               IsNormalTermsListButton = false
                                                                           });

            // Selecting the first category can raise CategoryComboBox_SelectionChanged, which
            // resets the subject filter to "All" and clears the search; with no categories the
            // selection is left alone.
            if (_categoriesCollection.Count > 0)
            {
                CategoryComboBox.SelectedIndex = 0;
            }
            myTermsListView.ItemsSource = _myTermsCollection;

            MarkSelectedTerms();
        }

        /// <summary>
        /// Rebuilds all selection flags from _selectedMyTerms and _selectedTerms. Example: with
        /// _selectedTerms {3, 7} and terms 3 and 7 both in subject "Math", activeSubjects becomes
        /// ["Math"], so only the Math subject gets ActiveTerms true and every other subject false.
        /// </summary>
        private void MarkSelectedTerms()
        {
            // Ids are compared as strings, so the Add tile with Id "0" is marked only if "0" is in
            // _selectedMyTerms.
            foreach (var myterm in _myTermsCollection)
            {
                myterm.Selected = false;
                if (_selectedMyTerms.Any(x => x.ToString() == myterm.Id))
                {
                    myterm.Selected = true;
                }
            }
            // Collects each subject that has at least one selected term, without duplicates.
            List<string> activeSubjects = new List<string>();
            foreach (var term in _termsCollection)
            {
                term.Selected = false;
                if (_selectedTerms.Contains(term.Id))
                {
                    term.Selected = true;
                }

                if (!activeSubjects.Contains(term.Subject) && term.Selected)
                {
                    activeSubjects.Add(term.Subject!);
                }
            }
            foreach (var subject in _subjectsCollection)
            {
                subject.ActiveTerms = false;
                if (activeSubjects.Contains(subject.Subject))
                {
                    subject.ActiveTerms = true;
                }
            }

            // Only the subject view is refreshed here; callers refresh the terms and my-terms
            // views themselves where needed.
            _subjectCollectionView?.Refresh();
        }


        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance, its selection and its filters
            // for the next time it is shown; the profile save is requested only if the window was
            // visible.
            e.Cancel = true;
            if (IsVisible) 
                SaveCurrentProfile?.Invoke(this, EventArgs.Empty);
            Hide();
        }

        /// <summary>
        /// Returns true for items to show. When both the subject and category filters are empty
        /// everything passes, search text included. Otherwise an item must pass all three checks:
        /// search text case-insensitively in Title, category as a case-sensitive substring of
        /// Category, and subject as a substring of Subject unless it is null, empty or "All".
        /// Example: category "Science", subject "All", search "bio" shows a Science term titled
        /// "Biology" whatever its subject.
        /// </summary>
        private bool TermsFilter(object? item)
        {
            if (String.IsNullOrEmpty(_subjectFilterString) && String.IsNullOrEmpty(_categoryFilterString))
            {
                return true;
            }

            // Items that are not TermsListViewModel are always shown.
            if (item is not TermsListViewModel term)
                return true;

            var termsBySearch = String.IsNullOrEmpty(_searchString) || term.Title!.ToLower().Contains(_searchString.ToLower());

            var categoryFilter = String.IsNullOrEmpty(_categoryFilterString) || term.Category!.Contains(_categoryFilterString);
            
            var useSubject = _subjectFilterString is not null && _subjectFilterString != _defaultSubjectFilterString;
            var subjectFilter = String.IsNullOrEmpty(_subjectFilterString) || !useSubject ||
                                (useSubject && term.Subject!.Contains(_subjectFilterString!));

            return termsBySearch &&
                   categoryFilter &&
                   subjectFilter;


        }

        /// <summary>
        /// With no category chosen, all subjects show. Otherwise a subject shows when its Category
        /// contains the chosen category or its Subject contains "All", which keeps the All entry
        /// visible in every category; items of other types always show.
        /// </summary>
        private bool SubjectFilter(object? item)
        {
            if (string.IsNullOrEmpty(_categoryFilterString))
            {
                return true;
            }

            TermsSubjectViewModel? subject = item as TermsSubjectViewModel;

            if (subject is not null)
            {
                return (subject.Category!.Contains(_categoryFilterString) || subject.Subject!.Contains(_defaultSubjectFilterString));
            }

            return true;
        }

        private void CategoryComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;
            if (box != null)
            {
                var termsCategory = box.SelectedItem as TermsCategoryViewModel;
                if (termsCategory is null)
                {
                    return;
                }
                var cat = termsCategory.Category;
                _categoryFilterString = cat;
                // Switching category resets the subject to "All" and clears the search, so a
                // subject or search left from the previous category does not hide the new
                // category's lists.
                _subjectFilterString = _defaultSubjectFilterString;
                _searchString = "";
                SearchTextBox.Text = "";
                _subjectCollectionView?.Refresh();
                _termsCollectionView?.Refresh();
            }
        }

        /// <summary>
        /// The button's Content is taken as the subject name; the All button is stored as "", and
        /// non-string content becomes null, both of which TermsFilter treats as no subject filter.
        /// </summary>
        private void SubjectButton_Click(object? sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                _subjectFilterString = button.Content as string;
                if (_subjectFilterString == Resource.All)
                {
                    _subjectFilterString = "";
                }
                _searchString = "";
                SearchTextBox.Text = "";
                _termsCollectionView?.Refresh();
                _subjectCollectionView?.Refresh();
            }
        }

        private void ResetSearch_MouseDown(object? name, MouseEventArgs e)
        {
            _searchString = "";
            SearchTextBox.Text = "";
            _termsCollectionView?.Refresh();
        }

        /// <summary>
        /// Only Return applies the typed text; other keys leave the filter as it was.
        /// </summary>
        private void SearchTextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _searchString = SearchTextBox.Text;
                _termsCollectionView?.Refresh();
            }
        }

        private void SearchButton_Click(object? sender, RoutedEventArgs e)
        {
            _searchString = SearchTextBox.Text;
            _termsCollectionView?.Refresh();
        }

        /// <summary>
        /// Adding an id already present or removing one that is absent does nothing, so the event
        /// fires only on real changes; view model flags and TextChanged are left to the callers.
        /// </summary>
        private void TriggerActivatedTermListChanged(int id, bool isAdding)
        {
            if (isAdding)
            {
                if (!_selectedTerms.Contains(id))
                {
                    _selectedTerms.Add(id);
                    ActivatedTermsListChanged?.Invoke(this, new ActivatedTermsList(id, true));
                }
            }
            else
            {
                if (_selectedTerms.Contains(id))
                {
                    _selectedTerms.Remove(id);
                    ActivatedTermsListChanged?.Invoke(this, new ActivatedTermsList(id, false));
                }
            }
        }
        private void TermCheckBox_Checked(object? sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // The Tag holds the term id; Convert.ToInt32 turns a null Tag into 0 and throws on
                // text that is not a number. Since repeated ids are ignored, a second Checked for
                // the same id raises no second activation event.
                var id = Convert.ToInt32(checkBox.Tag);

                TriggerActivatedTermListChanged(id, true);
                MarkSelectedTerms();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }

        }

        private void TermCheckBox_Unchecked(object? sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var id = Convert.ToInt32(checkBox.Tag);
                TriggerActivatedTermListChanged(id, false);
                MarkSelectedTerms();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Toggles the term by its membership in _selectedTerms, not by its Selected flag.
        /// </summary>
        private void Image_MouseUp(object? sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;
            if (img != null)
            {
                var id = Convert.ToInt32(img.Tag);
                if (_selectedTerms.Contains(id))
                {
                    TriggerActivatedTermListChanged(id, false);
                }
                else
                {
                    TriggerActivatedTermListChanged(id, true);
                }

                // This flip is overwritten right after, since MarkSelectedTerms recomputes every
                // Selected flag from _selectedTerms.
                foreach (var term in _termsCollection)
                {
                    if (term.Id == id)
                    {
                        term.Selected = !term.Selected;
                        break;
                    }
                }
                MarkSelectedTerms();
                _termsCollectionView?.Refresh();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            _log.LogDebug(GetType(), "Called");
            // Content that is not a string gives null and the timer is not started; otherwise the
            // text waits in _textToRead for the timer.
            _textToRead = (e.OriginalSource as Button)!.Content as string;
            if (_textToRead != null)
            {
                _timer.Start();
            }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            _timer.Stop();
        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            var stackPanel = e.OriginalSource as StackPanel;

            // get the text
            foreach (var elem in stackPanel!.Children)  // stackpanel containg image and textblock
            {
                // Only the first TextBlock child counts: a null Text ends the search without
                // arming the timer, otherwise the timer starts and the method returns.
                if (elem is TextBlock)
                {
                    _textToRead = ((TextBlock)elem).Text;
                    if (_textToRead == null)
                    {
                        break;
                    }

                    _timer.Start();
                    return;
                }
            }
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            _timer.Stop();
        }

        /// <summary>
        /// After a Yes answer, every term in the current collection is deselected and each id that
        /// was selected raises one deactivation event. Ids in _selectedTerms with no item in
        /// _termsCollection stay selected, and my-terms selections are not touched.
        /// </summary>
        private void ResetButton_Click(object? sender, RoutedEventArgs e)
        {
            var result = AlertWindow.ShowModal(this, Resource.CdOrdLabel, Resource.DeselectAllTerms, AlertWindowButton.YesNo);
            if (result == AlertWindowResult.Yes)
            {
                foreach (var term in _termsCollection)
                {
                    term.Selected = false;
                    if (_selectedTerms.Contains(term.Id))
                    {
                        _selectedTerms.Remove(term.Id);
                        ActivatedTermsListChanged?.Invoke(this, new ActivatedTermsList(term.Id, false));
                    }
                }
                // Subject flags are cleared directly rather than through MarkSelectedTerms, which
                // would give the same result once no listed term is selected.
                foreach (var subject in _subjectsCollection)
                {
                    subject.ActiveTerms = false;
                }
                _subjectCollectionView!.Refresh();
                _termsCollectionView?.Refresh();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends whatever _textToRead holds when the timer fires, which is the text of the element
        /// hovered most recently.
        /// </summary>
        private void ReadTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            ReadTooltipsText?.Invoke(this, _textToRead!);
        }

        private void Speech_MouseEnter(object? sender, MouseEventArgs e)
        {
            if (sender is UIElement element)
            {
                // If no text can be taken from the element, the miss is logged and no timer is
                // started.
                _textToRead = element.GetUIElementText();

                //fallback
                if (_textToRead == null)
                {
                    _log.LogDebug(GetType(), $"GetUIElementText could not find any text in element: {element.GetType()}");
                    return;
                }

                _timer.Start();
            }
        }

        private void Speech_MouseLeave(object? sender, MouseEventArgs e)
        {
            _timer.Stop();
        }

        /// <summary>
        /// Opens the editor for the list whose id is in the button Tag. With the service, the list
        /// is read online, its words and frequencies are copied into a new MyTerms and its own word
        /// limit is passed; on any error nothing opens. Locally, the list is found among the user
        /// lists by id, loaded by that id, and given a limit of 1000; SingleOrDefault throws if two
        /// lists share the id and yields null, so nothing opens, when none matches.
        /// </summary>
        private async void MyTermsEditButton_Click(object? sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null) return;

            if (_resourceManager.UseService(OnlineService.Terms))
            {
                var (errorType, terms) = await new MyTermsService(_log, _resourceManager).ReadAsync(button.Tag.ToString()!);
                if (errorType == ErrorTypes.NoError )
                {
                    var myTerms = new MyTerms(_resourceManager, new GCWrapper());

                    foreach (var word in terms!.words!)
                    {
                        myTerms.Words.Add(word.word!, word.freq);
                    }

                    var editWindow = new MyTermsEditWindow(_log, _resourceManager, button.Tag.ToString(), "", terms.name, terms.maxWords, myTerms, true, this);
                    editWindow.Show();
                }
            }
            else
            {
                var term = (_termsListsController as TermsListsController).GetUserTerms().SingleOrDefault(x => x.Id.ToString() == button.Tag.ToString());
                if (term != null)
                {
                    var myTerms = new MyTerms(_resourceManager, new GCWrapper());
                    myTerms.ReadMyTerms(term.Id);
                    var editWindow = new MyTermsEditWindow(_log, _resourceManager, term.Id.ToString(), "", term.Name, 1000, myTerms, true, this);
                    editWindow.Show();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, deletes through the service or the local controller, and shows an
        /// error alert on failure. A deleted list is deactivated, which raises
        /// ActivatedMyTermsListChanged only if it was active. The lists are reloaded in every case,
        /// including when the user answers No.
        /// </summary>
        private async void MyTermsDeleteButton_Click(object? sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null) return;

            var deleted = false;
            var res = AlertWindow.ShowModal(this, Resource.CdOrdLabel, Resource.AreYouSurePrompt, AlertWindowButton.YesNo);
            if (res == AlertWindowResult.Yes)
            {
                if (_resourceManager.UseService(OnlineService.Terms))
                {
                    var (errorType, _) = await new MyTermsService(_log, _resourceManager).DeleteAsync(button.Tag.ToString()!);
                    deleted = errorType == ErrorTypes.NoError;

                    if (errorType != ErrorTypes.NoError)
                    {
                        AlertWindow.ShowModal(this, Resource.CdOrdLabel, Resource.ErrorDeletingMyTerms, AlertWindowButton.OK);
                    }
                }
                else
                {
                    var result = (_termsListsController as TermsListsController).DeleteMyTermsList(int.Parse(button.Tag.ToString()!));
                    deleted = result;
                    if (!result)
                    {
                        AlertWindow.ShowModal(this, Resource.CdOrdLabel, Resource.ErrorDeletingMyTerms, AlertWindowButton.OK);
                    }
                }
            }
            if (deleted)
            {
                TriggerActivatedMyTermListChanged(button.Tag.ToString()!, false);
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
            GetTermsLists();
        }

        private void MyTermsAddButton_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button)
            {
                return;
            }
            ShowEditWindowForAddingNewTermsList();
        }

        /// <summary>
        /// Opens the editor for a new list: no id, an empty name, a new MyTerms and a limit of 1000
        /// words.
        /// </summary>
        private void ShowEditWindowForAddingNewTermsList()
        {
            var myTerms = new MyTerms(_resourceManager, new GCWrapper());
            var editWindow = new MyTermsEditWindow(_log, _resourceManager, null, "", "", 1000, myTerms, false, this);
            editWindow.Show();
        }

        private void MyTermsImage_MouseUp(object? sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;
            if (img != null)
            {
                var id = img.Tag.ToString();    // 0 corresponds to add button
                // Tag "0" is the Add tile, so it opens the add window and toggles nothing.
                if (id == AddButtonIndex.ToString())
                {
                   ShowEditWindowForAddingNewTermsList();
                   return;
                }

                // Toggles by membership in _selectedMyTerms; as with the terms image, the Selected
                // flip below is then recomputed by MarkSelectedTerms.
                if (_selectedMyTerms.Contains(id))
                {
                    TriggerActivatedMyTermListChanged(id!, false);
                }
                else
                {
                    TriggerActivatedMyTermListChanged(id!, true);
                }

                foreach (var myTerm in _myTermsCollection)
                {
                    if (myTerm.Id == id.ToString())
                    {
                        myTerm.Selected = !myTerm.Selected;
                        break;
                    }
                }
                MarkSelectedTerms();
                _myTermsCollectionView?.Refresh();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same flow as the term checkboxes, but the Tag stays a string id, so no numeric
        /// conversion happens.
        /// </summary>
        private void MyTermsCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var id = checkBox.Tag.ToString();

                TriggerActivatedMyTermListChanged(id!, true);
                MarkSelectedTerms();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void MyTermsCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var id = checkBox.Tag.ToString();
                TriggerActivatedMyTermListChanged(id!, false);
                MarkSelectedTerms();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors TriggerActivatedTermListChanged for string ids, except that TextChanged is
        /// raised at the end even when nothing changed.
        /// </summary>
        private void TriggerActivatedMyTermListChanged(string id, bool isAdding)
        {
            if (isAdding)
            {
                if (!_selectedMyTerms.Contains(id))
                {
                    _selectedMyTerms.Add(id);
                    ActivatedMyTermsListChanged?.Invoke(this, new ActivatedMyTermsList(id, true));
                }
            }
            else
            {
                if (_selectedMyTerms.Contains(id))
                {
                    _selectedMyTerms.Remove(id);
                    ActivatedMyTermsListChanged?.Invoke(this, new ActivatedMyTermsList(id, false));
                }
            }
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
