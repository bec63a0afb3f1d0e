/*
 * A serializable item record whose one int field is read as Count or Minute, and whose string
 * field is read as Desc, depending on the type. The static factories fill it for stackable,
 * time-limited, coin, free coin, star, ticket and costume items.
 */
using System;

namespace MT.Common
{
    /// <summary>
    /// An item the server counts: IntArg is the count (minutes for infinite items), StringArg the
    /// costume key.
    /// </summary>
    [Serializable]
    public class ServerItem
    {
        public ServerItemType Type;
        public int IntArg;
        public string StringArg;

        /// <summary>
        /// Count, Minute and Desc only rename the stored fields; nothing checks that the type suits
        /// the reading.
        /// </summary>
        public int Count => IntArg;
        public int Minute => IntArg;
        public string Desc => StringArg;

        public static ServerItem NewStackable(ServerItemType type, int count)
        {
            return new ServerItem { Type = type, IntArg = count };
        }

        public static ServerItem NewInfiniteItem(ServerItemType type, int minutes)
        {
            return new ServerItem { Type = type, IntArg = minutes };
        }

        public static ServerItem NewCoin(int count)
        {
            return NewStackable(ServerItemType.Coin, count);
        }

        public static ServerItem NewFreeCoin(int count)
        {
            return NewStackable(ServerItemType.FreeCoin, count);
        }

        public static ServerItem NewStar(int count)
        {
            return NewStackable(ServerItemType.Star, count);
        }

        public static ServerItem NewEventTicket(int count)
        {
            return NewStackable(ServerItemType.EventTicket, count);
        }

        public static ServerItem NewCostume(string uniqueKey)
        {
            // A costume is always one piece, named by its unique key.
            return new ServerItem { Type = ServerItemType.Costume, IntArg = 1, StringArg = uniqueKey };
        }
    }
}
