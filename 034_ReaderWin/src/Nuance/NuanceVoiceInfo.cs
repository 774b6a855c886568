/*
 * Describes one installed voice as read from the registry. NuanceML is set later, when its
 * language files are found.
 */
using System.Collections.Generic;
using Shared;

namespace ReaderWin.Nuance;

public class NuanceVoiceInfo
{
    public string ID { get; set; }

    public string Name { get; set; }

    public string LangCode { get; set; }

    public List<VoiceFeature> Features { get; set; }
    public VoiceGender Gender { get; set; }
    public bool NuanceML { get; set; }
}
