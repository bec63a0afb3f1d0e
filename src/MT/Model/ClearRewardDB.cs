using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;

namespace MT.Model
{
    /// <summary>
    /// Episode clear rewards from GameDB.ClearRewardTable, by chapter and episode (Data[chapter - 1][episode - 1]).
    /// An Item cell lists "ServerItemType:Count" entries.
    /// </summary>
    public static class ClearRewardDB
    {
        public class ItemData
        {
            public ServerItemType Type;
            public int Count;
        }

        public class RewardData
        {
            public string Id;
            public int Coin;
            public List<ItemData> Item = new List<ItemData>();
        }

        public static List<List<RewardData>> Data = new List<List<RewardData>>();

        /// <summary>
        /// Episodes that the table skips get an empty reward.
        /// </summary>
        public static void Load()
        {
            Data.Clear();
            foreach (var row in GameDB.ClearRewardTable.Rows)
            {
                while (Data.Count < row.ChapterNum) Data.Add(new List<RewardData>());
                var chapter = Data[row.ChapterNum - 1];
                while (chapter.Count < row.EpisodeNum) chapter.Add(new RewardData());

                var reward = new RewardData { Id = row.Id, Coin = row.Coin };
                foreach (var entry in row.Item)
                {
                    var pair = ParseItem(entry);
                    reward.Item.Add(new ItemData { Type = pair.Key, Count = pair.Value });
                }
                chapter[row.EpisodeNum - 1] = reward;
            }
        }

        public static List<ServerItem> ConvertToServerItems(RewardData reward)
        {
            var items = new List<ServerItem>();
            if (0 < reward.Coin) items.Add(ServerItem.NewCoin(reward.Coin));
            foreach (var item in reward.Item) items.Add(ServerItem.NewStackable(item.Type, item.Count));
            return items;
        }

        /// <summary>
        /// "Type:Count" (a count of 1 when left out). Throws on an unknown type, which stops the start-up.
        /// </summary>
        public static KeyValuePair<ServerItemType, int> ParseItem(string entry)
        {
            var parts = entry.Split(':');
            var type = (ServerItemType)Enum.Parse(typeof(ServerItemType), parts[0].Trim());
            return new KeyValuePair<ServerItemType, int>(type, parts.Length > 1 ? int.Parse(parts[1]) : 1);
        }
    }
}
