/*
 * Pairs a StatData with how many send retries StatisticsQueue has spent on it.
 */
using Shared;

namespace Statistics
{
    public class StatisticsTask
    {
        public int NumRetries { get; set; }
        public StatData Data { get; set; }
        public StatisticsTask(StatData data)
        {
            Data = data;
            NumRetries = 0;
        }
    }
}
