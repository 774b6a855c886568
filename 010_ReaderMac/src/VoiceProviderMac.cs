/*
 * Combines Nuance and macOS system voices into one list and answers voice lookups for the reader.
 * LoadVoices clears the list and fills it from both providers, Nuance first, so list order decides
 * the last fallbacks in GetVoiceFromVoiceData. The lookup methods only read this list, so they
 * return empty results or a NullVoice until LoadVoices has run. The constructor also hands the
 * audio player to the static services of both voice types.
 */
using DorveRia;
using Reader;
using ReaderMac.SystemVoices;
using Shared;
using Shared.Interfaces;
using Util;

namespace ReaderMac;

public class VoiceProviderMac : VoiceProvider
{
    /// <summary>
    /// Always true, so every LoadVoices call makes both providers reload from scratch.
    /// </summary>
    private readonly bool _forceLoad = true;
    private readonly List<IVoice> _allVoices;
    private readonly ILog _log;
    private readonly NuanceVoiceProvider _nuanceVoiceProvider;
    private readonly SystemVoices.SystemVoiceProviderMac _systemVoiceProviderMac;

    public VoiceProviderMac(ILog log, IResourceManager resourceManager, IAudioPlayer audioPlayer)
    {
        _log = log;
        _systemVoiceProviderMac = new SystemVoices.SystemVoiceProviderMac(log, resourceManager);
        _nuanceVoiceProvider = new NuanceVoiceProvider(log, resourceManager, new NuanceVoiceXmlInfoReader(log, resourceManager));
        _allVoices = [];

        NuanceVoice.InitVoiceService(audioPlayer, new NuanceVoiceService(log, resourceManager));
        SystemVoiceMac.InitVoiceService(audioPlayer);
    }

    /// <summary>
    /// Returns an empty list when nothing has been loaded; otherwise exact locale matches are
    /// preferred.
    /// </summary>
    public override List<IVoice> AvailableVoices(string voiceLocale)
    {
        _log.LogDebug(GetType(), "Enter");

        if (!(_allVoices?.Count > 0))
        {
            return [];
        }

        var voices = _allVoices.Where(voice => voice.Locale == voiceLocale).ToList();

        // With no exact match, it compares the values ExtractCountryCode gives for the request and
        // for each voice's locale, ignoring case, after turning underscores into hyphens in the
        // request.
        if (!(voices?.Count > 0))
        {
            // see if we can find a language match
            var languageCode = voiceLocale.Replace('_', '-').ExtractCountryCode();
            voices = _allVoices.Where(voice => string.Compare(voice.Locale.ExtractCountryCode().ToLower(), languageCode, StringComparison.OrdinalIgnoreCase) == 0).ToList();
        }

        _log.LogDebug(GetType(), "Completed");

        return voices;
    }


    public override List<IVoice> GetAllAvailableVoices()
    {
        return _allVoices;
    }

    /// <summary>
    /// Picks a voice in a fixed order. It tries the exact identifier first, then among same-locale
    /// voices the one matching the identifier without ".premium", then the first premium or else
    /// the first locale match. Next comes any voice whose identifier contains ".premium" or
    /// "enhanced", and finally the first loaded voice.
    /// </summary>
    public override IVoice GetVoiceFromVoiceData(VoiceData voiceData)
    {
        IVoice voice = null;

        // With no voices loaded a NullVoice is returned instead of null.
        if (_allVoices == null || _allVoices?.Count == 0)
        {
            return new NullVoice();
        }

        // First search by identifier
        var foundVoices = _allVoices.Where(voice => voice.Identifier == voiceData.Identifier).ToList();

        if (foundVoices.Count > 0)
        {
            voice = foundVoices.First();
        }

        // now try by locale
        if (voice == null)
        {
            // From here foundVoices holds locale matches, which the next two steps search.
            foundVoices = _allVoices.Where(voice => voice.Locale == voiceData.Locale).ToList();
        }

        // if the identifier contains 'premium', strip it off and try again
        if (voice == null && voiceData.Identifier.Contains("premium"))
        {
            // This rewrites the caller's VoiceData, so the stripped identifier stays after the
            // call; for example "x.premium" becomes "x".
            voiceData.Identifier = voiceData.Identifier.Replace(".premium", "");
            foreach (IVoice foundVoice in foundVoices)
            {
                if (foundVoice.Identifier == voiceData.Identifier)
                {
                    voice = foundVoice;
                    break;
                }
            }
        }

        // FIND FIRST PREMIUM VOICE IF None is found
        if (voice == null)
        {
            // Keeps the first locale match as a default, but replaces it with, and stops at, the
            // first one whose identifier contains "premium".
            foreach (IVoice foundVoice in foundVoices)
            {
                if (voice == null)
                {
                    voice = foundVoice;
                }

                if (foundVoice.Identifier.Contains("premium"))
                {
                    voice = foundVoice;
                    break;
                }
            }
        }

        if (voice == null)
        {
            foreach (IVoice currVoice in _allVoices)
            {
                if (currVoice.Identifier.Contains(".premium") || currVoice.Identifier.Contains("enhanced"))
                {
                    voice = currVoice;
                    break;
                }
            }
        }


        // last time, just use the default which will be the first
        if (voice == null)
        {
            // Nuance voices are added first in LoadVoices, so this is the first Nuance voice
            // whenever any were loaded.
            voice = _allVoices.First();
        }

        _log.LogDebug(GetType(), "Completed");
        return voice;
    }

    /// <summary>
    /// Each provider's voices are added only when its load reports success and its list is
    /// non-empty; this method itself returns true regardless.
    /// </summary>
    public override async Task<bool> LoadVoices()
    {
        _allVoices.Clear();

        if (await _nuanceVoiceProvider.LoadVoices(_forceLoad))
        {
            var voices = _nuanceVoiceProvider.GetAvailableVoices();
            if (voices?.Count > 0)
            {
                _allVoices.AddRange(voices);
            }
        }

        if (_systemVoiceProviderMac.LoadVoices(_forceLoad))
        {
            var voices = _systemVoiceProviderMac.GetAvailableVoices();
            if (voices?.Count > 0)
            {
                _allVoices.AddRange(voices);
            }
        }

        return true;
    }

    public override bool SupportLetterName(string identifier)
    {
        // Returning true the Speak Letter names Menu item is visible
        return true;
    }

    /// <summary>
    /// Looks the identifier up among loaded voices and reads LetterSoundInfo for either voice type;
    /// an unknown identifier or missing info gives false.
    /// </summary>
    public override bool SupportLetterSound(string identifier)
    {
        var voice = GetAllAvailableVoices().FirstOrDefault(v => v.Identifier == identifier);

        if (voice is NuanceVoice nuanceVoice)
        {
            return nuanceVoice.LetterSoundInfo?.IsSupported ?? false;
        }

        if (voice is SystemVoiceMac systemVoiceXml)
        {
            return systemVoiceXml.LetterSoundInfo?.IsSupported ?? false;
        }
        return false;
    }

    public override bool SupportMathematics(string identifier)
    {
        return false;
    }

    public override bool SupportTts(string identifier)
    {
        return true;
    }

    /// <summary>
    /// Only the Nuance service is stopped here; system voices are stopped through their own
    /// StopSpeaking.
    /// </summary>
    public override void Stop()
    {
        NuanceVoiceService.Stop();
        _log.LogDebug(GetType(), "Stopped");
    }
}
