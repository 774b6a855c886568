/*
 * Describes one engine voice and checks whether it has the fields and features needed to be
 * offered.
 */
using Shared;
using System.Linq;
using System.Collections.Generic;

namespace DorveRia
{
    public class NuanceVoiceInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string LangCode { get; set; }
        public List<VoiceFeature> Features { get; set; }

        public VoiceGender Gender { get; set; }

        public bool IsValid()
        {
            // A null Features list fails here, and so does a list with fewer than two entries,
            // even before Text and LetterName are checked.
            if (!(Features?.Count > 1))
                return false;
            return !string.IsNullOrEmpty(ID) && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(LangCode)
                   && Features.Contains(VoiceFeature.Text) && Features.Contains(VoiceFeature.LetterName);
        }

        /// <summary>
        /// Set by the provider when the voice's files use the "-ml" naming; the command builders
        /// then add "-ML" to the model name.
        /// </summary>
        public bool NuanceML { get; set; } = false;
    }
}
