using System;

namespace MT.Common
{
    /// <summary>
    /// The server's record of the two daily rewards (first-week and basic).
    /// </summary>
    public class DailyRewardSolid
    {
        public int MaxFirstRewardDayNumberInPast;
        public int LastFirstRewardDayNumber;
        public DateTime LastFirstRewardTimestamp;
        public BasicDailyRewardTable BasicRewardTable;
        public int LastBasicRewardDayNumber;
        public DateTime LastBasicRewardTimestamp;
        public DateTime Timestamp;
    }
}
