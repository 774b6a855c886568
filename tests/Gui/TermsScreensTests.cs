using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using GuiMac;
using GuiMac.SettingsDialog.Terms;
using Online.Services;
using Profiles;
using Shared;
using Shared.ViewModels;
using Tests.Support;
using Xunit;
using static Tests.Gui.RunningProgram;

namespace Tests.Gui
{
    /// <summary>
    /// The terms list window (Terms.storyboard) and the MyTerm window it opens for own terms lists, with the items
    /// their collection views make (nibs), worked through their handlers against the own terms service.
    /// </summary>
    [Collection("Online server")]
    public class TermsScreensTests
    {
        readonly OnlineServer _server;

        public TermsScreensTests(OnlineServer server)
        {
            _server = server;
        }

        // The list's add item (no check box, no edit button) opens MyTerm for a new list, whose save creates it on the
        // own terms service; the new list's tile shows its name, and its edit button opens MyTerm on it, where two words
        // are added, one chosen by its check box and deleted, and the rest saved; a click on the list chooses it for the
        // profile and the suggestions; its delete button deletes it.
        [Fact]
        public async Task TermsListWindow_OwnListMadeFilledAndChosen_ReachesTheServiceProfileAndSuggestions()
        {
            var main = await MainWindow(_server);
            // The settings window's suggestions page shows this window (SettingsSuggestionsViewController.TermsButton_Activated:
            // TermsListWindow.ShowWindow), the one ViewController built; closing it brings that page back
            // (ReopenSettingsOnSuggestionsPage). So the test works in the window's content
            // as the program built it, without ordering the window front; the MyTerm windows close themselves on save.
            var window = (TermsListWindowController)Field(main, "_termsListWindowController");
            var terms = (TermsListViewController)window.ContentViewController;
            var name = "Egne ord " + Guid.NewGuid().ToString("N").Substring(0, 6);

            var addTile = Item<MyTermsItemController>(terms, t => t.MyTerms.IsAddButton);
            Assert.True(Outlet<NSButton>(addTile, "EditButton").Hidden && Outlet<NSButton>(addTile, "MyTermCheckBox").Hidden);
            await AsyncVoid.Run(() => addTile.MouseDown(null)).WaitAsync(Wait);
            var myTerm = (MyTermViewController)Shown<MyTermViewController>().ContentViewController;
            var nameField = Outlet<NSTextField>(myTerm, "TermsNameTextField");
            nameField.StringValue = name;
            nameField.DidChange(null);
            await Click(Outlet<NSButton>(myTerm, "SaveButton"));
            Assert.Null(Shown<MyTermViewController>());

            var tile = OwnListItem(terms, t => t.Name == name);
            Assert.Equal(name, Outlet<NSTextField>(tile, "MyTermLabelTextField").StringValue);
            await Click(Outlet<NSButton>(tile, "EditButton"));
            myTerm = (MyTermViewController)Shown<MyTermViewController>().ContentViewController;
            Outlet<NSTextView>(myTerm, "TermsContentTextView").Value = "skovsnegl regnorm";
            Outlet<NSButton>(myTerm, "AddButton").PerformClick(null);
            // the row's check box has no outlet: it is the row's one button besides the two edit buttons
            var row = Item<MyTermWordItemController>(Outlet<NSCollectionView>(myTerm, "WordsCollectionView"), w => w.MyWord.Word == "regnorm");
            var rowButtons = new[] { Outlet<NSButton>(row, "EditButton"), Outlet<NSButton>(row, "EditImageButton") };
            await Click(row.View.Subviews.OfType<NSButton>().Except(rowButtons).Single());
            await Click(Outlet<NSButton>(myTerm, "DeleteButton"));
            await Click(Outlet<NSButton>(myTerm, "SaveButton"));
            Assert.Null(Shown<MyTermViewController>());

            var list = ((ITermsLists)Field(terms, "_termsLists")).GetTerms().OfType<MyTermsListViewModel>().Single(t => t.Title == name);
            var resourceManager = ((AppDelegate)NSApplication.SharedApplication.Delegate).ResourceManager;
            var (error, read) = await new MyTermsService(_server.Log, resourceManager).ReadAsync(list.Id);
            Assert.Equal(ErrorTypes.None, error);
            Assert.Equal(new[] { "skovsnegl" }, read.words.Select(w => w.word));
            Assert.NotNull(OwnListItem(terms, t => t.Id == list.Id));

            // A click on the list chooses it: the profile keeps it and the suggestions are asked with it; a second click undoes that.
            var profile = (ProfileController)Field(Field(main, "_core"), "_profileHandler");
            var prediction = Field(Field(main, "_core"), "_wordPrediction");
            await AsyncVoid.Run(() => OwnListItem(terms, t => t.Id == list.Id).MouseDown(null)).WaitAsync(Wait);
            Assert.False(profile.ActiveTerms[list.Id]);
            Assert.Contains(list.Id, (List<string>)Field(prediction, "_activeMyTermsList"));
            await AsyncVoid.Run(() => OwnListItem(terms, t => t.Id == list.Id).MouseDown(null)).WaitAsync(Wait);
            Assert.False(profile.ActiveTerms.ContainsKey(list.Id));
            Assert.DoesNotContain(list.Id, (List<string>)Field(prediction, "_activeMyTermsList"));

            // Its delete button, answered OK, deletes it on the service.
            await Click(Outlet<NSButton>(OwnListItem(terms, t => t.Id == list.Id), "DeleteButton"));
            Assert.Null(OwnListItem(terms, t => t.Id == list.Id));
            Assert.NotEqual(ErrorTypes.None, (await new MyTermsService(_server.Log, resourceManager).ReadAsync(list.Id)).errorType);
        }

