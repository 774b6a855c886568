/*
 * A text item that carries a list of error ids, their grammar error types and the index of the
 * error shown.
 */
using System.Collections.Generic;

namespace Shared.Interfaces
{
    public interface ICorrectionErrorItem
    {
        string Text { get; set; }
        TextItem TextItem { get; set; }
        List<int> Errors { get; set; }
        int ShownErrorIndex { get; set; }
        List<GrammarErrorTypes> ErrorTypes { get; set; }
        bool HasErrors { get; }

        bool HasErrorType(GrammarErrorTypes grammarErrorType);
    }
}
