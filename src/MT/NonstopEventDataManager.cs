/*
 * Tracks a player's progress through a timed event made of phases and levels, and stores that
 * progress per season in BasicStorage. The active event info comes from the schedule module
 * through the EventInfoUpdated handler or the dev commands, and each change is broadcast as an
 * EventDataUpdated message. A stage start marks the stage as failed before the finish message
 * records the real result, so a stage that never finishes counts as failed. Callers then call
 * SetNextLevel or ResetLevel, and each of these consumes the cleared or failed flag. A phase
 * reward can be claimed while the event is active and the last level of the current phase is
 * flagged cleared, so GainEventReward has to run before SetNextLevel clears that flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MT.Common;
using MT.Model;
using Melvezo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class NonstopEventDataManager : Module
	{
		public const string EVENT_TYPE = "NonstopEvent";
		public const int EVENT_PHASE_COUNT = 3;
		public const int EVENT_GROUP_COUNT = 6;
		[Melvezo.Injection] private TimeModule timeModule;
		[Melvezo.Injection] private EventScheduleModule eventScheduleModule;
		[Melvezo.Injection] private SyncReportModule syncModule;
		private const string EVENT_REWARD_PREFIX = "NonstopEvent";
		private const string EVENT_LEVEL_FORMAT = "{0}-{1}";
		/// <summary>
		/// Levels per phase, indexed by Phase: phase 0 has 3 levels and phases 1 and 2 have 5, so
		/// the last level index of phase 1 is 4.
		/// </summary>
		public static readonly int[] EVENT_PHASE_LEVEL_COUNT = new int[3] { 3, 5, 5 };
		public class EventProgressData
		{
			public int Phase;
			public int Level;
			public int Group;
			public bool IsStageCleared;
			public bool IsStageFailed;
			public bool IsAllCompleted;
			public bool IsEndNoticeShown;
			/// <summary>
			/// Resets the level and every flag for the given phase. With keepGroup the current
			/// Group is kept; otherwise a new group is chosen and saved.
			/// </summary>
			public void InitializePhase(int phase, bool keepGroup = false)
			{
				Phase = phase;
				this.Level = 0;
				IsStageCleared = false;
				IsStageFailed = false;
				IsAllCompleted = false;
				IsEndNoticeShown = false;
				if (!keepGroup)
					DecideGroup();
			}
			/// <summary>
			/// The first pick is random in 0..5. After that the groups rotate, so a last group of 5
			/// gives (5+1)%6 = 0. The choice is saved right away so the next season continues the
			/// rotation.
			/// </summary>
			private void DecideGroup()
			{
				if (BasicStorage.LastPlayedNonstopEventGroup == -1)
					this.Group = UnityEngine.Random.Range(0, EVENT_GROUP_COUNT);
				else
					this.Group = (BasicStorage.LastPlayedNonstopEventGroup + 1) % EVENT_GROUP_COUNT;

				BasicStorage.LastPlayedNonstopEventGroup = Group;
				StorageModule.SaveNow<BasicStorage>();
			}
		}
		public MT.Common.EventInfoRowV2 EventInfo { get; private set; }
		public string CurrentSeason
		{
			get
			{
				return this.EventInfo != null ? this.EventInfo.Id : string.Empty;
			}
		}
		public bool EventStatus
		{
			get
			{
				return this.EventInfo != null && this.eventScheduleModule.IsActiveEvent(this.EventInfo);
			}
		}
		/// <summary>
		/// Outside an active event this returns a throwaway object, and changes to it are not
		/// stored. Otherwise it creates phase-0 progress for the season the first time it is read,
		/// then returns the stored instance, so callers change saved state directly.
		/// </summary>
		public EventProgressData CurrentProgress
		{
			get
			{
				if (!this.EventStatus)
				{
					UnityEngine.Debug.LogWarning("NonstopEventDataManager.CurrentProgress, 이벤트 중이 아닌데 이벤트 프로그레스에 접근했습니다.");
					return new EventProgressData();
				}

				if (!BasicStorage.NonstopEventProgress.ContainsKey(this.CurrentSeason))
				{
					var initData = new EventProgressData();
					initData.InitializePhase(0);
					BasicStorage.NonstopEventProgress.Add(this.CurrentSeason, initData);
					StorageModule.Save<BasicStorage>();
				}

				return BasicStorage.NonstopEventProgress[this.CurrentSeason];
			}
		}
		public class StageStarted : MessageBase
		{
		}
		public class StageFinished : MessageBase
		{
			public bool Success;
		}
		public class EventDataUpdated : MessageBase
		{
		}

		[DevCommand("MT", "스튜디오 이벤트 오픈")]
		private void Dev_StartNonstopEvent()
		{
			var data = new MT.Common.EventInfoRowV2();
			data.Active = true;
			data.Id = "NonstopEvent";
			data.Type = "NonstopEvent";
			data.Begin = this.timeModule.ClockTime;
			data.End = this.timeModule.ClockTime + System.TimeSpan.FromDays(7);
			data.IsClockTime = true;
			this.SetEventInfo(data);
			BasicStorage.IsNonstopEventBegin = true;
		}
		[DevCommand("MT", "스튜디오 이벤트 종료")]
		private void Dev_EndNonstopEvent()
		{
			this.SetEventInfo(null);
			BasicStorage.IsNonstopEventBegin = false;
		}
		[DevCommand("MT Progress", "스튜디오 이벤트 진척도 초기화")]
		private void Dev_InitializeNonstopEventProgress()
		{
			this.CurrentProgress.InitializePhase(0);
			var msg = new NonstopEventInfoMenu.SetEventProgressCall();
			msg.Dispatch();
		}
		[Melvezo.Handler]
		private void Hanler(EventScheduleModule.EventInfoUpdated msg)
		{
			this.SetEventInfo(this.eventScheduleModule.GetActiveEvent(EVENT_TYPE));
		}
		[Melvezo.Handler]
		private void Handler(NonstopEventDataManager.StageStarted msg)
		{
			// The stage is marked failed up front, so a stage that never sends StageFinished is
			// handled as a failure by ResetLevel.
			this.CurrentProgress.IsStageFailed = true;
		}
		[Melvezo.Handler]
		private void Handler(NonstopEventDataManager.StageFinished msg)
		{
			// Once everything is completed, results are ignored so the flags stay clear.
			if (this.CurrentProgress.IsAllCompleted)
				return;

			this.CurrentProgress.IsStageCleared = msg.Success;
			this.CurrentProgress.IsStageFailed = !msg.Success;
		}
		[Melvezo.Handler(ChoreScheme.Single)]
		private IEnumerator Handler(EventScheduleModule.EventStarted msg)
		{
			// Reacts only when the started event is in the synced list and has this manager's
			// type.
			var data = SyncResources.Events.Find(x => x.Id == msg.EventId);
			if (data == null)
				yield break;

			if (data.Type != EVENT_TYPE)
				yield break;

			ConnectionModule.WaitForLoginReturn(false);
		}
		/// <summary>
		/// The reward id joins the type, season and phase, and the reward table is read with the
		/// one-based phase. Returns false when the player is not eligible or the reward was already
		/// received.
		/// </summary>
		public bool GainEventReward(int phase)
		{
			var rewardId = $"{EVENT_TYPE}_{this.CurrentSeason}_{phase}";
			if (!this.CanReceiveReward(rewardId))
				return false;

			var eventReward = Model.EventRewardDB.Get(this.EventInfo.Id, this.EventInfo.Type, phase+1);
			this.syncModule.GainEventReward(rewardId, eventReward);

			foreach (var item in eventReward.CostumeItems)
			{
				CostumeStorage.CollectCostumes.Add(item);
			}

			BasicStorage.ReceivedNonstopEventRewards.Add(rewardId);

			StorageModule.SaveNow<BasicStorage>();
			StorageModule.SaveNow<CostumeStorage>();
			return true;
		}


		public bool IsLastLevel()
		{
			// For example, in phase 1, which has 5 levels, this is true when Level == 4.
			return CurrentProgress.Level == EVENT_PHASE_LEVEL_COUNT[CurrentProgress.Phase] - 1;
		}

		public bool IsLastPhase()
		{
			return CurrentProgress.Phase == EVENT_PHASE_COUNT-1;
		}

		/// <summary>
		/// Acts only on a cleared stage. It moves to the next level, or from the last level to the
		/// next phase, then clears the flag and saves.
		/// </summary>
		public void SetNextLevel()
		{
			if (!CurrentProgress.IsStageCleared)
				return;

			if (CurrentProgress.IsAllCompleted)
				return;

			if (IsLastLevel())
				SetNextPhase();
			else
				CurrentProgress.Level++;

			CurrentProgress.IsStageCleared = false;
			StorageModule.SaveNow<BasicStorage>();
		}
		/// <summary>
		/// After a failure the current phase restarts from level 0 and keeps its group.
		/// </summary>
		public void ResetLevel()
		{
			if (!CurrentProgress.IsStageFailed)
				return;

			if (CurrentProgress.IsAllCompleted)
				return;

			CurrentProgress.InitializePhase(CurrentProgress.Phase, true);

			CurrentProgress.IsStageFailed= false;
			StorageModule.SaveNow<BasicStorage>();
		}
		public void SetNextPhase()
		{
			if (CurrentProgress.IsAllCompleted)
				return;

			// On the last phase only the completion flag is set. When called from SetNextLevel,
			// the save that follows there stores it.
			if (IsLastPhase())
			{
				CurrentProgress.IsAllCompleted = true;
				return;
			}

			CurrentProgress.InitializePhase(CurrentProgress.Phase + 1, true);
			StorageModule.SaveNow<BasicStorage>();
		}

		public TimeSpan GetRemainTime()
		{
			if (!this.EventStatus)
				return System.TimeSpan.Zero;

			return this.EventInfo.GetRemainTimeFromClock(this.timeModule.ClockTime);
		}
		public bool CheckCurrentEventId(string id)
		{
			return this.EventInfo != null && this.EventInfo.Id == id;
		}

		/// <summary>
		/// Ids with no recorded progress count as shown, so no end notice is raised for them.
		/// </summary>
		public bool IsEndNoticeShown(string id)
		{
			if (!BasicStorage.NonstopEventProgress.ContainsKey(id))
			{
				UnityEngine.Debug.Log("NonstopEventDataManager.IsEndNoticeShown, 기록되지 않은 이벤트에 접근, id=" + id);
				return true;
			}

			return BasicStorage.NonstopEventProgress[id].IsEndNoticeShown;
		}
		public void SetEndNoticeShown(string id)
		{
			if (!BasicStorage.NonstopEventProgress.ContainsKey(id))
			{
				UnityEngine.Debug.Log("NonstopEventDataManager.SetEndNoticeShown, 기록되지 않은 이벤트에 접근, id=" + id);
				return;
			}

			BasicStorage.NonstopEventProgress[id].IsEndNoticeShown = true;
			// Marking the notice as shown also clears the event-begin flag in the same save.
			BasicStorage.IsNonstopEventBegin = false;
			StorageModule.SaveNow<BasicStorage>();
		}

		public string GetCurrentLevelText()
		{
			if (!this.EventStatus)
				return "-";

			// Shown one-based, so Phase 1 and Level 2 give "2-3".
			return string.Format(EVENT_LEVEL_FORMAT, CurrentProgress.Phase + 1, CurrentProgress.Level + 1);
		}

		private bool CanReceiveReward(string rewardId)
		{
			if (!this.EventStatus)
				return false;

			if (!IsPhaseCleared())
				return false;

			if (BasicStorage.ReceivedNonstopEventRewards.Contains(rewardId))
				return false;

			return true;
		}
		private bool IsPhaseCleared()
		{
			// True only on the final level of the current phase with that stage cleared, for
			// example phase 0 at Level 2.
			return EVENT_PHASE_LEVEL_COUNT[CurrentProgress.Phase] == CurrentProgress.Level + 1 && CurrentProgress.IsStageCleared;
		}
		private void SetEventInfo(MT.Common.EventInfoRowV2 rawData)
		{
			// Every change, including null when the event ends, is announced as EventDataUpdated.
			this.EventInfo = rawData;

			var msg = new EventDataUpdated();
			msg.Dispatch();
		}
	}
}
