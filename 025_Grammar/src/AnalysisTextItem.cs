/*
 * Wraps one token for analysis. Text reads through to TextItem and is null when no TextItem is
 * set, and IsNewLine recognises the three line-break forms.
 */
using Shared;

namespace Grammar
{
    public class AnalysisTextItem : IAnalysisTextItem
    {
        public string Text => TextItem?.Text;
        public string CorrectionText { get; set; }
        public TextItem TextItem { get; set; }
        public bool SkipText { get; set; }

        public bool IsNewLine()
        {
            return Text == "\r" || Text == "\r\n" || Text == "\n";
        }
    }
}
