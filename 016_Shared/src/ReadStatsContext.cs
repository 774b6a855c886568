/*
 * Details of one read-aloud call: the voice used and an optional text length.
 */
namespace Shared
{
    public class ReadStatsContext
    {

        public string VoiceId { get; set; }
        public int? TextLength { get; set; }
        
    }
}
