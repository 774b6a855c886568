/*
 * Tests the profile settings window of the running program. Each test goes through WithSettings,
 * which clicks the toolbar's profile settings button on the shared main window from
 * RunningProgram.MainWindow, hands the window's controller to the test, and closes that window and
 * any create or rename window afterwards. Page switches pages by clicking a page button and checks
 * what the container then shows. Private fields and outlets are read by reflection through
 * RunningProgram.Field and Outlet, and each click waits for its handlers through
 * RunningProgram.Click. Tests undo what they change (profile, switches, speed, rule), mostly in
 * finally blocks, because every test in the collection works on the same program.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using GuiMac;
using GuiMac.SettingsDialog;
using GuiMac.SettingsDialog.Terms;
using Online.Services;
using Profiles;
using Shared;
using Tests.Support;
using Xunit;
using static Tests.Gui.RunningProgram;

namespace Tests.Gui
{
    /// <summary>
    /// The profile settings window, opened by the toolbar's profile settings button (State: GuiState.ProfileSet), its
    /// pages (from the Settings storyboard) and the windows they open (the NewProfile storyboard's create and rename
    /// windows, the rule items of the RuleItem nib, the prediction window in test mode, the terms list): each opens
    /// from its button and its handlers hand their setting to the part it governs.
    /// </summary>
    [Collection("Online server")]
    public class SettingsScreensTests
    {
        /// <summary>
        /// The collection's shared server fixture; MainWindow signs in against it only on the first
        /// call, which builds the main window.
        /// </summary>
        readonly OnlineServer _server;

        public SettingsScreensTests(OnlineServer server)
        {
            _server = server;
        }

        // Runs the test with the settings window opened from the toolbar, and closes it (and what it opened) afterwards.
        async Task WithSettings(Func<ViewController, ProfileSettingsViewController, Task> test)
        {
            // MainWindow hands every test the same ViewController, so what one test leaves in it
            // the next one sees.
            var main = await MainWindow(_server);
            // Click waits until the button's handlers, async void ones included, have ended (at
            // most RunningProgram.Wait), so the settings window is up before Shown is asked.
            await Click(main, BName.ProfileSettings);
            // Shown gives the first visible window whose content controller is a
            // ProfileSettingsViewController, or null.
            var window = Shown<ProfileSettingsViewController>();
            try
            {
                // The assertion stands inside try so that a null window still reaches the cleanup;
                // window?. then skips the close.
                Assert.NotNull(window);
                await test(main, (ProfileSettingsViewController)window.ContentViewController);
            }
            finally
            {
                // Closing the settings window alone is not counted on to close its child windows:
                // a test that fails midway may leave the create or rename window up, so both are
                // closed here when shown.
                window?.PerformClose(null);
                Shown<CreateProfileViewController>()?.Close();
                Shown<RenameProfileViewController>()?.Close();
            }
        }

        // A page button shows its page in the window
        static async Task<T> Page<T>(ProfileSettingsViewController settings, string button, string field) where T : NSViewController
        {
            // Clicks the page button, takes the page controller from the settings controller's
            // private field, and asserts its view is the container's only subview; Single throws
            // when the container holds none or several.
            await Click(Outlet<NSControl>(settings, button));
            var page = (T)Field(settings, field);
            Assert.Same(page.View, Outlet<NSView>(settings, "SubviewContainer").Subviews.Single());
            return page;
        }

        [Fact]
        public async Task ProfileSettingsButton_OpensTheWindowOnTheProfilesPage_WhosePageButtonsShowTheirPages()
        {
            await WithSettings(async (main, settings) =>
            {
                var profiles = (SettingsProfileViewController)Field(settings, "_settingsProfilesViewController");
                var handler = (ProfileController)Field(main, "_profileHandler");
                var popup = Outlet<NSPopUpButton>(profiles, "ProfilePopUpButton");
                Assert.Same(profiles.View, Outlet<NSView>(settings, "SubviewContainer").Subviews.Single());
                // Assert.Equal on two sequences compares element by element, so the pop-up must
                // list the profile names (Item2) in the order GetProfiles gives them.
                Assert.Equal((await handler.GetProfiles()).Select(p => p.Item2), popup.Items().Select(i => i.Title));
                Assert.Equal(handler.CurrentProfileName, popup.TitleOfSelectedItem);

                // Each line switches to one page and checks that one of its outlets is set.
                Assert.NotNull(Outlet<NSSwitch>(await Page<SettingsGeneralViewController>(settings, "GeneralButton", "_settingsGeneralViewController"), "ReadToolTipsSwitch"));
                Assert.NotNull(Outlet<NSSlider>(await Page<SettingsSpeechViewController>(settings, "SpeechButton", "_settingsSpeechViewController"), "SpeedSlider"));
                Assert.NotNull(Outlet<NSCollectionView>(await Page<SettingsSpellingAidViewController>(settings, "SpellingAidButton", "_settingsSpellingAidViewController"), "RuleCollection"));
                Assert.NotNull(Outlet<NSSwitch>(await Page<SettingsSuggestionsViewController>(settings, "SuggestionsButton", "_settingsSuggestionsViewController"), "PredictNextWordSwitch"));
                // Going back to the profiles page must show the same controller instance as at
                // opening, not a new one.
                Assert.Same(profiles, await Page<SettingsProfileViewController>(settings, "ProfilesButton", "_settingsProfilesViewController"));
            });

            // closed, the settings window gives the toolbar back
            Assert.Null(Shown<ProfileSettingsViewController>());
            // After the close, the main window's ProfileOpen flag is cleared again.
            Assert.False((await MainWindow(_server)).ProfileOpen);
        }

        // The create window and the rename sheet open from the profiles page; create, rename and delete reach the profiles.
        [Fact]
        public async Task ProfilesPage_CreatesRenamesAndDeletesAProfile()
        {
            await WithSettings(async (main, settings) =>
            {
                var page = (SettingsProfileViewController)Field(settings, "_settingsProfilesViewController");
                var handler = (ProfileController)Field(main, "_profileHandler");
                var popup = Outlet<NSPopUpButton>(page, "ProfilePopUpButton");
                var current = handler.CurrentProfileName;
                // A fresh name keeps the profile apart from existing ones: "Profil" plus the first
                // six hex digits of a new Guid, e.g. "Profil3f9a1c".
                var name = "Profil" + Guid.NewGuid().ToString("N").Substring(0, 6);
                try
                {
                    await Click(Outlet<NSControl>(page, "CreateButton"));
                    var create = (CreateProfileViewController)Shown<CreateProfileViewController>().ContentViewController;
                    // The create window opens with a voice already selected in its pop-up.
                    Assert.NotNull(Outlet<NSPopUpButton>(create, "VoicePopupButton").SelectedItem);
                    Outlet<NSTextField>(create, "TextBoxProfileName").StringValue = name;
                    await Click(Outlet<NSControl>(create, "CreateButton"));

                    // A successful create closes the create window before the profile shows in the
                    // handler and the pop-up.
                    Assert.Null(Shown<CreateProfileViewController>());
                    Assert.Contains(name, (await handler.GetProfiles()).Select(p => p.Item2));
                    Assert.Contains(name, popup.Items().Select(i => i.Title));

                    // picked in the pop-up, a profile becomes the current one, which the buttons rename and delete
                    popup.SelectItem(name);
                    // SelectItem alone runs no action; the click runs the pop-up's handler, which
                    // makes the picked profile the current one.
                    await Click(popup);
                    Assert.Equal(name, handler.CurrentProfileName);
                    await Click(Outlet<NSControl>(page, "RenameButton"));
                    var rename = (RenameProfileViewController)Shown<RenameProfileViewController>().ContentViewController;
                    // The rename box opens filled with the current profile's name.
                    Assert.Equal(name, Outlet<NSTextField>(rename, "ProfileNameTextBox").StringValue);
                    Outlet<NSTextField>(rename, "ProfileNameTextBox").StringValue = name + "x";
                    await Click(Outlet<NSControl>(rename, "RenameButton"));

                    Assert.Null(Shown<RenameProfileViewController>());
                    var names = (await handler.GetProfiles()).Select(p => p.Item2).ToList();
                    Assert.Contains(name + "x", names);
                    Assert.DoesNotContain(name, names);

                    // After the rename, the pop-up's selected title follows the new name.
                    Assert.Equal(name + "x", popup.TitleOfSelectedItem);
                    // Delete removes the current profile, here the renamed test profile.
                    await Click(Outlet<NSControl>(page, "DeleteButton"));

                    Assert.DoesNotContain(name + "x", (await handler.GetProfiles()).Select(p => p.Item2));
                    Assert.DoesNotContain(name + "x", popup.Items().Select(i => i.Title));
                }
                finally
                {
                    // The previous profile is picked again even when an assertion failed, so later
                    // tests start on it.
                    popup.SelectItem(current);
                    await Click(popup);
                }
                Assert.Equal(current, handler.CurrentProfileName);
            });
        }

        // Read tool tips reaches the main window, image search the resource manager, short cuts the prediction window.
        [Fact]
        public async Task GeneralPage_SwitchesReachWhatTheyGovern()
        {
            await WithSettings(async (main, settings) =>
            {
                var page = await Page<SettingsGeneralViewController>(settings, "GeneralButton", "_settingsGeneralViewController");
                var prediction = ((NSWindowController)Field(main, "_winContWordPrediction")).ContentViewController;
                var rm = RunningProgram.Start().ResourceManager;
                // Each case pairs a switch outlet with a reader of the setting it governs: the
                // main window, the resource manager, the prediction controller's private flag.
                var cases = new (string Switch, Func<bool> Setting)[]
                {
                    ("ReadToolTipsSwitch", () => main.ReadToolTips),
                    ("ImageSearchSwitch", () => rm.DoSearchGoogleImages),
                    ("ShortcutsSwitch", () => (bool)Field(prediction, "_isShortCutsActive")),
                };
                foreach (var (name, setting) in cases)
                {
                    var before = setting();
                    var control = Outlet<NSSwitch>(page, name);
                    // The switch shows the setting on opening: state 1 when on, 0 when off.
                    Assert.Equal(before ? 1 : 0, (int)control.State);

                    await Click(control);
                    Assert.Equal(!before, setting());

                    // The second click puts the setting back, so each switch ends as it began.
                    await Click(control);
                    Assert.Equal(before, setting());
                }
            });
        }

        [Fact]
        public async Task SpeechPage_ReadWordAndSpeedReachTheReader()
        {
            await WithSettings(async (main, settings) =>
            {
                var page = await Page<SettingsSpeechViewController>(settings, "SpeechButton", "_settingsSpeechViewController");
                var reader = RunningProgram.Reader(main);
                // Read-word and speed are recorded first so the finally block can be checked
                // against them.
                var readWord = ((ReaderConfig)Field(reader, "_readerConfig")).Reading.Word;
                var speed = (double)Field(reader, "_readingSpeed");

                await Click(Outlet<NSSwitch>(page, "ReadWordSwitch"));
                await Click(Outlet<NSButton>(page, "SpeedPlusButton"));
                try
                {
                    Assert.Equal(!readWord, ((ReaderConfig)Field(reader, "_readerConfig")).Reading.Word);
                    Assert.True((double)Field(reader, "_readingSpeed") > speed);
                    // The label shows the reader's speed with two decimals, e.g. a speed of 1.1
                    // gives "1.10".
                    Assert.Equal(Outlet<NSTextField>(page, "SpeedValueLabel").StringValue, ((double)Field(reader, "_readingSpeed")).ToString("f2"));
                }
                finally
                {
                    await Click(Outlet<NSSwitch>(page, "ReadWordSwitch"));
                    // One minus click is meant to undo one plus click; the check below compares
                    // speeds exactly.
                    await Click(Outlet<NSButton>(page, "SpeedMinusButton"));
                }
                Assert.Equal(readWord, ((ReaderConfig)Field(reader, "_readerConfig")).Reading.Word);
                Assert.Equal(speed, (double)Field(reader, "_readingSpeed"));
            });
        }

        // A click on a group's arrow (an item of the RuleItem nib) opens it: a main group lists its subgroups, a
        // subgroup its rules. A rule's check box, clicked, turns it, and the rule reaches word prediction's substitution
        // rules; clicked again, it is as it was.
        [Fact]
        public async Task SpellingAidPage_AnOpenedGroupsRuleSwitchedReachesTheSubstitutionRules()
        {
            await WithSettings(async (main, settings) =>
            {
                var page = await Page<SettingsSpellingAidViewController>(settings, "SpellingAidButton", "_settingsSpellingAidViewController");
                // Gets the item controller the collection view's data source makes for an index in
                // section 0.
                Func<string, int, RuleItemController> item = (collection, index) =>
                {
                    var view = Outlet<NSCollectionView>(page, collection);
                    return (RuleItemController)view.DataSource.GetItem(view, NSIndexPath.FromItemSection(index, 0));
                };
                var group = item("MainGroupCollection", 0);
                // No main group is open yet, so the subgroup list is empty.
                Assert.Empty(page.SubGroupsDatasource.Data);

                await Click(group.RuleButton);
                Assert.True(page.MainGroupsDatasource.Data[0].Open);
                Assert.NotEmpty(page.SubGroupsDatasource.Data);
                // Opening the first subgroup fills the rule collection.
                await Click(item("SubgroupCollection", 0).RuleButton);
                var rule = item("RuleCollection", 0);
                Assert.Equal(RuleType.Rule, rule.Rule.RuleType);
                // A rule's check box carries the rule's name as its title.
                Assert.Equal(rule.Rule.RuleName, rule.RuleCheck.Title);
                var enabled = rule.Rule.Enabled;
                var wordPrediction = Field(Field(main, "_core"), "_wordPrediction");
                // Finds word prediction's substitution rule with the same group, subgroup and rule
                // ids; SingleOrDefault gives null when there is none and throws when there are
                // several.
                Func<SubstitutionRuleUser> substitution = () => ((SuggestionSettings)Field(wordPrediction, "_suggestionSettings")).SubstitutionRules
                    .SingleOrDefault(r => r.GroupIdx == rule.Rule.MainGroupId && r.SubGroupIdx == rule.Rule.SubgroupId && r.RuleIdx == rule.Rule.Id);

                await Click(rule.RuleCheck);
                try
                {
                    Assert.Equal(!enabled, rule.Rule.Enabled);
                    // When no matching substitution rule exists, ?. gives null and the assertion
                    // fails.
                    Assert.Equal(!enabled, substitution()?.Enabled);
                }
                finally
                {
                    // The item is asked for anew so the click goes to the item the collection
                    // shows now.
                    rule = item("RuleCollection", 0);
                    await Click(rule.RuleCheck);
                }
                // Switched back, the rule leaves no substitution entry at all, not a disabled one.
                Assert.Null(substitution());

                // A second click on the main group's arrow closes it and empties the subgroup
                // list.
                await Click(item("MainGroupCollection", 0).RuleButton);
                Assert.False(page.MainGroupsDatasource.Data[0].Open);
                Assert.Empty(page.SubGroupsDatasource.Data);
            });
        }

        // Its test button shows the prediction window to try out; it goes with the settings window.
        [Fact]
        public async Task SpellingAidPage_TestButtonShowsThePredictionWindowInTestMode()
        {
            await WithSettings(async (main, settings) =>
            {
                var page = await Page<SettingsSpellingAidViewController>(settings, "SpellingAidButton", "_settingsSpellingAidViewController");

                await Click(Outlet<NSButton>(page, "TestButton"));

                // Assert.True on a nullable fails on null, so this also fails when no prediction
                // window is shown.
                Assert.True(((WordPredictionViewController)Shown<WordPredictionViewController>()?.ContentViewController)?.IsTestMode);
            });
            // Closing the settings window in WithSettings must also hide the prediction window in
            // test mode.
            Assert.Null(Shown<WordPredictionViewController>());
        }

        // Predict next word reaches word prediction; the terms button shows the terms list window.
        [Fact]
        public async Task SuggestionsPage_PredictNextWordReachesWordPrediction_AndTheTermsButtonShowsTheTermsList()
        {
            await WithSettings(async (main, settings) =>
            {
                var page = await Page<SettingsSuggestionsViewController>(settings, "SuggestionsButton", "_settingsSuggestionsViewController");
                var wordPrediction = Field(Field(main, "_core"), "_wordPrediction");
                // Reads the flag from word prediction's private suggestion settings each time, so
                // every call sees the current value.
                Func<bool> predictNextWord = () => ((SuggestionSettings)Field(wordPrediction, "_suggestionSettings")).PredictNextWord;
                var before = predictNextWord();

                await Click(Outlet<NSSwitch>(page, "PredictNextWordSwitch"));
                Assert.Equal(!before, predictNextWord());
                await Click(Outlet<NSSwitch>(page, "PredictNextWordSwitch"));
                Assert.Equal(before, predictNextWord());

                await Click(Outlet<NSButton>(page, "TermsButton"));
                Assert.NotNull(Shown<TermsListViewController>());
            });
            // The terms list goes when the settings window closes.
            Assert.Null(Shown<TermsListViewController>());
        }
    }
}
