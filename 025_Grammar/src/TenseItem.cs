/*
 * Text item recording a tense form, its start and end offsets, and a context item.
 */
using Shared;


namespace Grammar
{
  public class TenseItem : AnalysisTextItem, ITenseItem
  {
    public TextItem Context { get; set; }
    public int Start { get; set; }
    public int End { get; set; }
    public TenseForms TenseForm { get; set; }
  }
}
