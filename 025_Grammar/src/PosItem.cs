/*
 * Text item that MarkupHelper fills with part of speech, features and constituent role.
 */
using Shared;

namespace Grammar
{
  public class PosItem : AnalysisTextItem, IPosItem
  {
    public POS Pos { get; set; }
    public PosFeatures PosFeatures { get; set; }
    public Constituents Constituent { get; set; }

  }
}
