/*
 * Audio formats Mp3 and Wav; WAV is another name for Wav.
 */
namespace Shared
{
    public enum AudioFormat
    {
        Mp3,
        Wav,
        WAV = Wav
    }
}
