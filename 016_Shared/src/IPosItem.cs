/*
 * A text item tagged with a part of speech, features and a constituent.
 */
namespace Shared
{
    public interface IPosItem : IAnalysisTextItem
    {
        POS Pos { get; set; }
        PosFeatures PosFeatures { get; set; }
        Constituents Constituent { get; set; }
    }
}
