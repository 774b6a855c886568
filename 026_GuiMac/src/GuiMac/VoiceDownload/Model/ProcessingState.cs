/*
 * Lists the states a voice download can be in; Unknown is the default value.
 */
namespace GuiMac.VoiceDownload.Model
{
    public enum ProcessingState
    {
        Unknown,
        Idle,
        Processing,
        Cancelled,
        Downloading,
        Disabled
    }
}
