/*
 * Grammar error categories. The later names are aliases that share the values of the first eight
 * members, so Andet equals Other.
 */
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
        Other,
        Comma = Punctuation,
        Spelling = Compound,
        VerbForm = Verbform,
        Verb = Verbform,
        ETEDE = EtEde,
        KlassePostur = EneEnde,
        ATOG = AtOg,
        Andet = Other
    }
}
