/*
 * Whether grammar correction or grammar suggestions are active, or neither is known.
 */
namespace Shared
{
    public enum GrammarState { Unknown, CorrectionActive, SuggestionsActive }
}
