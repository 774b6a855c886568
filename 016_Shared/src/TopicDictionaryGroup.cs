using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// A group (category) of topic dictionaries (terms lists), divided in sub groups (subjects).
    /// </summary>
    public class TopicDictionaryGroup
    {
        public string Name { get; set; }
        public List<TopicDictionarySubGroup> SubGroups { get; set; } = new List<TopicDictionarySubGroup>();
    }
}
