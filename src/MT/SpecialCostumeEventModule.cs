namespace MT
{
    using Common;
    using Melvezo;
    using Model;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class SpecialCostumeEventModule : Module
    {
        [Injection]
        private EventScheduleModule eventScheduleModule;

        [Injection]
        private SyncReportModule syncReportModule;

        private static readonly int[] POPUP_PROGRESS = new int[6] { 0, 30, 50, 70, 90, 100 };
        public string EventId
        {
            get
            {
                return StashStorage.GetString("SPECIAL_COSTUME_EVENT_ID", string.Empty);
            }
            set
            {
                StashStorage.SetString("SPECIAL_COSTUME_EVENT_ID", value);
            }
        }
        public int Progress
        {
            get
            {
                return StashStorage.GetInt("SPECIAL_COSTUME_EVENT_PROGRESS", -1);
            }
            set
            {
                StashStorage.SetInt("SPECIAL_COSTUME_EVENT_PROGRESS", value);
            }
        }
        public bool IsRewarded
        {
            get
            {
                return StashStorage.GetInt("SPECIAL_COSTUME_EVENT_REWARDED", 0) == 1;
            }
            set
            {
                StashStorage.SetInt("SPECIAL_COSTUME_EVENT_REWARDED", (!value) ? 0 : 1);
            }
        }
        public string RewardId
        {
            get
            {
                return StashStorage.GetString("SPECIAL_COSTUME_EVENT_REWARD_ID", string.Empty);
            }
            set
            {
                StashStorage.SetString("SPECIAL_COSTUME_EVENT_REWARD_ID", value);
            }
        }
        public int StageClearCount
        {
            get
            {
                return StashStorage.GetInt("SPECIAL_COSTUME_EVENT_COUNT", 0);
            }
            set
            {
                StashStorage.SetInt("SPECIAL_COSTUME_EVENT_COUNT", value);
            }
        }
        public int LastStageClearCount
        {
            get
            {
                return StashStorage.GetInt("SPECIAL_COSTUME_EVENT_LAST_COUNT", 0);
            }
            set
            {
                StashStorage.SetInt("SPECIAL_COSTUME_EVENT_LAST_COUNT", value);
            }
        }
        public int StageClearMaxCount
        {
            get
            {
                return StashStorage.GetInt("SPECIAL_COSTUME_EVENT_MAX_COUNT", 0);
            }
            set
            {
                StashStorage.SetInt("SPECIAL_COSTUME_EVENT_MAX_COUNT", value);
            }
        }
        public System.DateTime EndDate
        {
            get
            {
                return StashStorage.GetDateTime("SPECIAL_COSTUME_EVENT_END_DATE", DateTime.Now.AddYears(-1));
            }
            set
            {
                StashStorage.SetDateTime("SPECIAL_COSTUME_EVENT_END_DATE", value);
            }
        }
        private string ReceivedEventIds
        {
            get
            {
                return StashStorage.GetString("SPECIAL_COSTUME_EVENT_RECEIVED_IDS", string.Empty);
            }
            set
            {
                StashStorage.SetString("SPECIAL_COSTUME_EVENT_RECEIVED_IDS", value);
            }
        }

        List<string> receivedEventIds = new List<string>();

        Dictionary<string, int> ownRewardEventIds = new Dictionary<string, int>();

        List<EventInfoRowV2> eventInfos;
        EventInfoRowV2 nextEventInfo;

        public const string EVENT_TYPE = "SpecialCostumeEvent";

        public override void OnRegistered()
        {
            UpdateReceivedEventIds();
            UpdateOwnRewardEvents();
        }
        public override void OnUnregistering()
        {
            receivedEventIds.Clear();
            if(eventInfos != null)
                eventInfos.Clear();
        }



        [Handler]
        void Hanler(EventScheduleModule.EventInfoUpdated msg)
        {
            ApplyEventInfo(eventScheduleModule.GetActiveEvents(EVENT_TYPE));
            UpdateReceivedEventIds();
            UpdateNextEventInfo();
        }

        [RequestHandler(ChoreScheme.Single)]
        IEnumerator Handler(OpenDialogReq req)
        {
            if (!req.FromMenu)
            {
                UpdateEvent(req.FinishOnly);
            }
            if (req.UpdateOnly)
            {
                req.Reply();
                yield break;
            }

            bool t = IsPopupAvailableProgress();
            if (req.FromMenu || (IsEventOn() && t))
            {
                yield return NoticePopup();
                req.Success = true;
            }
            req.Reply();
        }

        [Handler]
        void Handler(Expired msg)
        {
            UpdateEvent(false);
        }

        [Handler]
        void Handler(StageFinishDirect.StageTotallyFinished msg)
        {
            if (!IsEventOn() || IsEventCleared())
            {
                return;
            }
            if (msg.FinishType == FinishType.Success)
            {
                if (msg.StageGroup == "Main" || msg.StageGroup.Contains("Repeat"))
                {
                    StageClearCount = Mathf.Min(StageClearCount + 1, StageClearMaxCount);
                }
            }
        }

        [Handler]
        void Handler(ServerModule.Opened msg)
        {
            UpdateReceivedEventIds();
            UpdateOwnRewardEvents();
            UpdateNextEventInfo();
        }

        [Handler]
        void Handler(WardrobeModule.Collected msg)
        {
            UpdateOwnRewardEvents();
            UpdateNextEventInfo();
        }
        public bool IsEventOn()
        {
            if(SyncResources.StageNumber < 11)
            {
                return false;
            }

            if (IsRewarded)
            {
                return false;
            }
            if (!EventId.IsNullOrEmpty())
            {
                if (Now() <= EndDate)
                {
                    return true;
                }
                Reset();
            }
            return false;
        }

        public IEnumerator NoticePopup()
        {
            if (!IsEventOn())
            {
                yield break;
            }
            yield return NoticePopupChore(DialogOptions.AutoCloseChildDialog);
        }

        public string GetCurrentEventRemainTime()
        {
            if (EventId.IsNullOrEmpty())
            {
                return string.Empty;
            }
            if (EndDate < Now())
            {
                Reset();
                return string.Empty;
            }
            TimeSpan remain = GetRemainTime();
            if (remain.Ticks < 0 || 30d < remain.TotalDays)
            {
                remain = TimeSpan.Zero;
            }
            return I18N.GetLocalizedTimeSpan(remain);
        }

        public TimeSpan GetRemainTime()
        {
            DateTime now = Now();
            return (now < EndDate) ? (EndDate - now) : TimeSpan.Zero;
        }

        void UpdateEvent(bool finishOnly = false)
        {
            if(SyncResources.StageNumber < 11)
            {
                return;
            }

            if (GetRemainTime() == TimeSpan.Zero)
            {
                if (!EventId.IsNullOrEmpty())
                {
                    Reset();
                }
                if (finishOnly)
                {
                    return;
                }
                if (nextEventInfo != null)
                {
                    BeginEvent();
                }
            }
            else if(IsRewarded && nextEventInfo != null && EventId != nextEventInfo.Id)
            {
                Reset();
                BeginEvent();
            }
        }

        void BeginEvent()
        {
            EventId = nextEventInfo.Id;
            Progress = -1;
            IsRewarded = false;
            StageClearCount = 0;
            LastStageClearCount = 0;
            Debug.LogFormat("BeginEvent {0}", EventId);
            KeyValueLine dict = new KeyValueLine(nextEventInfo.ArgsForClient);
            EndDate = Now().AddDays(dict.GetInt("period", 10));
            StageClearMaxCount = dict.GetInt("stageClear", 30);
            RewardId = dict.GetString("rewardId", EventId);
            AddReceivedEventId(EventId);
            StorageModule.SaveNow<StashStorage>();
            UpdateNextEventInfo();
            new Begin().Dispatch();
        }

        void ApplyEventInfo(List<EventInfoRowV2> list)
        {
            this.eventInfos = list;
        }

        void UpdateNextEventInfo()
        {
            if(eventInfos == null || eventInfos.Count == 0)
            {
                nextEventInfo = null;
                return;
            }

            // 1. 받은적이 한번도 없고
            foreach (var item in eventInfos)
            {
                if (!IsReceivedEventId(item.Id) && GetOwnRewardCount(item.Id) == 0 && EventId != item.Id)
                {
                    nextEventInfo = item;
                    return;
                }
            }
            // 2. 보상을 맞추기 위해 다시 받아야 하면서 현재 시작하지 않은 이벤트
            foreach (var item in eventInfos)
            {
                if (!IsReceivedEventId(item.Id) && GetOwnRewardCount(item.Id) != 3 && EventId != item.Id)
                {
                    nextEventInfo = item;
                    return;
                }
            }
            nextEventInfo = null;
        }

        void Reset()
        {
            EventId = string.Empty;
            Progress = -1;
            RewardId = string.Empty;
            IsRewarded = false;
            StageClearCount = 0;
            LastStageClearCount = 0;
            EndDate = Now().AddYears(-1);
            StorageModule.SaveNow<StashStorage>();
            new End().Dispatch();
        }

#if DEVELOPMENT_BUILD || UNITY_EDITOR
        [DevCommand("MT", "특별의상이벤트 리셋")]
        void DevReset()
        {
            ClearReceivedEventIds();
            Reset();
            UpdateNextEventInfo();
        }

        [DevCommand("MT", "특별의상이벤트 받기 시도")]
        IEnumerator DevTryEventStart()
        {
            UpdateEvent(false);
            yield return NoticePopup();
        }

        [DevCommand("MT", "특별의상이벤트 횟수 변경")]
        IEnumerator SetClearCount()
        {
            var dialog = InputDialog.Show("특별의상이벤트 횟수", "변경 카운트", "확인", "취소", DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
                yield break;
            StageClearCount = Mathf.Clamp(dialog.Input.ToInt(0), 0, StageClearMaxCount);
        }
#endif

        float EventProgress()
        {
            if (EventId.IsNullOrEmpty())
            {
                return 0;
            }
            if (IsEventCleared())
            {
                return 100;
            }
            return StageClearCount * 100f / StageClearMaxCount;
        }

        bool IsEventCleared()
        {
            if (EventId.IsNullOrEmpty())
            {
                return false;
            }
            if (StageClearCount == StageClearMaxCount)
            {
                return true;
            }
            return false;
        }

        bool IsPopupAvailableProgress()
        {
            for (int i = 0; i < POPUP_PROGRESS.Length; i++)
            {
                int progress = POPUP_PROGRESS[i];
                if (Progress < progress && progress <= EventProgress())
                {
                    Progress = progress;
                    return true;
                }
            }
            return false;
        }

        void Reward()
        {
            if (IsRewarded)
            {
                return;
            }

            EventRewardDB.Item reward = GetEventReward();
            syncReportModule.GainEventReward(EventId, reward);

            if (reward.CostumeItems != null && 0 < reward.CostumeItems.Count)
            {
                var wardrobeModule = Melvezo.GameSystem.FindModule<WardrobeModule>();
                var charViewModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();
                foreach (var item in reward.CostumeItems)
                {
                    wardrobeModule.Collect(item);
                    var character = charViewModule.FindCharacter(item.CharacterId);
                    if (character != null)
                    {
                        character.SetCostume(item);
                        wardrobeModule.Set(item.ItemType, item.CharacterId, item);
                    }
                }
            }
            IsRewarded = true;
            new End().Dispatch();
        }

        EventRewardDB.Item GetEventReward()
        {
            return FindEventReward(RewardId);
        }

        EventRewardDB.Item FindEventReward(string id)
        {
            return EventRewardDB.Get(id, EVENT_TYPE, 1);
        }

        DateTime Now()
        {
            return TimeModule.Now() + BasicStorage.TimeAdjustForDev;
        }

        void UpdateReceivedEventIds()
        {
            receivedEventIds.Clear();
            UnityEngine.Debug.Log("UpdateReceivedEventIds");
            var ids = ReceivedEventIds.Split('|');
            foreach (var id in ids)
            {
                if (!id.IsNullOrEmpty())
                {
                    UnityEngine.Debug.LogFormat("Received Id {0}", id);
                    receivedEventIds.Add(id);
                }
            }
        }

        void UpdateOwnRewardEvents()
        {
            ownRewardEventIds.Clear();
            UnityEngine.Debug.Log("UpdateOwnRewardEvents");

            List<EventInfoRowV2> eventInfor = eventScheduleModule.GetActiveEvents(EVENT_TYPE);
            foreach (var item in eventInfor)
            {
                KeyValueLine dict = new KeyValueLine(item.ArgsForClient);
                string rewardId = dict.GetString("rewardId", item.Id);
                var reward = FindEventReward(rewardId);
                foreach (var costume in reward.CostumeItems)
                {
                    if (CostumeStorage.CollectCostumes.Contains(costume))
                    {
                        if (ownRewardEventIds.ContainsKey(item.Id))
                        {
                            ownRewardEventIds[item.Id]++;
                        }
                        else
                        {
                            ownRewardEventIds.Add(item.Id, 1);
                        }
                    }
                }
                if (ownRewardEventIds.ContainsKey(item.Id))
                {
                    UnityEngine.Debug.LogFormat("OWN REWARD EVENT {0} = {1}", item.Id, ownRewardEventIds[item.Id]);
                }
            }
        }

        int GetOwnRewardCount(string eventId)
        {
            return ownRewardEventIds.ContainsKey(eventId) ? ownRewardEventIds[eventId] : 0;
        }

        bool IsReceivedEventId(string eventId)
        {
            return receivedEventIds.Contains(eventId);
        }

        void AddReceivedEventId(string eventId)
        {
            if (eventId.IsNullOrEmpty())
            {
                return;
            }
            if (!receivedEventIds.Contains(eventId))
            {
                receivedEventIds.Add(eventId);
                ReceivedEventIds = string.Join("|", receivedEventIds.ToArray());
            }
        }

        void ClearReceivedEventIds()
        {
            ReceivedEventIds = string.Empty;
            receivedEventIds.Clear();
        }

        IEnumerator NoticePopupChore(DialogOptions options = DialogOptions.AutoClose)
        {
            var charInfo = GetEventRewardCharacterInfo();
            var dialog = SpecialCostumeEventDialog.Show(LastStageClearCount, StageClearCount, StageClearMaxCount, charInfo, options | DialogOptions.CancelWhenTouchOutside);
            LastStageClearCount = StageClearCount;
            yield return DialogEx.WaitForClose(dialog);
            if (IsEventCleared() && !IsRewarded)
            {
                Reward();
                yield return TownUtility.CostumeRewardDialogChore(charInfo.Costumes, null, null, DialogOptions.AutoClose);
            }
        }

        public class OpenDialogReq: SuccessRequestBase
        {
            public bool FinishOnly;
            public bool UpdateOnly;
            public bool FromMenu;
        }

        public class Begin : MessageBase { }

        public class End : MessageBase { }

        public class Expired : MessageBase { }

        public UICharacterInfo GetEventRewardCharacterInfo()
        {
            var reward = GetEventReward();
            if (reward.CostumeItems.Count == 0)
            {
                return null;
            }
            return new UICharacterInfo
            {
                CharacterId = reward.CostumeItems[0].CharacterId,
                Costumes = reward.CostumeItems,
                Direction = UICharacterDirection.Left,
            };
        }
    }
}
