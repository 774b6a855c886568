using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ResourceManager
{
    /// <summary>
    /// The service settings shipped with the program (settings/services.json in the system resources):
    /// base URLs of the online services, which services are used, the HMAC identity and the access identifiers.
    /// </summary>
    public class ServiceSettings
    {
        public const string FileName = "services.json";

        /// <summary>
        /// Base URL (no trailing '/') by OnlineService name.
        /// </summary>
        public Dictionary<string, string> ServiceUrls { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Web page by OnlineService name; "{language}" stands for the profile language.
        /// </summary>
        public Dictionary<string, string> CloudServiceUrls { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Grammar web page; "{language}" stands for the language.
        /// </summary>
        public string CloudGrammarUrl { get; set; }

        public string ProgramUpdatesUrl { get; set; }

        public string CloudExtensionInstallationsUrl { get; set; }

        /// <summary>
        /// Names of the OnlineServices that run online.
        /// </summary>
        public List<string> UseServices { get; set; } = new List<string>();

        public string HmacContextName { get; set; }

        public string HmacValue { get; set; }

        /// <summary>
        /// Access identifiers by what they give access to: CDORD, SpeechToText, Grammar, Translation.
        /// </summary>
        public Dictionary<string, List<string>> AccessIdentifiers { get; set; } = new Dictionary<string, List<string>>();

        public static ServiceSettings Load(string path)
        {
            return JsonConvert.DeserializeObject<ServiceSettings>(File.ReadAllText(path));
        }
    }
}
