/*
 * Extends the word span with grammar error markup. The text gets an optional trailing space, and
 * words with errors are tagged with the grammarcorrection field type. Each error index the word
 * references adds a context class and an underline class, chosen by looking up its type in the
 * shared error dictionary.
 */
using System.Collections.Generic;

using Shared;
using Shared.Interfaces;

using System.Web;

namespace Grammar
{
public class CorrectionWordContent : WordContent {
  public List<string> ExplanationTypes { get; set; }
  private readonly Dictionary<int, IGrammarError> _grammarErrors;

  public CorrectionWordContent(int index, ICorrectionErrorItem allErrors, Dictionary<int, IGrammarError> grammarErrors, bool shouldAddSpace, bool hasExplanation)
    : base(index, hasExplanation) {
    _grammarErrors = grammarErrors;
    string text = allErrors.Text;
    if (shouldAddSpace) {
      text += " ";
    }
    Text = text;

    if (Skip) {
      return;
    }

    if(IsNewLine) {
      return;
    }

    // ExplanationTypes is created only here, so it stays null for words without errors.
    if (allErrors.HasErrors) {
      FieldType = "grammarcorrection";
      ExplanationTypes = new List<string>();
    }
    SetClass(allErrors);
  }

  private void SetClass(ICorrectionErrorItem error) {
    foreach(var errorItem in error.Errors) {
      // Every index in error.Errors must be a key of the dictionary, otherwise the indexer throws
      // KeyNotFoundException.
      var item = _grammarErrors[errorItem];
      // Each matched type adds two classes, an indexed context class and an underline class. For
      // example, comma error 3 gives punctuationerrorcontext3 and comma_error_underline. A type
      // not tested here adds nothing.
      if (item.ErrorType== GrammarErrorTypes.Compound) {
        CssClasses.Add(string.Format("compounderrorcontext{0}", errorItem));
        CssClasses.Add("compound_error_underline");
      }
      if (item.ErrorType == GrammarErrorTypes.Comma) {
        CssClasses.Add(string.Format("punctuationerrorcontext{0}", errorItem));
        CssClasses.Add("comma_error_underline");
      }
      if (item.ErrorType == GrammarErrorTypes.VerbForm) {
        CssClasses.Add(string.Format("verbformerrorcontext{0}", errorItem));
        CssClasses.Add("verb_error_underline");
      }
      if (item.ErrorType == GrammarErrorTypes.ETEDE) {
        CssClasses.Add(string.Format("etedeerrorcontext{0}", errorItem));
        CssClasses.Add("etede_error_underline");
      }
      if (item.ErrorType == GrammarErrorTypes.KlassePostur) {
        CssClasses.Add(string.Format("eneendeerrorcontext{0}", errorItem));
        CssClasses.Add("eneende_error_underline");
      }
      if (item.ErrorType == GrammarErrorTypes.ATOG) {
        CssClasses.Add(string.Format("atogerrorcontext{0}", errorItem));
        CssClasses.Add("atog_error_underline");
      }
      if (item.ErrorType == GrammarErrorTypes.Other) {
        CssClasses.Add(string.Format("othererrorcontext{0}", errorItem));
        CssClasses.Add("other_error_underline");
      }
    }
  }
}
}
