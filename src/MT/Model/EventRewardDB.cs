/*
 * Builds a lookup from the reward table, keyed by event id and kind, turning each row's server
 * item entries and costume keys into reward items. Get tries the specific event first and the
 * event type second, so a type-wide reward applies to every event without one of its own.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;

namespace MT.Model
{
    /// <summary>
    /// Event rewards from GameDB.EventRewardTable. A row's EventId names one event, or an event
    /// type for the rewards every event of that type shares.
    /// </summary>
    public static class EventRewardDB
    {
        public class Item
        {
            public string Id;
            public List<ServerItem> ServerItems = new List<ServerItem>();
            public List<CostumeItem> CostumeItems = new List<CostumeItem>();
        }

        static Dictionary<string, int, Item> items = new Dictionary<string, int, Item>();

        public static void Load()
        {
            // Clearing first lets Load run again without stale or doubled entries.
            items.Clear();
            foreach (var row in GameDB.EventRewardTable.Rows)
            {
                var item = new Item { Id = row.Id };
                foreach (var entry in row.ServerItem) item.ServerItems.Add(ToServerItem(ClearRewardDB.ParseItem(entry)));
                foreach (var key in row.CostumeItem) item.CostumeItems.Add(CostumeItem.FromUniqueKey(key));
                // For a repeated EventId and Kind, the first row wins and later ones are dropped.
                if (!items.Contains(row.EventId, row.Kind)) items.Add(row.EventId, row.Kind, item);
            }
        }

        /// <summary>
        /// The event's own reward, else its type's, else an empty item (Id null).
        /// </summary>
        public static Item Get(string eventId, string eventType, int kind)
        {
            Item item;
            if (eventId != null && items.TryGetValue(eventId, kind, out item)) return item;
            if (eventType != null && items.TryGetValue(eventType, kind, out item)) return item;
            // Each miss gets a new empty item, so no caller's change reaches another caller.
            return new Item();
        }

        static ServerItem ToServerItem(KeyValuePair<ServerItemType, int> pair)
        {
            // Each pair goes to the matching constructor: (Star, 30) becomes NewStar(30). The four
            // infinite types keep their type and amount, and any other type becomes a stackable
            // item.
            switch (pair.Key)
            {
                case ServerItemType.Coin: return ServerItem.NewCoin(pair.Value);
                case ServerItemType.FreeCoin: return ServerItem.NewFreeCoin(pair.Value);
                case ServerItemType.Star: return ServerItem.NewStar(pair.Value);
                case ServerItemType.EventTicket: return ServerItem.NewEventTicket(pair.Value);
                case ServerItemType.InfiniteHeart:
                case ServerItemType.InfiniteBoosterRnB:
                case ServerItemType.InfiniteBoosterBomb:
                case ServerItemType.InfiniteBoosterCube: return ServerItem.NewInfiniteItem(pair.Key, pair.Value);
                default: return ServerItem.NewStackable(pair.Key, pair.Value);
            }
        }
    }
}
