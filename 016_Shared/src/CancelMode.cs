/*
 * Ways to cancel or keep a running process; AskCancel shares Keep's value and DontCancel shares
 * Dispose's value.
 */
namespace Shared
{
    public enum CancelMode
    {
        Cancel,
        Pause,
        Resume,
        Dispose,
        Keep,
        DoNotWait,
        WaitForCancel,
        Overide,
        Ordinary,
        TryCancel,
        AskCancel = Keep,
        DontCancel = Dispose
    }
}
