/*
 * A text item that also carries a tense context and a part-of-speech context.
 */
namespace Shared
{
    public interface IGeneralTense : IAnalysisTextItem
    {
        ITenseItem TenseItemContext { get; set; }
        IPosItem PosItemContext { get; set; }
    }
}
