namespace Shared
{
    /// <summary>
    /// A text and its translation.
    /// </summary>
    public class TranslateContext
    {
        public string SourceText { get; set; }
        public string TranslatedText { get; set; }
    }
}
