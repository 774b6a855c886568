/*
 * Builds the hidden tooltip markup that explains one grammar correction. The constructor captures
 * the heading, the from and to text, the button labels, the explanation, the type, the subtype and
 * an optional Word1. GetHtml then fills a fixed HTML template by replacing its tokens. The markup
 * wires its header, texts and buttons to page script functions for reading timers and for
 * accepting or ignoring the correction. Each button carries the correction context id so the
 * script can tell which correction was chosen.
 */
using System.Web;

namespace Grammar
{
public class CorrectionExplanationContent {
  public string Heading { get; set; }
  public string FromTxt { get; set; }
  public string ToTxt { get; set; }
  
  public string AcceptLabel { get; set; }
  public string IgnoreLabel { get; set; }
  
  public string ExplanationTxt { get; set; }
  public string CorrectionType { get; set; }
  public string CorrectionSubtype { get; set; }
  public string Word1 { get; set; }
  public string CorrectionContextId { get; set; }

  public CorrectionExplanationContent(
    string correctionContextId,
    string heading,
    string fromTxt,
    string toTxt,

    string acceptLabel,
    string ignoreLabel,

    string explanationTxt,

    string correctionType,
    string correctionSubtype,
    string word1 = "",
    bool shouldAddSpace = false)
    {
      this.CorrectionContextId = correctionContextId;
      this.Heading = heading;
      this.FromTxt = fromTxt;
      this.ToTxt = toTxt;
      this.AcceptLabel = acceptLabel;
      this.IgnoreLabel = ignoreLabel;
      this.ExplanationTxt = explanationTxt;
      this.CorrectionType = correctionType;
      this.CorrectionSubtype = correctionSubtype;
      this.Word1 = word1;
      // With shouldAddSpace a single trailing space is appended, so word1 "the" is stored as "the
      // ", and the default empty word1 becomes " ".
      if (shouldAddSpace) {
        this.Word1 += " ";
      }
  }

  /// <summary>
  /// Placeholder tokens are double-underscored names that GetHtml replaces.
  /// __CORRECTION_CONTEXT_ID__ occurs three times and string.Replace substitutes every occurrence.
  /// The outer div id becomes "explainer" followed by the context id, so context id 7 gives
  /// 'explainer7'.
  /// </summary>
  private string _htmlTemplate =
    "<div id='explainer__EXPLAINERID__' data-correction-type='__CORRECTION_TYPE__' data-correction-subtype='__CORRECTION_SUBTYPE__' data-correction-context-id='__CORRECTION_CONTEXT_ID__' style='width:fit-content;visibility: hidden;'>\n" +
    "<div style='width:250px' class='tooltiptext'>\n" +
    "<div style='margin-right: 10px;' class='correctioncontainer'>\n" +
    "<div class='correctionheader' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>__CORRECTION_HEADER__</div>\n" +
    "<div class='correctiontofrom'>\n" +
    "<div class='correctionword1' style='display:none'>__W1__</div>\n" +
    "<span class='correctionfromtext' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>__CORRECTION_FROM_TXT__</span><span class='correctionarrow'>→</span><span class='correctiontotext' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>__CORRECTION_TO_TXT__</span>\n" +
    "</div>\n" +
    "<div class='acceptignorebuttons'>\n" +
    "<button class='grammarbutton grammarbuttonignore' data-correction-context-id='__CORRECTION_CONTEXT_ID__' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();' onclick='IgnoreCorrection(this);'>__IGNORE_LABEL__</button>\n" +
    "<button Class='grammarbutton grammarbuttonaccept' data-correction-context-id='__CORRECTION_CONTEXT_ID__' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();' style='color:blue;' onclick='AcceptCorrection(this);'>__ACCEPT_LABEL__</button>\n" +
    "</div>\n" +
    "</div>\n" +
    "<div class='explanationtext' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>__EXPLANATION_TEXT__</div>\n" +
    "</div></div>";

  public string GetHtml()
  {
    // A correction without a heading produces no tooltip at all, whatever the other fields hold.
    if (string.IsNullOrEmpty(this.Heading)) {
      return string.Empty;
    }

    // Heading, from and to text, explanation and Word1 are HTML-encoded before insertion. The
    // labels, context id, type and subtype are inserted exactly as stored.
    string internalHtml = _htmlTemplate
      .Replace("__CORRECTION_HEADER__", HttpUtility.HtmlEncode(this.Heading))
      .Replace("__EXPLAINERID__", this.CorrectionContextId)
      .Replace("__CORRECTION_FROM_TXT__", HttpUtility.HtmlEncode(this.FromTxt))
      .Replace("__CORRECTION_TO_TXT__", HttpUtility.HtmlEncode(this.ToTxt))

      .Replace("__IGNORE_LABEL__", this.IgnoreLabel)
      .Replace("__ACCEPT_LABEL__", this.AcceptLabel)

      .Replace("__EXPLANATION_TEXT__", HttpUtility.HtmlEncode(this.ExplanationTxt))
      .Replace("__CORRECTION_TYPE__", this.CorrectionType)
      .Replace("__CORRECTION_SUBTYPE__", this.CorrectionSubtype)
      .Replace("__CORRECTION_CONTEXT_ID__", CorrectionContextId)
      .Replace("__W1__", HttpUtility.HtmlEncode(this.Word1));
    return internalHtml;
  }
}

}
