/*
 * Part-of-speech tags. The long names are aliases for the short tags, so ADJECTIVE equals ADJ.
 */
namespace Shared
{
    public enum POS
    {
        NONE, ADJ, ADP, ADV, AUX,
        DET, INTJ, NOUN, PRON,
        PROPN, VERB, CONJ,
        ADJECTIVE = ADJ,
        ADVERB = ADV,
        CONJUNCTION = CONJ,
        PREPOSITION = ADP,
        PRONOUN = PRON
    }
}
