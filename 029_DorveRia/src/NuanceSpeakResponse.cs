/*
 * Carries a speech service result: an error code that defaults to None, the speak info, and the
 * file paths, with an index-file offset of 0 unless one is given.
 */
using Shared;

namespace DorveRia
{
    public class NuanceSpeakResponse
    {
        public ErrorTypes Error { get; set; } = ErrorTypes.None;

        public NuanceSpeakResponse()
        {
            IndexFileOffSet = 0;
        }

        public NuanceSpeakResponse(int indexFileOffSet)
        {
            IndexFileOffSet = indexFileOffSet;
        }

        public SpeakInfo SpeakInfo { get; set; }

        public string IndexFile { get; set; }

        public int IndexFileOffSet { get; set; }

        public string AudioFile { get; set; }
        public string TextFile { get; set; }
    }
}
