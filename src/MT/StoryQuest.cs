/*
 * Tracks and advances story progress as a chapter (CurrentAreaNumber) and episode
 * (CurrentDayNumber) pointer into Model.StoryQuestDB.Data, plus the current, completed and
 * seen-cutscene lists in Model.StoryStorage. Unlocking works in two phases.
 * UpdateUnlockableQuestImpl gathers quests whose unlock conditions are all completed into
 * NewUnlockableQuests and sets needUpdateCurrentQuests. After the unlock cutscenes play,
 * UpdateCurrentQuestImpl commits those quests into CurrentQuests and, if they came from the next
 * episode, moves the pointer forward. Clearing a quest plays its clear cutscenes first, then
 * spends stars and moves the quest from current to completed, and most state changes are saved at
 * once through storyStorageModule.SaveNow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Melvezo;

namespace MT
{
	public partial class StoryQuest : Melvezo.Module
	{
		#region NestedTypes

		/// <summary>
		/// Requests an unlock pass, handled by Handler below, which plays the opening cutscene
		/// instead when TownTutorial reports the first cutscene.
		/// </summary>
		public class UpdateUnlockableQuestCall : Melvezo.MessageBase
		{
		}

		/// <summary>
		/// Dispatched when a cutscene finishes, either from the opening path in Handler or from
		/// ProcessCutscenePlayed.
		/// </summary>
		public class PlayCutsceneCompleted : Melvezo.MessageBase
		{
			public string CutsceneId;
		}

		/// <summary>
		/// Dispatched when a town cutscene is skipped because a condition is unmet or it was
		/// already seen, or when townCutscene.Play returns no signal.
		/// </summary>
		public class PlayCutsceneFailed : Melvezo.MessageBase
		{
			public string CutsceneId;
		}

		/// <summary>
		/// Dispatched by ClearQuestImpl only after the quest has moved to CompletedDayQuests and
		/// been saved.
		/// </summary>
		public class QuestCompleted : Melvezo.MessageBase
		{
			public string QuestId;
		}
		#endregion

		#region Constants

		/// <summary>
		/// Joins the localized chapter label and chapter title in GetChapterText.
		/// </summary>
		public const string CHAPTER_TITLE_FORMAT = "{0} {1}";

		#endregion

		#region Fields

		/// <summary>
		/// Its sortingOrder is used by ChapterClearFireworks to draw the effects one layer above
		/// this canvas.
		/// </summary>
		[Melvezo.SceneObject("UIRoot/DialogCanvas")]
		private Canvas dialogCanvas;

		[Melvezo.Injection]
		private Melvezo.StorageModule<Model.StoryStorage> storyStorageModule;

		[Melvezo.Injection]
		private SyncReportModule syncModule;

		[Melvezo.Injection]
		private TownCutscene townCutscene;

		[Melvezo.Injection]
		private WorldMapModule worldMapModule;

		[Melvezo.Injection]
		private TownModule townModule;

		[Melvezo.Injection]
		private CharacterViewModule characterViewModule;

		[Melvezo.Injection]
		private QuestGroupModule questGroupModule;

		/// <summary>
		/// Compared against the lowercased id prefix taken by the regex in PlayCutscene; ids with
		/// any other prefix are dropped from playback.
		/// </summary>
		private const string TOWN_CUTSCENE_DATA_PREIFX = "tc";
		/// <summary>
		/// Played only on the opening path of Handler, with no completion callback.
		/// </summary>
		private const string FIRST_CUTSCENE_NAME = "tc_st01e01s00";
		private const float CHAPTER_START_CAMERA_ZOOM_DURATION = 3.0f;
		private const float CHAPTER_START_DIALOG_DELAY = 1.0f;

		/// <summary>
		/// True while an unlock list is pending and not yet committed; while set,
		/// UpdateUnlockableQuestImpl reuses NewUnlockableQuests instead of recomputing it, so the
		/// list survives the unlock cutscenes. UpdateCurrentQuestImpl clears it.
		/// </summary>
		private bool needUpdateCurrentQuests = false;
		/// <summary>
		/// Set when the pending quests were taken from the next episode, so that the commit step
		/// also advances the episode and chapter.
		/// </summary>
		private bool needUpdateCurrentEpisode = false;

		/// <summary>
		/// Quest rows found unlockable by the last pass; cleared at the start of every fresh pass,
		/// but not while needUpdateCurrentQuests is set.
		/// </summary>
		public List<Model.QuestRow> NewUnlockableQuests = new List<Model.QuestRow>();

		#endregion

		public StoryQuest()
		{
		}

		/// <summary>
		/// Stored progress that does not fit the quest data is only logged here, not repaired.
		/// </summary>
		public override void OnRegistered()
		{
			if (!ValidateStoryQuestDataInStorage())
			{
				Debug.LogWarning("올바르지 않은 StoryStorage 데이터가 존재합니다.");
			}
		}

		/// <summary>
		/// On the opening path this picks quest group 1/1 and plays the opening cutscene instead of
		/// running an unlock pass; a null signal turns the transition off and reports failure.
		/// Because Play gets a null callback here, the completion message is dispatched directly
		/// after the signal.
		/// </summary>
		[Melvezo.Handler(Melvezo.ChoreScheme.SingleRebootManaged)]
		IEnumerator Handler(UpdateUnlockableQuestCall call)
		{
			Melvezo.ChoreSignal cutsceneSignal;
			if (TownTutorial.IsFirstCutscene())
			{
				questGroupModule.DecideQuestGroup(1, 1);

				cutsceneSignal = townCutscene.Play(FIRST_CUTSCENE_NAME, true, true, false, true, null);
				if (cutsceneSignal == null)
				{
					TransitionManager.TransitionOff();
					new PlayCutsceneFailed { CutsceneId = FIRST_CUTSCENE_NAME }.Dispatch();
					yield break;
				}

				yield return cutsceneSignal;

				new PlayCutsceneCompleted { CutsceneId = FIRST_CUTSCENE_NAME }.Dispatch();
				yield break;
			}

			yield return UpdateUnlockableQuest();
		}

		#region DevCommands

		/// <summary>
		/// InitializeStory saves chapter 1 episode 1 first, then MakeDefault overwrites the whole
		/// story storage and the basic storage fields are reset and saved.
		/// </summary>
		[Melvezo.DevCommand("MT Progress", "스토리 퀘스트 초기화")]
		void Dev_ResetStoryQuest()
		{
			// 스토리 시트가 리로드되었을지도 모르니 업데이트
			var appState = new AppStateModule.StateQuery();
			if (appState.Query() && appState.State == AppStateModule.State.Town)
			{
				InitializeStory();
			}

			Melvezo.StorageModule.MakeDefault<Model.StoryStorage>();
			Melvezo.StorageModule.SaveNow<Model.StoryStorage>();
			Model.BasicStorage.LastVisitStoryId = "JamieHouse";
			Model.BasicStorage.CharacterArrangementInfo.Clear();
			Melvezo.StorageModule.SaveNow<Model.BasicStorage>();
		}

		[Melvezo.DevCommand("MT Progress", "퀘스트 진척도 변경하기")]
		void Dev_ChangeQuestProgress()
		{
			Melvezo.Chore.Execute(Dev_ChangeQuestProgressChore);
		}

		/// <summary>
		/// Prompts for a quest id; a cancel, empty input or unknown id ends without changes.
		/// Otherwise it jumps progress to that quest's chapter and episode, rebuilds the completed
		/// list from its prerequisites, makes it the only current quest and drops any pending
		/// unlock.
		/// </summary>
		IEnumerator Dev_ChangeQuestProgressChore()
		{
			var dialog = InputDialog.Show("Quest Progress", "변경할 퀘스트 입력", "확인", "취소", DialogOptions.AutoClose);

			yield return DialogEx.WaitForClose(dialog);

			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			string questId = dialog.Input;

			if (!Model.GameDB.QuestTable.IdMap.ContainsKey(questId))
			{
				yield break;
			}

			// Walks UnlockCondition depth-first, adding prerequisites before the quest that needs
			// them, and the Contains check keeps shared prerequisites from being added twice. For
			// example, if C needs B and B needs A, calling it with C leaves A then B completed,
			// but not C itself. An id missing from the table stops recursion on that branch but is
			// still added by the caller's loop.
			System.Action<string> addPrevQuest = null;
			addPrevQuest = (string qId) =>
			{
				if (!Model.GameDB.QuestTable.IdMap.ContainsKey(qId))
				{
					return;
				}

				Model.QuestRow questInfo = Model.GameDB.QuestTable.IdMap[qId];

				foreach (string uc in questInfo.UnlockCondition)
				{
					addPrevQuest(uc);

					if (!Model.StoryStorage.CompletedDayQuests.Contains(uc))
					{
						Model.StoryStorage.CompletedDayQuests.Add(uc);
					}
				}
			};

			var questData = Model.GameDB.QuestTable.IdMap[questId];

			Model.StoryStorage.CurrentAreaNumber = questData.ChapterNum;
			Model.StoryStorage.CurrentDayNumber = questData.EpisodeNum;
			Model.StoryStorage.CompletedDayQuests.Clear();
			addPrevQuest(questId);
			Model.StoryStorage.CurrentQuests.Clear();
			Model.StoryStorage.CurrentQuests.Add(questId);
			NewUnlockableQuests.Clear();
			// Clearing both flags discards any unlock that was pending before the jump.
			needUpdateCurrentQuests = false;
			needUpdateCurrentEpisode = false;

			storyStorageModule.SaveNow();
		}
		#endregion

		/// <summary>
		/// 타운 컷신을 플레이하는 코루틴. 내부적으로 종료까지 알아서 대기함.
		/// </summary>
		public IEnumerator PlayCutscene(List<string> cutscenes, string onClearQuestId = null)
		{
			// Works in two passes: filter, then play. An id that does not match the pattern, or
			// whose prefix is not "tc", is dropped without a failure message. A "tc" id is dropped
			// with PlayCutsceneFailed if any condition quest is not completed or if the cutscene
			// is already in SeenCutscenes.
			var cutsceneList = new List<string>();

			for (int i = 0; i < cutscenes.Count; ++i)
			{
				var cutsceneId = cutscenes[i];
				// The non-digit prefix is the longest leading run of non-digits followed by an
				// underscore; for "tc_st01e01s00" it is "tc", because the run cannot continue past
				// the digit after "st".
				System.Text.RegularExpressions.Match match = new Regex("^(?<prefix>\\D+)_.+$").Match(cutsceneId);
				if (!match.Success || !match.Groups["prefix"].Success)
				{
					continue;
				}

				var prefix = match.Groups["prefix"].Value.ToLower();

				if (prefix == TOWN_CUTSCENE_DATA_PREIFX)
				{
					bool playable = true;
					var condition = Model.GameDB.TownCutsceneTable.IdMap[cutsceneId].Condition;
					foreach (string c in condition)
					{
						if (!Model.StoryStorage.CompletedDayQuests.Contains(c))
						{
							// onClearQuestId counts as completed, because ClearQuest plays its
							// clear cutscenes before ClearQuestImpl records the clear.
							if (onClearQuestId.IsNullOrEmpty() || c != onClearQuestId)
							{
								playable = false;
								break;
							}
						}
					}

					if (!playable || Model.StoryStorage.SeenCutscenes.Find(x => x == cutsceneId) != null)
					{
						new PlayCutsceneFailed { CutsceneId = cutsceneId }.Dispatch();
						continue;
					}

					cutsceneList.Add(cutsceneId);
				}
			}

			for (int i = 0; i < cutsceneList.Count; ++i)
			{
				var cutsceneId = cutsceneList[i];
				// First and last refer to positions in the filtered list, so they mark the first
				// and last playable cutscenes, not the first and last ids passed in.
				bool isFirst = i == 0;
				bool isLast = i == cutsceneList.Count - 1;
				// cutsceneId and isLast are declared inside the loop body, so each callback
				// captures its own values. The callback runs ProcessCutscenePlayed, which records
				// the cutscene as seen.
				Melvezo.ChoreSignal cutsceneSignal = townCutscene.Play(cutsceneId, isFirst, isLast, true, true, () => { ProcessCutscenePlayed(cutsceneId, isLast); });

				if (cutsceneSignal == null)
				{
					new PlayCutsceneFailed { CutsceneId = cutsceneId }.Dispatch();
					continue;
				}

				yield return cutsceneSignal;
			}
		}

		/// <summary>
		/// 지정한 퀘스트를 클리어하는 코루틴
		/// </summary>
		public IEnumerator ClearQuest(string questId, int cost)
		{
			// Clear cutscenes play first with questId exempt from their conditions; stars are
			// spent and the clear is recorded only after they finish.
			var clearCutscenes = GetClearCutscenes(questId);

			// 컷씬만 재생하고 리워드 관련 처리는 응답 결과에 따라 나중에 처리한다
			yield return PlayCutscene(clearCutscenes, questId);

			// 컷씬이 재생되는 동안에 갱신된 스타 재화를 받도록 트랙 모드 변경
			var playerStatus = Melvezo.GameSystem.FindModule<PlayerStatus>();
			playerStatus.SetStarTrackMode(true, 0);

			syncModule.UseStar(cost);

			// Moves the quest to completed and dispatches QuestCompleted and the menu update.
			ClearQuestImpl(questId);
		}

		/// <summary>
		/// When the pass finds quests, the unlock cutscenes of all of them are flattened in list
		/// order and played before the commit. needUpdateCurrentQuests stays true throughout, so a
		/// second call in the meantime reuses the same list.
		/// </summary>
		public IEnumerator UpdateUnlockableQuest()
		{
			if (UpdateUnlockableQuestImpl())
			{
				yield return PlayCutscene(NewUnlockableQuests.SelectMany(x => GetUnlockCutscenes(x.Id)).ToList());
				UpdateCurrentQuestImpl();
			}
		}

		/// <summary>
		/// Same two phases as UpdateUnlockableQuest, but commits at once without playing unlock
		/// cutscenes.
		/// </summary>
		public void UpdateQuest()
		{
			if (UpdateUnlockableQuestImpl())
			{
				UpdateCurrentQuestImpl();
			}
		}

		#region Methods
		/// <summary>
		/// Chapter and episode numbers are 1-based, hence the -1. Only counts are compared: an
		/// episode with 5 quests and 5 completed returns true.
		/// </summary>
		public bool IsCurrentEpisodeCleared()
		{
			var currentEpisodeData =
				Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1]
				[Model.StoryStorage.CurrentDayNumber - 1];

			return Model.StoryStorage.CompletedDayQuests.Count == currentEpisodeData.Count;
		}

		/// <summary>
		/// True only on the last episode of the chapter with every quest of that episode completed.
		/// </summary>
		public bool IsCurrentChapterCleared()
		{
			var currentChapterIsFinal =
				Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1].Count
				== Model.StoryStorage.CurrentDayNumber;
			var currentEpisodeIsCleared = IsCurrentEpisodeCleared();

			return currentChapterIsFinal && currentEpisodeIsCleared;
		}

		/// <summary>
		/// Always false during chapter 1 episode 1.
		/// </summary>
		public bool IsEpisodeFirstQuestCleared(string questId)
		{
			if (IsTutorialEpisode())
			{
				return false;
			}
			return Model.GameDB.QuestTable.IdMap[questId].IsEpisodeFirst
				&& Model.StoryStorage.CompletedDayQuests.Contains(questId);
		}

		public bool IsChapterFirstQuestCleared(string questId)
		{
			if (IsTutorialEpisode())
			{
				return false;
			}

			// Chapter 2 or later, at episode 1.
			bool isChapterPhase = 2 <= Model.StoryStorage.CurrentAreaNumber && Model.StoryStorage.CurrentDayNumber == 1;
			bool isEpisodeFirstCleared = IsEpisodeFirstQuestCleared(questId);

			return isChapterPhase && isEpisodeFirstCleared;
		}

		/// <summary>
		/// True if any current quest is flagged as episode-first; false during the tutorial
		/// episode.
		/// </summary>
		public bool HasEpisodeFirstQuest()
		{
			if (IsTutorialEpisode())
			{
				return false;
			}

			foreach (var questId in Model.StoryStorage.CurrentQuests)
			{
				if (Model.GameDB.QuestTable.IdMap[questId].IsEpisodeFirst)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An out-of-range chapter or episode, or a reward whose Id is already in ReceivedRewards,
		/// yields a new RewardData instead of null.
		/// </summary>
		public Model.ClearRewardDB.RewardData GetClearReward(int chapterNumber, int episodeNumber)
		{
			if (Model.ClearRewardDB.Data.Count < chapterNumber
				|| Model.ClearRewardDB.Data[chapterNumber - 1].Count < episodeNumber)
			{
				Debug.LogWarning($"클리어 보상이 설정되어 있지 않습니다. Chapter: {chapterNumber}, Episode: {episodeNumber}");
				return new Model.ClearRewardDB.RewardData();
			}

			Model.ClearRewardDB.RewardData data = Model.ClearRewardDB.Data[chapterNumber - 1][episodeNumber - 1];
			if (Model.StoryStorage.ReceivedRewards.Contains(data.Id))
			{
				Debug.LogWarning("이미 받은 클리어 보상입니다. ID: " + data.Id);
				return new Model.ClearRewardDB.RewardData();
			}

			return data;
		}

		/// <summary>
		/// Track mode for heart, coin and event ticket is turned off at their current values before
		/// the reward is granted, and turned back on only after the dialog is closing, followed by
		/// a focus transition.
		/// </summary>
		public IEnumerator ShowEpisodeClearDialog(Model.ClearRewardDB.RewardData reward)
		{
			var heart = Melvezo.EntitySystem.Get<HeartStatus>();
			heart.SetTrackMode(false, heart.HeartState);

			var coin = Melvezo.EntitySystem.Get<CoinStatus>();
			coin.SetTrackMode(false, coin.CoinValue);

			var eventTicket = Melvezo.EntitySystem.Get<EventTicketStatus>();
			eventTicket.SetTrackMode(false, eventTicket.EventTicketValue);

			GiveClearReward(reward);

			var dialog = EpisodeClearDialog.Show(reward, DialogOptions.AutoClose);
			yield return DialogEx.WaitForClosing(dialog);

			heart.SetTrackMode(true, default(Heart.State));
			coin.SetTrackMode(true, 0);
			eventTicket.SetTrackMode(true, 0);

			yield return TransitionManager.TransitionOn(TransitionType.Focus, false);
		}

		/// <summary>
		/// With a transition already running, the dialog is shown and the transition ends once the
		/// dialog reports it opened. Otherwise a focus transition wraps the showing. Fireworks run
		/// as a separate chore while waiting for the cancel message, and that chore is cleaned up
		/// after the closing transition.
		/// </summary>
		public IEnumerator ShowChapterClearDialog(int chapterNumber)
		{
			Model.ChapterRow chapterData = Model.GameDB.ChapterTable.Rows.Find(x => x.ChapterNum == chapterNumber);
			if (chapterData == null)
			{
				yield break;
			}

			if (TransitionManager.OnTransition == true)
			{
				ChapterClearDialog.Show(chapterData.Id);
				yield return Melvezo.WaitFor.Message<ChapterClearDialog.DialogOpened>();
				TransitionManager.TransitionOff();
			}
			else
			{
				yield return TransitionManager.PlayTransition<ChapterClearDialog.DialogOpened>(TransitionType.Focus, () =>
				{
					ChapterClearDialog.Show(chapterData.Id);
				});
			}

			Melvezo.Chore fireworks = Melvezo.Chore.Execute(ChapterClearFireworks);

			yield return Melvezo.WaitFor.Message<ChapterClearDialog.DialogCanceled>();

			yield return TransitionManager.PlayTransition<ChapterClearDialog.DialogClosed>(TransitionType.Focus, null);

			Melvezo.Smart.Cleanup(ref fireworks);
		}

		/// <summary>
		/// Two bursts mirrored left and right, 0.5 seconds after start and 0.3 seconds apart, each
		/// sorted one above dialogCanvas. The sound plays only when the effect was created.
		/// </summary>
		public IEnumerator ChapterClearFireworks()
		{
			yield return Melvezo.WaitFor.Seconds(0.5f);

			string fireName = "FX/Prefab/FX_stageclear_firework_01";
			var fx = FXPlayer.PlayOneShot(fireName, new Vector3(-330.0f, 120.0f), 2.0f, "UIRoot/DialogCanvas");
			if (fx != null)
			{
				fx.SetSortingOrder(dialogCanvas.sortingOrder + 1);
				SoundModule.PlaySound("Effect_FireworkExplode");
			}

			yield return Melvezo.WaitFor.Seconds(0.3f);

			fx = FXPlayer.PlayOneShot(fireName, new Vector3(330.0f, 120.0f), 2.0f, "UIRoot/DialogCanvas");
			if (fx != null)
			{
				fx.SetSortingOrder(dialogCanvas.sortingOrder + 1);
				SoundModule.PlaySound("Effect_FireworkExplode");
			}
		}

		public IEnumerator ShowEpisodeStartDialog()
		{
			var dialog = EpisodeStartDialog.Show(DialogOptions.AutoClose);
			yield return DialogEx.WaitForClose(dialog);
		}

		/// <summary>
		/// Returns early, without blocking the town canvas, if the chapter row or the camera
		/// controller is missing. The zoom is started but not awaited, so it is still running when
		/// the dialog opens after CHAPTER_START_DIALOG_DELAY.
		/// </summary>
		public IEnumerator ShowChapterStartDialog()
		{
			Model.ChapterRow chapterData = Model.GameDB.ChapterTable.Rows.Find(x => x.ChapterNum == Model.StoryStorage.CurrentAreaNumber);
			if (chapterData == null)
			{
				yield break;
			}

			var cameraController = Melvezo.GameSystem.FindModule<TownCameraController>();
			if (cameraController == null)
			{
				yield break;
			}

			// The block is held through the region change and the dialog, and released once the
			// dialog closes.
			TownCanvasController.SetBlockStatus(true);

			UnlockRegion(chapterData.StartRegionId);

			yield return worldMapModule.ChangeTo(chapterData.StartRegionId);

			cameraController.ZoomInOutCamera(cameraController.MaxCameraSize, CHAPTER_START_CAMERA_ZOOM_DURATION,
				Melvezo.Easing.SineIn);

			yield return Melvezo.WaitFor.GameSeconds(CHAPTER_START_DIALOG_DELAY);

			var dialog = ChapterStartDialog.Show(Model.I18N.GetText(chapterData.Title), chapterData.ChapterNum, DialogOptions.AutoClose | DialogOptions.NoBackground);
			yield return DialogEx.WaitForClose(dialog);

			TownCanvasController.SetBlockStatus(false);
		}

		/// <summary>
		/// The tutorial episode uses a fixed table keyed by completed count. Other episodes use the
		/// cost ratio, with episode-first quests excluded and the result rounded up: completed cost
		/// 3 of total 7 gives 42.86, which becomes 43.
		/// </summary>
		public int GetEpisodeProgress()
		{
			var currentEpisodeData =
				Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1]
				[Model.StoryStorage.CurrentDayNumber - 1];

			// 튜토리얼은 퀘스트별로 진행도를 다르게한다
			if (IsTutorialEpisode())
			{
				switch (Model.StoryStorage.CompletedDayQuests.Count)
				{
					case 1:
						return 30;
					case 2:
						return 45;
					case 3:
						return 60;
					case 4:
						return 70;
					case 5:
						return 80;
					case 6:
						return 90;
					case 7:
						return 95;
					case 8:
						return 100;
					case 0:
					default:
						return 0;
				}
			}

			// 완료 퀘스트가 없으면 100프로를 리턴합니다
			if (Model.StoryStorage.CompletedDayQuests.Count == 0)
			{
				return 100;
			}

			int progress = CalcSumOfQuestCost(Model.StoryStorage.CompletedDayQuests);
			int total = CalcSumOfQuestCost(currentEpisodeData.Keys.ToList());

			return (int)Mathf.Ceil((progress / (float)total) * 100);
		}

		/// <summary>
		/// When nothing is completed and a previous episode exists, the previous episode number is
		/// shown. At chapter 2 episode 1 with none completed, it shows chapter 1's last episode
		/// number.
		/// </summary>
		public string GetEpisodeText(string format)
		{
			int episode = Model.StoryStorage.CurrentDayNumber;
			int prevChapter, prevEpisode;
			if (GetPrevChapterAndEpisode(out prevChapter, out prevEpisode))
			{
				if (Model.StoryStorage.CompletedDayQuests.Count == 0)
				{
					episode = prevEpisode;
				}
			}

			return string.Format(format, episode);
		}

		public string GetChapterText()
		{
			int chapter = Model.StoryStorage.CurrentAreaNumber;
			int prevChapter, prevEpisode;
			if (GetPrevChapterAndEpisode(out prevChapter, out prevEpisode))
			{
				if (Model.StoryStorage.CompletedDayQuests.Count == 0)
				{
					chapter = prevChapter;
				}
			}

			Model.ChapterRow chapterData = Model.GameDB.ChapterTable.Rows.Find(x => x.ChapterNum == chapter);
			if (chapterData != null)
			{
				string chapterStr = string.Format(Model.I18N.GetText("chapter_name"), chapterData.ChapterNum);
				string titleStr = Model.I18N.GetText(chapterData.Title);
				return string.Format(CHAPTER_TITLE_FORMAT, chapterStr, titleStr);
			}
			return string.Empty;
		}

		/// <summary>
		/// Both outs start at the current values and keep them when false is returned. At chapter 3
		/// episode 1, it gives chapter 2 and that chapter's episode count.
		/// </summary>
		public bool GetPrevChapterAndEpisode(out int prevChapterNumber, out int prevEpisodeNumber)
		{
			prevChapterNumber = Model.StoryStorage.CurrentAreaNumber;
			prevEpisodeNumber = Model.StoryStorage.CurrentDayNumber;

			if (IsTutorialEpisode())
			{
				return false;
			}

			if (1 < Model.StoryStorage.CurrentDayNumber)
			{
				prevEpisodeNumber = prevEpisodeNumber - 1;
			}
			else
			{
				if (Model.StoryStorage.CurrentAreaNumber == 1)
				{
					return false;
				}

				prevChapterNumber = prevChapterNumber - 1;
				prevEpisodeNumber = Model.StoryQuestDB.Data[prevChapterNumber - 1].Count;
			}

			return true;
		}

		/// <summary>
		/// At the last episode of a chapter it moves to episode 1 of the next chapter, for example
		/// chapter 1 with 4 episodes at episode 4 gives 2/1. It returns false at the last episode
		/// of the last chapter.
		/// </summary>
		public bool GetNextChapterAndEpisode(out int nextChapterNumber, out int nextEpisodeNumber)
		{
			nextChapterNumber = Model.StoryStorage.CurrentAreaNumber;
			nextEpisodeNumber = Model.StoryStorage.CurrentDayNumber;

			if (Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1].Count
				<= Model.StoryStorage.CurrentDayNumber)
			{
				if (Model.StoryStorage.CurrentAreaNumber == Model.StoryQuestDB.Data.Count)
				{
					return false;
				}
				nextChapterNumber = nextChapterNumber + 1;
				nextEpisodeNumber = 1;
			}
			else
			{
				nextEpisodeNumber = nextEpisodeNumber + 1;
			}

			return true;
		}

		public List<string> GetClearCutscenes(string questId)
		{
			return Model.GameDB.QuestTable.IdMap[questId].ClearCutscene;
		}

		public List<string> GetUnlockCutscenes(string questId)
		{
			return Model.GameDB.QuestTable.IdMap[questId].UnlockCutscene;
		}

		/// <summary>
		/// Unknown or already unlocked regions are ignored; otherwise the region id is added to
		/// UnlockedEpisodes and saved.
		/// </summary>
		public void UnlockRegion(string regionId)
		{
			if (Model.GameDB.RegionTable.Rows.Exists(x => x.Id == regionId) == false)
			{
				return;
			}
			if (Model.StoryStorage.CheckRegionUnlocked(regionId))
			{
				return;
			}

			Model.StoryStorage.UnlockedEpisodes.Add(regionId);
			storyStorageModule.SaveNow();
		}

		/// <summary>
		/// Looks only at CompletedDayQuests, which ProcessNewEpisode clears when the episode
		/// changes.
		/// </summary>
		public bool IsFinalQuestCleared()
		{
			foreach (var questId in Model.StoryStorage.CompletedDayQuests)
			{
				if (Model.GameDB.QuestTable.IdMap[questId].IsFinal)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsAllQuestCleared()
		{
			return IsFinalQuestCleared() && Model.StoryStorage.CurrentQuests.Count == 0;
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Checks the upper bounds of chapter and episode, then that every completed and current
		/// quest belongs to the current episode's quest map.
		/// </summary>
		bool ValidateStoryQuestDataInStorage()
		{
			if (Model.StoryQuestDB.Data.Count < Model.StoryStorage.CurrentAreaNumber)
			{
				return false;
			}

			if (Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1].Count
				< Model.StoryStorage.CurrentDayNumber)
			{
				return false;
			}

			var currentDayQuest =
				Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1]
				[Model.StoryStorage.CurrentDayNumber - 1];

			foreach (var completedQuestId in Model.StoryStorage.CompletedDayQuests)
			{
				if (currentDayQuest.ContainsKey(completedQuestId) == false)
				{
					return false;
				}
			}

			foreach (var currQuestId in Model.StoryStorage.CurrentQuests)
			{
				if (currentDayQuest.ContainsKey(currQuestId) == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// After the final quest is cleared, no new pass finds anything. When the current episode
		/// yields nothing and no quest is current, it looks ahead to the next episode and marks
		/// needUpdateCurrentEpisode. A next-episode quest opens there only if each of its
		/// conditions is already in CompletedDayQuests, which still holds the current episode's
		/// quests.
		/// </summary>
		bool UpdateUnlockableQuestImpl()
		{
			if (needUpdateCurrentQuests)
			{
				return true;
			}

			NewUnlockableQuests.Clear();

			if (IsFinalQuestCleared())
			{
				return false;
			}

			var currentDayQuest = Model.StoryQuestDB.Data[Model.StoryStorage.CurrentAreaNumber - 1][Model.StoryStorage.CurrentDayNumber - 1];

			foreach (var dailyData in currentDayQuest)
			{
				if (IsQuestUnlockable(dailyData.Key))
				{
					NewUnlockableQuests.Add(dailyData.Value);
				}
			}

			// 현재 열리는 퀘스트가 없다면, 다음 에피소드에서 자동으로 열리는지 확인해보자
			int nextChapter = 0, nextEpisode = 0;
			// Short-circuiting means GetNextChapterAndEpisode runs only when both lists are empty;
			// otherwise nextChapter and nextEpisode stay 0.
			if (NewUnlockableQuests.Count == 0 && Model.StoryStorage.CurrentQuests.Count == 0
				&& GetNextChapterAndEpisode(out nextChapter, out nextEpisode))
			{
				questGroupModule.DecideQuestGroup(nextChapter, nextEpisode);

				var nextDayQuest = Model.StoryQuestDB.Data[nextChapter - 1][nextEpisode - 1];
				foreach (var dailyData in nextDayQuest)
				{
					if (IsQuestUnlockable(dailyData.Key, nextChapter, nextEpisode))
					{
						NewUnlockableQuests.Add(dailyData.Value);
					}
				}
				needUpdateCurrentEpisode = true;
			}

			if (NewUnlockableQuests.Count == 0)
			{
				return false;
			}

			needUpdateCurrentQuests = true;
			return true;
		}

		/// <summary>
		/// New quests are added to CurrentQuests before the episode advances. ProcessNewEpisode
		/// clears only CompletedDayQuests, so they survive the advance.
		/// </summary>
		void UpdateCurrentQuestImpl()
		{
			if (!needUpdateCurrentQuests)
			{
				return;
			}

			foreach (var data in NewUnlockableQuests)
			{
				if (!Model.StoryStorage.CurrentQuests.Contains(data.Id))
				{
					Model.StoryStorage.CurrentQuests.Add(data.Id);
				}
			}

			if (needUpdateCurrentEpisode == true)
			{
				ProcessCompleteCurrentEpisode();
				needUpdateCurrentEpisode = false;
			}

			storyStorageModule.SaveNow();

			needUpdateCurrentQuests = false;
		}

		/// <summary>
		/// Logs and returns if the quest is not current. ClearQuest has already spent stars by the
		/// time this runs.
		/// </summary>
		void ClearQuestImpl(string questId)
		{
			if (!Model.StoryStorage.CurrentQuests.Contains(questId))
			{
				Debug.LogError("CurrentQuests에 존재하지 않는 퀘스트를 클리어하려고 시도함");
				return;
			}
			Model.StoryStorage.CurrentQuests.Remove(questId);
			Model.StoryStorage.CompletedDayQuests.Add(questId);
			storyStorageModule.SaveNow();

			new QuestCompleted { QuestId = questId }.Dispatch();
			new StoryQuestMenu.UpdateCall().Dispatch();
		}

		bool IsQuestUnlockable(string questId)
		{
			return IsQuestUnlockable(questId, Model.StoryStorage.CurrentAreaNumber, Model.StoryStorage.CurrentDayNumber);
		}

		/// <summary>
		/// Unlockable only if the quest is neither completed nor current and every UnlockCondition
		/// is completed; an empty condition list unlocks. questId must be a key of the target
		/// episode's map. A condition outside that map is only logged, and the completed check
		/// still decides.
		/// </summary>
		bool IsQuestUnlockable(string questId, int targetChapter, int targetEpisode)
		{
			bool unlockable = false;

			if (!Model.StoryStorage.CompletedDayQuests.Contains(questId)
				&& !Model.StoryStorage.CurrentQuests.Contains(questId))
			{
				unlockable = true;

				var currentDayQuest = Model.StoryQuestDB.Data[targetChapter - 1][targetEpisode - 1];
				Model.QuestRow data = currentDayQuest[questId];

				foreach (string c in data.UnlockCondition)
				{
					if (!currentDayQuest.ContainsKey(c))
					{
						Debug.LogError("유효하지 않은 UnlockCondition 존재, ID: " + c);
					}

					if (!Model.StoryStorage.CompletedDayQuests.Contains(c))
					{
						unlockable = false;
						break;
					}
				}
			}

			return unlockable;
		}

		/// <summary>
		/// Sets the episode first and then the chapter if it changed: the last episode of chapter 1
		/// becomes chapter 2, episode 1. Nothing changes at the end of the last chapter.
		/// </summary>
		void ProcessCompleteCurrentEpisode()
		{
			int nextChapterNumber, nextEpisodeNumber;
			if (GetNextChapterAndEpisode(out nextChapterNumber, out nextEpisodeNumber))
			{
				ProcessNewEpisode(nextEpisodeNumber);

				if (Model.StoryStorage.CurrentAreaNumber != nextChapterNumber)
				{
					ProcessNewChapter(nextChapterNumber);
				}
			}
		}

		/// <summary>
		/// Rewards with a null or empty Id are skipped. The server call is made only when coin or
		/// items exist, but the Id is marked received either way, so GetClearReward will not return
		/// it again.
		/// </summary>
		void GiveClearReward(Model.ClearRewardDB.RewardData reward)
		{
			if (reward.Id.IsNullOrEmpty())
			{
				return;
			}

			var serverItems = new List<Common.ServerItem>();
			if (0 < reward.Coin)
			{
				serverItems.Add(Common.ServerItem.NewCoin(reward.Coin));
			}

			if (0 < reward.Item.Count)
			{
				foreach (var item in reward.Item)
				{
					serverItems.Add(Common.ServerItem.NewStackable(item.Type, item.Count));
				}
			}

			if (0 < serverItems.Count)
			{
				syncModule.GainStoryReward(reward.Id, serverItems);
			}

			Model.StoryStorage.ReceivedRewards.Add(reward.Id);
			storyStorageModule.SaveNow();
		}

		/// <summary>
		/// Completed quests are tracked per episode, so they are cleared whenever the episode
		/// number changes.
		/// </summary>
		void ProcessNewEpisode(int newEpisodeNumber)
		{
			Model.StoryStorage.CurrentDayNumber = newEpisodeNumber;
			Model.StoryStorage.CompletedDayQuests.Clear();
			storyStorageModule.SaveNow();
		}

		void ProcessNewChapter(int newChapterNumber)
		{
			Model.StoryStorage.CurrentAreaNumber = newChapterNumber;
			storyStorageModule.SaveNow();
		}

		/// <summary>
		/// Resets to chapter 1 episode 1 and clears quest lists, but leaves SeenCutscenes and
		/// ReceivedRewards as they are.
		/// </summary>
		void InitializeStory()
		{
			Model.StoryStorage.CurrentAreaNumber = 1;
			Model.StoryStorage.CurrentDayNumber = 1;
			Model.StoryStorage.CompletedDayQuests.Clear();
			Model.StoryStorage.CurrentQuests.Clear();
			NewUnlockableQuests.Clear();

			storyStorageModule.SaveNow();
		}

		/// <summary>
		/// Runs as the townCutscene.Play callback. Wardrobe reserves and character part updates
		/// come before marking the cutscene seen and saving the arrangement. The town character and
		/// camera refocus only after the last cutscene, and PlayCutsceneCompleted is dispatched
		/// last.
		/// </summary>
		void ProcessCutscenePlayed(string cutsceneId, bool isLast)
		{
			// 컷씬 의상 변경 처리
			// 의상 관련도 먼저 처리하고 컷씬 진행에 필요한 업데이트를 한다.
			WardrobeModule wardrobeModule = Melvezo.GameSystem.FindModule<WardrobeModule>();
			if (wardrobeModule != null)
			{
				wardrobeModule.ExecuteReserves();
			}
			else
			{
				Debug.LogError("WardrobeModule not found");
			}

			List<Character> characters = characterViewModule.GetCharacters();
			foreach (Character character in characters)
			{
				character.UpdateCharacterParts();
			}

			Model.StoryStorage.SeenCutscenes.Add(cutsceneId);
			storyStorageModule.SaveNow();

			foreach (var characterId in Model.GameDB.TownCutsceneTable.IdMap[cutsceneId].CharacterArrangement)
			{
				CharacterViewModule.SaveCharacterArrangementInfo(characterId);
			}

			if (isLast)
			{
				// 캐릭터의 의상교체, 드레스 교체가 완료된 후에 작동시킨다
				townModule.ReapplyCurrentTownCharacter();
				TownCameraController.FocusDefaultCharacterInstantly();
			}

			new PlayCutsceneCompleted { CutsceneId = cutsceneId }.Dispatch();
		}

		/// <summary>
		/// The tutorial episode is chapter 1 episode 1.
		/// </summary>
		bool IsTutorialEpisode()
		{
			return Model.StoryStorage.CurrentAreaNumber == 1 && Model.StoryStorage.CurrentDayNumber == 1;
		}

		/// <summary>
		/// Sums Cost over the ids, skipping episode-first quests unless includeEpisodeFirst is set:
		/// A (first, 2), B (3) and C (4) give 7.
		/// </summary>
		int CalcSumOfQuestCost(List<string> questIds, bool includeEpisodeFirst = false)
		{
			int sumOfEpisodeChoiceCost = 0;

			foreach (string id in questIds)
			{
				if (!includeEpisodeFirst && Model.GameDB.QuestTable.IdMap[id].IsEpisodeFirst)
				{
					continue;
				}

				sumOfEpisodeChoiceCost += Model.GameDB.QuestTable.IdMap[id].Cost;
			}

			return sumOfEpisodeChoiceCost;
		}

		#endregion Internal Methods
	}
}
