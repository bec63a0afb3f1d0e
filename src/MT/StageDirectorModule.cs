/*
 * Directs a stage from entry to exit. It sets up, ticks each Update and cleans up the enter, play
 * and finish directors and the character effect. It scrolls the camera and the active grid area
 * scene by scene, either on a NextSceneCall or when flow control reaches its next-scene step and
 * the current scene's objectives are done. Voice lines go through one shared static message and a
 * mute timer, so a stoppable voice can be cut off or can block later stoppable ones. Once a turn
 * of at least 1 starts with boosters deployed, the boosters are reported to the sync module.
 */
using DestMath;
using Melvezo;
using MT.Common;
using MT.Jackpot;
using MT.Model;
using MT.Protocols;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	public class StageDirectorModule : Module
	{
		[Injection]
		private SyncReportModule syncModule;
		[Injection]
		private Stage stage;
		[Injection]
		private Grid grid;
		[Injection]
		private Judge judge;
		[Injection]
		private StageData stageData;
		[Injection]
		private Adviser adviser;
		[Injection]
		private TurnCounter turnCounter;
		[Injection]
		private StageCameraController cameraController;

		private const string VOICE_TEMPLATE = "Vox_{0}_{1}";

		public int SceneIndex
		{
			get;
			set;
		}

		public bool VoiceMute
		{
			get;
			set;
		}

		public bool IsChangingScene
		{
			get;
			set;
		}

		/// <summary>
		/// Only CheckBoosterComsumed sets this, and nothing here resets it, so boosters are
		/// reported at most once per module instance.
		/// </summary>
		public bool IsBoostersConsumed
		{
			get;
			private set;
		}

		private UICharacterEffect uiCharacterEffect = new UICharacterEffect();
		private StageEnterDirect stageEnterDirect = new StageEnterDirect();
		private StagePlayDirect stagePlayDirect = new StagePlayDirect();
		private StageFinishDirect stageFinishDirect = new StageFinishDirect();

		public class StageEntered : MessageBase { }			// 스테이지 입장을 알림
		public class SceneIndexChanged : MessageBase { public int SceneIndex; }

		public class PlayVoiceCall : MessageBase	
		{ 
			public string VoiceName;		// 보이스 이름은 외부에서 정한다
			public float Delay;				// 딜레이가 있으면, 딜레이 후에 연주한다.
			public bool Force;				// 강제로 발생시킨다는 의미
			public bool Stoppable;			// 보이스 재생이 끊겨도 되는지 여부
			public float MuteStoppable;		// 보이스 음소거는 이 이후에만 적용된다.
		}

		public class NextSceneCall : MessageBase { }

		/// <summary>
		/// Every PlayVoice call reuses this one instance and overwrites its fields before
		/// dispatching it.
		/// </summary>
		private static PlayVoiceCall playVoiceCall = new PlayVoiceCall();
		private static string lastVoice = string.Empty;
		/// <summary>
		/// While this timer's interval is still running, new stoppable voices are dropped. A
		/// non-zero MuteStoppable resets it to that length; it starts at 1 second.
		/// </summary>
		private static TimeTracker muteTimer = TimeTracker.Create(1f, ClockType.UnityFrameTime);
		
		public override void OnRegistered()
		{
			SceneIndex = 0;
			VoiceMute = false;

			uiCharacterEffect.Setup();
			stageEnterDirect.Setup();
			stagePlayDirect.Setup();
			stageFinishDirect.Setup();

			//상태 초기화
			new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None, IsInstant = true, FixCoinToRightPosition = true }.Dispatch();
		}

		public override void OnUnregistering()
		{
			uiCharacterEffect.Cleanup();
			stageEnterDirect.Cleanup();
			stagePlayDirect.Cleanup();
			stageFinishDirect.Cleanup();

			IsChangingScene = false;
		}

		public override void Update()
		{
			stageEnterDirect.Update();
			stagePlayDirect.Update();
			stageFinishDirect.Update();
		}

		[Handler]
		private void Handler(Stage.ActionCountChanged msg)
		{
			// 셔플 때는 영향이 없음
			if (!msg.UpdateDisplayOnly)
			{
				// With ActionCount 5 and MaxActionCount 5 this is false, so input and the adviser
				// are switched off. The stage is unpaused in either case.
				bool isActionLeft = msg.ActionCount < msg.MaxActionCount;
				StageInputModule.IsEnabled = isActionLeft;
				stage.IsPaused = false;
				adviser.SetActive(isActionLeft);
			}
		}

		[Handler]
		private void Handler(TurnCounter.TurnStart msg)
		{
			CheckBoosterComsumed();
		}

		[Handler]
		private IEnumerator Handler(PlayVoiceCall msg)
		{
			if (Scouter.IsActive())
			{
				yield break;
			}

			// For partner "A" and voice "Win" this gives "Vox_A_Win".
			string voice = string.Format(VOICE_TEMPLATE, stageData.PlayInfo.Partner, msg.VoiceName);
			if (VoiceMute == false || msg.Force == true)
			{
				// 뮤트 상태가 아닐 때 호출되면, 이전의 끊김이 허용된 보이스는 까버린다.
				if (msg.Stoppable == true)
				{
					// A stoppable voice that arrives before the interval from an earlier
					// MuteStoppable runs out is dropped, and the check happens before any delay.
					if (muteTimer.IsIntervalOver == false)
					{
						yield break;
					}
				}

				// 딜레이가 있으면, 딜레이 만큼 기다림
				if (msg.Delay > 0.0f)
				{
					yield return WaitFor.GameSeconds(msg.Delay);
				}

				// 이전 보이스가 있으면 지운다.
				if (lastVoice.IsNullOrEmpty() == false)
				{
					SoundModule.StopSound(lastVoice);
					lastVoice = null;
				}

				// 보이스 끊기는게 허락되면 보이스를 저장한다.
				if (msg.Stoppable == true)
				{
					lastVoice = voice;
				}

				// A zero value leaves the running mute interval untouched.
				if (msg.MuteStoppable != 0)
				{
					muteTimer.Reset(msg.MuteStoppable);
				}
				SoundModule.PlaySound(voice);
			}
			else
			{
				Debug.Log("Skip " + voice);
			}
		}

		private bool CheckObjectiveOnScene()
		{
			// If the index is past the last scene, the scene is treated as not complete.
			if (SceneIndex >= stageData.Scenes.Count)
			{
				Debug.LogError("SceneIndex가 범위를 벗어남");
				return false;
			}

			IcecreamObjective iceObj = null;
			// Looks for the first ice cream objective; whether one exists changes the rule below.
			foreach (var entity in EntitySystem.Enumerable<Objective>())
			{
				if (entity is IcecreamObjective)
				{
					iceObj = entity as IcecreamObjective;
					break;
				}
			}

			// A scene is done only when every objective is completed on it. When an ice cream
			// objective exists, unfinished bomb and color objectives are ignored.
			foreach (var entity in EntitySystem.Enumerable<Objective>())
			{
				if (false == entity.IsCompletedOnScene)
				{
					// 얼음집인 경우만 예외 처리
					if (iceObj == null || !(entity is BombObjective || entity is ColorObjective))
					{
						return false;
					}
				}
			}
			return true;
		}

		[RequestHandler(FlowControl.Step.NextScene)]
		private IEnumerator Handler(FlowControl.FlowControlRequest req)
		{
			// With 3 scenes and SceneIndex 2 there is no next scene, so the request is answered at
			// once.
			bool hasNextScene = (SceneIndex < stageData.Scenes.Count - 1);
			if (false == hasNextScene)
			{
				yield return Exit.Reply(req);
			}

			bool isSceneScrolled = false;
			// Keeps scrolling while each scene it reaches is already complete. For each step,
			// input is disabled, the coroutine waits for SceneIndexChanged, then waits one more
			// update.
			while (CheckObjectiveOnScene())
			{
				StageInputModule.IsEnabled = false;
				new NextSceneCall().Dispatch();
				yield return WaitFor.Message<SceneIndexChanged>();
				yield return WaitFor.Update();
				isSceneScrolled = true;
			}

			if (isSceneScrolled)
			{
				StageInputModule.IsEnabled = true;

				//씬 넘어간걸로 게임이 끝났을 수 있으니 게임클리어 확인
				var query = new Judge.MatchTestAllQuery();
				// Scrolling may finish the game. If the all-match test succeeds and reports a
				// match, the flow is told to Reset.
				if (query.Query() && query.Matched)
				{
					req.Control = FlowControl.Control.Reset;
				}
			}
			yield return Exit.Reply(req);
		}

		[Handler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(NextSceneCall msg)
		{
			// Beyond the last scene, the call only logs a warning.
			if (SceneIndex < stageData.Scenes.Count - 1)
			{
				yield return NextSceneChore();
			}
			else
			{
				Debug.LogWarning("다음 씬 없음 Current sceneIndex = " + SceneIndex);
			}
		}

		[DevCommand("MT STAGE", "스테이지 리로드")]
		private void ReloadStage()
		{
			new DebugMenuCanvasController.CloseCall().Dispatch();
			// Reloads the stage by rebuilding play info from the current stage's file name.
			StagePlayInfo playInfo = StagePlayInfo.CreateWithFileName(stageData.PlayInfo.StageFileName);
			new AppStateModule.StartStageCall { PlayInfo = playInfo }.Dispatch();
		}

		[DevCommand("MT STAGE", "스테이지 클리어")]
		private void ClearStage()
		{
			new Stage.DevForceFinish { Success = true }.Dispatch();
			new DebugMenuCanvasController.CloseCall().Dispatch();
		}

		[DevCommand("MT STAGE", "스테이지 실패")]
		private void StageFailed()
		{
			new Stage.DevForceFinish { Success = false }.Dispatch();
			new DebugMenuCanvasController.CloseCall().Dispatch();
		}

		[DevCommand("MT STAGE", "다음 씬으로")]
		private void TestNextScene()
		{
			new NextSceneCall().Dispatch();
		}

		[DevCommand("MT STAGE", "스테이지 나가기")]
		private void ExitStage()
		{
			new DebugMenuCanvasController.CloseCall().Dispatch();
			// false exits the stage; GoToTitle passes true to go to the title instead.
			stageFinishDirect.CallExit(false);
		}

		[DevCommand("MT STAGE", "타이틀로 나가기")]
		private void GoToTitle()
		{
			new DebugMenuCanvasController.CloseCall().Dispatch();
			stageFinishDirect.CallExit(true);
		}

		[DevCommand("MT STAGE", "LOCK 걸려있는 셀 확인")]
		private void CheckAllLockedCells()
		{
			grid.CheckAllLockedCells();
		}

		[DevCommand("MT STAGE", "스테이지 다시 섞기")]
		private void DevShuffleNow()
		{
			judge.DevShuffleNow();
		}

		// 보이스 관련
		public static void PlayVoice(string voiceName, float delay = 0f, bool force = false, bool stoppable = false, float muteStoppable = 0f)
		{
			// Fills the shared static message whose fields the PlayVoiceCall handler reads.
			playVoiceCall.VoiceName		= voiceName;
			playVoiceCall.Delay			= delay;
			playVoiceCall.Force			= force;
			playVoiceCall.Stoppable		= stoppable;
			playVoiceCall.MuteStoppable	= muteStoppable;
			playVoiceCall.Dispatch();
		}

		private IEnumerator NextSceneChore()
		{
			// IsChangingScene stays true for the whole scroll, and the adviser is hidden until the
			// new area is active.
			IsChangingScene = true;
			adviser.SetActive(false);

			// Waits for the board to settle before pausing it and moving the index.
			if (stage.IsStable == false)
			{
				yield return WaitFor.Message<Stage.Stabled>();
			}

			stage.IsPaused = true;
			this.SceneIndex++;

			// 시작 셀과 마지막 셀의 중간값으로 간다
			Vector2 centerOffset = (new Vector2(11, 9) - Vector2.one) / 2f;
			SceneInfo nextSceneInfo = stageData.Scenes[SceneIndex];
			Vector2 nextCell = (nextSceneInfo.Origin.ToVector2() + centerOffset);
			// The scroll time grows with distance: a distance of 10 at a scroll speed of 5 takes
			// 2.
			float interval = Vector2.Distance(cameraController.CellPos, nextCell) / StageOptions.ScrollSpeed;
			SoundModule.PlaySound("ScreenShiftWind");
			cameraController.Move(stageData.Scenes[SceneIndex].Origin, centerOffset, interval);
			yield return WaitFor.Message<StageCameraController.MoveCompleted>();

			HapticModule.TriggerHaptic(HapticType.UI, 0.0f);

			// The grid's active area switches only after the camera has finished moving.
			grid.SetActiveArea(SceneIndex);

			stage.IsPaused = false;
			adviser.SetActive(true);

			IsChangingScene = false;

			// Dispatched last, after unpausing. The next-scene flow loop waits for this message.
			new SceneIndexChanged { SceneIndex = SceneIndex }.Dispatch();
		}

		private void CheckBoosterComsumed()
		{
			if (IsBoostersConsumed)
			{
				return;
			}
			// Boosters are not reported before the turn counter reaches 1.
			if (turnCounter.CurrentTurn < 1)
			{
				return;
			}
			if (!stageEnterDirect.IsBoosterDeployed)
			{
				return;
			}

			IsBoostersConsumed = true;

			// 부스터 목록을 뽑아 서버에 보낸다
			List<ServerItem> consume = new List<ServerItem>();
			List<ServerItem> booster = new List<ServerItem>();
			// Each applied booster slot adds one item to booster; if that slot was also used, one
			// item is added to consume as well.
			for (int i = 0; i < stageEnterDirect.BoosterApplied.Length; ++i)
			{
				if (stageEnterDirect.BoosterApplied[i])
				{
					ServerItemType itemType = SyncResources.BoosterIndexToType(i);
					booster.Add(ServerItem.NewStackable(itemType, 1));
					if (stageEnterDirect.BoosterUsed[i])
					{
						consume.Add(ServerItem.NewStackable(itemType, 1));
					}
				}
			}

			// When Scouter is active no report is sent, though IsBoostersConsumed is already true,
			// so no later turn reports them either.
			if (!Scouter.IsActive())
			{
				syncModule.StartStage(stageData, consume, booster, Heart.CurrentState);
			}
		}
	}
}
