/*
 * Renders one tokenized word as HTML. Skipped words render nothing, and newlines become a line
 * break. Words without CSS classes get a plain span with read-timer events. Styled words get a
 * span carrying classes, field type and explainer id, plus tooltip show and hide events when
 * HasExplanation is set.
 */
using System;
using System.Collections.Generic;

using Online.Services;

using Shared;
using Shared.Interfaces;

using System.Web;

namespace Grammar
{
public class WordContent {
  internal List<string> CssClasses { get; set; }
  public string Id { get; set; }
  public string Class { get; set; }
  public string Text { 
    get => _text;
    set {
      if(string.IsNullOrEmpty(value)) {
        _text = string.Empty;
      } else {
        // Text is encoded once on assignment, so GetHtml inserts it as it stands, and null or
        // empty input becomes an empty string.
        _text = System.Web.HttpUtility.HtmlEncode(value);
      }
    }
  }
  public string FieldType { get; set; }
  public bool Skip { get; set; }
  public bool IsNewLine { get; set; }
  public string ExplanationId { get; set; }
  public bool HasExplanation { get; set; }

  private string _text;
  private const string _standardSpanTemplate = "<span onmouseover = 'StartReadTimer(this);' onmouseout = 'StopReadTimer();'  id='__ID__'>__WORD__</span>";
  private const string _spanTemplate = "<span class='__CSSCLASS__' data-explainer-id='__EXPLANATIONID__' __EXPLANATIONEVENTS__ data-grammar-field-type='__FIELDTYPE__' id='__ID__'>__WORD__</span>";
  private string _explanationEventsTemplate = "onmouseover = 'ShowGrammarTip(this); StartReadTimer(this);' onmouseout = 'HideGrammarTip(this); StopReadTimer();' ";

  public WordContent(int index, bool hasExplanation) {
    CssClasses = new List<string>();
    // Ids derive from the word index, so index 5 gives wordIndex5 and explainer5.
    Id = string.Format("wordIndex{0}", index);
    ExplanationId = string.Format("explainer{0}", index);
    HasExplanation = hasExplanation;
  }

  public string GetCss() {
    if(CssClasses.Count == 0) {
      // GetHtml never reaches this branch, since it uses the plain template when no classes are
      // set.
      return "notset";
    }
    var css = string.Empty;
    foreach(var str in CssClasses) {
      css += str + " ";
    }

    // Classes are joined with single spaces, so classes a and b give "a b".
    return css.TrimEnd(' ');
  }

  public string GetHtml() {
    if(Skip) {
      return string.Empty;
    }
    if(IsNewLine) {
      return "<br/>";
    }
    if (CssClasses.Count == 0) {
      return _standardSpanTemplate.Replace("__ID__", Id).Replace("__WORD__", Text);
    }

    string internalHtml = _spanTemplate;
    internalHtml = internalHtml.Replace("__CSSCLASS__", GetCss());
    internalHtml = internalHtml.Replace("__ID__", Id);
    internalHtml = internalHtml.Replace("__FIELDTYPE__", FieldType);
    internalHtml = internalHtml.Replace("__WORD__", Text);
    internalHtml = internalHtml.Replace("__EXPLANATIONID__", this.ExplanationId);
    if(HasExplanation) {
      internalHtml = internalHtml.Replace("__EXPLANATIONEVENTS__", _explanationEventsTemplate);
    } else {
      internalHtml = internalHtml.Replace("__EXPLANATIONEVENTS__","");
    }

    return internalHtml;
  }
}
}
