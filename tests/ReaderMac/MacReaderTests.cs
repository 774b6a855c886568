/*
 * Tests SystemVoiceProviderMac and ReaderControllerMac on the macOS speech synthesizer, with no
 * online service. Each test loads the voices, builds a reader, and gives it settings from Config
 * with a da-DK voice. It then waits up to Limit on the task from Finished, which completes on the
 * first Stopped or SaveAudioFinished. The tests check word highlights at the voice's sync marks,
 * spelling, and writing speech to an audio file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ReaderMac;
using Shared;
using Tests.ReaderTests;
using Xunit;

namespace Tests.ReaderMacTests
{
    /// <summary>
    /// Reading aloud with the macOS system voices, as the program joins them when the settings name no voice or reader
    /// service: SystemVoiceProviderMac and ReaderControllerMac, on the macOS stand-in's speech synthesizer.
    /// </summary>
    public class MacReaderTests
    {
        private const string Text = "Hej med dig. Farvel nu.";
        /// <summary>
        /// Upper bound for one reading or save to finish.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Logs at Warning level to the temp path.
        /// </summary>
        private readonly ILog _log = new Log(Path.GetTempPath(), LogLevel.Warning, false);

        private async Task<SystemVoiceProviderMac> LoadedProvider()
        {
            var provider = new SystemVoiceProviderMac(_log);
            Assert.True(await provider.LoadVoices());
            return provider;
        }

        /// <summary>
        /// The reader with the configuration the profile gives: a voice of the profile's language (a new instance each
        /// time, as Profile.ReaderConfig makes it).
        /// </summary>
        private static ReaderConfig Config(IVoiceProvider provider, Action<ReaderConfig> configure)
        {
            // An empty identifier with da-DK asks the provider to choose the voice by locale. Each
            // call gives a new instance.
            var config = new ReaderConfig { Voice = provider.GetVoiceWithIdentifier("", "da-DK") };
            configure(config);
            return config;
        }

        /// <summary>
        /// Completes on the first Stopped or SaveAudioFinished; TrySetResult lets both events fire
        /// without error. Call it before starting the reader so no event is missed.
        /// </summary>
        private static Task Finished(ReaderControllerMac reader, List<string> events)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            reader.Stopped += (s, e) => { events.Add("stopped"); done.TrySetResult(); };
            reader.SaveAudioFinished += (s, status) => { events.Add(status.ToString()); done.TrySetResult(); };
            return done.Task;
        }

        [Fact]
        public async Task ReadingAText_HighlightsEachWordAtTheSyncMarkTheVoiceReachesThenStops_WithEachVoiceTheProfileGives()
        {
            var provider = await LoadedProvider();
            var reader = new ReaderControllerMac(_log, null, provider);

            // Reads twice on the same reader, each time with a fresh config and voice instance,
            // and expects the same highlights both times.
            foreach (var time in new[] { 1, 2 })
            {
                var events = new List<string>();
                var finished = Finished(reader, events);
                reader.ReaderConfigChanged(null, Config(provider, config => config.Highlight.SetWord()));
                var page = new Page(Text);

                reader.TextRequest(null, page);
                await finished.WaitAsync(Limit);

                // Words keep their full stop, as in "dig." at (8,12) and "nu." at (20,23).
                Assert.Equal(new[] { (0, 3), (4, 7), (8, 12), (13, 19), (20, 23), (23, 23) }, page.Highlights);
                Assert.Contains("stopped", events);
            }
        }

        [Fact]
        public async Task SpellingAWord_SpeaksItsLetterNamesThenTheWordThenItsSentence()
        {
            var provider = await LoadedProvider();
            var reader = new ReaderControllerMac(_log, null, provider);
            var events = new List<string>();
            var finished = Finished(reader, events);
            reader.ReaderConfigChanged(null, Config(provider, config =>
            {
                config.Highlight.SetSentence();
                config.Reading.SetLettWordSent();
            }));
            var page = new Page(Text, 0);

            reader.TextRequest(null, page);
            await finished.WaitAsync(Limit);

            // Expected in order: each letter of "Hej" (0..1, 1..2, 2..3), then the word (0,3), the
            // sentence (0,12), and the empty end at 12.
            Assert.Equal(new[] { (0, 1), (1, 2), (2, 3), (0, 3), (0, 12), (12, 12) }, page.Highlights);
        }

        [Fact]
        public async Task SavingSpeech_WritesTheSynthesizersAudioFile()
        {
            var provider = await LoadedProvider();
            var reader = new ReaderControllerMac(_log, null, provider);
            var events = new List<string>();
            var finished = Finished(reader, events);
            reader.ReaderConfigChanged(null, Config(provider, config => { }));
            // A unique name keeps runs apart; the file is deleted in finally.
            var file = Path.Combine(Path.GetTempPath(), "speech-" + Guid.NewGuid() + ".aiff");
            try
            {
                reader.SaveAudioFileGeneral(null, (file, Text));
                await finished.WaitAsync(Limit);

                // The first event must be the save result "OK", and the file must exist after the
                // wait.
                Assert.Equal("OK", events[0]);
                Assert.True(File.Exists(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
