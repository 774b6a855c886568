/*
 * Wraps one text item with its correction text and a flag to skip it.
 */
namespace Shared
{
    public interface IAnalysisTextItem
    {
        TextItem TextItem { get; set; }
        string Text { get; }
        bool IsNewLine();
        string CorrectionText { get; set; }

        bool SkipText { get; set; }
    }
}
