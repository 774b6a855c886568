/*
 * Loads the engine's voices once and caches them as NuanceVoice instances. Loading requires the
 * engine executable to exist. Each reported voice is kept only if a file matching its language and
 * name is found under the voices folder. That search also decides whether the voice uses the "-ml"
 * model. Voices with letter-sound recordings get the LetterSound feature added.
 */
using Reader;
using Shared;
using Shared.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DorveRia
{
    public class NuanceVoiceProvider : BaseVoiceProvider
    {
        private readonly INuanceVoiceInfoReader _nuanceVoiceInfoReader;
        private readonly NuanceVoiceConfig _nuanceVoiceConfig;
        private readonly List<IVoice> _allVoices = new List<IVoice>();

        public NuanceVoiceProvider(ILog log, IResourceManager resourceManager, INuanceVoiceInfoReader nuanceVoiceInfoReader) : base(log, resourceManager)
        {
            _nuanceVoiceInfoReader = nuanceVoiceInfoReader;
            _nuanceVoiceConfig = new NuanceVoiceConfig(resourceManager);
        }

        /// <summary>
        /// Returns false when the executable is missing, when reading the voice list throws, or
        /// when the list is null. It returns true when voices are already cached, when the list is
        /// empty, and after a load. Without forceLoad, an existing cache is returned as it is.
        /// </summary>
        public async Task<bool> LoadVoices(bool forceLoad = false)
        {
            if (forceLoad)
            {
                _allVoices.Clear();
            }
            if (!_nuanceVoiceConfig.ExecutableExists())
            {
                Log.LogCritical(GetType(), "Skipping loading of nuance... Can not find program: reader");
                return false;
            }

            Log.LogDebug(GetType(), "Called");
            if (_allVoices.Count > 0)
            {
                return true;
            }
            List<NuanceVoiceInfo> voiceInfos;    
            try
            {   
                voiceInfos = _nuanceVoiceInfoReader.FetchVoiceInfos();
                // A null list is not equal to 0 here, so it falls through to the null check below.
                if (voiceInfos?.Count == 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(GetType(), "Something went wrong reading nuancevoices from registry", ex);
                return false;
            }

            if (voiceInfos == null)
            {
                Log.LogDebug(GetType(), "Error loading voiceInfos");
                return false;
            }
            
            foreach (var voiceInfo in voiceInfos)
            {
                if (DoesVoiceExist(voiceInfo))
                {
                    try
                    {
                        // A null result means this language has no letter sounds; the voice is
                        // still added, just without the LetterSound feature.
                        LetterSoundInfo letterSoundInfo = GetLetterSoundInfo(voiceInfo.LangCode);
                        if (letterSoundInfo != null)
                        {
                            if (!voiceInfo.Features.Contains(VoiceFeature.LetterSound)) voiceInfo.Features.Add(VoiceFeature.LetterSound);
                        }

                        var singleVoice = new NuanceVoice(Log, voiceInfo, letterSoundInfo);
                        _allVoices.Add(singleVoice);
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(GetType(), "Something went wrong loading voices from filedir", ex);
                    }
                }            
            }
            Log.LogDebug(GetType(), "Completed");
            return true;
        }

        /// <summary>
        /// Returns the cached list itself, so later loads and clears are visible to the caller.
        /// </summary>
        public override List<IVoice> GetAvailableVoices()
        {
            return _allVoices;
        }

        /// <summary>
        /// The ID must have at least three underscore-separated parts: the second is the language
        /// folder, the third the voice name. The search checks every file under that folder against
        /// four name patterns. Example: name "Ab-Cd" in language "swe" tries "swe_Ab-Cd_",
        /// "swe_Ab-Cd-ml", "swe_AbCd_" and "swe_AbCd-ml", and stops at the first file that matches.
        /// </summary>
        private bool DoesVoiceExist(NuanceVoiceInfo voiceInfo)
        {
            var parts = voiceInfo.ID.Split(new char[] { '_' });
            if (parts.Length < 3)
            {
                return false;
            }
            var langCode = parts[1];   // swe
            var voiceName = parts[2];  // Rebecka
            var voiceShortName = voiceName.Replace("-", "");

            var langDir = Path.Combine(ResourceManager.GetNuanceVoicesPath(), langCode);

            if (!Directory.Exists(langDir))
            {
                return false;
            }

            // The trailing underscore in the first and third patterns keeps a name from also
            // matching a longer name that starts with it.
            List<string> voiceLookupNames = new List<string>
            {
                langCode + "_" + voiceName + "_",    // add underscore to make safer search
                langCode + "_" + voiceName + "-ml",
                langCode + "_" + voiceShortName + "_",
                langCode + "_" + voiceShortName + "-ml"
            };

            var allfiles = Directory.GetFiles(langDir, "*", SearchOption.AllDirectories);

            foreach (var filepath in allfiles)
            {                
                int index = 0;
                foreach (var lookupName in voiceLookupNames)
                {                    
                    // The match is case-insensitive and is made against the full file path, not
                    // only the file name.
                    if (filepath.IndexOf(lookupName, StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        // Indexes 1 and 3 are the "-ml" patterns, so a match on one of them marks
                        // the voice as NuanceML; a match on the others clears that flag.
                        if (index == 1 || index == 3)
                        {
                            voiceInfo.NuanceML = true;
                        }
                        else
                        {
                            voiceInfo.NuanceML = false;                            
                        }
                        return true;
                    }
                    index++;
                }
            }

            return false;
        }
    }
}
