/*
 * Enumerations used to label grammar analysis results. Constituents names sentence parts and
 * boundaries, and Empty is an alias of NONE. Each of the form enums that follow starts with
 * NotSet, which makes it zero and the default value.
 */
namespace Shared
{
    public enum Constituents 
    {
        NONE,
        SUBJ, VERBAL, VERBAL_S, INFV, INFV_M,
        SUBJ_S, SUBJ_E, SUBJ_M,
        Start, End, InnerConstituent, NonConstituent,
        Empty = NONE
    }
    /// <summary>
    /// In VerbForms, AndetForms, EtEdeForms, EneEndeForms and AtOgForms, the two named values give
    /// the same pair of parts in opposite orders.
    /// </summary>
    public enum VerbForms { NotSet, FIN_INF, INF_FIN }
    public enum AndetForms { NotSet, INF_PAST_PART, PAST_PART_INF }
    public enum EtEdeForms { NotSet, FIN_PAST_PAST_PART, PAST_PART_FIN_PAST }
    public enum EneEndeForms { NotSet, ENE_ENDE, ENDE_ENE }

    public enum AtOgForms { NotSet, CCONJ_INF_MARKER, INF_MARKER_CCONJ }
    public enum CompoundForms { 
        NotSet, 
        SEPARATE_COMPOUND_NounNoun, SEPARATE_COMPOUND_AdjNoun,
        SEPARATE_COMPOUND_Prep_AlwaysTogether, SEPARATE_COMPOUND_AlwaysTogether, SEPARATE_COMPOUND_Context,
        SEPARATE_COMPOUND_Prep_GovDep, SEPARATE_COMPOUND_AdjAdj, SEPARATE_COMPOUND_AdjAdj_intnp,
        SEPARATE_COMPOUND_AdjAdj_int,SEPARATE_COMPOUND_NounAdj, COMPOUND_SEPARATE_Prep_GovDep,
        COMPOUND_SEPARATE_Context,
        
        
    }


}
