namespace Shared
{
    /// <summary>
    /// A piece of a text (a word or a sign) with its position in the text.
    /// </summary>
    public class TextItem
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Text { get; set; }
    }
}
