/*
 * Runs the online reader end to end against the test server from the OnlineServer fixture. Each
 * test signs a resource manager in, builds a SystemVoiceProviderOnline and loads its voices, then
 * wraps the provider in a ReaderControllerOnline that is configured through ReaderConfigChanged. A
 * request goes in through TextRequest or SaveAudioFileGeneral. Events records what the reader
 * raises, and the test awaits the task that Events completes, bounded by Limit. Highlights are
 * checked as (start, end) ranges recorded on the Page. InstantPlayer is another IAudioPlayer whose
 * position passes every timestamp at once and which ends each sound after a short delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ReaderMac;
using ReaderOnline;
using Shared;
using Tests.ReaderTests;
using Tests.Support;
using Xunit;

namespace Tests.ReaderOnlineTests
{
    /// <summary>
    /// Reading aloud with the online voices, as the program joins them when the settings name the voice and reader
    /// services: SystemVoiceProviderOnline with AudioPlayerMac (on the macOS stand-in) and ReaderControllerOnline,
    /// against the stand-in server (espeak-ng speech with word timestamps).
    /// </summary>
    [Collection("Online server")]
    public class OnlineReaderTests
    {
        /// <summary>
        /// The text is two sentences: "Hej med dig." spans 0–12 and "Farvel nu." spans 13–23, with
        /// a space at 12. These give the ranges that the highlight tests expect.
        /// </summary>
        private const string Text = "Hej med dig. Farvel nu.";
        /// <summary>
        /// Every wait uses this bound. WaitAsync throws TimeoutException when the bound runs out,
        /// so a reader that never finishes fails its test instead of hanging.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(60);
        private readonly OnlineServer _server;

        public OnlineReaderTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Sign-in happens before the provider is built and its voices are loaded, and the test
        /// fails right here if LoadVoices returns false. A caller passes its own resource manager
        /// when it needs to change it later; the player defaults to AudioPlayerMac.
        /// </summary>
        private async Task<SystemVoiceProviderOnline> SignedInProvider(IAudioPlayer player = null, IResourceManager rm = null)
        {
            rm = rm ?? _server.NewResourceManager();
            await _server.SignIn(rm);
            var provider = new SystemVoiceProviderOnline(_server.Log, rm, player ?? new AudioPlayerMac(_server.Log));
            Assert.True(await provider.LoadVoices());
            return provider;
        }

        private ReaderControllerOnline NewReader(IVoiceProvider provider, Action<ReaderConfig> configure)
        {
            var reader = new ReaderControllerOnline(_server.Log, null, provider);
            // Every reader starts from the Danish voice for da-DK. configure then sets only the
            // highlight or reading mode, and ReaderConfigChanged hands the finished config to the
            // reader before any request is made.
            var config = new ReaderConfig { Voice = provider.GetVoiceWithIdentifier("espeak-da", "da-DK") };
            configure(config);
            reader.ReaderConfigChanged(null, config);
            return reader;
        }

        private static List<string> Events(ReaderControllerOnline reader, out Task stopped)
        {
            var events = new List<string>();
            // RunContinuationsAsynchronously stops the test's continuation from running inline
            // inside the reader's event handler. Reading aloud completes the task through Stopped,
            // and saving completes it through SaveAudioFinished. TrySetResult ignores a second
            // completion instead of throwing.
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            reader.Started += (s, e) => events.Add("started");
            reader.Stopped += (s, e) => { events.Add("stopped"); done.TrySetResult(); };
            // Service errors and save statuses are recorded by their ToString names, so the tests
            // compare them as strings next to "started" and "stopped".
            reader.CallServiceError += (s, error) => events.Add(error.ToString());
            reader.SaveAudioFinished += (s, status) => { events.Add(status.ToString()); done.TrySetResult(); };
            stopped = done.Task;
            return events;
        }

        [Fact]
        public async Task ReadingAText_SpeaksItSentenceBySentenceWithTheServersSpeechThenStops()
        {
            // With sentence highlighting there is one range per sentence, then an empty range at
            // the text end, (23, 23), before Stopped.
            var reader = NewReader(await SignedInProvider(), config => config.Highlight.SetSentence());
            var events = Events(reader, out var stopped);
            var page = new Page(Text);

            reader.TextRequest(null, page);
            await stopped.WaitAsync(Limit);

            Assert.Equal(new[] { (0, 12), (13, 23), (23, 23) }, page.Highlights);
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        [Fact]
        public async Task TheServersTimestamps_HighlightTheWordsInOrderAsThePlayerReachesThem()
        {
            // AudioPlayerMac plays the server's speech for as long as it lasts: its position passes the timestamps.
            var reader = NewReader(await SignedInProvider(), config => config.Highlight.SetWord());
            var events = Events(reader, out var stopped);
            var page = new Page(Text);

            reader.TextRequest(null, page);
            await stopped.WaitAsync(Limit);

            // Word ranges include trailing punctuation: "dig." is 8–12 and "nu." is 20–23. As with
            // sentences, the list ends with the empty range at 23.
            Assert.Equal(new[] { (0, 3), (4, 7), (8, 12), (13, 19), (20, 23), (23, 23) }, page.Highlights);
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        [Fact]
        public async Task SpellingAWord_SpeaksItsLetterNamesThenTheWordThenItsSentence()
        {
            var reader = NewReader(await SignedInProvider(), config =>
            {
                config.Highlight.SetSentence();
                config.Reading.SetLettWordSent();
            });
            var events = Events(reader, out var stopped);
            // The page is given position 0, so the spelled word is "Hej".
            var page = new Page(Text, 0);

            reader.TextRequest(null, page);
            await stopped.WaitAsync(Limit);

            // The letters H, e and j each get a one-character range. Then come the word 0–3, the
            // sentence 0–12 and an empty range at the sentence end, 12.
            Assert.Equal(new[] { (0, 1), (1, 2), (2, 3), (0, 3), (0, 12), (12, 12) }, page.Highlights);
            Assert.Equal(new[] { "started", "stopped" }, events);
        }

        [Fact]
        public async Task SavingSpeech_WritesTheServersAudioFile()
        {
            var reader = NewReader(await SignedInProvider(), config => { });
            var events = Events(reader, out var finished);
            // A unique name in the temp folder keeps runs apart. finally deletes the file whether
            // or not the save succeeded.
            var file = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid() + ".mp3");
            try
            {
                reader.SaveAudioFileGeneral(null, (file, Text));
                await finished.WaitAsync(Limit);

                // Saving raises neither Started nor Stopped, so the only recorded event is the
                // "OK" status.
                Assert.Equal(new[] { "OK" }, events);
                var audio = File.ReadAllBytes(file);
                // An MP3 file: an ID3 tag or a frame header.
                Assert.True(audio.Length > 1000 && (audio[0] == 'I' && audio[1] == 'D' && audio[2] == '3' || audio[0] == 0xFF));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task SavingSpeech_WithoutASession_ReportsTheServiceErrorAndFails()
        {
            var rm = _server.NewResourceManager();
            var reader = NewReader(await SignedInProvider(rm: rm), config => { });
            var events = Events(reader, out var finished);
            var file = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid() + ".mp3");
            // The session id changes only after sign-in and voice loading, so the save request is
            // the only call that goes without a session.
            rm.SessionID = Guid.Empty;

            reader.SaveAudioFileGeneral(null, (file, Text));
            await finished.WaitAsync(Limit);

            // The error is reported first, then the save finishes with status Failed, and no file
            // is left behind.
            Assert.Equal(new[] { ErrorTypes.NoSessionIdError.ToString(), "Failed" }, events);
            Assert.False(File.Exists(file));
        }

        [Theory]
        [InlineData("espeak-sv", "da-DK", "espeak-sv")]
        [InlineData("unknown", "nb-NO", "espeak-nb")]
        [InlineData("", "xx-XX", "espeak-da")]
        public async Task AVoiceIsChosenByItsIdElseByTheLocaleElseTheFirst(string identifier, string locale, string chosen)
        {
            // In the rows, a known identifier wins even under another locale. An unknown
            // identifier falls back to the voice for its locale. An empty identifier with an
            // unknown locale gives the Danish voice.
            var provider = await SignedInProvider();

            Assert.Equal(chosen, provider.GetVoiceWithIdentifier(identifier, locale).Identifier);
        }

        [Fact]
        public async Task TheVoiceList_HoldsTheServersVoicesWithTheirLocaleGenderAndFeatures()
        {
            var provider = await SignedInProvider();

            // Assert.Single checks that da-DK has exactly one voice and also returns that voice.
            var danish = Assert.Single(provider.AvailableVoices("da-DK"));
            Assert.Equal(("espeak-da", "Dansk", Gender.Male), (danish.Identifier, danish.Name, danish.Gender));
            Assert.Contains(provider.GetAllAvailableVoices(), voice => voice.Locale == "en-GB");
            // For the Danish voice, speech and letter names are supported, but letter sounds and
            // mathematics are not.
            Assert.Equal((true, true, false, false), (provider.SupportTts("espeak-da"), provider.SupportLetterName("espeak-da"),
                provider.SupportLetterSound("espeak-da"), provider.SupportMathematics("espeak-da")));

            // A second sign-in loads the list again: each voice stays in it once.
            Assert.True(await provider.LoadVoices());
            Assert.Single(provider.AvailableVoices("da-DK"));
        }
    }

    /// <summary>
    /// An audio device that has passed every word of a sound as soon as it plays, and reaches the end a little later.
    /// </summary>
    class InstantPlayer : IAudioPlayer
    {
        /// <summary>
        /// Each Play and Stop bumps this counter. A pending end of a sound fires only if no later
        /// Play or Stop has happened since.
        /// </summary>
        private int _sound;

        public List<string> Played { get; } = new List<string>();
        public event EventHandler StartPlaying;
        public event EventHandler StopPlaying;
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// While a sound plays, Position is double.MaxValue, which is past any timestamp, so every
        /// word counts as reached at once. When stopped, Position is 0.
        /// </summary>
        public double Position => IsPlaying ? double.MaxValue : 0;

        public void Play(string soundLink)
        {
            Played.Add(soundLink);
            // The number captured here lets the delayed continuation tell whether this sound is
            // still the current one.
            var sound = ++_sound;
            IsPlaying = true;
            StartPlaying?.Invoke(this, EventArgs.Empty);
            // After 400 ms, on a thread-pool thread, the sound ends and StopPlaying is raised,
            // unless Stop or another Play came first.
            Task.Delay(400).ContinueWith(_ =>
            {
                if (_sound == sound && IsPlaying)
                {
                    IsPlaying = false;
                    StopPlaying?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Pause and Resume do nothing, so IsPlaying and Position stay as they are.
        /// </summary>
        public void Pause() { }
        public void Resume() { }

        public void Stop()
        {
            // Stop ends the sound without raising StopPlaying. Bumping the counter cancels the
            // pending end of the current sound.
            _sound++;
            IsPlaying = false;
        }
    }
}
