using AppKit;
using Foundation;
using Reader;
using Shared;
using Shared.Interfaces;

namespace ReaderMac.SystemVoices;

public class SystemVoiceProviderMac : BaseVoiceProvider
{
    private readonly List<IVoice> _allVoices = [];

    public SystemVoiceProviderMac(ILog log, IResourceManager resourceManager) : base(log, resourceManager)
    {
    }


    public override List<IVoice> GetAvailableVoices()
    {
        return _allVoices;
    }

    public bool LoadVoices(bool forceLoad = false, string voiceLocale = "")
    {
        if (forceLoad)
        {
            _allVoices.Clear();
        }


        if(voiceLocale == "nn-NO")
        {
            // fix this, it wasn't handled by the main voiceProvider
            voiceLocale = "nb-NO";
        }

        string baseLocale = voiceLocale;
        // try twice, first attempt is the full local string like en-US and then fall back to just the country code if we find nothing
        for (int pass = 0; pass <= 1; pass++)
        {
            if (pass == 1)
            {
                // if we found any voices in the last pass, or this locale has no hyphen then end the run
                if (_allVoices.Count > 0 || !voiceLocale.Contains('-'))
                    break;

                // split it by the hyphen and toss the locale part and keep the country only
                baseLocale = voiceLocale.Split('-')[0];
            }

            foreach (string ident in NSSpeechSynthesizer.AvailableVoices)
            {
                NSDictionary attribute = NSSpeechSynthesizer.AttributesForVoice(ident);

                string newLocale = attribute["VoiceLocaleIdentifier"].ToString().Replace('_', '-');
                // first pass check full local, 2nd pass check just language
                bool localeMatch = newLocale == voiceLocale;
                if (pass == 1)
                    localeMatch = newLocale.StartsWith(baseLocale);

                // load every voice if no voiceLocale was passed, otherwise only matching ones
                if (string.IsNullOrEmpty(voiceLocale) | localeMatch)

                {
                    SystemVoiceMac sysVoice = new(ident, new VoiceConfiguration(), Log);
                    if (sysVoice.Gender == Gender.Male || sysVoice.Gender == Gender.Female)
                    {
                        sysVoice.LetterSoundInfo = GetLetterSoundInfo(newLocale);
                        if (sysVoice.LetterSoundInfo != null)
                        {
                            System.Console.WriteLine(sysVoice.LetterSoundInfo.IsSupported);
                        }
                        _allVoices.Add(sysVoice);
                    }
                }
            }
        }

        return true;
    }
}
