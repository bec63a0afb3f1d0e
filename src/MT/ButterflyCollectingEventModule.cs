/*
 * Tracks one butterfly collecting event at a time. UpdateEventInfo ties the stored id to the
 * scheduled event, stage clears add butterflies to CollectedCount, and GetEventState derives the
 * phase from the id, the count, the end time and the rewarded flag. The ranking is loaded from and
 * saved to StashStorage per event id. It is refreshed from the elapsed fraction of the event and
 * the friends of the last successful sync, then shown in the ranking dialog. Every change is
 * announced with one shared StateChanged message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// The butterfly collecting event: butterflies used in cleared main stages are counted; from
    /// GOAL_COUNT on, the player is ranked until the event ends, and the rank's reward is given
    /// once. Progress is kept in StashStorage under the event's id.
    /// </summary>
    public class ButterflyCollectingEventModule : EventModule
    {
        public const string EVENT_TYPE = "ButterflyCollectingEvent";
        public const int GOAL_COUNT = 10;

        const string ID_KEY = "ButterflyCollectingEvent_Id";
        const string COUNT_KEY = "ButterflyCollectingEvent_Count";
        const string REWARDED_KEY = "ButterflyCollectingEvent_Rewarded";
        const string RANKING_KEY = "ButterflyCollectingEventRanking_";

        public enum State
        {
            Closed,
            Enter,
            Ranking,
            Reward,
            Ended,
        }

        public class StateChanged : MessageBase { }

        public class OpenDialogReq : SuccessRequestBase
        {
            public bool Manual;
            public bool FinishOnly;
        }

        [Injection] EventScheduleModule eventScheduleModule;
        [Injection] TimeModule timeModule;
        [Injection] SyncReportModule syncReportModule;

        ButterflyCollectingEventRanking ranking = new ButterflyCollectingEventRanking();
        /// <summary>
        /// Replaced by the friend list of each successful sync reply; it stays empty until one
        /// arrives.
        /// </summary>
        List<Friend> friends = new List<Friend>();
        StateChanged stateChangedMsg = new StateChanged();

        public int CollectedCount
        {
            // Reads 0 when nothing is stored, as after a new event starts or after TryClearEvent.
            get { return StashStorage.GetInt(COUNT_KEY, 0); }
            private set { StashStorage.SetInt(COUNT_KEY, value); }
        }

        public DateTime EventEndDateUtc
        {
            get { return EventInfo == null ? DateTime.MinValue : EventInfo.UtcEnd; }
        }

        public override void OnRegistered()
        {
            ranking.Setup();
            UpdateEventInfo();
        }

        public override void OnUnregistering()
        {
            ranking.Cleanup();
        }

        [Handler]
        void Handler(EventScheduleModule.EventInfoUpdated msg)
        {
            UpdateEventInfo();
        }

        [ReplyHandler]
        void Handler(SyncReqV3 req)
        {
            if (req.Success && req.Friends != null)
                friends = req.Friends;
        }

        [Handler]
        void Handler(Stage.Finished msg)
        {
            var state = GetEventState();
            // Only cleared stages count, and only while the event is running, so the count (and
            // with it the reward rank) stays fixed once the event is over.
            if (!msg.IsCleared || (state != State.Enter && state != State.Ranking))
                return;

            var stageData = EntitySystem.Get<StageData>();
            if (stageData == null || stageData.PlayInfo.Kind != StageKind.Main || stageData.UsedButterflyCountOnStage <= 0)
                return;

            // Adding can push the count past GOAL_COUNT, which turns Enter into Ranking the next
            // time GetEventState is read.
            CollectedCount += stageData.UsedButterflyCountOnStage;
            StorageModule.Save<StashStorage>();
            stateChangedMsg.Dispatch();
        }

        /// <summary>
        /// A popup-sequence request shows the event once a day, a finish-only request only the
        /// reward after the end; a manual one always shows it.
        /// </summary>
        [RequestHandler(ChoreScheme.Single)]
        IEnumerator Handler(OpenDialogReq req)
        {
            var state = GetEventState();
            // The reward is shown for a finish-only or manual request but not for the daily popup.
            // GiveReward runs as the argument, before the dialog opens, so the reward is given
            // even if the dialog is closed at once.
            if (state == State.Reward && (req.FinishOnly || req.Manual))
            {
                yield return ShowDialog(GiveReward());
                req.Success = true;
            }
            else if (!req.FinishOnly && (state == State.Enter || state == State.Ranking))
            {
                var now = timeModule.ClockTime;
                // Compares calendar dates of ClockTime, so the daily popup shows once per day:
                // shown at 23:50, it shows again at 00:05.
                if (req.Manual || BasicStorage.LastButterflyCollectingEventDialogDisplayedTime.Date < now.Date)
                {
                    BasicStorage.LastButterflyCollectingEventDialogDisplayedTime = now;
                    StorageModule.Save<BasicStorage>();
                    var textKey = state == State.Enter ? "desc_butterflyCollectionEnter" : "desc_butterflyCollectionRanking";
                    yield return ShowDialog(I18N.GetText(textKey));
                    req.Success = true;
                }
            }

            // A reply is sent on every path; Success is set true only on the paths that showed a
            // dialog.
            req.Reply();
        }

        public bool IsEventActivated()
        {
            return EventInfo != null && StashStorage.GetString(ID_KEY) == EventInfo.Id;
        }

        public State GetEventState()
        {
            if (!IsEventActivated())
                return State.Closed;

            // Reaching GOAL_COUNT decides the phase. Before the end, 9 butterflies is Enter and 10
            // is Ranking. After the end, 10 or more without the rewarded flag is Reward, and
            // everything else is Ended, including a reached count that was already rewarded.
            var reached = GOAL_COUNT <= CollectedCount;
            if (timeModule.UniversalTime < EventEndDateUtc)
                return reached ? State.Ranking : State.Enter;

            return reached && StashStorage.GetInt(REWARDED_KEY, 0) == 0 ? State.Reward : State.Ended;
        }

        /// <summary>
        /// Forgets an ended event's progress, so the menu hides until the next event.
        /// </summary>
        public void TryClearEvent()
        {
            if (GetEventState() != State.Ended)
                return;

            // The ranking key is built from EventInfo, so it is removed before EventInfo is set to
            // null.
            StashStorage.RemoveString(RANKING_KEY + EventInfo.Id);
            StashStorage.RemoveString(ID_KEY);
            StashStorage.RemoveInt(COUNT_KEY);
            StashStorage.RemoveInt(REWARDED_KEY);
            StorageModule.Save<StashStorage>();
            EventInfo = null;
            EventId = null;
            stateChangedMsg.Dispatch();
        }

        /// <summary>
        /// The reward for a rank, or null when the event has none for it.
        /// </summary>
        public EventRewardDB.Item GetRewardData(int rank)
        {
            if (EventInfo == null)
                return null;

            var item = EventRewardDB.Get(EventInfo.Id, EventInfo.Type, rank);
            // An item with a null Id is treated as no reward for that rank.
            return item.Id == null ? null : item;
        }

        /// <summary>
        /// Takes the running event of the schedule, or keeps the stored one after it ended until
        /// it is cleared; a new event starts from zero.
        /// </summary>
        void UpdateEventInfo()
        {
            var storedId = StashStorage.GetString(ID_KEY);
            var active = eventScheduleModule.GetActiveEvent(EVENT_TYPE);
            if (active != null && active.Id != storedId)
            {
                // A new scheduled event does not replace a stored one whose reward is still
                // unclaimed; the old id is kept until the reward has been given.
                if (!storedId.IsNullOrEmpty() && EventInfo != null && EventInfo.Id == storedId && GetEventState() == State.Reward)
                    return;

                StashStorage.SetString(ID_KEY, active.Id);
                // Switching to a new id drops the old count and rewarded flag, so the new event
                // starts from zero; the old ranking string stays under its own id key.
                StashStorage.RemoveInt(COUNT_KEY);
                StashStorage.RemoveInt(REWARDED_KEY);
                StorageModule.Save<StashStorage>();
                storedId = active.Id;
            }

            // With nothing scheduled, the stored id is looked up among the synced events, so an
            // ended event can still be shown and rewarded; an unknown id leaves EventInfo null.
            EventInfo = active ?? SyncResources.Events.Find(info => info.Id == storedId);
            EventId = EventInfo == null ? null : EventInfo.Id;
            ranking.Clear();
            if (EventInfo != null)
                ranking.FromJson(StashStorage.GetString(RANKING_KEY + EventInfo.Id));
            stateChangedMsg.Dispatch();
        }

        string GiveReward()
        {
            RefreshRanking();
            var rank = ranking.Get(ButterflyCollectingEventRanking.PLAYER_ID).Rank;
            var reward = GetRewardData(rank);
            if (reward != null)
            {
                syncReportModule.GainEventReward(EventInfo.Id + "_" + rank, reward.ServerItems);
                foreach (var item in reward.CostumeItems)
                    CostumeStorage.CollectCostumes.Add(item);
                StorageModule.SaveNow<CostumeStorage>();
            }

            // The flag is set even when the rank has no reward, so the state moves to Ended and
            // the reward is never offered again.
            StashStorage.SetInt(REWARDED_KEY, 1);
            StorageModule.Save<StashStorage>();
            stateChangedMsg.Dispatch();
            return string.Format(I18N.GetText("desc_butterflyCollectionReward"), rank);
        }

        IEnumerator ShowDialog(string description)
        {
            RefreshRanking();
            var dialog = ButterflyCollectingEventRankingDialog.Show(ranking, description, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return dialog.WaitForClose();
        }

        void RefreshRanking()
        {
            var begin = EventInfo.UtcBegin;
            // This is the fraction of the event that has passed, clamped to 0..1. The divisor is
            // at least one second, so a zero-length event does not divide by zero. Example: begin
            // 10:00, end 12:00 and now 11:30 give 5400 / 7200 = 0.75.
            var elapsed01 = (timeModule.UniversalTime - begin).TotalSeconds / Math.Max(1.0, (EventEndDateUtc - begin).TotalSeconds);
            ranking.Refresh(EventInfo.Id, CollectedCount, (float)Math.Min(1.0, Math.Max(0.0, elapsed01)), friends);
            // The refreshed ranking is stored under the event id, so UpdateEventInfo can load it
            // again later.
            StashStorage.SetString(RANKING_KEY + EventInfo.Id, ranking.ToJson());
            StorageModule.Save<StashStorage>();
        }
    }
}
