/*
 * Tracks the first-attendance daily reward run: day counters and the last reward time arrive in
 * attendance state messages, and TryRequest drives the claim through a server reply, the reward
 * dialog and an optional ad. IsCompleted turns true once either counter reaches
 * REWARD_DAY_NUMBER_MAX. IsAvailable additionally requires stage 7 or later and a clock date later
 * than the last reward's date. On the first state update after setup, RecoveryCostume adds each
 * costume from day 1 through the higher counter to the collected costumes.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
    public class FirstDailyReward : ResettableEntity
    {
        #region Inner Classes
        public class TryRequest : SuccessRequestBase { }
        #endregion

        public const int REWARD_DAY_NUMBER_MAX = 8;

        [Injection] TimeModule timeModule;

        /// <summary>
        /// Limits RecoveryCostume to one pass per setup; OnSetup clears it.
        /// </summary>
        bool isRecoveryProcessed = false;

        public bool IsCompleted {
            get { return (REWARD_DAY_NUMBER_MAX <= RewardDayNumberInPast) || (REWARD_DAY_NUMBER_MAX <= LastRewardDayNumber); }
        }
        public int RewardDayNumberInPast { get; private set; }
        public int LastRewardDayNumber { get; private set; }
        public DateTime LastRewardTimestamp { get; private set; }

        protected override bool OnSetup() {
            isRecoveryProcessed = false;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(AttendanceModule.StateUpdated msg) {
            RewardDayNumberInPast = msg.Solid.MaxFirstRewardDayNumberInPast;
            LastRewardDayNumber = msg.Solid.LastFirstRewardDayNumber;
            LastRewardTimestamp = msg.Solid.LastFirstRewardTimestamp;
            RecoveryCostume();
        }

        [ReplyHandler]
        void Handler(DevSetAttendanceTimeReq req) {
            if(req.Success == false)
                return;

            if(req.IsFirstDailyReward)
                LastRewardTimestamp = req.Time;
        }

        [RequestHandler]
        IEnumerator Handler(TryRequest req) {
            // Input stays blocked through login, the reply and one update wait, and is allowed
            // again before the result is checked.
            InputBlockModule.Block(null, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
            yield return ConnectionModule.AssureLogin();

            var rewardReq = new FirstDailyRewardReq() { LocalTime = timeModule.ClockTime };
            yield return WaitFor.Reply( rewardReq );
            yield return WaitFor.Update();
            InputBlockModule.Allow();

            if(false == rewardReq.Success) {
                UnityEngine.Debug.Log("FirstDailyReward request fail: " + rewardReq.Result);
                yield return Exit.ReplyResult(req, false); }
            
            UserRecord.Increase(UserRecordType.GetAttendanceReward, 1);
            // The day number read here is whatever the state handler holds after the reply and the
            // update wait.
            var todayRewards = GameDB.GetFirstDailyRewardItems(LastRewardDayNumber);
            // The last argument is true when today's rewards contain no costume.
            var dialog = DailyRewardDialog.Show_FirstDailyReward(LastRewardDayNumber, RewardDayNumberInPast, (todayRewards.ContainsKey(ServerItemType.Costume) == false) );
            // Choosing Other tries an ad; a successful watch reports all of today's items as an ad
            // reward, and any other outcome resets input, so the loop repeats until the dialog is
            // confirmed.
            while(false == dialog.IsConfirmed) {
                yield return DialogEx.WaitForInput(dialog);
    
                if(DialogConfirmType.Other == dialog.ConfirmType) {
                    var adModule = GameSystem.FindModule<AdModule>();
                    if(true == adModule.Show(AdKind.DailyReward)) {
                        var wait = WaitFor.Message<AdModule.WatchFinished>();
                        yield return wait;

                        if(true == wait.Message.Success) {
                            var reporter = GameSystem.FindModule<SyncReportModule>();
                            reporter.GainAdReward("FirstDailyReward", todayRewards.Select(pair => pair.Value).ToList());
                        } else
                            dialog.ResetInput();
                    } else
                        dialog.ResetInput();
                }
            }

            dialog.Close();
            yield return DialogEx.WaitForClose(dialog);
            yield return Exit.ReplyResult(req, true);
        }

        public bool IsAvailable() {
            if (IsCompleted)
                return false;
            else if(SyncResources.StageNumber < 7)
                return false;

            // Compares calendar dates only: a reward taken at 23:59 on one day becomes available
            // at 00:00 of the next clock day.
            return (timeModule.ClockTime.Date > LastRewardTimestamp.Date);
        }

        public static CostumeItem GetRewardCostume(int day) {
            var itemList = GameDB.GetFirstDailyRewardItems(day);
            // Without a costume entry a default CostumeItem is returned; RecoveryCostume skips
            // results whose ItemType is None.
            return itemList.ContainsKey(ServerItemType.Costume) ? CostumeItem.FromUniqueKey(itemList[ServerItemType.Costume].Desc) : new CostumeItem();
        }

        void RecoveryCostume()
        {
            if(isRecoveryProcessed)
                return;

            // With 3 days in the past and 5 as the last day, days 1 through 5 are checked.
            int maxRewardDay = Mathf.Max(RewardDayNumberInPast, LastRewardDayNumber);
            for(int day = 1; day <= maxRewardDay; day++)
            {
                CostumeItem costume = GetRewardCostume(day);
                if(costume.ItemType != CostumeItemType.None)
                    CostumeStorage.CollectCostumes.Add(costume);
            }

            isRecoveryProcessed = true;
        }
    }
}
