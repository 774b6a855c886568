/*
 * Decides whether a reader configuration is valid. If the configuration has no voice data or a
 * voice type other than Online, the check goes to the offline reader controller from the factory;
 * otherwise the base class check applies.
 */
using Shared.Interfaces;
using Shared;

namespace ReaderHybrid
{
    public class ReaderControllerHybrid : Reader.ReaderControllerBase
    {
        private readonly IVoiceProviderFactory _voiceProviderFactory;

        public ReaderControllerHybrid(ILog log, IVoiceProvider voiceProvider, IVoiceProviderFactory voiceProviderFactory) : base(log, voiceProvider)
        {
            _voiceProviderFactory = voiceProviderFactory;
        }

        public override bool CheckConfiguration(ReaderConfig readerConfig)
        {
            // A null VoiceData counts as offline. The factory is asked for the offline controller
            // on every call instead of keeping it.
            if (readerConfig.VoiceData == null || readerConfig.VoiceData.VoiceType != VoiceType.Online)
            {
                return _voiceProviderFactory.GetReaderControllerOffline().CheckConfiguration(readerConfig);
            }

            return base.CheckConfiguration(readerConfig);
        }
    }
}
