using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// The server's copy of the story storage. Field order is the wire order.
    /// </summary>
    public class StorySolid
    {
        public int CurrentAreaNumber;
        public int CurrentDayNumber;
        public List<string> CompletedDayQuests = new List<string>();
        public List<string> CurrentQuests = new List<string>();
        public List<string> ReceivedRewards = new List<string>();
        public List<string> UnlockedEpisodes = new List<string>();
        public List<string> SeenCutscenes = new List<string>();
        public Dictionary<int, Dictionary<int, string>> QuestGroups = new Dictionary<int, Dictionary<int, string>>();
        public DateTime Timestamp;
    }
}
