/*
 * Tests ReaderControllerBase by driving its handlers directly: texts, caret moves, commands and
 * save requests go in through the handler methods, and a scripted voice or a recording page
 * reports back. Each test builds a reader with NewReader, subscribes with Events before acting,
 * and then moves the voice on by hand (Reach, End, Stop, Fail) to step through sentences. The test
 * then compares the spoken texts, the voice calls, the page highlights and the ordered event names
 * with what it expects. The last test checks LetterSoundInfo's choice of sound files on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Reader;
using Shared;
using Xunit;

namespace Tests.ReaderTests
{
    // No abbreviations are given to the readers here: the parser's abbreviations are process-wide (see
    // tests/SentenceParser).
    public class ReaderControllerTests
    {
        /// <summary>
        /// Caret 5 lies inside "med" (4..7), and the range 8..19 covers "dig. Farvel", which
        /// crosses the first sentence end at 11.
        /// </summary>
        private const string Text = "Hej med dig. Farvel nu.\nNy linje.";

        /// <summary>
        /// The defaults are word highlighting and forward reading; configure runs after them, so a
        /// test's settings override them. ReaderConfigChanged applies the settings exactly as the
        /// program's settings event would.
        /// </summary>
        private static ReaderControllerBase NewReader(IVoice voice, Action<ReaderConfig> configure = null)
        {
            var reader = new ReaderControllerBase(new Log(Path.GetTempPath(), LogLevel.Warning, false), null, new DummyVoiceProvider());
            var config = new ReaderConfig { Voice = voice };
            config.Highlight.SetWord();
            config.Reading.SetForward();
            configure?.Invoke(config);
            reader.ReaderConfigChanged(null, config);
            return reader;
        }

        /// <summary>
        /// Records the reader's events as names in the order they are raised. Save results and
        /// service errors are recorded by their enum names (e.g. "OK", "ServiceForbidden"). Call it
        /// before the step being tested, or earlier events are lost.
        /// </summary>
        private static List<string> Events(ReaderControllerBase reader)
        {
            var events = new List<string>();
            reader.Started += (s, e) => events.Add("started");
            reader.Stopped += (s, e) => events.Add("stopped");
            reader.ReaderNoText += (s, e) => events.Add("no text");
            reader.SaveAudioFinished += (s, status) => events.Add(status.ToString());
            reader.CallServiceError += (s, error) => events.Add(error.ToString());
            return events;
        }

        [Fact]
        public void ReadingAText_HighlightsEachWordAsTheVoiceMarksItThenStops()
        {
            var reader = NewReader(new ConsoleVoice());
            var events = Events(reader);
            var page = new Page("Hello world. Good day.");

            // The assertions follow straight after TextRequest returns, so with this voice the
            // whole text is expected to be read by then.
            reader.TextRequest(null, page);

            // A word keeps the full stop after it.
            Assert.Equal(new[] { (0, 5), (6, 12), (13, 17), (18, 22), (22, 22) }, page.Highlights);
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        [Fact]
        public void Timestamps_AreMappedToTheWordsOfTheSentenceBeingSpoken()
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice);
            var events = Events(reader);
            var page = new Page("Hej med dig. Farvel nu.");

            // TimestampVoice raises StoppedSpeaking as it starts each text, so the reader must not
            // take that stop as the end of the sentence.
            reader.TextRequest(null, page);
            // The stop that the voice reports as it starts does not end the sentence.
            Assert.Equal(new[] { "Hej med dig." }, voice.Said);
            // Reach offsets count from the start of the sentence being spoken. Reach(8,3) marks
            // "dig" (8..11), but the highlight is expected as (8,12) because the full stop is
            // kept.
            voice.Reach(4, 3);
            voice.Reach(8, 3);
            voice.End();
            Assert.Equal(new[] { "Hej med dig.", "Farvel nu." }, voice.Said);
            // In "Farvel nu.", which starts at 13, offset 7 with length 2 is "nu" at 20..22. The
            // highlight is expected as (20,23) with its full stop.
            voice.Reach(7, 2);
            voice.End();

            Assert.Equal(new[] { (4, 7), (8, 12), (20, 23), (23, 23) }, page.Highlights);
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        [Fact]
        public void PlayPauseContinueAndStop_SteerTheVoiceOfTheFocusedText()
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice);
            var events = Events(reader);
            var page = new Page("Hej med dig.", 0);

            // ContextChanged only sets the focused text; nothing is spoken until the Read command
            // arrives.
            reader.ContextChanged(null, page);
            reader.Command(null, ReaderCommands.Read);
            voice.Reach(0, 3);
            reader.Command(null, ReaderCommands.Pause);
            // Read while paused is expected to call ContinueSpeaking, not to start the text again,
            // so the sentence is said only once.
            reader.Command(null, ReaderCommands.Read);
            reader.Command(null, ReaderCommands.Stop);
            voice.End();

            Assert.Equal(new[] { "Hej med dig." }, voice.Said);
            Assert.Equal(new[] { "pause", "continue", "stop" }, voice.Calls);
            // After a stop, the closing empty highlight is expected at the end of the last word
            // reached (3), not at the end of the text.
            Assert.Equal(new[] { (0, 3), (3, 3) }, page.Highlights);
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        /// <summary>
        /// With the caret at 5 inside "med", each mode takes a different part of Text. "forward"
        /// and "selection" keep NewReader's forward reading, and "letters" spells the word, then
        /// says it, then says its sentence.
        /// </summary>
        [Theory]
        [InlineData("word", "med")]
        [InlineData("sentence", "Hej med dig.")]
        [InlineData("paragraph", "Hej med dig.|Farvel nu.")]
        [InlineData("forward", "med dig.|Farvel nu.|Ny linje.")]
        [InlineData("letters", "name:m|name:e|name:d|med|Hej med dig.")]
        [InlineData("selection", "dig.|Farvel")]
        public void ReadingStartsAtTheCaretAndTakesWhatTheProfileSays(string mode, string spoken)
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice, config =>
            {
                switch (mode)
                {
                    case "word": config.Reading.SetWord(); break;
                    case "sentence": config.Reading.SetSentence(); break;
                    case "paragraph": config.Reading.SetParagraph(); break;
                    case "letters": config.Reading.SetLettWordSent(); break;
                }
            });
            var events = Events(reader);

            reader.TextRequest(null, mode == "selection" ? new Page(Text, 5, new TextRange(8, 19)) : new Page(Text, 5));
            // Each End finishes the current piece and lets the reader go on to the next. The limit
            // of 10 ends the loop if "stopped" never comes, and the assertions then fail.
            for (var i = 0; i < 10 && events.Count < 2; i++)
            {
                voice.End();
            }

            Assert.Equal(spoken, string.Join("|", voice.Said));
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        [Fact]
        public void NothingToRead_IsReportedWithoutSpeaking()
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice);
            var events = Events(reader);

            // Caret 5 is at the end of "Hej. ", after the space, so forward reading finds no word.
            // Only "no text" is expected, without "started".
            reader.TextRequest(null, new Page("Hej. ", 5));

            Assert.Empty(voice.Said);
            Assert.Equal(new[] { "no text" }, events);
        }

        [Fact]
        public void AnErrorOfTheVoice_IsPassedOnAndStopsTheReading()
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice);
            var events = Events(reader);

            reader.TextRequest(null, new Page(Text));
            // The error is expected as an event between started and stopped. Only the first of
            // Text's three sentences is spoken, so reading does not go on after the error.
            voice.Fail(ErrorTypes.ServiceForbidden);
            voice.End();

            Assert.Single(voice.Said);
            Assert.Equal(new[] { "started", "ServiceForbidden", "stopped" }, events);
        }

        [Fact]
        public void Writing_SpeaksTheLetterTypedAndTheWordASpaceEnds()
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice, config =>
            {
                config.Writing.LetterMode = LetterMode.Sound;
                config.Writing.Word = true;
            });

            // Typing "d" is expected to say that letter. Typing the space at 269 is expected to
            // say the word "med" that the space ends.
            reader.CaretChanged(null, new CaretChange_DTO(new Page("Hej med", 7), new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.None, "d")));
            reader.CaretChanged(null, new CaretChange_DTO(new Page("Hej med ", 8), new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.Space, " ")));
            // A caret change with no key event is expected to say nothing.
            reader.CaretChanged(null, new CaretChange_DTO(new Page("Hej med ", 8)));

            // The provider has no letter sounds for the voice: its letter names are spoken.
            Assert.Equal(new[] { "name:d", "med" }, voice.Said);
        }

        [Fact]
        public void SavingSpeech_SavesTheSelectedTextAndReportsWhenTheFileIsWritten()
        {
            // Speaking = false makes the voice report IsSpeaking as false while the save is set
            // up.
            var voice = new TimestampVoice { Speaking = false };
            var reader = NewReader(voice);
            var events = Events(reader);
            var hasText = new List<bool>();
            reader.ReaderHasTextForSavingAudio += (s, has) => hasText.Add(has);

            // The selection 4..11 is "med dig"; this is the text the save must pass to
            // StartSpeakingToFile.
            reader.ContextChanged(null, new Page(Text, 0, new TextRange(4, 11)));
            reader.Command(null, ReaderCommands.AudioFile);
            reader.SaveAudioFile(null, "speech.mp3");
            // After the focus moves to an empty page, InitSaveAudio is expected to report that
            // there is no text to save (false).
            reader.ContextChanged(null, new Page(""));
            reader.InitSaveAudio(null, EventArgs.Empty);

            Assert.Equal(new[] { true, false }, hasText);
            Assert.Equal(new[] { "speech.mp3:med dig" }, voice.Said);
            Assert.Equal(new[] { "OK" }, events);
        }

        [Fact]
        public void SavingSpeech_FinishesOnce_WhenTheVoiceFailsStopsOrIsCancelled()
        {
            var events = new List<string>();
            var silent = NewReader(new NullVoice());
            silent.SaveAudioFinished += (s, status) => events.Add("null " + status);
            // NullVoice is expected to finish the save as Failed.
            silent.SaveAudioFileGeneral(null, ("a.aiff", "Hej"));

            // A voice that has only started writing when it returns finishes at its stop.
            var voice = new TimestampVoice();
            var reader = NewReader(voice);
            reader.SaveAudioFinished += (s, status) => events.Add(status.ToString());
            reader.SaveAudioFileGeneral(null, ("b.aiff", "Hej"));
            events.Add("returned");
            // StartSpeakingToFile has already returned true, yet "OK" is expected only at this
            // stop, after "returned". The second Stop must not finish the save again.
            voice.Stop();
            voice.Stop();

            reader.SaveAudioFileGeneral(null, ("c.aiff", "Hej"));
            // AskCancel is expected to make no call to the voice; voice.Calls holds only the
            // "cancel" from Cancel. A single "Cancelled" is expected, and the later Stop adds
            // nothing.
            reader.CancelSaveAudio(null, CancelMode.AskCancel);
            reader.CancelSaveAudio(null, CancelMode.Cancel);
            voice.Stop();

            Assert.Equal(new[] { "null Failed", "returned", "OK", "Cancelled" }, events);
            Assert.Equal(new[] { "cancel" }, voice.Calls);
        }

        [Fact]
        public void ProgramTexts_AreReadByTheProfileVoiceOrByAVoiceOfTheirLanguage()
        {
            var voice = new TimestampVoice();
            var reader = NewReader(voice);

            reader.GuiTextRequest(null, new SimpleReadRequest("Indstillinger"));
            // A request carrying a language other than the voice's is expected to use another
            // voice, so "Settings" is not in Said. The empty da-DK text at 330 is expected to say
            // nothing.
            reader.GuiTextRequest(null, new SimpleReadRequest("en-GB", "Settings"));
            reader.GuiTextRequest(null, new SimpleReadRequest("da-DK", ""));

            Assert.Equal(new[] { "Indstillinger" }, voice.Said);
            // Reading program texts is expected to leave the voice's highlight strategy equal to
            // the text of HighlightNone.
            Assert.Equal(HighlightNone, voice.HighlightStrategy.ToString());
        }

        private const string HighlightNone = "True;False;False;False";

        [Theory]
        [InlineData(Gender.Male, "female")]
        [InlineData(Gender.Female, "female")]
        public void LetterSounds_AreTakenInTheVoicesGenderOrTheOneThereIs(Gender gender, string folder)
        {
            // Only a female folder is made, so a male request must fall back to it. A unique
            // folder name keeps parallel runs apart.
            var letters = Path.Combine(Path.GetTempPath(), "letters-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(letters, "female"));
            File.WriteAllText(Path.Combine(letters, "female", "aa.mp3"), "");
            try
            {
                var info = new LetterSoundInfo(letters);

                // The test expects "Å" to map to the file aa.mp3. A letter with no file, such as
                // "b", gives an empty string.
                Assert.Equal(Path.Combine(letters, folder, "aa.mp3"), info.GetLetterFilePath(gender, "Å"));
                Assert.Equal(string.Empty, info.GetLetterFilePath(gender, "b"));
            }
            finally
            {
                // The letters folder is deleted even when an assertion fails, so no folders build
                // up in the temp path.
                Directory.Delete(letters, true);
            }
        }
    }
}
