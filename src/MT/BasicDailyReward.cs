/*
 * Tracks the basic daily attendance reward and runs its claim flow. Table, LastRewardDayNumber and
 * LastRewardTimestamp come from AttendanceModule.StateUpdated, and a successful
 * DevSetAttendanceTimeReq that is not for the first daily reward overwrites the timestamp and
 * table. Handling a TryRequest blocks input, ensures login, and sends BasicDailyRewardReq with the
 * local clock time. It then shows the reward dialog, where choosing the Other option can play an
 * ad and report today's items through SyncReportModule.GainAdReward. IsAvailable combines
 * first-reward completion, stage progress and the calendar date.
 */
namespace MT
{
    using System;
    using System.Linq;
    using System.Collections;
    using Melvezo;
    using UnityEngine;

    using MT.Common;
    using MT.Protocol;
    using MT.Model;
    using System.Collections.Generic;

    public class BasicDailyReward : ResettableEntity
    {
        [Injection] private FirstDailyReward firstDailyReward;
        [Injection] private TimeModule timeModule;

        public BasicDailyReward() { }

        public BasicDailyRewardTable Table { get; private set; }
        public int LastRewardDayNumber { get; private set; }
        public DateTime LastRewardTimestamp { get; private set; }

        protected override bool OnSetup() => true;
        protected override void OnCleanup() { }

        [Handler]
        private void Handler(AttendanceModule.StateUpdated msg)
        {
            Table = msg.Solid.BasicRewardTable;
            LastRewardDayNumber = msg.Solid.LastBasicRewardDayNumber;
            LastRewardTimestamp = msg.Solid.LastBasicRewardTimestamp;
        }

        [ReplyHandler]
        private void Handler(DevSetAttendanceTimeReq req)
        {
            // Only the timestamp and table are taken from the reply; LastRewardDayNumber keeps its
            // value.
            if (req.Success && !req.IsFirstDailyReward)
            {
                LastRewardTimestamp = req.Time;
                Table = req.Table;
            }
        }

        [RequestHandler]
        private IEnumerator Handler(TryRequest req)
        {
            // Input stays blocked across login and the server round trip, and it is released
            // before the result is checked, on both success and failure.
            InputBlockModule.Block(style: InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

            yield return ConnectionModule.AssureLogin();

            var rewardReq = new BasicDailyRewardReq() { LocalTime = timeModule.ClockTime };
            yield return WaitFor.Reply(rewardReq);
            yield return WaitFor.Update();

            InputBlockModule.Allow();

            if (!rewardReq.Success)
            {
                Debug.Log("BasicDailyReward request fail: " + rewardReq.Result);
                // A failed request answers the TryRequest with false.
                yield return Exit.ReplyResult(req, false);
            }

            UserRecord.Increase(UserRecordType.GetAttendanceReward, 1);

            // Today's items are read from Table and LastRewardDayNumber after the reply. The
            // dialog's third argument is true when no costume is among them.
            var todayRewards = GameDB.GetBasicDailyRewardItems(Table, LastRewardDayNumber);
            var dialog = DailyRewardDialog.Show_BasicDailyReward(LastRewardDayNumber, Table, !todayRewards.ContainsKey(ServerItemType.Costume), DialogOptions.None);
            // The loop ends only once the dialog is confirmed. If the ad cannot be shown or is not
            // watched to success, ResetInput makes the dialog wait for input again.
            while (!dialog.IsConfirmed)
            {
                yield return DialogEx.WaitForInput(dialog);
                if (dialog.ConfirmType == DialogConfirmType.Other)
                {
                    var adModule = GameSystem.FindModule<AdModule>();
                    if (adModule.Show(AdKind.DailyReward))
                    {
                        var waitFinished = WaitFor.Message<AdModule.WatchFinished>();
                        yield return waitFinished;

                        if (waitFinished.Message.Success)
                        {
                            var sre = GameSystem.FindModule<SyncReportModule>();
                            sre.GainAdReward("BasicDailyReward", todayRewards.Select(pair => pair.Value).ToList());
                        }
                        else
                        {
                            dialog.ResetInput();
                        }
                    }
                    else
                    {
                        dialog.ResetInput();
                    }
                }
            }

            dialog.Close();

            yield return DialogEx.WaitForClose(dialog);

            yield return Exit.ReplyResult(req, true);
        }

        public bool IsAvailable()
        {
            if (!firstDailyReward.IsCompleted)
                return false;

            // The player must have reached stage 7 or higher.
            if (SyncResources.StageNumber < 7)
                return false;

            // Only the dates are compared, so a reward taken at 23:59 becomes available again at
            // 00:00 on the next clock day.
            return timeModule.ClockTime.Date > LastRewardTimestamp.Date;
        }

        /// <summary>
        /// Handled by Handler(TryRequest), whose reply result tells whether the claim went through.
        /// </summary>
        public class TryRequest : SuccessRequestBase { }
    }
}
