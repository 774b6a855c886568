/*
 * Holds the analysis mode, input text and language code for one analysis run.
 */
namespace Shared
{
    public class AnalysisProcessSettings
    {
        
        public AnalysisModes AnalysisMode { get; set; }
        public string Text { get; set; }
        public string LanguageCode { get; set; }
    }
}
