namespace Shared
{
    /// <summary>
    /// A request for an analysis (grammar, spelling) and its state.
    /// </summary>
    public interface IAnalysisRequest
    {
        string Identifier { get; set; }
        AnalysisRequestState State { get; set; }
    }
}
