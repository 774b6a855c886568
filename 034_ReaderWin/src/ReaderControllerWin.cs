/*
 * Windows reader controller. It passes its dependencies to ReaderControllerBase and keeps the
 * voice provider for its own configuration check. Both mark methods return empty strings.
 * CheckConfiguration adds the system voice provider's check after the base check passes.
 */
#region

using Reader;
using Shared;
using System.Collections.Generic;

#endregion

namespace ReaderWin
{
    /// <summary>
    ///     Provides the backend of the windows reader
    /// </summary>
    public class ReaderControllerWin : ReaderControllerBase
    {
        private readonly IVoiceProvider _voiceProvider;

        public ReaderControllerWin(ILog log, Dictionary<string, List<string>> abbreviations, IVoiceProvider voiceProvider)
            : base(log, abbreviations, voiceProvider)
        {
            _voiceProvider = voiceProvider;
        }

        public override string SynchronizeMark(int id)
        {
            // An empty string, whatever id or duration is passed; SilenceMark below does the same.
            return "";
        }

        public override string SilenceMark(int duration)
        {
            return "";
        }

        public override bool CheckConfiguration(ReaderConfig readerConfig)
        {
            var baseCheck = base.CheckConfiguration(readerConfig);
            if (baseCheck == false)
            {
                return false;
            }

            // Only a SystemVoiceProviderWin gets the extra check. Any other provider passes once
            // the base check succeeds.
            var systemVoiceProvider = _voiceProvider as SystemVoiceProviderWin;
            if (systemVoiceProvider != null)
            {
                return systemVoiceProvider.EnsureConfiguration(readerConfig);
            }
            return true;
        }
    }
}
