/*
 * States of an analysis request; Error shares Failed's value.
 */
namespace Shared
{
    public enum AnalysisRequestState
    {
        None,
        Queued,
        Running,
        Requesting,
        Processing,
        Finished,
        Canceled,
        Failed,
        Error = Failed
    }
}
