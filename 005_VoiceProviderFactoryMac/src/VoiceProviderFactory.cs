/*
 * Creates voice providers and reader controllers: offline ones from ReaderMac, online ones from
 * ReaderOnline, each built with the log, resource manager and audio player passed to the
 * constructor.
 */
using ReaderMac;
using ReaderOnline;
using Shared;
using Shared.Interfaces;

namespace VoiceProviderFactoryMac
{
    public class VoiceProviderFactory : IVoiceProviderFactory
    {
        readonly ILog _log;
        readonly IResourceManager _resourceManager;
        readonly IAudioPlayer _audioPlayer;

        public VoiceProviderFactory(ILog log, IResourceManager resourceManager, IAudioPlayer audioPlayer)
        {
            _log = log;
            _resourceManager = resourceManager;
            _audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Each call builds a new provider, and nothing is cached.
        /// </summary>
        public IVoiceProvider GetVoiceProviderOffline()
        {
            return new ReaderMac.VoiceProviderMac(_log, _resourceManager, _audioPlayer);
        }

        public IVoiceProvider GetVoiceProviderOnline()
        {
            return new ReaderOnline.VoiceProviderOnline(_log, _resourceManager, _audioPlayer);
        }

        public IReader GetReaderControllerOffline()
        {
            // Passes null as the controller's second argument and gives it a fresh offline
            // provider rather than a shared one.
            return new ReaderControllerMac(_log, null, GetVoiceProviderOffline());
        }

        public IReader GetReaderControllerOnline()
        {
            // Same pattern, wrapping a new online provider.
            return new ReaderControllerOnline(_log, null, GetVoiceProviderOnline());
        }

    }
}
