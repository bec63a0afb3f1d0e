using System;
using MT.Model;

namespace MT
{
    public partial class SpecialOfferModule
    {
        /// <summary>
        /// The next special offer (priority 0) to start, unless one is on sale or the three-day
        /// gap after the last one has not passed: in its window, not bought, for the player's
        /// stage range, and not shown before when shown once only. It runs for its remainTime
        /// hours, at most until its End.
        /// </summary>
        void FindSpecialOfferItem(out string offerId, out TimeSpan duration)
        {
            offerId = null;
            duration = TimeSpan.Zero;

            if (IsSpecialOfferOnSale || Now() < BasicStorage.NextSpecialOfferTime)
                return;

            var now = UtcNow();
            var stageNumber = SyncResources.StageNumber;
            foreach (var it in this.SpecialOfferArgsDic)
            {
                var args = it.Value;
                if (args.Priority != 0 || (args.To60 && 60 < stageNumber) || (args.After60 && stageNumber <= 60))
                    continue;

                if (args.ShowOnce && IsShownOffer(it.Key))
                    continue;

                var row = FindSpecialOfferById(it.Key);
                if (row.Begin <= now && now < row.End && !IsPurchaseFinishedOffer(it.Key))
                {
                    offerId = it.Key;
                    duration = row.End - now;
                    if (0 < args.RemainTime && TimeSpan.FromHours(args.RemainTime) < duration)
                        duration = TimeSpan.FromHours(args.RemainTime);
                    return;
                }
            }
        }
    }
}
