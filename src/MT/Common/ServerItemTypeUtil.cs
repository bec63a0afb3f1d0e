/*
 * Tells which item types are time-limited: the four infinite types return true, and every other
 * type falls to the final return false.
 */
namespace MT.Common
{
    public static class ServerItemTypeUtil
    {
        /// <summary>
        /// Infinite items are counted in minutes, not pieces.
        /// </summary>
        public static bool IsTimeLimited(ServerItemType type)
        {
            switch (type)
            {
                case ServerItemType.InfiniteHeart:
                case ServerItemType.InfiniteBoosterRnB:
                case ServerItemType.InfiniteBoosterBomb:
                case ServerItemType.InfiniteBoosterCube:
                    return true;
            }
            return false;
        }
    }
}
