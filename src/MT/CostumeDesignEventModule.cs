/*
 * Runs a costume design event that banks the bombs the player uses on main stages and lets each 15
 * of them advance one of three reward slots by a step. A slot at step 3 pays out its reward and
 * then rolls a new one. Message handlers start, finish and restore the event and bracket each
 * stage's bomb count. BackupEvent mirrors every change to storage, and RestoreEvent reloads it on
 * registration.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class CostumeDesignEventModule : EventModule
    {
        public const string EVENT_TYPE = "CostumeDesignEvent";
        /// <summary>
        /// Bombs spent per exchange; below this amount, automatic dialog display is limited.
        /// </summary>
        public const int COSTUME_DESIGN_COST = 15;

        [Injection] private EventManagerModule eventManager;
        [Injection] private TimeModule timeModule;
        [Injection] private StagePlayStateModule playStateModule;
        [Injection] private SyncReportModule syncReportModule;

        /// <summary>
        /// Persists event progress across sessions; BackupEvent writes it and RestoreEvent reads it
        /// under the same fixed keys.
        /// </summary>
        private StashStorageSet storageSet = new StashStorageSet();
        private List<int> pickTable = new List<int>();

        /// <summary>
        /// Reward kinds that select EventRewardDB rows: slot 1 holds 1 to 4, slot 2 holds 5 to 8
        /// and slot 3 holds 9, as rolled by SetRandomReward.
        /// </summary>
        private int slot1RewardKind;
        private int slot2RewardKind;
        private int slot3RewardKind;
        /// <summary>
        /// Time of the last automatic dialog display; its date is compared with the latest main
        /// clear date.
        /// </summary>
        private DateTime dialogAutoDisplayTime;
        /// <summary>
        /// UseBomb record captured at stage start; null when no stage is being tracked.
        /// </summary>
        private int? useBombRecordAtStart;

        public int RemainUsedBombCount { get; private set; }
        public int GainRewardCount { get; private set; }
        /// <summary>
        /// Slot progress runs from 0 to 3; any slot at step 3 blocks further exchanges until its
        /// reward is claimed.
        /// </summary>
        public int Slot1Step { get; private set; }
        public int Slot2Step { get; private set; }
        public int Slot3Step { get; private set; }
        public ServerItem Slot1Reward { get { return GetSlotRewardItem(1).ServerItems[0]; } }
        public ServerItem Slot2Reward { get { return GetSlotRewardItem(2).ServerItems[0]; } }
        public ServerItem Slot3Reward { get { return GetSlotRewardItem(3).ServerItems[0]; } }

        public int UsedBombCountOnStage
        {
            get
            {
                // Current cumulative record minus the snapshot; for example, 47 now and 40 at
                // stage start give 7. Without a snapshot the result is 0.
                return useBombRecordAtStart.HasValue ? UserRecord.Get(UserRecordType.UseBomb).IntArg - useBombRecordAtStart.Value : 0;
            }
        }

        public override void OnRegistered()
        {
            // An empty stored EventId means no event was running, so no restore is announced.
            RestoreEvent();

            if (!string.IsNullOrEmpty(EventId))
            {
                new EventRestored { Event = this }.Dispatch();
            }
        }

        [Handler]
        bool Handler(EventStartQuery qry)
        {
            if (!string.IsNullOrEmpty(EventId))
            {
                return false;
            }

            if (qry.EventInfo.Type != EVENT_TYPE)
            {
                return false;
            }

            // The event needs level 25 cleared and no active butterfly collecting event; if either
            // check fails, the query is declined.
            if (Level.IsCleared(25) == false)
            {
                return false;
            }

            var butterflyEvent = eventManager.GetActiveEvent<ButterflyCollectingEventModule>();
            if (butterflyEvent != null)
            {
                return false;
            }

            EventId = qry.EventInfo.Id;
            EventInfo = qry.EventInfo;
            SetRandomReward(1);
            SetRandomReward(2);
            SetRandomReward(3);
            BackupEvent();
            new EventStarted { Event = this }.Dispatch();
            qry.Event = this;

            return true;
        }

        [RequestHandler(Melvezo.Filter.This)]
        IEnumerator Handler(EventFinishRequest req)
        {
            // Empties storage and then reloads from it, so the fields take whatever the getters
            // return for missing keys.
            storageSet.RemoveAll();
            RestoreEvent();

            new EventFinished { Event = this }.Dispatch();

            yield return Exit.ReplyResult(req, true);
        }

        [RequestHandler(Melvezo.Filter.This)]
        IEnumerator Handler(DisplayDialogRequest req)
        {
            // A manual request always shows the dialog, and so does an automatic one with at least
            // 15 banked bombs.
            if (!req.Manual && RemainUsedBombCount < COSTUME_DESIGN_COST)
            {
                var recentClearDate = playStateModule.GetLastClearTime("Main").Date;
                // With fewer than 15 bombs, automatic display is skipped if the last main clear
                // was before today, if the dialog already auto-showed on that clear date, or if no
                // bombs are banked. For example, 10 bombs with a main clear today and the last
                // display yesterday shows the dialog and stamps today.
                if (recentClearDate < timeModule.ClockTime.Date || dialogAutoDisplayTime.Date == recentClearDate || RemainUsedBombCount == 0)
                {
                    yield return Exit.Reply(req);
                }
                
                dialogAutoDisplayTime = timeModule.ClockTime;
                BackupEvent();
            }

            yield return EventProcessChore();
            yield return Exit.Reply(req);
        }

        [Handler]
        void Handler(EventManagerModule.EventInfoUpdated msg)
        {
            if (!string.IsNullOrEmpty(EventId))
            {
                EventInfo = eventManager.GetEventInfo(EventId);
            }
        }

        [Handler]
        void Handler(StageDomain.Initialized msg)
        {
            if (!string.IsNullOrEmpty(EventId))
            {
                // Snapshots the cumulative bomb record so that UsedBombCountOnStage can measure
                // this stage alone.
                useBombRecordAtStart = UserRecord.Get(UserRecordType.UseBomb).IntArg;
            }
        }

        [Handler]
        void Handler(StageResultCanvas.ResultSummaryHiding msg)
        {
            if (!useBombRecordAtStart.HasValue)
            {
                return;
            }

            var stageData = EntitySystem.Get<StageData>();
            if (stageData != null && stageData.PlayInfo.Kind == MT.Protocol.StageKind.Main)
            {
                RemainUsedBombCount += UsedBombCountOnStage;
            }

            // The snapshot is cleared even for other stage kinds, so a later result cannot count
            // the same bombs again.
            useBombRecordAtStart = null;
        }

        [DevCommand("Event", "의상 도안 이벤트 폭탄 사용 수 설정")]
        IEnumerator DevCommand_SetRemainUsedBombCount()
        {
            if (string.IsNullOrEmpty(EventId))
            {
                NotificationModule.ShowMessage("의상 도안 이벤트가 진행중이 아닙니다.");
                yield break;
            }

            var input = InputDialog.Show("변경할 폭탄 사용 수 입력 (현재 값 = " + RemainUsedBombCount + ")", string.Empty, "확인", DialogOptions.AutoClose);
            input.Input = RemainUsedBombCount.ToString();
            yield return input.WaitForClose();

            if (!input.IsConfirmed || string.IsNullOrEmpty(input.Input))
            {
                yield break;
            }

            // Convert.ToInt32 throws on non-numeric text; a cancel or an empty entry returns
            // earlier and changes nothing.
            RemainUsedBombCount = Convert.ToInt32(input.Input);
            BackupEvent();
            NotificationModule.ShowMessage("남은 폭탄 사용 수를 " + RemainUsedBombCount + "로 변경했습니다.");
        }

        IEnumerator EventProcessChore()
        {
            var dialog = CostumeDesignEventDialog.Show(DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return dialog.WaitForClose();
        }

        public int ExchangeDesign()
        {
            // Returns -1 when fewer than 15 bombs are banked or a slot waits at step 3; otherwise
            // it returns the advanced slot, 1 to 3. For example, 32 bombs drop to 17.
            if (RemainUsedBombCount < COSTUME_DESIGN_COST)
            {
                return -1;
            }

            if (Slot1Step >= 3 || Slot2Step >= 3 || Slot3Step >= 3)
            {
                return -1;
            }

            int exchangedSlot = PickExchangeSlot();
            RemainUsedBombCount -= COSTUME_DESIGN_COST;
            SetSlotStep(exchangedSlot, GetSlotStep(exchangedSlot) + 1);
            BackupEvent();

            return exchangedSlot;
        }

        public bool GainReward(int slot)
        {
            // Only a slot at step 3 pays out; a slot number outside 1 to 3 reads as step 0 and
            // returns false.
            int currentStep = GetSlotStep(slot);
            if (currentStep < 3)
            {
                return false;
            }

            SetSlotStep(slot, 0);
            // The new count makes each report key unique; the third claim is reported as EventId
            // followed by "_3".
            ++GainRewardCount;
            
            // The reward is read before SetRandomReward rerolls the slot, so the report carries
            // the earned reward, not the next one.
            var slotReward = GetSlotRewardItem(slot);
            syncReportModule.GainEventReward(EventId + "_" + GainRewardCount, slotReward);

            SetRandomReward(slot);

            BackupEvent();

            return true;
        }

        private void BackupEvent()
        {
            // RestoreEvent must read these same keys; SaveNow writes them out right away.
            storageSet.SetString("CostumeDesignEventId", EventId);
            storageSet.SetInt("CostumeDesignEventRemainUsedBombCount", RemainUsedBombCount);
            storageSet.SetInt("CostumeDesignEventGainRewardCount", GainRewardCount);
            storageSet.SetInt("CostumeDesignEventSlot1Step", Slot1Step);
            storageSet.SetInt("CostumeDesignEventSlot2Step", Slot2Step);
            storageSet.SetInt("CostumeDesignEventSlot3Step", Slot3Step);
            storageSet.SetInt("CostumeDesignEventSlot1Reward", slot1RewardKind);
            storageSet.SetInt("CostumeDesignEventSlot2Reward", slot2RewardKind);
            storageSet.SetInt("CostumeDesignEventSlot3Reward", slot3RewardKind);
            storageSet.SetDateTime("CostumeDesignEventDialogAutoDisplayTime", dialogAutoDisplayTime);
            storageSet.SaveNow();
        }

        private void RestoreEvent()
        {
            EventId = storageSet.GetString("CostumeDesignEventId");
            RemainUsedBombCount = storageSet.GetInt("CostumeDesignEventRemainUsedBombCount");
            GainRewardCount = storageSet.GetInt("CostumeDesignEventGainRewardCount");
            Slot1Step = storageSet.GetInt("CostumeDesignEventSlot1Step");
            Slot2Step = storageSet.GetInt("CostumeDesignEventSlot2Step");
            Slot3Step = storageSet.GetInt("CostumeDesignEventSlot3Step");
            slot1RewardKind = storageSet.GetInt("CostumeDesignEventSlot1Reward");
            slot2RewardKind = storageSet.GetInt("CostumeDesignEventSlot2Reward");
            slot3RewardKind = storageSet.GetInt("CostumeDesignEventSlot3Reward");
            // With nothing stored, the display time falls back to DateTime.MinValue.
            dialogAutoDisplayTime = storageSet.GetDateTime("CostumeDesignEventDialogAutoDisplayTime", DateTime.MinValue);
            EventInfo = eventManager.GetEventInfo(EventId);
        }

        public int GetSlotStep(int slot)
        {
            if (slot == 1) return Slot1Step;
            if (slot == 2) return Slot2Step;
            if (slot == 3) return Slot3Step;
            return 0;
        }

        public ServerItem GetSlotReward(int slot)
        {
            if (slot == 1) return Slot1Reward;
            if (slot == 2) return Slot2Reward;
            if (slot == 3) return Slot3Reward;
            return null;
        }

        private void SetSlotStep(int slot, int value)
        {
            if (slot == 1) Slot1Step = value;
            if (slot == 2) Slot2Step = value;
            if (slot == 3) Slot3Step = value;
        }

        private void SetRandomReward(int slot)
        {
            if (slot == 1)
            {
                // Unity's integer Random.Range excludes its upper bound, so slot 1 rolls 1 to 4
                // and slot 2 rolls 5 to 8.
                slot1RewardKind = UnityEngine.Random.Range(1, 5);
            }
            if (slot == 2)
            {
                slot2RewardKind = UnityEngine.Random.Range(5, 9);
            }
            if (slot == 3)
            {
                slot3RewardKind = 9;
            }
        }

        private MT.Model.EventRewardDB.Item GetSlotRewardItem(int slot)
        {
            if (slot == 1) return MT.Model.EventRewardDB.Get(EventId, EVENT_TYPE, slot1RewardKind);
            if (slot == 2) return MT.Model.EventRewardDB.Get(EventId, EVENT_TYPE, slot2RewardKind);
            if (slot == 3) return MT.Model.EventRewardDB.Get(EventId, EVENT_TYPE, slot3RewardKind);
            return null;
        }

        private int PickExchangeSlot()
        {
            pickTable.Clear();

            // Until more than 2 steps have been exchanged in total, a slot already at step 2 is
            // left out, so no slot can reach step 3 before the fourth exchange. For example, steps
            // 2,0,0 leave slots 2 and 3 eligible, while steps 2,1,0 total 3 and make every slot
            // eligible.
            int totalExchangedStep = Slot1Step + Slot2Step + Slot3Step;
            for (int i = 1; i < 4; ++i)
            {
                if (totalExchangedStep > 2 || GetSlotStep(i) < 2)
                {
                    pickTable.Add(i);
                }
            }

            // With non-negative steps, the table is never empty: a total of 2 or less allows at
            // most one slot at step 2.
            Dest.Math.Util.Shuffle(pickTable);
            return pickTable[0];
        }
    }
}
