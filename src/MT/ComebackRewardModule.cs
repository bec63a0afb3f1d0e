using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Welcomes back a player who has not come to the town for COMEBACK_DAYS: the arrival date and
    /// the number of comebacks are kept in the stash, and each comeback gains the comeback reward
    /// (EventRewardDB, event EVENT_ID) once, reported to the server as comebackReward_N, and shows
    /// the welcome notice. Check succeeds when the notice was shown.
    /// </summary>
    public class ComebackRewardModule : Module
    {
        public class Check : SuccessRequestBase { }

        public const int COMEBACK_DAYS = 7;
        public const string EVENT_ID = "comebackReward";

        [Injection]
        private SyncReportModule syncModule;

        [RequestHandler]
        private IEnumerator Handler(Check req)
        {
            var now = TimeModule.Now();
            var last = StashStorage.GetDateTime(StorageKey.COMEBACK_REWARD_LAST_DATE, DateTime.MinValue);
            StashStorage.SetDateTime(StorageKey.COMEBACK_REWARD_LAST_DATE, now);

            if (last == DateTime.MinValue || (now - last).TotalDays < COMEBACK_DAYS)
            {
                StorageModule.Save<StashStorage>();
                req.ReplyResult(false);
                yield break;
            }

            var count = StashStorage.GetInt(StorageKey.COMEBACK_REWARD_COUNT) + 1;
            StashStorage.SetInt(StorageKey.COMEBACK_REWARD_COUNT, count);
            var reward = EventRewardDB.Get(EVENT_ID, EVENT_ID, 1);
            if (reward.Id != null)
            {
                syncModule.GainEventReward(EVENT_ID + "_" + count, reward);
                foreach (var item in reward.CostumeItems)
                    CostumeStorage.CollectCostumes.Add(item);
                StorageModule.SaveNow<CostumeStorage>();
            }
            StorageModule.Save<StashStorage>();

            var dialog = BasicDialog.Show(I18N.GetText("desc_comebackReward"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            req.ReplyResult(true);
        }
    }
}
