using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;

namespace Reader
{
    /// <summary>
    /// The voices of one system (macOS, Windows, the online service); each system overrides the abstract members.
    /// </summary>
    public abstract partial class SystemVoiceProvider
    {
        public abstract Task<bool> LoadVoices();
        public abstract List<IVoice> AvailableVoices(string voiceLocale = "");
        public abstract List<IVoice> GetAllAvailableVoices();
        public abstract IVoice GetVoiceWithIdentifier(string identifier, string voiceLocale);
        public abstract bool SupportLetterSound(string identifier);
        public abstract bool SupportMathematics(string identifier);

        public virtual bool SupportLetterName(string identifier) => true;
        public virtual bool SupportTts(string identifier) => true;

        public virtual void Stop()
        {
        }
    }
}
