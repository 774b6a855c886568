/*
 * A text item tagged with a tense form.
 */
namespace Shared
{
    public interface ITenseItem : IAnalysisTextItem
    {
        TenseForms TenseForm { get; set; }
    }

}
