using System;
using System.Collections.Generic;
using MT.Common;

namespace MT
{
    /// <summary>
    /// The butterfly event's leaderboard: the player, the friends in the same event and generated
    /// rivals whose counts grow with the event's elapsed time toward a target fixed per event.
    /// </summary>
    public class ButterflyCollectingEventRanking : Ranking
    {
        public const string PLAYER_ID = "Player";
        const int RIVAL_COUNT = 9;

        /// <summary>
        /// elapsed01 is the part of the event period that has passed, 0 to 1.
        /// </summary>
        public void Refresh(string eventId, int playerCount, float elapsed01, List<Friend> friends)
        {
            AddOrUpdate(new RankingInfo { Id = PLAYER_ID, DisplayName = string.Empty, Score = playerCount });

            var random = new Random(StableHash(eventId));
            for (int i = 0; i < RIVAL_COUNT; ++i)
            {
                var target = random.Next(10, 61);
                var name = "Rival" + random.Next(1000, 10000);
                AddOrUpdate(new RankingInfo { Id = "rival" + i, DisplayName = name, Score = (int)(target * elapsed01) });
            }

            foreach (var friend in friends)
            {
                if (friend.ButterflyEventId == eventId)
                    AddOrUpdate(new RankingInfo { Id = friend.Npsn, DisplayName = friend.Npsn, Score = friend.ButterflyCatchCount, IsFriend = true });
            }

            Recalculate();
        }

        static int StableHash(string text)
        {
            int hash = 17;
            foreach (var c in text ?? string.Empty)
                hash = unchecked(hash * 31 + c);
            return hash;
        }
    }
}
