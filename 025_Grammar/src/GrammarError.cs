/*
 * One reported grammar error. It holds a running id, a character span, the service label with its
 * mapped type, the first suggested correction and the covered text.
 */
using Shared;
using Shared.Interfaces;

namespace Grammar
{
    public class GrammarError : IGrammarError
    {
        public int Id { get; set; }
        public GrammarErrorTypes ErrorType { get; set; }
        public string CorrectionText { get; set; }
        public string ErrorLabel { get; set; }
        public string Text { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
    }
}
