/*
 * One grammar error, with its id, type, label, text, correction and start and end positions.
 */
namespace Shared.Interfaces
{
    public interface IGrammarError
    {
        int Id { get; set; }
        GrammarErrorTypes ErrorType { get; set; }
        string CorrectionText { get; set; }
        string ErrorLabel { get; set; }
        string Text { get; set; }
        int Start { get; set; }
        int End { get; set; }
    }
}
