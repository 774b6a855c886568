/*
 * Shared base for the Windows voice providers. It holds the log and resource manager and finds the
 * folder of letter-sound files for a locale. Subclasses must override GetAvailableVoices.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.IO;
using Util;

namespace ReaderWin
{
    internal class BaseVoiceProvider
    {
        #region Members

        protected IResourceManager ResourceManager;

        protected ILog Log;

        #endregion Members

        #region Constructors

        public BaseVoiceProvider(ILog log, IResourceManager resourceManager)
        {
            Log = log;
            ResourceManager = resourceManager;
        }

        #endregion Constructors

        protected string GetLetterFolder(string locale)
        {
            var language = locale;
            // A null locale throws here. A locale with neither separator is used unchanged as the
            // language part.
            if (language.Contains("-"))
            {
                language = StringUtil.ExtractLanguageCode(language, '-');
            }
            else if (locale.Contains("_"))
            {
                language = StringUtil.ExtractLanguageCode(language, '_');
            }
            // The whole path is lowercased, the resource root included, so the folder lookup works
            // on the case-insensitive Windows file system.
            var path = Path.Combine(ResourceManager.SystemResourcePath(), $@"sounds\letters\{language}");
            return path.ToLower();
        }

        internal virtual List<IVoice> GetAvailableVoices()
        {
            throw new NotImplementedException("Remember to implement availablevoices");
        }
    }
}
