// Stand-in for the game server's player record.
using System;
using System.Collections.Generic;
using MT.Common;

namespace GameServer
{
    public class Player
    {
        public long UserId;
        public string LoginKey;
        public string SnsId = string.Empty;
        public int MainStageNumber = 1;
        public long LastPostReportId;
        public Dictionary<ServerItemType, int> Items = new Dictionary<ServerItemType, int>();
        public HashSet<string> BoughtIds = new HashSet<string>();
        public DailyRewardSolid DailyReward = new DailyRewardSolid();
        /// <summary>
        /// Backups of the client's storages (JSON), by solid type name.
        /// </summary>
        public Dictionary<string, string> Solids = new Dictionary<string, string>();
        /// <summary>
        /// The player's mailbox, and when hearts were last sent to or asked of each friend (by UserId).
        /// </summary>
        public List<Mail> Mails = new List<Mail>();
        public Dictionary<long, DateTime> HeartsSent = new Dictionary<long, DateTime>();
        public Dictionary<long, DateTime> HeartsAsked = new Dictionary<long, DateTime>();
        public DateTime BlockedUntilUtc;
        public string BlockReason;
    }
}
