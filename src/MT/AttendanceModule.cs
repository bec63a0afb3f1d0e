/*
 * Runs the daily attendance check, which tries the new-user reward first and then the basic daily
 * reward. A CheckAttendanceRequest is turned away early while the retry time in
 * nextCheckAvailableTime has not yet come, or while the town popup sequence is still running,
 * unless the request's flags bypass these checks. During each reward request, the coin, heart and
 * event-ticket status displays are switched out of track mode and are switched back afterwards.
 * Successful sync and reward replies are forwarded as a single reused StateUpdated message.
 * Developer commands shift the attendance time, change the basic reward table and replay every
 * reward dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Text;
using SolneVel;
using Melvezo;
using MT.Common;
using MT.Protocol;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MT {
    public class AttendanceModule : Module {

        /// <summary>
        /// FromPopupSequence skips the popup-sequence gate and IgnoreCoolTime skips the retry-time
        /// gate; the developer check sets only IgnoreCoolTime.
        /// </summary>
        public class CheckAttendanceRequest : SuccessRequestBase {
            public bool FromPopupSequence;
            public bool IgnoreCoolTime;
        }

        public class StateUpdated : MessageBase {
            public DailyRewardSolid Solid;
        }

        public class SetTrackModeCall : MessageBase {
            public StatusType TargetStatusType;
            public bool Value;
        }

        [Injection]
        TimeModule timeModule;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first check is never held back. A failed reward
        /// request moves it six hours ahead of the clock time.
        /// </summary>
        DateTime nextCheckAvailableTime;

        FirstDailyReward       firstDailyReward = new FirstDailyReward();
        BasicDailyReward      basicDailyReward = new BasicDailyReward();
        /// <summary>
        /// A single message instance is reused for every state update; its Solid field is
        /// overwritten before each dispatch.
        /// </summary>
        StateUpdated          stateUpdatedMsg = new StateUpdated();

        /// <summary>
        /// The request objects are created once and reused for each attempt; their Success flags
        /// are read right after each reply.
        /// </summary>
        FirstDailyReward.TryRequest tryFirstDailyRewardReq = new FirstDailyReward.TryRequest();
        BasicDailyReward.TryRequest      tryBasicDailyRewardReq = new BasicDailyReward.TryRequest();

        public override void OnRegistered() {
            firstDailyReward.Setup();
            basicDailyReward.Setup();

            nextCheckAvailableTime = DateTime.MinValue;
        }

        public override void OnUnregistering() {
            firstDailyReward.Cleanup();
            basicDailyReward.Cleanup();
        }

        [RequestHandler]
        IEnumerator Handler(CheckAttendanceRequest req) {
            if (!req.IgnoreCoolTime && timeModule.ClockTime < nextCheckAvailableTime) {
                req.Reply();
                yield break;
            }
            if (!req.FromPopupSequence && !TownPopupSequenceModule.IsSequenceEnd()) {
                req.Reply();
                yield break;
            }

            // 신규 유저 일일 보상 시도
            if (firstDailyReward.IsAvailable()) {
                // Track mode is switched off with the current synced values while the request is
                // pending, then switched back on, whether the request succeeds or fails.
                SetTrackMode(false);
                yield return WaitFor.Reply(tryFirstDailyRewardReq);
                SetTrackMode(true);

                // Example: a failure at a clock time of 10:00 sets the next allowed check to
                // 16:00, so calls without IgnoreCoolTime are turned away until then.
                if (!tryFirstDailyRewardReq.Success) {
                    // 실패 시 6시간 후 다시 체크하도록 설정
                    nextCheckAvailableTime = timeModule.ClockTime + new TimeSpan(0, 6, 0, 0);
                    yield return Exit.ReplyResult(req, false);
                }
            }

            // The basic reward is checked after the new-user reward, so when both are available
            // the new-user reward is requested first.
            if (basicDailyReward.IsAvailable()) {
                SetTrackMode(false);
                yield return WaitFor.Reply(tryBasicDailyRewardReq);
                SetTrackMode(true);

                if (!tryBasicDailyRewardReq.Success) {
                    // 실패 시 6시간 후 다시 체크하도록 설정
                    nextCheckAvailableTime = timeModule.ClockTime + new TimeSpan(0, 6, 0, 0);
                    yield return Exit.ReplyResult(req, false);
                }
            }

            // The request succeeds only after every reward that was available has been granted.
            yield return Exit.ReplyResult(req, true);
        }

        [ReplyHandler]
        void Handler(MT.Protocol.SyncReqV3 req) {
            if (req.Success) {
                stateUpdatedMsg.Solid = req.DailyRewardSolid;
                stateUpdatedMsg.Dispatch();
            }
        }

        [ReplyHandler]
        void Handler(MT.Protocol.FirstDailyRewardReq req) {
            if (req.Success) {
                stateUpdatedMsg.Solid = req.Solid;
                stateUpdatedMsg.Dispatch();
            }
        }

        [ReplyHandler]
        void Handler(MT.Protocol.BasicDailyRewardReq req) {
            if (req.Success) {
                stateUpdatedMsg.Solid = req.Solid;
                stateUpdatedMsg.Dispatch();
            }
        }

        [DevCommand("MT", "출석 체크 시도")]
        IEnumerator CheckAttendanceNow() {
            yield return WaitFor.Reply(new CheckAttendanceRequest { IgnoreCoolTime = true });
        }

        [DevCommand("MT Progress", "신규 유저 일일 보상 출석 시간 수정")]
        IEnumerator ResetFirstDailyRewardDev() {
            yield return ResetDailyRewardDev(true);
        }

        [DevCommand("MT Progress", "일반 일일 보상 출석 시간 수정")]
        IEnumerator ResetBasicDailyRewardDev() {
            yield return ResetDailyRewardDev(false);
        }

        /// <summary>
        /// Moves the chosen reward's attendance time by a number of hours typed into the dialog,
        /// counted from the current clock time. A cancelled dialog or empty input does nothing.
        /// Input is blocked while the request runs.
        /// </summary>
        IEnumerator ResetDailyRewardDev(bool isFirstDailyReward) {
            InputDialog dialog = InputDialog.Show(isFirstDailyReward ? "신규 유저 일일 보상 출석 시간 수정" : "일반 일일 보상 출석 시간 수정", "변경할 시간 변화량 입력 (시)", "확인", "취소");
            dialog.Input = "-24";
            yield return DialogEx.WaitForClose(dialog);

            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty()) {
                yield break;
            }

            // TimeSpan counts ticks of 100 ns, so one hour is 3.6e10 ticks. The default "-24"
            // gives -8.64e11 ticks, which is one day before the clock time.
            double diffHour = Convert.ToDouble(dialog.Input);
            // The basic table is sent unchanged, so this command changes only the time.
            var req = new DevSetAttendanceTimeReq {
                IsFirstDailyReward = isFirstDailyReward,
                Time  = timeModule.ClockTime + new TimeSpan(Convert.ToInt64(diffHour * 3.6e10)),
                Table = basicDailyReward.Table,
            };

            InputBlockModule.Block("변경중...", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
            yield return WaitFor.Reply(req);
            InputBlockModule.Allow();

            if (req.Success) {
                NotificationModule.ShowMessage("날짜 변경됨: " + req.Time.ToString("G"), 4f);
            } else {
                yield return BasicDialog.Wait("실패", "확인");
            }
        }

        [DevCommand("MT Progress", "일반 일일 보상 테이블 변경")]
        IEnumerator SetBasicDailyRewardTable() {
            InputDialog dialog = InputDialog.Show("일반 일일 보상 출석 테이블 수정", "변경할 테이블 입력 (A or B or C)", "확인", "취소");
            dialog.Input = "A";
            yield return DialogEx.WaitForClose(dialog);

            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty()) {
                yield break;
            }

            BasicDailyRewardTable table = EnumEx.Parse<BasicDailyRewardTable>(dialog.Input, true);
            // The last reward timestamp is sent back unchanged, so this command changes only the
            // table.
            var req = new DevSetAttendanceTimeReq {
                IsFirstDailyReward = false,
                Time  = basicDailyReward.LastRewardTimestamp,
                Table = table,
            };

            InputBlockModule.Block("변경중...", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
            yield return WaitFor.Reply(req);
            InputBlockModule.Allow();

            if (req.Success) {
                NotificationModule.ShowMessage("테이블 변경됨: " + table, 4f);
            } else {
                yield return BasicDialog.Wait("실패", "확인");
            }
        }

        [DevCommand("MT Progress", "일일 보상 연출 테스트")]
        IEnumerator TestAll() {
            BasicDialog dialog = BasicDialog.Show("일일 보상 연출 테스트", "전체 일일 보상에 대해 연출 테스트를 진행합니다.\n(실제 보상은 지급되지 않습니다)", "확인", "취소");
            yield return DialogEx.WaitForClose(dialog);

            if (dialog.IsCanceled) {
                yield break;
            }
            //신규 유저 일일 보상 연출 테스트(0일차)
            for (int i = 1; i < 9 ; ++i) //일반 출석 로직을 재활용하기 때문에 8일까지 있다고 가정하고 연출 테스트
            {
                DailyRewardDialog firstDailyRewardDialog = DailyRewardDialog.Show_FirstDailyReward(i, 0, false);
                yield return DialogEx.WaitForClose(firstDailyRewardDialog);
            }

            //신규 유저 일일 보상 연출 테스트(7일차)
            for (int i = 1; i < 9; ++i) //일반 출석 로직을 재활용하기 때문에 8일까지 있다고 가정하고 연출 테스트
            {
                DailyRewardDialog firstDailyRewardDialog = DailyRewardDialog.Show_FirstDailyReward(i, 8, false);
                yield return DialogEx.WaitForClose(firstDailyRewardDialog);
            }

            // 일일 보상 연출 테스트(3개의 테이블, 모든 일차에 대해서)
            for (int at = 0; at < 3; ++at) {
                var rewardTable = BitConvert.IntToEnum32<BasicDailyRewardTable>(at);
                for (int i = 1; i < 8; ++i) {
                    DailyRewardDialog dailyRewardDialog = DailyRewardDialog.Show_BasicDailyReward(i, rewardTable, false);
                    yield return DialogEx.WaitForClose(dailyRewardDialog);
                }
            }    
        }

        [Handler]
        void Handler(SetTrackModeCall msg) {
            if (msg.TargetStatusType == StatusType.None) {
                // 대상을 지정하지 않으면 메서드를 사용하지 않도록한다.
                return;
            }

            SetTrackMode(msg.Value, msg.TargetStatusType);
        }

        /// <summary>
        /// Each flag that is set in targetStatus switches its status. Turning track mode off passes
        /// the current synced value; turning it on passes zero or an empty heart state. A status
        /// that EntitySystem does not return is skipped.
        /// </summary>
        void SetTrackMode(bool isTrackMode, StatusType targetStatus = StatusType.Coin | StatusType.Heart | StatusType.EventTicket) {
            if (targetStatus.HasFlag(StatusType.Coin)) {
                var coinStatus = EntitySystem.Get<CoinStatus>();
                coinStatus?.SetTrackMode(isTrackMode, isTrackMode ? 0 : SyncResources.Coin);
            }
            if (targetStatus.HasFlag(StatusType.Heart)) {
                var heartStatus = EntitySystem.Get<HeartStatus>();
                heartStatus?.SetTrackMode(isTrackMode, isTrackMode ? new Heart.State() : Heart.CurrentState);
            }
            if (targetStatus.HasFlag(StatusType.EventTicket)) {
                var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
                eventTicketStatus?.SetTrackMode(isTrackMode, isTrackMode ? 0 : SyncResources.EventTicket);
            }
        }
    }
}
