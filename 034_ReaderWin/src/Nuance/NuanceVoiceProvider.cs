/*
 * Builds the list of usable voices. It reads voice entries from the registry and keeps only those
 * whose language files exist under the voices folder. Each kept entry is wrapped in a NuanceVoice
 * with the letter-sound folder for its language code. The list is cached in _allVoices, and
 * GetAvailableVoices returns that same instance, so later loads refill the list callers already
 * hold.
 */
using System;
using Microsoft.Win32;
using Shared;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ReaderWin.Nuance;

internal class NuanceVoiceProvider : BaseVoiceProvider
{
    private readonly List<IVoice> _allVoices = new();
    public NuanceVoiceProvider(ILog log, IResourceManager resourceManager) : base(log, resourceManager)
    {
    }

    /// <summary>
    /// A forced load clears the cache first; otherwise the existing voices are kept. Returns true
    /// when the registry yields no entries. Returns false only when reading the registry throws or
    /// yields null. A voice whose construction throws is logged and skipped.
    /// </summary>
    public async Task<bool> LoadVoices(bool forceLoad = false)
    {
        if (forceLoad)
            _allVoices.Clear();

        this.Log.LogDebug(this.GetType(), "Called");
        if (_allVoices.Count > 0) return true;

        List<NuanceVoiceInfo>? nuanceVoiceInfos;
        try
        {
            nuanceVoiceInfos = ReadRegistry();
            if (nuanceVoiceInfos?.Count == 0) return true;
        }
        catch (Exception e)
        {
            this.Log.LogException(GetType(), "Something went wrong reading nuancevoices from registry", e);
            return false;
        }

        if (nuanceVoiceInfos == null)
        {
            this.Log.LogDebug(GetType(), "Error loading voiceInfos");
            return false;
        }

        foreach (var nuanceVoiceInfo in nuanceVoiceInfos)
        {
            var exist = DoesVoiceExist(nuanceVoiceInfo);
            if (!exist) continue;

            try
            {
                var nuanceVoice = new NuanceVoice(Log, nuanceVoiceInfo, new(GetLetterFolder(nuanceVoiceInfo.LangCode)));
                _allVoices.Add(nuanceVoice);
            }
            catch (Exception e)
            {
                this.Log.LogException(this.GetType(), "Something went wrong loading voices from filedir", e);
            }
        }

        this.Log.LogDebug(GetType(), "Completed");
        return true;
    }

    internal override List<IVoice> GetAvailableVoices() => _allVoices;

    /// <summary>
    /// The ID must split on '_' into at least three parts: part two names the language folder, part
    /// three the dialect. For ID "x_eng_en-US" it searches languages/eng recursively for paths
    /// containing "eng_en-US_", "eng_en-US-ml", "eng_enUS_" or "eng_enUS-ml", ignoring case.
    /// Matches must start after the first character. The first match returns true and also sets
    /// NuanceML on the passed info.
    /// </summary>
    private bool DoesVoiceExist(NuanceVoiceInfo voiceInfo)
    {
        var info = voiceInfo.ID.Split('_');
        if (info.Length < 3) return false;
        var lang = info[1];
        var dialect = info[2];
        var dialect2Digits = dialect.Replace("-", "");
        var path = Path.Combine(this.ResourceManager.GetNuanceVoicesPath(), "languages", lang);

        if (!Directory.Exists(path)) return false;
        var searchValues = new List<string>
        {
            lang + "_" + dialect + "_",
            lang + "_" + dialect + "-ml",
            lang + "_" + dialect2Digits + "_",
            lang + "_" + dialect2Digits + "-ml"
        };

        foreach (var f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
        {
            var idx = 0;
            foreach (var searchValue in searchValues)
            {
                if (f.IndexOf(searchValue, StringComparison.OrdinalIgnoreCase) > 0)
                {
                    // Indexes 1 and 3 are the "-ml" patterns. Patterns are tried in list order for
                    // each file, so a file matching both kinds counts as its first match.
                    if(idx is 1 or 3)
                        voiceInfo.NuanceML = true;
                    else voiceInfo.NuanceML = false;
                    
                    return true;
                }

                idx++;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an empty list when the voices key is missing. A missing Id, Name, Features or
    /// LanguageCode value makes ToString throw, and the entry is logged and skipped. Empty Id, Name
    /// or Features also skip the entry. Gender falls back to Male when absent or unparsable.
    /// Features is a comma-separated list of VoiceFeature names, and any unknown name makes
    /// Enum.Parse throw, dropping that voice.
    /// </summary>
    private List<NuanceVoiceInfo>? ReadRegistry()
    {
        var nuanceVoiceInfos = new List<NuanceVoiceInfo>();

        using var voices = Registry.LocalMachine.OpenSubKey(@"Software\TorriVex\Voices");
        if (voices == null) return nuanceVoiceInfos;

        foreach (var voiceName in voices.GetSubKeyNames())
        {
            using var voice = Registry.LocalMachine.OpenSubKey($"{@"Software\TorriVex\Voices"}\\{voiceName}");
            try
            {
                var id = voice.GetValue("Id").ToString();
                var name = voice.GetValue("Name").ToString();
                var features = voice.GetValue("Features").ToString();
                var languageCode = voice.GetValue("LanguageCode").ToString();
                var gender = voice.GetValue("Gender")?.ToString();

                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(features)) continue;
                if (!Enum.TryParse(gender, out VoiceGender genderEnum))
                    genderEnum = VoiceGender.Male;

                nuanceVoiceInfos.Add(new NuanceVoiceInfo
                {
                    ID = id,
                    Name = name,
                    Gender = genderEnum,
                    Features = features.Split(',').Select(r => (VoiceFeature)Enum.Parse(typeof(VoiceFeature), r)).ToList(),
                    LangCode = languageCode
                });
            }
            catch (Exception e)
            {
                Log.LogException(GetType(), "Something went wrong reading nuancevoices from registry", e);
            }
        }

        return nuanceVoiceInfos;
    }
}
