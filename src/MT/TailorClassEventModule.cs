/*
 * Runs a repeating win-count event: the active event record comes from EventScheduleModule, while
 * the joined event id, cycle sequence and win count are kept in StashStorage. Callers add wins
 * through AddWinCount, and reaching 2, 6 or 12 wins grants reward index 1, 2 or 3. UpdateEvent and
 * Reset keep the stored id in step with the scheduled event, dispatching Begin or End as it
 * changes, and start a new cycle once 12 wins are reached. Per-stage flags are cleared on
 * StageEntered, and the info dialog shows either reward boxes or a ticking timer that dispatches
 * Expired when the time runs out.
 */
using System;
using System.Text;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	/// <summary>
	/// 옷감짜기대회 이벤트 모듈.
	/// </summary>
	public class TailorClassEventModule : Module
	{
		// 이벤트 타입.
		public const string EVENT_TYPE = "tailorClassEvent";

		[Injection]
		private EventScheduleModule eventScheduleModule = null;
		/// <summary>
		/// Latest schedule record for this event type, or null when none is active; it changes only
		/// through SetEventInfo.
		/// </summary>
		private EventInfoRowV2 eventInfo = null;

		public string TailorClassEventId
		{
			// An empty id means the player is not in an event; Reset writes empty to leave one.
			get { return StashStorage.GetString("TAILOR_CLASS_EVENT_ID", string.Empty); }
			set { StashStorage.SetString("TAILOR_CLASS_EVENT_ID", value); }
		}
		public int TailorClassEventSequence
		{
			// Counts completed 12-win cycles within one event, so reward grant keys stay distinct
			// from cycle to cycle.
			get { return StashStorage.GetInt("TAILOR_CLASS_EVENT_SEQUENCE", 0); }
			set { StashStorage.SetInt("TAILOR_CLASS_EVENT_SEQUENCE", value); }
		}
		public int TailorClassWinCount
		{
			get { return StashStorage.GetInt("TAILOR_CLASS_WIN_COUNT", 0); }
			set { StashStorage.SetInt("TAILOR_CLASS_WIN_COUNT", value); }
		}

		public bool IsEventOnCurrentStage { get; protected set; }
		public bool IsEventProceed { get; protected set; }
		/// <summary>
		/// Replaced by an empty item on stage entry and by the granted item in Reward, so
		/// IsRewarded reports a grant made during the current stage.
		/// </summary>
		public EventRewardDB.Item LastRewardItem { get; protected set; }
		public Sprite NextRewardSprite { get; protected set; }

		//----------------------------------------------------------------------
		// Message Handlers.
		//----------------------------------------------------------------------

		[Handler]
		private void Hanler(EventScheduleModule.EventInfoUpdated msg)
		{
			// Re-read on every schedule update, so a changed or removed event is noticed by the
			// next UpdateEvent or IsEventOn.
			this.SetEventInfo(eventScheduleModule.GetActiveEvent(EVENT_TYPE));
		}

		[Handler]
		private void Handler(StageDirectorModule.StageEntered msg)
		{
			this.ResetStageProperties();
		}

		[Handler]
		private IEnumerator Handler(AppStateModule.StateChanged msg)
		{
			if (msg.State == AppStateModule.State.Town)
			{
				// Refreshes the next-reward thumbnail each time the app returns to the town state.
				yield return this.FindNextRewardSprite();
			}
		}

		public class OpenDialogReq : SuccessRequestBase
		{
			public bool FromMenu;
			public bool FinishOnly;
		}

		[RequestHandler(ChoreScheme.Single)]
		private IEnumerator Handler(OpenDialogReq req)
		{
			if (req.FromMenu == false)
			{
				// 메뉴에서는 오픈 상태가 바뀌지 않음. 메뉴 팝업 오픈 줄이기 위해.
				this.UpdateEvent(req.FinishOnly);
			}

			// The shown flag is saved before the popup opens, so it opens once per event until
			// Reset clears the flag; Success is set only when a popup was shown.
			if (this.IsEventOn() == true && BasicStorage.TailorClassPopupShown == false)
			{
				BasicStorage.TailorClassPopupShown = true;
				StorageModule.Save<BasicStorage>();

				yield return this.NoticePopup(false);
				req.Success = true;
			}
			else if (req.FromMenu == true)
			{
				yield return this.NoticePopup(false);
				req.Success = true;
			}

			req.Reply();
		}

		public class Begin : MessageBase { }
		public class End : MessageBase { }
		public class Expired : MessageBase { }

		[Handler]
		private void Handler(Expired msg)
		{
			// Timer expiry re-runs UpdateEvent, which resets the state once the period is over.
			this.UpdateEvent(false);
		}

		//----------------------------------------------------------------------
		public bool IsEventOn()
		{
			// Below stage 26 the event is reported as off, whatever state is stored.
			if (SyncResources.StageNumber < 26)
			{
				return false;
			}

			// A stored id with no active schedule means the event ended or was withdrawn;
			// resetting clears the progress and dispatches End.
			if (this.eventInfo is null || this.eventScheduleModule.IsActiveEvent(this.eventInfo) == false)
			{
				if (this.TailorClassEventId.IsNullOrEmpty() == false)
				{
					this.Reset();
				}

				return false;
			}

			if (this.TailorClassEventId.IsNullOrEmpty() == false)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// adjust shifts the thresholds: with -1, a count of 5 matches 6 - 1 and returns 2, the
		/// reward one win away.
		/// </summary>
		public int WinCountToRewardIndex(int adjust = 0)
		{
			if (TailorClassWinCount == 2 + adjust)
			{
				return 1;
			}
			if (TailorClassWinCount == 6 + adjust)
			{
				return 2;
			}
			if (TailorClassWinCount == 12 + adjust)
			{
				return 3;
			}

			return 0;
		}

		/// <summary>
		/// Inverse of WinCountToRewardIndex with no adjust; any other index maps to 0.
		/// </summary>
		public int RewardIndexToWinCount(int index)
		{
			if (index == 1)
			{
				return 2;
			}
			if (index == 2)
			{
				return 6;
			}
			if (index == 3)
			{
				return 12;
			}

			return 0;
		}

		public void SetEventOn()
		{
			this.IsEventOnCurrentStage = true;
		}


		public void AddWinCount()
		{
			if (this.IsEventOn() == false)
			{
				return;
			}

			this.IsEventProceed = true;
			// The count is raised before the check, so the win that reaches a threshold grants it:
			// going from 5 to 6 gives index 2.
			TailorClassWinCount++;

			if (WinCountToRewardIndex() != 0)
			{
				this.Reward();
			}
		}

		
		public string GetCurrentEventRemainTime()
		{
			if (this.TailorClassEventId.IsNullOrEmpty())
			{
				return string.Empty;
			}

			if (this.eventInfo is null || this.eventScheduleModule.IsActiveEvent(this.eventInfo) == false)
			{
				// 강제종료 시 처리.
				// 종료된 이벤트는 초기화
				if (this.TailorClassEventId.IsNullOrEmpty() == false)
				{
					this.Reset();
				}

				return string.Empty;
			}

			var time = this.GetRemainTime();
			// A negative remainder, or one over 30 days, is shown as zero.
			if (time.Ticks < 0 || 30 < time.TotalDays)
			{
				time = TimeSpan.Zero;
			}

			return I18N.GetLocalizedTimeSpan(time);
		}

		public TimeSpan GetRemainTime()
		{
			if (this.eventInfo is object)
			{
				return this.eventInfo.GetRemainTimeFromClock(TimeModule.Now());
			}

			return TimeSpan.Zero;
		}

		public bool IsRewarded()
		{
			return LastRewardItem.Id.IsNullOrEmpty() == false;
		}

		public IEnumerator NoticePopup(bool fromProgress)
		{
			yield return this.NoticePopupChore(fromProgress, DialogOptions.AutoCloseChildDialog);
		}

		/// <summary>
		/// With finishOnly, an event can still be ended or reset, but a new one is never started.
		/// </summary>
		private void UpdateEvent(bool finishOnly = false)
		{
			if (this.eventInfo is null)
			{
				if (this.TailorClassEventId.IsNullOrEmpty() == false)
				{
					this.Reset();
				}
				return;
			}
			else if (this.eventInfo.Id != this.TailorClassEventId)
			{
				// 이벤트가 바뀜
				this.Reset();

				// 이 기능을 가지고 스테이지를 진행하기 전 화면에서는
				// 팝업이 뜨지 않도록 방어
				var stageProgressModule = GameSystem.FindModule<StageProgressModule>();
				if (finishOnly == false && stageProgressModule != null && this.eventInfo.IsUntilPeriodFromClock(TimeModule.Now()))
				{
					// The id is stored before Begin is dispatched, so Begin handlers already see
					// the new event.
					this.TailorClassEventId = this.eventInfo.Id;
					new Begin().Dispatch();
				}
			}
			else if (this.eventInfo.IsUntilPeriodFromClock(TimeModule.Now()) == false)
			{
				// 이벤트 종료
				this.Reset();
			}
			else if (TailorClassWinCount == 12)
			{
				// 한바퀴 돔
				TailorClassEventSequence++;
				// A full cycle ends here: the sequence goes up and the count returns to 0, so the
				// next cycle's grants use new keys.
				TailorClassWinCount = 0;
			}
		}

		/// <summary>
		/// Clears the stored progress and the popup flag, saves them, then dispatches End.
		/// </summary>
		private void Reset()
		{
			this.TailorClassEventId = string.Empty;
			this.TailorClassEventSequence = 0;
			this.TailorClassWinCount = 0;
			BasicStorage.TailorClassPopupShown = false;
			StorageModule.Save<BasicStorage>();

			new End().Dispatch();
		}

		private void SetEventInfo(EventInfoRowV2 rawData)
		{
			this.eventInfo = rawData;
		}

		private void ResetStageProperties()
		{
			this.IsEventOnCurrentStage = false;
			this.IsEventProceed = false;
			this.LastRewardItem = new EventRewardDB.Item();
		}

		private void Reward()
		{
			var rewardIndex = this.WinCountToRewardIndex();

			if (rewardIndex == 0)
			{
				return;
			}

			this.LastRewardItem = EventRewardDB.Get(this.TailorClassEventId, EVENT_TYPE, rewardIndex);

			var syncReportModule = GameSystem.FindModule<SyncReportModule>();
			// The key is id + "_" + (sequence * 3 + index), unique within an event; sequence 1
			// with index 2 gives "_5".
			syncReportModule.GainEventReward(this.TailorClassEventId + "_" + (TailorClassEventSequence * 3 + rewardIndex), LastRewardItem);

			// Costume items in the reward are also added to the wardrobe.
			if (LastRewardItem.CostumeItems != null && 0 < LastRewardItem.CostumeItems.Count)
			{
				var wardrobeModule = GameSystem.FindModule<WardrobeModule>();

				foreach (var item in LastRewardItem.CostumeItems)
				{
					wardrobeModule.Collect(item);
				}
			}
		}

		[DevCommand("MT", "옷감 이벤트 개시")]
		private void StartTailorEventDevCommand()
		{
			bool isClockMode = true;
			// 등록한 날짜로부터 1일.
			var currentClock = isClockMode ? TimeModule.Now() : TimeModule.UtcNow();

			SetEventInfo(new EventInfoRowV2()
			{
				Active = true,
				Type = EVENT_TYPE,
				Id = "test",
				Begin = currentClock,
				End = currentClock.AddDays(1),
				IsClockTime = isClockMode,
			});

			// The "test" id differs from the stored one, so UpdateEvent resets and then starts it,
			// if a StageProgressModule is registered.
			UpdateEvent();

			Chore.Execute(NoticePopup, false);
		}

		[DevCommand("MT", "옷감이벤트 카운트수정")]
		private IEnumerator SetCurrentEventCount()
		{
			var dialog = InputDialog.Show("옷감이벤트 카운트", "변경 카운트", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();

			if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			// Input is clamped to 0..12, so 20 becomes 12; the next-reward sprite is then
			// refreshed for the new count.
			this.TailorClassWinCount = Mathf.Clamp(dialog.Input.ToInt(0), 0, 12);
			yield return this.FindNextRewardSprite();
		}

		private IEnumerator NoticePopupChore(bool fromProgress, DialogOptions options = DialogOptions.AutoClose)
		{
			bool openStagePrepareDialog = false;
			PrefabDialog dialog;

			// These two event ids use the card-style dialog instead of the timer dialog.
			if (TailorClassEventId == "tailorClassEvent021" || TailorClassEventId == "tailorClassEvent023")
			{
				// 카드형식, 빵 모양
				dialog = PrefabDialog.Show("UI/HappyEasterInfoDialog", options | DialogOptions.CancelWhenTouchOutside);
				dialog.Tr.FindChildByPath<Text>("Frame/Timer/Time").SetText(this.GetCurrentEventRemainTime());

				yield return dialog.WaitForOpening();

				for (int i = 0; i < 3; i++)
				{
					var rewardIndexObj = dialog.Tr.FindChildByPath<Transform>($"RewardBox_{i}");

					var onObj = rewardIndexObj.FindChildByPath<Transform>($"On");
					var offObj = rewardIndexObj.FindChildByPath<Transform>($"Off");
					var text = rewardIndexObj.FindChildByPath<Text>($"Text");
					

					int winCount = this.RewardIndexToWinCount(i + 1);

					// Each box shows On until its threshold is reached and Off after: at a count
					// of 6, the boxes for 2 and 6 are off and the box for 12 is on.
					onObj.SetActive(this.TailorClassWinCount < winCount);
					offObj.SetActive(winCount <= this.TailorClassWinCount);
					text.SetLocalizedFormatText("desc_countWin01", winCount);

					// Get costume item.
					if (onObj.GetActiveSelf())
					{
						var eventRewardItem = EventRewardDB.Get(this.TailorClassEventId, EVENT_TYPE, i + 1);
						if (eventRewardItem.CostumeItems != null && 0 < eventRewardItem.CostumeItems.Count)
						{
							var costumeImage = onObj.FindChildByPath<Image>($"Costume");
							// Thumbnails load in separate chores, so the dialog does not wait for
							// them.
							Chore.Execute(SetCostumeChore, costumeImage, eventRewardItem.CostumeItems[0]);
						}
					}
				}
			}
			else
			{
				// 클래식 옷감들
				dialog = PrefabDialog.Show("UI/TailoringClassInfoDialog", options | DialogOptions.CancelWhenTouchOutside);
				var timerText = dialog.Tr.FindChildByPath<Text>("Frame/Timer/Time");
				// The timer chore is handed to the dialog through SetTimerChore.
				dialog.SetTimerChore(Chore.Execute(TimerChore, timerText));

				var uiLocalize = dialog.Tr.FindChildByPath<Text>("OkButton/Text").GetComponent<UILocalize>();
				if (fromProgress == true)
				{
					uiLocalize.SetText("btn_ok");
				}
				else
				{
					uiLocalize.SetText("btn_startGame");
					// Only the start-game variant leads on to the stage.
					openStagePrepareDialog = true;
				}
			}

			yield return dialog.WaitForClose();

			// The stage starts only after the dialog closes, and only when it was confirmed.
			if (openStagePrepareDialog == true && dialog.IsConfirmed)
			{
				new PlayStageMenu.PlayCurrentStageCall().Dispatch();
			}
		}

		private IEnumerator SetCostumeChore(Image image, MT.Common.CostumeItem costumeItem)
		{
			image.SetActive(false);

			CostumeThumbnailModule.ThumbnailRequest req = new CostumeThumbnailModule.ThumbnailRequest()
			{
				Item = costumeItem
			};

			yield return WaitFor.Reply(req);

			// The image is checked again after the wait because the dialog may have been destroyed
			// in the meantime.
			if (req.Success && image != null)
			{
				image.sprite = req.Sprite;
				image.SetActive(true);
			}
		}

		private IEnumerator FindNextRewardSprite()
		{
			// The previous texture is destroyed before a new thumbnail is requested, so repeated
			// calls do not leave old textures behind.
			if (this.NextRewardSprite)
			{
				UnityEngine.Object.Destroy(this.NextRewardSprite.texture);
				this.NextRewardSprite = null;
			}

			if (this.TailorClassEventId.IsNullOrEmpty() == false)
			{
				// With -1, only counts of 1, 5 and 11 produce a sprite.
				var rewardIndex = this.WinCountToRewardIndex(-1);
				if (rewardIndex != 0)
				{
					var reward = EventRewardDB.Get(this.TailorClassEventId, EVENT_TYPE, rewardIndex);
					if (reward.CostumeItems != null && 0 < reward.CostumeItems.Count)
					{
						var req = new CostumeThumbnailModule.ThumbnailRequest()
						{
							Item = reward.CostumeItems[0],
							Rerendering = true,
							WithoutCaching = true
						};
						yield return WaitFor.Reply(req);

						if (req.Success && req.Sprite)
						{
							this.NextRewardSprite = req.Sprite;
						}
					}
				}
			}
		}

		private IEnumerator TimerChore(Text timerText)
		{
			timerText.SetActive(true);

			while (true)
			{
				// An empty remaining time dispatches Expired and ends the loop.
				if (this.UpdateTime(timerText) == false)
				{
					yield return new Expired().Dispatch();
					yield break;
				}

				yield return WaitFor.GameSeconds(1f);
			}
		}

		private bool UpdateTime(Text timerText)
		{
			var text = GetCurrentEventRemainTime();

			// Empty text means there is no event or it has ended.
			if (text.IsNullOrEmpty() == false)
			{
				timerText.SetText(text);
				return true;
			}

			timerText.SetActive(false);
			return false;
		}
	}
}
