/*
 * Tests VoiceProviderHybrid and ReaderControllerHybrid against the OnlineServer fixture, which is
 * shared through the "Online server" collection. SignedInHybrid signs in a client of the chosen
 * type, builds one audio player, a VoiceProviderFactory and the hybrid provider over them, and
 * loads the voices. It then returns the provider together with a reader that uses the same
 * factory. The tests cover reading with either kind of voice, the order of the voice list,
 * choosing a voice from VoiceData, and playing letter sounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ReaderHybrid;
using ReaderMac;
using Shared;
using Tests.ReaderOnlineTests;
using Tests.ReaderTests;
using Tests.Support;
using VoiceProviderFactoryMac;
using Xunit;

namespace Tests.ReaderMacTests
{
    /// <summary>
    /// The hybrid reader: the macOS voices (VoiceProviderMac, on the macOS stand-in) and the online voices (of the
    /// stand-in server) in one list, made by 005's VoiceProviderFactory, read by ReaderControllerHybrid.
    /// </summary>
    [Collection("Online server")]
    public class HybridReaderTests
    {
        /// <summary>
        /// Identifier of the macOS system voice used across these tests.
        /// </summary>
        private const string Sara = "com.apple.speech.synthesis.voice.sara";
        private const string Text = "Hej med dig. Farvel nu.";
        /// <summary>
        /// Fixture shared by the collection; it supplies the log, sign-in and resource managers.
        /// </summary>
        private readonly OnlineServer _server;

        public HybridReaderTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>
        /// The hybrid voice provider and reader, signed in, for a client of the given type (the installed program is
        /// an Online client, which offers no offline voices).
        /// </summary>
        private async Task<(VoiceProviderHybrid, ReaderControllerHybrid)> SignedInHybrid(IAudioPlayer player = null, ClientType client = ClientType.CDOrd)
        {
            // Client overrides only the client type, so the provider sees a CDOrd or an Online
            // client.
            var rm = new Client(_server.Log, client);
            await _server.SignIn(rm);
            // One player is shared by the factory and the provider. Tests can pass their own
            // player to record what is played.
            player = player ?? new AudioPlayerMac(_server.Log);
            var factory = new VoiceProviderFactory(_server.Log, rm, player);
            var provider = new VoiceProviderHybrid(_server.Log, rm, player, factory);
            // LoadVoices must succeed before the provider's voice lists are used.
            Assert.True(await provider.LoadVoices());
            return (provider, new ReaderControllerHybrid(_server.Log, provider, factory));
        }

        [Theory]
        [InlineData(Sara, VoiceType.SystemVoiceMac, "[[sync 0x00000001]]")]
        [InlineData("espeak-da", VoiceType.Online, "")]
        public async Task TheHybridReader_ReadsWithTheVoiceChosen_MarkingWordsForTheMacVoiceOnly(string identifier, VoiceType type, string mark)
        {
            var (provider, reader) = await SignedInHybrid();
            var config = new ReaderConfig { Voice = provider.GetVoiceWithIdentifier(identifier, "da-DK") };
            config.Highlight.SetSentence();
            reader.ReaderConfigChanged(null, config);
            // RunContinuationsAsynchronously keeps the test's continuation from running inside the
            // reader's Stopped handler.
            var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            reader.Stopped += (s, e) => stopped.TrySetResult();
            var page = new Page(Text);

            reader.TextRequest(null, page);
            await stopped.Task.WaitAsync(TimeSpan.FromSeconds(60));

            Assert.Equal((identifier, type), (config.Voice.Identifier, config.Voice.VoiceType));
            // SynchronizeMark(1) is expected to give a sync mark for the macOS voice and an empty
            // string for the online voice.
            Assert.Equal(mark, reader.SynchronizeMark(1));
            // With sentence highlighting, each sentence is expected as a whole: 0..12 and 13..23,
            // then the empty end mark.
            Assert.Equal(new[] { (0, 12), (13, 23), (23, 23) }, page.Highlights);
        }

        [Theory]
        [InlineData(ClientType.CDOrd, "espeak-da|" + Sara)]
        [InlineData(ClientType.Online, "espeak-da")]
        public async Task TheHybridVoiceList_PutsTheOnlineVoicesBeforeTheMacVoices_WhichAnOnlineClientLeavesOut(ClientType client, string danish)
        {
            var (provider, _) = await SignedInHybrid(client: client);

            var types = provider.GetAllAvailableVoices().Select(voice => voice.VoiceType).ToList();
            Assert.Equal(VoiceType.Online, types[0]);
            // The last voice in the list shows whether macOS voices are there: it is online for an
            // Online client and macOS otherwise.
            Assert.Equal(client == ClientType.Online ? VoiceType.Online : VoiceType.SystemVoiceMac, types[types.Count - 1]);
            Assert.Equal(danish, string.Join("|", provider.AvailableVoices("da-DK").Select(voice => voice.Identifier)));
        }

        [Theory]
        [InlineData(Sara, "", VoiceType.Unknown, Sara)]
        [InlineData("unknown", "da-DK", VoiceType.Unknown, "espeak-da")]
        // An online voice asked for as an offline one stays, as there is no offline voice of its gender (Sara is female).
        [InlineData("espeak-da", "da-DK", VoiceType.SystemVoiceMac, "espeak-da")]
        public async Task AVoiceIsChosenByItsIdElseByTheLocale_AndTheVoiceDataTakesItsTypeAndGender(string identifier, string locale, VoiceType type, string chosen)
        {
            var (provider, _) = await SignedInHybrid();
            // GetVoiceFromVoiceData is expected to write the chosen voice's identifier, locale,
            // type and gender back into this VoiceData.
            var voiceData = new VoiceData(identifier, locale, type);

            var voice = provider.GetVoiceFromVoiceData(voiceData);

            Assert.Equal(chosen, voice.Identifier);
            Assert.Equal((chosen, voice.Locale, voice.VoiceType, voice.Gender), (voiceData.Identifier, voiceData.Locale, voiceData.VoiceType, voiceData.Gender));
        }

        [Fact]
        public async Task TypingALetter_PlaysTheLetterSoundOfTheMacVoicesLanguageAndGender()
        {
            // The letter file goes into the resource tree the program reads from, under
            // letters/da/female.
            var sounds = Path.Combine(_server.NewResourceManager().SystemResourcePath(), "sounds");
            // Records whether the sounds folder existed, so that cleanup removes the folder only
            // if the test made it.
            var created = !Directory.Exists(sounds);
            var letters = Directory.CreateDirectory(Path.Combine(sounds, "letters", "da", "female")).FullName;
            File.WriteAllBytes(Path.Combine(letters, "aa.mp3"), new byte[0]);
            try
            {
                // InstantPlayer records the paths it is asked to play, which are compared at 601.
                var player = new InstantPlayer();
                var (provider, reader) = await SignedInHybrid(player);
                var config = new ReaderConfig { Voice = provider.GetVoiceWithIdentifier(Sara, "da-DK") };
                config.Writing.LetterMode = LetterMode.Sound;
                reader.ReaderConfigChanged(null, config);

                Assert.True(provider.SupportLetterSound(Sara));
                // Typing "Å" is expected to play aa.mp3 from the Danish female folder, matching
                // Sara's language and gender.
                reader.CaretChanged(null, new CaretChange_DTO(new Page("Å", 1), new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.None, "Å")));

                Assert.Equal(new[] { Path.Combine(letters, "aa.mp3") }, player.Played);
            }
            finally
            {
                // The file is always deleted, and the folder tree only when the test made it, so
                // existing resources are left in place.
                File.Delete(Path.Combine(letters, "aa.mp3"));
                if (created)
                {
                    Directory.Delete(sounds, true);
                }
            }
        }

        private class Client : ResourceManagerMac.ResourceManagerMac
        {
            private readonly ClientType _type;

            public Client(ILog log, ClientType type) : base(log)
            {
                _type = type;
            }

            public override ClientType GetClientType() => _type;
        }
    }
}
