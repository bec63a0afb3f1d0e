using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Welcomes back a player who has not come to the town for COMEBACK_DAYS: the arrival date and
    /// the number of comebacks are kept in the stash, and the welcome notice is shown once per
    /// comeback. Check succeeds when the notice was shown.
    /// </summary>
    public class ComebackRewardModule : Module
    {
        public class Check : SuccessRequestBase { }

        public const int COMEBACK_DAYS = 7;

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

            StashStorage.SetInt(StorageKey.COMEBACK_REWARD_COUNT, StashStorage.GetInt(StorageKey.COMEBACK_REWARD_COUNT) + 1);
            StorageModule.Save<StashStorage>();

            var dialog = BasicDialog.Show(I18N.GetText("desc_comebackReward"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            req.ReplyResult(true);
        }
    }
}
