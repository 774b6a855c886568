using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// A sub group (subject) of topic dictionaries.
    /// </summary>
    public class TopicDictionarySubGroup
    {
        public string Name { get; set; }
        public List<TopicDictionary> TopicDictionaries { get; set; } = new List<TopicDictionary>();
    }
}
