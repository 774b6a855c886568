/*
 * Names for punctuation cases. NotSet is first, so it is zero, which is the value of a field of
 * this type that was never assigned.
 */
namespace Shared
{
    public enum PunctationForms
    {
        NotSet,
        CE_LISTING,
        CE_BUT,
        CE_REPETITION,
        CE_SUBCLAUSE_END,
        CE_SUBCLAUSE_START,
        PERIOD,
        CE_MAIN_MAIN,
        CE_INTERJECTION,
        CE_QUOTATION,
        CE_CLAUSE_CLAUSE,
        CE_RELATIVE_END,
        CE_WRONG_INF,
        CE_WRONG_CCONJ,
        CE_WRONG_SOM,
        CE_WRONG_NEXUS,
        CE_WRONG_INDEX,
        CE_WRONG_OTHERS
    }
}
