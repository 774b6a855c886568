/*
 * Finds the letter-sound folder for a locale under the system resource path, at
 * sounds/letters/<language>, and wraps it in a LetterSoundInfo for derived voice providers.
 * Derived classes hold the shared log and resource manager, and must override GetAvailableVoices,
 * which throws here.
 */
using System.Collections.Generic;
using System.IO;
using Util;
using Shared;
using Shared.Interfaces;

namespace Reader
{
    public class BaseVoiceProvider
    {
        protected readonly ILog Log;
        protected readonly IResourceManager ResourceManager;

        public BaseVoiceProvider(ILog log, IResourceManager resourceManager)
        {
            Log = log;
            ResourceManager = resourceManager;
        }

        private string GetLetterFolder(string locale)
        {
            // The hyphen form is checked first; a locale with neither separator is used unchanged
            // as the folder name.
            var lang = locale;
            if (lang.Contains("-"))
            {
                lang = StringUtil.ExtractLanguageCode(lang, '-');
            }
            else if (locale.Contains("_"))
            {
                lang = StringUtil.ExtractLanguageCode(lang, '_');
            }

            return Path.Combine(ResourceManager.SystemResourcePath(), "sounds", "letters", lang);
        }

        protected LetterSoundInfo GetLetterSoundInfo(string locale)
        {
            var letterFolder = GetLetterFolder(locale);
            // A missing folder yields null rather than an empty LetterSoundInfo, so callers must
            // null-check.
            if (!Directory.Exists(letterFolder))
            {
                return null;
            }
            return new LetterSoundInfo(letterFolder);
        }

        public virtual List<IVoice> GetAvailableVoices()
        {
            throw new System.NotImplementedException("Remember to implement availablevoices");
        }
    }
}
