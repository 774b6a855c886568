namespace Shared
{
    public enum GrammarErrorTypes 
    {
        None,
        Punctuation,
        Compound,
        Verbform,
        EtEde,
        EneEnde,
        AtOg,
        Other
    }
}
