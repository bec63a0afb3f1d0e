// Stand-in for the game server's daily reward table, read from the game's own DailyReward.csv.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MT.Common;

namespace GameServer
{
    public static class DailyRewardTable
    {
        static Dictionary<string, List<ServerItem>> rows;

        /// <summary>
        /// The items of a table's day ("New" for the first week), or null past its last day.
        /// </summary>
        public static List<ServerItem> Find(string table, int day)
        {
            if (rows == null)
                rows = Load(Path.Combine(AppContext.BaseDirectory, "Resources", "CSV", "DailyReward", "DailyReward.csv"));
            List<ServerItem> items;
            return rows.TryGetValue(table + "_" + day, out items) ? items : null;
        }

        /// <summary>
        /// Line 1 names the columns, line 2 their types; each positive amount (or a costume key)
        /// is an item of that column's type.
        /// </summary>
        static Dictionary<string, List<ServerItem>> Load(string path)
        {
            var lines = File.ReadAllLines(path);
            var names = lines[0].Split(',');
            var result = new Dictionary<string, List<ServerItem>>();
            foreach (var line in lines.Skip(2).Where(l => l.Length > 0))
            {
                var cells = line.Split(',');
                var items = new List<ServerItem>();
                for (int i = 3; i < names.Length && i < cells.Length; i++)
                {
                    var name = names[i];
                    if (name == "Costume")
                    {
                        if (cells[i].Length > 0) items.Add(ServerItem.NewCostume(cells[i]));
                        continue;
                    }
                    int amount;
                    ServerItemType type;
                    if (int.TryParse(cells[i], out amount) && amount > 0 && Enum.TryParse(name == "RocketAndButterfly" ? "BoosterRocketAndButterfly" : name == "Bomb" || name == "Cube" ? "Booster" + name : name, out type))
                        items.Add(ServerItem.NewStackable(type, amount));
                }
                result[cells[1] + "_" + cells[2]] = items;
            }
            return result;
        }
    }
}
