namespace Shared
{
    public enum POS
    {
        NONE, ADJ, ADP, ADV, AUX,
        DET, INTJ, NOUN, PRON,
        PROPN, VERB, CONJ
    }
}