        // A system list's tile shows its name and picture; a click on its check box chooses it for the profile, a second
        // click unchooses it; a click on the tile chooses it too, and turns its check box on.
        [Fact]
        public async Task TermsListWindow_SystemListTile_ShowsItsNameAndItsCheckBoxChoosesIt()
        {
            var main = await MainWindow(_server);
            var terms = (TermsListViewController)((TermsListWindowController)Field(main, "_termsListWindowController")).ContentViewController;
            var profile = (ProfileController)Field(Field(main, "_core"), "_profileHandler");
            var tile = Item<TermsItemController>(terms, t => t.Terms.Name == "Dyr" && !t.Terms.Selected);
            Assert.Equal("Dyr", Outlet<NSTextField>(tile, "TermLabelTextField").StringValue);
            Assert.NotNull(Outlet<NSImageView>(tile, "TermImageView").Image);

            var checkBox = Outlet<NSButton>(tile, "TermCheckedBox");
            await Click(checkBox);
            Assert.True(tile.Terms.Selected);
            Assert.True(profile.ActiveTerms[tile.Terms.Id]);
            await Click(checkBox);
            Assert.False(profile.ActiveTerms.ContainsKey(tile.Terms.Id));

            tile.MouseDown(null);
            Assert.Equal(NSCellStateValue.On, checkBox.State);
            Assert.True(profile.ActiveTerms.ContainsKey(tile.Terms.Id));
            tile.MouseDown(null);
        }

        static MyTermsItemController OwnListItem(TermsListViewController terms, Func<MyTermsModel, bool> which)
        {
            return Item<MyTermsItemController>(terms, item => which(item.MyTerms));
        }

        static T Item<T>(TermsListViewController terms, Func<T, bool> which) where T : NSCollectionViewItem
        {
            return Item(Outlet<NSCollectionView>(terms, "TermsCollectionView"), which);
        }

        // An item of a collection view, as AppKit asks its data source for the items it lays out.
        static T Item<T>(NSCollectionView view, Func<T, bool> which) where T : NSCollectionViewItem
        {
            var items = Enumerable.Range(0, (int)view.DataSource.GetNumberOfSections(view))
                .SelectMany(s => Enumerable.Range(0, (int)view.DataSource.GetNumberofItems(view, s)).Select(i => NSIndexPath.FromItemSection(i, s)))
                .Select(path => view.DataSource.GetItem(view, path));
            return items.OfType<T>().FirstOrDefault(which);
        }
    }
}
