/*
 * Values for the Function field of each StatDataEvent, set by StatisticsEventsHelper to name what
 * kind of statistic it records.
 */
namespace Statistics
{
    public static class FunctionNames
    {
        public const string Start = "start";
        public const string UsedTime = "usedtime";
        public const string Reading = "reading";
        public const string WordPrediction = "wordprediction";
        public const string Dictionary = "dictionary";
        public const string Count = "count";
        public const string Login = "login";
    }
}
