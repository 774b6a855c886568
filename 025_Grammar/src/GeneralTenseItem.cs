/*
 * Pairs one token with its tense item and its part-of-speech item.
 */
using Shared;

namespace Grammar
{
    public class GeneralTenseItem : AnalysisTextItem, IGeneralTense
    {
        public ITenseItem TenseItemContext { get; set; }
        public IPosItem PosItemContext { get; set; }
    }
}
