namespace Shared
{
    /// <summary>
    /// A topic dictionary (terms list).
    /// </summary>
    public class TopicDictionary
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Publisher { get; set; }
        public string ImageLink { get; set; }
    }
}
