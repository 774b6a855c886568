/*
 * Names the two analysis modes: full and general.
 */
namespace Shared
{
    public enum AnalysisModes
    {
        FullAnalysis,
        GeneralAnalysis
    }
}
