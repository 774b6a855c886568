/*
 * Starts a Core with recording parts made by Part.Create and the real WordPredictionController,
 * then drives it by raising events on the parts. The tests check which calls arrive, and WaitFor
 * gives a recorded call's arguments, with index 1 being the event value. The profile part raises
 * the Danish prediction config right after Start. Push raises ButtonPushed on the GUI part, and
 * the desktop part raises ContextChanged and HotKeysPressed. Dispose stops the core after each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuadeRex;
using Shared;
using Shared.Interfaces;
using Tests.Resources;
using Tests.WordPrediction;
using WordPrediction;
using Xunit;

namespace Tests.QuadeRex
{
    /// <summary>
    /// The program's core as ViewController starts it: Core.Start joins the parts, toolbar buttons and hotkeys go
    /// through State (and the plugin check through PluginAgent) to the part that acts on them. Local word prediction
    /// is the real controller; the windows, desktop, reader and other parts are recording test doubles.
    /// </summary>
    [Collection("Installed resources")]
    public class CoreTests : IDisposable
    {
        readonly Core _core;
        /// <summary>
        /// Each part is kept under a short name so tests can reach its recording through Of.
        /// </summary>
        readonly Dictionary<string, object> _parts = new Dictionary<string, object>();

        public CoreTests(InstalledResources resources)
        {
            var rm = resources.NewResourceManager();
            var profile = Part.Create<IProfile>();
            _parts["profile"] = profile;
            // The profile part is made before the Core because the constructor takes it. The
            // settings part is not kept, so no test reads its calls.
            _core = new Core(resources.Log, rm, profile, Part.Create<IUserSettings>());
            var desktop = Add<IDesktopIntegration>("desktop");
            // The arguments follow Start's parameter order. Two slots get null.
            _core.Start(desktop, Add<IGui>("gui"), new WordPredictionController(resources.Log, desktop, rm), Add<IReader>("reader"),
                Add<IProfileGui>("profileGui"), Add<IWordPredictionGui>("wpGui"), Add<IOCRController>("ocr"), Add<IVoiceProvider>("voices"),
                Add<IAudioRecorder>("audio"), Add<ISpeechToText>("stt"), Add<Shared.ITermsGui>("termsGui"), null, Add<IDictionaryGui>("dictionaryGui"),
                Add<ITranslate>("translate"), Add<IDictionaryController>("dictionary"), Add<ILoupeGui>("loupe"), null, Add<IStatisticsEvents>("statistics"));
            // The config is raised after Start, once the core is listening to the profile's
            // events.
            Part.Of(profile).Raise("WordPredictionConfigChanged", profile, LocalPredictionTests.DanishConfig());
        }

        T Add<T>(string name)
        {
            var part = Part.Create<T>();
            _parts[name] = part;
            return part;
        }

        Part Of(string name)
        {
            return Part.Of(_parts[name]);
        }

        void Push(BName button, bool onOff)
        {
            // The ButtonClick is passed as the sender and EventArgs.Empty as the arguments, so the
            // button and its on/off state travel in the sender slot.
            Of("gui").Raise("ButtonPushed", new ButtonClick(button, onOff), EventArgs.Empty);
        }

        public void Dispose()
        {
            _core.Stop();
        }

        [Fact]
        public void ThePredictionButtonSwitchesPredictionOfTheDesktopsTextOnAndOff()
        {
            Push(BName.WordPrediction, true);
            Of("desktop").Raise("ContextChanged", this, new CaretText("Jeg hed"));
            var prediction = (Prediction_DTO)Of("wpGui").WaitFor("PredictionChanged")[1];
            Push(BName.WordPrediction, false);
            Of("desktop").Raise("ContextChanged", this, new CaretText("Jeg hus"));
            // A wait of half a second leaves time for a second PredictionChanged, which must not
            // come while prediction is off.
            Thread.Sleep(500);

            // With prediction on, "Jeg hed" gives "hedder" as the first predicted word.
            Assert.Equal("hedder", prediction.WordList.Predictions[0].Word);
            Assert.Single(Of("wpGui").Calls("PredictionChanged"));
            // The last ActiveProgramsChanged call shows word prediction as Off after the button is
            // pushed off.
            Assert.Equal(BState.Off, ((ActiveProgram)Of("gui").Calls("ActiveProgramsChanged").Last()[1]).WordPrediction);
        }

        [Theory]
        [InlineData(BName.ReadSpeedSetting, true, "reader", "Command", ReaderCommands.Read)]
        [InlineData(BName.ReadSpeedSetting, false, "reader", "Command", ReaderCommands.Stop)]
        [InlineData(BName.SaveAudio, true, "gui", "SaveAudioFilePressed", null)]
        [InlineData(BName.ImageReader, true, "gui", "ImageReaderPressed", null)]
        [InlineData(BName.Dictionary, true, "statistics", "ToolbarClickEventHandler", ToolbarClickType.Dictionary)]
        public void AToolbarButtonReachesItsPart(BName button, bool onOff, string part, string call, object argument)
        {
            Push(button, onOff);

            // A null argument accepts any call of that name. Otherwise a[1] must equal the
            // expected command, type or hot key.
            Of(part).WaitFor(call, a => argument == null || argument.Equals(a[1]));
        }

        [Theory]
        [InlineData(HotKeys.PlayPause, "reader", "Command", ReaderCommands.Read)]
        [InlineData(HotKeys.Stop, "reader", "Command", ReaderCommands.Stop)]
        [InlineData(HotKeys.ImageReader, "gui", "ImageReaderPressed", null)]
        [InlineData(HotKeys.PredictionOpt03, "gui", "HotKeysPressed", HotKeys.PredictionOpt03)]
        public void AHotkeyReachesItsPart(HotKeys hotKey, string part, string call, object argument)
        {
            Of("desktop").Raise("HotKeysPressed", this, hotKey);

            Of(part).WaitFor(call, a => argument == null || argument.Equals(a[1]));
        }

        [Fact]
        public void PredictionAndTopicPredictionSwitchEachOther()
        {
            // ActiveProgram is read once and then inspected after each step, so State changes this
            // same object.
            var active = _core.State.ActiveProgram;

            Push(BName.BtnPredictionLowercase, true);
            var topicOn = (active.WordPrediction, active.TopicWordPrediction);
            Push(BName.WordPrediction, false);
            var predictionOff = (active.WordPrediction, active.TopicWordPrediction);
            Of("desktop").Raise("HotKeysPressed", this, HotKeys.PredictionPause);
            var hotkeyOn = (active.WordPrediction, active.TopicWordPrediction);

            Assert.Equal((BState.On, BState.On), topicOn);
            Assert.Equal((BState.Off, BState.Off), predictionOff);
            // Topic prediction on turns both on, and prediction off turns both off. The
            // PredictionPause hot key then turns prediction on again but leaves topic prediction
            // off.
            Assert.Equal((BState.On, BState.Off), hotkeyOn);
        }

        [Fact]
        public void SettingsOpenTheProfileStateAndOffReturnsToReady()
        {
            Push(BName.ProfileSettings, true);
            var settings = _core.State.ActiveProgram.GuiState;
            Push(BName.Off, false);

            // Settings on puts the GUI in ProfileSet, and the Off button pushed off returns it to
            // Ready.
            Assert.Equal(GuiState.ProfileSet, settings);
            Assert.Equal(GuiState.Ready, _core.State.ActiveProgram.GuiState);
        }

        [Fact]
        public void AProgramWithoutItsPluginIsReportedAfterFiveSeconds()
        {
            // The caret text carries a Programs value with its false flag. WaitFor must outlast
            // the check's delay before the GUI is told.
            Of("desktop").Raise("ContextChanged", this, new CaretText("tekst", false, Programs.Chrome));

            Assert.Equal(Programs.Chrome, Of("gui").WaitFor("ShowMessagePlugin")[1]);
        }
    }
}
