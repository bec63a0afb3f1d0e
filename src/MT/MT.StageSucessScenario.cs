/*
 * Runs the sequence after a stage is cleared as a state machine: Prepare, BasicGoldReward,
 * DeployBombs, UseBombs, DisplayResult and Ended. Prepare sends the finish message, analytics and
 * event counters, shows the clear dialog and starts the result canvas; when the canvas reports the
 * money box is showing, coin effects spread the base reward over random occupied cells. Remaining
 * moves are then turned into random bomb tiles on colour tiles, and bomb tiles are fired in waves
 * until none are active. Every coin awarded goes into goldValue, which the result canvas displays
 * and which is reported and banked when the summary hides. An ad-watch reward can double it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using Dest.Math;
using MT.Model;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class StageSuccessScenario : StageFinishScenario, IResettableEntity, IBombSpawnable
	{
		public enum State
		{
			Prepare,
			BasicGoldReward,
			DeployBombs,
			UseBombs,
			DisplayResult,
			Ended,
		}

		public class Completed : MessageBase
		{
		}

		private const string STAGE_CLEAR_SOUND = "LevelComplete_jingle";
		private const string STAGE_CLEAR_APPLAUSE_SOUND = "ClearApplause";
		private const string STAGE_BONUS_BGM = "StageBgm_Bonus";
		private const string BOMB_CREATE_SOUND = "BonusCreate";
		private const string STAGE_CLEAR_END_SOUND = "Match3WinLevel_jingle";

		/// <summary>
		/// Index i is turned into a BombType, and the value at i is the lowest Main-group stage
		/// that can receive that type. Index 0 is never read because the loops start at 1.
		/// </summary>
		private static readonly int[] RANDOM_DEPLOY_BOMB_LEVEL
			= new[] { int.MaxValue, 4, 2, 2, 3 };

		/// <summary>
		/// Maps a Main stage number to the booster index whose dialog is shown in the Ended state
		/// while the tutorial is on.
		/// </summary>
		private static readonly Dictionary<int, int> FREE_BOOSTER_TUTORIAL
			= new Dictionary<int, int>
			{
				{ 9, 0 },
				{ 11, 1 },
				{ 13, 2 },
				{ 7, 3 },
				{ 17, 4 },
				{ 21, 5 },
			};

		// Inspector managed
		[SceneObject("UIRoot/DialogCanvas")]
		private Canvas dialogCanvas;

		[SceneObject("2DRoot/Camera")]
		private Camera camera2D;

		[SceneObject("UIRoot/Camera")]
		private Camera cameraUI;

		// Injection
		[Injection]
		private SyncReportModule syncModule;

		[Injection]
		private ToyModule toyModule;

		[Injection]
		private StarStatus starStatus;

		[Injection]
		private PiggyBankModule piggyBankModule;

		[Injection]
		private StageData stageData;

		[Injection]
		private TurnCounter turnCounter;

		[Injection]
		private Grid grid;

		[Injection]
		private Stage stage;

		[Injection]
		private StageFinishDirect stageFinishDirect;

		[Injection]
		private TailorClassEventModule tailorClassEventModule;

		[Injection]
		private EventTicketStatus eventTicketStatus;

		// Field
		private FSM<State> fsm = new FSM<State>();
		private StageResultCanvas resultCanvas = new StageResultCanvas();

		/// <summary>
		/// Sum of all coins awarded in this scenario; every change is pushed to the result canvas
		/// through UpdateGold.
		/// </summary>
		private int goldValue;
		/// <summary>
		/// Bomb types GetRandomBomb may choose from, rebuilt on entering DeployBombs.
		/// </summary>
		private List<BombType> bombTypeList = new List<BombType>();
		/// <summary>
		/// Moves left when DeployBombs began; it caps how many bombs are thrown and is later
		/// reported to the sync module.
		/// </summary>
		private int remainActionCount;
		/// <summary>
		/// One chore per throw, so the last one can be awaited and all are cleaned up on re-entry
		/// or cleanup.
		/// </summary>
		private List<Chore> bombDeployChores = new List<Chore>();
		/// <summary>
		/// Bombs spawned during UseBombs that have not burst yet; any left when UseBombs ends still
		/// earn gold there.
		/// </summary>
		private HashSet<Bomb> spawnedBombs = new HashSet<Bomb>();

		/// <summary>
		/// Counts bomb-producing matches during UseBombs; the fifth raises the usable colour count.
		/// </summary>
		private int bombMatchCount;
		/// <summary>
		/// Ticket count read in Prepare before the event tracking changes, and handed to the result
		/// canvas.
		/// </summary>
		private int lastEventTicketCount;

        // Property
        private bool IsSkippable
		{
			// Skipping the result is allowed only from the configured stage number onward.
			get { return SyncResources.StageNumber >= StageOptions.ResultSkippableLevel; }
		}

		// Method
		public bool Setup()
		{
			BeginSetup();

			fsm.Setup(this, State.Prepare);

			return EndSetup();
		}

		protected override void OnCleanup()
		{
			// Chores still running from a bomb deploy are cleaned up before the lists are reset
			// for pool reuse.
			Smart.Cleanup<Chore>(ref bombDeployChores);

			fsm.Cleanup();
			resultCanvas.Cleanup();

			bombTypeList.Clear();
			spawnedBombs.Clear();
		}

		public override void Update()
		{
			fsm.Update();
			if (resultCanvas.IsInitialized)
				resultCanvas.Update();
		}

		// Prepare
		[FSM]
		private void Prepare(BeginState e)
		{
			// Star tracking is turned off with the current star value, so later star changes are
			// not followed while the result runs.
			starStatus.SetTrackMode(false, SyncResources.Star);
			lastEventTicketCount = SyncResources.EventTicket;

			new StageFinishDirect.StageTotallyFinished
			{
				StageGroup = stageData.PlayInfo.Group,
				StageNumber = stageData.PlayInfo.StageNumber,
				FinishType = FinishType.Success,
			}.Dispatch();

			// For Analytics tracking.
			if (stageData.PlayInfo.Group == "Main")
			{
				Funnel.Send($"Stage_0{stageData.PlayInfo.StageNumber}_Complete");
			}
			
			// A clear resets the run of consecutive failures.
			BasicStorage.ContinuousStageFailed = 0;
				
			if (stageData.PlayInfo.Group == "Main")
			{
				TownPopupSequenceModule.IsMainStageCleared = true;
			}
			else if (stageData.PlayInfo.Group.Contains("Repeat"))
			{
				TownPopupSequenceModule.IsRunwayStageCleared = true;
			}

			// 따로 이벤트 스테이지 단계별로 체크 로직이 관리되는게 별도로 있으므로 아래 단계에서 카운트 증가 
			if (stageData.PlayInfo.Group == "Main" ||
			    stageData.PlayInfo.Group.Contains("Repeat"))
			{
				// Win count and event flag are updated only outside Scouter and while the tailor
				// class event is on.
				if (!Scouter.IsActive() && tailorClassEventModule.IsEventOn())
				{
					// 여기 if문 안에서 최초로 Event Stage의 첫 클리어가 이루어지면 onEvent를 true로 세팅하는데.
					// 이 하나의 조건만으로는 이벤트 틈새 기간 중에 일반 스테이지에서 클리어할 때도 onEvent가 true가 되는 문제가 있다,
					// 이를 방지하기 위해 onEvent가 true가 되면 해당 정보를 로컬 스토리지에 저장해 둔 후 일반 스테이지 중에도 정보가 유지될 수 있도록 개선하였다
					tailorClassEventModule.SetEventOn();
					eventTicketStatus.SetTrackMode(false, lastEventTicketCount);
					// 여기서 Event Ticket 카운트를 올리는 이유는 이벤트 스테이지 중 클리어를 해야 의미있는 카운트가 되기 때문에 단계별 체크 로직 내에 포함하지 않고 별도로 분리함.
					tailorClassEventModule.AddWinCount();
				}
			}
		}

		[FSM]
		private IEnumerator Prepare(Updating e)
		{
			// Game time is used for this first wait, and real seconds for the pause after the
			// dialog.
			yield return WaitFor.GameSeconds(0.5f);
			SoundModule.StopBGM();
			SoundModule.PlaySound(STAGE_CLEAR_SOUND);
			SoundModule.PlaySound(STAGE_CLEAR_APPLAUSE_SOUND);

			new UICharacterEffect.Show
			{
				ShowLeftForce = true,
				LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
				LeftAnimation = CharacterAnimation.AnimType.Success,
				RightCharacterId = null,
				SortingOrder = dialogCanvas.sortingOrder + 1, // StageDirector 2D Canvas.
			}.Dispatch();

			StageDirectorModule.PlayVoice("LevelClear");

			ImagePrefabDialog levelClearDialog = ImagePrefabDialog.Show("UI/LevelClearDialog", 2);
			// The number text is looked up under whichever localized variant the selector has
			// active.
			GameObject selectedLocalized = levelClearDialog.Tr.GetComponent<UILocalizeSelector>().GetSelectedGameObject();
			Text numberText = selectedLocalized.transform.FindChildByPath<Text>("Num");
			TextExForLocalize.SetText(numberText, stageData.PlayInfo.GetStageTitle());

			yield return WaitFor.Seconds(1.5f);

			// The canvas is set up before its first step, and UpdateGold shows the current
			// goldValue.
			resultCanvas.Setup(stageData.PlayInfo.Kind == StageKind.Main, lastEventTicketCount);
			resultCanvas.NextStep();
			UpdateGold();
		}

		[FSM]
		private void Prepare(EndState e)
		{
			new StageFinishDirect.StageClearProcessing().Dispatch();
		}

		[FSM, Handler]
		private void Prepare(StageResultCanvas.MoneyboxDisplaying msg)
		{
			// Leaving Prepare here dispatches StageClearProcessing from its EndState.
			fsm.SwitchTo(State.BasicGoldReward);
		}

		// BasicGoldReward
		[FSM]
		private IEnumerator BasicGoldReward(Updating e)
		{
			// Stages the play info marks as difficult pay the larger configured coin reward.
			int rewardGold = stageData.PlayInfo.IsDifficultStage()
				? StageOptions.RewardCoinForDifficult
				: StageOptions.RewardCoinForBasic;

			var currentCells = grid.GetCells(FindOptions.CurrentAreaOnly | FindOptions.Occupied);
			// Picks a random number of effect cells, from 10 up to less than 20, both capped by
			// the occupied cell count. With no occupied cells effCount is 0 and the loop below
			// does not run.
			int effCount = Random.Range(Mathf.Min(10, currentCells.Count), Mathf.Min(20, currentCells.Count));
			currentCells.Shuffle();

			int goldUsed = 0;
			// Gold is spread so that after effect i the running total never passes
			// ceil((i+1)*average). With reward 10 and effCount 4 the average is 2.5, so the limits
			// are 3, 5, 8 and 10. The first effect takes 1 to 3 coins at random, and the last
			// takes whatever is left, so the effects add up to exactly rewardGold.
			float averageGold = (float)rewardGold / effCount;
			for (int i = 0; i < effCount; ++i)
			{
				float current = (i + 1) * averageGold;
				int possible = Mathf.Min(Mathf.CeilToInt(current), rewardGold) - goldUsed;
				// When the ceiling has not moved past what was already paid, this cell gets no
				// effect. With reward 3 over 10 cells the second cell's limit is still 1, so it is
				// skipped.
				if (possible == 0)
					continue;

				int gold = (i == effCount - 1) ? possible : Random.Range(1, possible + 1);
				goldUsed += gold;
				AddBonusGoldEffect(currentCells[i], gold);
				yield return WaitFor.Seconds(0.05f);
			}

			yield return Exit.SwitchTo(fsm, State.DeployBombs);
		}

		// DeployBombs
		[FSM]
		private void DeployBombs(BeginState e)
		{
			InitRandomDeployBombType(stageData.PlayInfo.StageNumber, stageData.PlayInfo.Group);

			// BombTile existence is read before any bombs are thrown, so the bonus music plays
			// only if bomb tiles already exist or a move was used.
			bool doStart = EntitySystem.IsExist<BombTile>();
			if (bombTypeList.Count > 0)
			{
				if (doStart || stage.ActionCount != stage.MaxActionCount)
					SoundModule.PlayBGM(STAGE_BONUS_BGM);
			}

			// Captured here because ConsumeActionCount lowers the stage's own counter during the
			// throws.
			remainActionCount = stage.RemainActionCount;
		}

		[FSM]
		private IEnumerator DeployBombs(Updating e)
		{
			var req = new GiftBox.DespawnRequest();
			// Gift boxes are despawned, and their reply awaited, before any throw begins.
			yield return WaitFor.Reply(req);

			// With no bomb types allowed or no moves left, nothing is thrown.
			if (bombTypeList.Count == 0 || remainActionCount == 0)
				yield return Exit.SwitchTo(fsm, State.UseBombs);

			// Without a colour tile there is nowhere to place a bomb, so bomb throwing is skipped
			// and play moves on to detonating the bombs already on the board.
			if (!EntitySystem.IsExist<ColorTile>())
				yield return Exit.SwitchTo(fsm, State.UseBombs);

			// 시퀀스로 던진 폭탄을 배치해야만 한다.
			// 그래서 색 타일아다 1회씩 던진다.
			// 색 타일들을 고려해서 던지는 것이 중요하다.
			var targetCells = new List<PointI>();
			foreach (ColorTile tile in EntitySystem.Enumerable<ColorTile>())
			{
				// Inactive tiles and tiles on locked cells are left out, so they never receive a
				// bomb.
				if (!tile.IsActive())
					continue;
				if (grid.IsLocked(tile.Cell, stage))
					continue;
				targetCells.Add(tile.Cell);
			}
			targetCells.Shuffle();

			Smart.Cleanup<Chore>(ref bombDeployChores);

			// One bomb per remaining move, limited by how many colour cells qualify. With 7 moves
			// and 4 cells, 4 bombs are thrown and 4 moves consumed.
			int deployBombCount = Mathf.Min(remainActionCount, targetCells.Count);
			for (int i = 0; i < deployBombCount; i++)
			{
				stage.ConsumeActionCount(1);

				var cell = targetCells[i];
				// Throws overlap: each chore runs on its own while the loop waits 0.2 s of game
				// time before starting the next.
				bombDeployChores.Add(Chore.Execute(DeployRandomBomb(cell)));
				yield return WaitFor.GameSeconds(0.2f);
			}

			if (bombDeployChores.Count > 0)
				yield return WaitFor.Chore(bombDeployChores.Last());

			yield return Exit.SwitchTo(fsm, State.UseBombs);
		}

		[FSM]
		private void DeployBombs(EndState e)
		{
			new StageFinishDirect.RemainTurnUseStepFinished().Dispatch();
			// The skip button appears only once all throws are over.
			if (IsSkippable)
				resultCanvas.ShowSkip();
		}

		// UseBombs
		[FSM]
		private IEnumerator UseBombs(Updating e)
		{
			var bombList = EntitySystem.GetContainer<BombTile>();
			// Rounds repeat while any bomb tile is still active, so bomb tiles created by the
			// explosions are fired in a later round.
			while (bombList != null && bombList.Count(tile => tile.IsActive()) > 0)
			{
				// Clearing IsUsed lets tiles that remain from the previous round be fired again.
				foreach (BombTile tile in bombList)
					tile.IsUsed = false;

				yield return WaitFor.GameSeconds(0.5f);

				// Homing bombs all fire together, then line and round bombs, then cubes. Those two
				// later waves fire one at a time, each waiting for its bomb to complete, and the
				// board must be stable between waves.
				yield return UseBombs(new BombType[] { BombType.Homing }, true);
				yield return WaitForStable();

				yield return UseBombs(new[] { BombType.Round, BombType.Horizontal, BombType.Vertical });
				yield return WaitForStable();

				yield return UseBombs(new[] { BombType.Cube });
				yield return WaitForStable();
			}

			// Flying bombs may still be bursting after the last wave; the result waits for all of
			// them.
			while (EntitySystem.IsExist<Bomb>())
				yield return WaitFor.Update();

			yield return WaitFor.GameSeconds(2);
			yield return Exit.SwitchTo(fsm, State.DisplayResult);
		}

		[FSM]
		private void UseBombs(EndState e)
		{
			// Every bomb tile still present adds its type's gold. Only those never fired also
			// count toward the bomb-use records.
			foreach (BombTile tile in EntitySystem.Enumerable<BombTile>())
			{
				if (!tile.IsUsed)
				{
					UserRecord.Increase(UserRecordType.UseBomb);
					if (tile.BombType == BombType.Homing)
						UserRecord.Increase(UserRecordType.UseButterfly);
				}

				goldValue += BombTypeToGold(tile.BombType);
			}

			// Bombs spawned but not yet burst still pay their gold when the state is left, for
			// example through a skip.
			foreach (Bomb bomb in spawnedBombs)
				goldValue += BombToGold(bomb);

			UpdateGold();
		}

		[FSM, Handler]
		private void UseBombs(StageResultCanvas.Skipped msg)
		{
			// Skipping works only from the stage number set in the options; otherwise the message
			// is ignored.
			if (IsSkippable)
				fsm.SwitchTo(State.DisplayResult);
		}

		[FSM, Handler]
		private void UseBombs(Bomb.Spawned msg)
		{
			// Tracks each bomb spawned in this state, so one that has not burst can still be paid
			// in the EndState.
			spawnedBombs.Add(msg.Bomb);
		}

		[FSM, Handler]
		private void UseBombs(Bomb.Bursted msg)
		{
			// Removal means the bomb is not paid again in the EndState.
			spawnedBombs.Remove(msg.Bomb);

			int gold = BombToGold(msg.Bomb);
			if (0 < gold)
				AddBonusGoldEffect(msg.Cell, gold);
		}

		[FSM, Handler]
		private void UseBombs(Match.MatchBegin msg)
		{
			if (msg.Match.BombType == BombType.None)
				return;

			++bombMatchCount;
			// Only the exact count 5 triggers this, so the colour count is set once even if more
			// bomb matches follow.
			if (bombMatchCount == 5)
				stageData.SetUsableColorCount(6);
		}

		// DisplayResult
		[FSM]
		private void DisplayResult(BeginState e)
		{
			// The stage is paused before the final result step of the canvas.
			stage.IsPaused = true;
			SoundModule.StopBGM(0.0f);

			resultCanvas.NextStep();
			SoundModule.PlaySound(STAGE_CLEAR_END_SOUND);
		}

		[FSM, Handler]
		private void DisplayResult(StageResultCanvas.ResultSummaryHiding msg)
		{
			if (!Scouter.IsActive())
			{
				// The report includes goldValue, so it holds only the coins gained before the
				// summary hides.
				syncModule.FinishStage(stageData,
					true,
					false,
					1,
					turnCounter.CurrentTurn,
					remainActionCount,
					stageFinishDirect.ContinueCount,
					goldValue,
					Heart.CurrentState
				);

				piggyBankModule.AddCoin(goldValue);

				const string IS_BONUS_MOVE_AVAILABLE_ON = "IsBonusMoveAvailableOn";
				string prefsKey = IS_BONUS_MOVE_AVAILABLE_ON + stageData.PlayInfo.Kind;
				// The stored bonus-move flag for this stage kind is removed, and storage is saved
				// right away only when a key was actually removed.
				if (StashStorage.RemoveInt(prefsKey))
					StorageModule.SaveNow<StashStorage>();
			}

			if (stageData.PlayInfo.Group == "Main"
			    && stageData.PlayInfo.StageNumber == 1)
			{
				Funnel.Send($"Stage_01_Reward");
			}

			StagePlayInfo playInfo = stageData.PlayInfo;
			if (playInfo.Group == "Main")
			{
				switch (playInfo.StageNumber)
				{
					case 1:
						NxAdsModule.TrackingEvent("04_STAGE01 COMPLETE");
						break;
					case 8:
						NxAdsModule.TrackingEvent("06_STAGE09 COMPLETE");
						break;
					case 22:
						NxAdsModule.TrackingEvent("07_STAGE23 ACHIEVED");
						break;
					case 71:
						NxAdsModule.TrackingEvent("08_STAGE72 ACHIEVED");
						break;
					case 209:
						NxAdsModule.TrackingEvent("09_STAGE210 ACHIEVED");
						break;
				}
			}
			else if (playInfo.Group == BasicStorage.RepeatStageGroup)
			{
				// Maps the stored repeat progress into 1..100: 1 stays 1, 101 becomes 1, 250
				// becomes 50. The counter advances only when the cleared stage is that current
				// one.
				int progress = (BasicStorage.RepeatStageCurrent - 1) % 100 + 1;
				if (playInfo.StageNumber == progress)
					++BasicStorage.RepeatStageCurrent;
			}
			else if (playInfo.IsNonstopStage())
				new NonstopEventDataManager.StageFinished { Success = stage.Success }.Dispatch();
		}

		[FSM, Handler]
		private void DisplayResult(StageResultCanvas.Ended msg)
		{
			fsm.SwitchTo(State.Ended);
		}

		// Ended
		[FSM]
		private IEnumerator Ended(Updating e)
		{
			var playInfo = stageData.PlayInfo;
			// The booster dialog shows only while the tutorial is on, for a Main-kind stage listed
			// in the table; the table lookup below cannot miss.
			if (TutorialOptions.IsTutorialOn && FREE_BOOSTER_TUTORIAL.ContainsKey(playInfo.StageNumber)
			                                 && playInfo.Kind == StageKind.Main)
			{
				int boosterIndex = FREE_BOOSTER_TUTORIAL[playInfo.StageNumber];
				var dialog = NewBoosterDialog.Show(boosterIndex,
					DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
				yield return dialog.WaitForClose();

				yield return WaitFor.Seconds(1);
			}

			if (stageData.PlayInfo.Kind == StageKind.Main && stageData.PlayInfo.StageNumber == 12)
				LimitedCostumeMenu.NeedAutoPopUp = true;

			SoundModule.StopSound(STAGE_CLEAR_END_SOUND);

			// Completed is dispatched as this state's exit; the final jingle is stopped before it.
			yield return Exitable.Dispatch(new Completed());
		}

		// Private
		private IEnumerator DeployRandomBomb(PointI cell)
		{
			// The stage is read at run time and may already be empty, since the throws start 0.2 s
			// apart.
			Tile tile = grid.GetTile(cell);
			// The cells are gathered before the deploys start 0.2 s apart, so by its turn the
			// cell's tile may be gone; no bomb is placed there then.
			if (tile == null)
				yield break;
			// The cell stays locked until the bomb is in place, so it is neither targeted again
			// nor used by other bombs in the meantime.
			grid.Lock(cell, stage);

			tile.Destroy(stage, DestroyType.Self, Tile.DestroyAnimation.Fade);
			// Destroyed messages for other tiles can arrive first, so the loop keeps waiting until
			// the message is for this tile or the tile is no longer active.
			while (tile.IsActive())
			{
				var wait = WaitFor.Message<Tile.Destroyed>();
				yield return wait;
				if (wait.Message.Tile == tile)
					break;
			}

			// DeployBombs only starts throws when the list is not empty, so this never draws from
			// an empty list.
			BombType randomBombType = GetRandomBomb();
			BombTile spawnedBomb = BombTile.Spawn(randomBombType);
			SoundModule.PlaySound(BOMB_CREATE_SOUND);
			HapticModule.TriggerHaptic(HapticType.DeployBomb);
			spawnedBomb.Deploy(cell);
			FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01",
				Coordinates.CellToWorld(cell), 0.5f, parent: "2DRoot");

			grid.Unlock(cell, stage);
		}

		private IEnumerator UseBombs(BombType[] useBombType, bool atOnce = false)
		{
			if (!EntitySystem.IsExist<BombTile>())
				yield break;

			var useBombTiles = new List<BombTile>();
			var useBombTilesLevel2 = new List<BombTile>();
			foreach (var tile in EntitySystem.Enumerable<BombTile>())
			{
				// Bombs on locked cells are left out, which includes cells still being filled by
				// DeployRandomBomb.
				if (!tile.IsActive() || grid.IsLocked(tile.Cell))
					continue;
				if (!useBombType.Contains(tile.BombType))
					continue;
				if (tile.IsUsed)
					continue;

				useBombTiles.Add(tile);
			}
			useBombTiles.Shuffle();

			// Tiles deployed after this point have a higher DeployOrder. They are left for the
			// next round of the outer loop, because they were created by this wave's explosions.
			int beginDeployOrder = stage.DeployedTileCount;
			foreach (var bombTile in useBombTiles)
			{
				// 본 프레임에서 파괴되어야 하는 타일이 파괴를 앞당겨서 의도하지 않는 타일을 파괴할 수 있다.
				// 따라서 반드시 시작 시에 로직을 사용해야 한다.
				if (!bombTile.IsActive() || bombTile.IsUsed || bombTile.DeployOrder > beginDeployOrder)
				{
					if (bombTile.DeployOrder > beginDeployOrder)
						Debug.LogFormat("Skipped reused tile -> {0}(cell={1}, deployOrder={3}) beginDeployOrder={2}", bombTile.BombType, bombTile.Cell, beginDeployOrder, bombTile.DeployOrder);
					continue;
				}

				if (1 < bombTile.Level)
					useBombTilesLevel2.Add(bombTile);

				bombTile.Use();
				var bomb = Bomb.Spawn(this, bombTile.BombType, bombTile.Cell);
				// With atOnce set, the bombs are spawned back to back without waiting for each to
				// complete.
				while (!atOnce && !bomb.IsCompleted)
					yield return WaitFor.Message<Bomb.Complete>();
				if (!atOnce)
					yield return WaitFor.GameSeconds(0.05f);
			}

			// 폭탄 타일이 레벨 2로 하나의 의도로 겹쳐진 상태를 잡아두는 처리
			// 이 부분이 없으면, 1, 2레벨인 2개 폭탄타일이 원샷때문에 동시에 발동되고,
			// 2레벨이었던 폭탄 타일 Level이 먼저 깎이면 레벨 1짜리 타일만 발동되는 부분이 있다.
			foreach (var bombTile in useBombTilesLevel2)
			{
				// Waits until each multi-level bomb tile has gone all the way down to level 0
				// before the next wave starts.
				while (0 < bombTile.Level)
					yield return WaitFor.Update();
			}
		}

		private IEnumerator WaitForStable()
		{
			// Returns at once when the stage is already stable, and otherwise waits for the
			// Stabled message.
			if (!stage.IsStable)
				yield return WaitFor.Message<Stage.Stabled>();
		}

		[Handler]
		private IEnumerator Handler(AdModule.WatchFinished msg)
		{
			if (!msg.Success)
				yield break;

			// Input stays blocked while goldValue counts up from its value to double that value
			// over 0.5 s of frame time.
			InputBlockModule.Block();

			SoundModule.PlaySound("Match3BonusGoldAppear");

			int from = goldValue;
			int to = goldValue * 2;

			var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				float t = tracker.IntervalRate01;
				goldValue = Mathf.RoundToInt(Mathf.Lerp(from, to, t));
				UpdateGold();
				yield return WaitFor.Update();
			}

			// The final value is set exactly, so rounding in the last frame cannot leave the total
			// short of double.
			goldValue = to;
			UpdateGold();

			InputBlockModule.Allow();
		}

		private void UpdateGold()
		{
			resultCanvas.Set(goldValue);
		}

		private void InitRandomDeployBombType(int stageNumber, string stageGroup)
		{
			bombTypeList.Clear();
			// Main stages unlock types by stage number: at stage 3, indices 2, 3 and 4 qualify
			// (limits 2, 2, 3) and index 1 (limit 4) does not. Other groups get all four types.
			if (stageGroup == "Main")
			{
				for (int i = 1; i < RANDOM_DEPLOY_BOMB_LEVEL.Length; i++)
				{
					if (RANDOM_DEPLOY_BOMB_LEVEL[i] <= stageNumber)
						bombTypeList.Add(i.IntToEnum32<BombType>());
				}
			}
			else
			{
				for (int i = 1; i < RANDOM_DEPLOY_BOMB_LEVEL.Length; i++)
				{
					bombTypeList.Add(i.IntToEnum32<BombType>());
				}
			}
		}

		private void AddBonusGoldEffect(PointI cell, int gold)
		{
			SoundModule.PlaySound("Match3BonusGoldAppear");

			Vector3 vec = Coordinates.CellToWorld(cell);

			// '월드 좌표의 어떤 점'을 UI에 연출할 경우,
			// 해당 점을 화면좌표 혹은 뷰좌표로 변환한 다음 UI 좌표계에서 네비게이션 하도록 해야 한다.
			// http://docs.unity3d.com/ScriptReference/Camera.WorldToViewportPoint.html
			Vector3 screenVec = camera2D.WorldToViewportPoint(vec);
			Vector3 wsPos_UI = cameraUI.ViewportToWorldPoint(screenVec);

			// 플라잉 파우더
			FXPlayer fxPlayer = FXPlayer.Spawn("FX/Prefab/Fx_result_coin", vec,
				duration: Random.Range(2f, 2.5f), parent: "2DRoot");
			if (fxPlayer != null)
			{
				ParticleSystem particle = fxPlayer.Fx.GetComponent<ParticleSystem>();
				ParticleSystem.EmissionModule emission = particle.emission;
				// The burst count is set to the coin amount, so the effect shows one particle per
				// coin.
				emission.burstCount = gold;
				fxPlayer.RunAndDespawn(2f);
			}

			// 코인 -> UI코인 연출
			FXPlayer coinFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_coin_get_01", wsPos_UI,
				1f, 0f, 1f, "UIRoot/StageEffectCanvas");
			if (coinFx != null)
			{
				coinFx.Fx.SetLayer("UI");
				coinFx.Fx.position = wsPos_UI;
			}

			// goldValue is raised here, so every coin effect also updates the total on the result
			// canvas.
			goldValue += gold;
			UpdateGold();

			SoundModule.PlaySound("Match3BonusGoldCount");
			HapticModule.TriggerHaptic(HapticType.StageDefault);
		}

		private BombType GetRandomBomb()
		{
			return bombTypeList[Random.Range(0, bombTypeList.Count)];
		}

		/// <summary>
		/// Pays by bomb class: homing and line bombs 1, round 2, cube 5, any other class 0. The
		/// amounts match those in BombTypeToGold.
		/// </summary>
		private int BombToGold(Bomb bomb)
		{
			if (bomb is HomingBomb)
				return 1;
			if (bomb is VerticalBomb || bomb is HorizontalBomb)
				return 1;
			if (bomb is RoundBomb)
				return 2;
			if (bomb is CubeBomb)
				return 5;

			return 0;
		}

		/// <summary>
		/// Gold for a bomb tile still on the board at the end of UseBombs, using the same amounts
		/// as BombToGold.
		/// </summary>
		private int BombTypeToGold(BombType type)
		{
			switch (type)
			{
				case BombType.Homing:
				case BombType.Vertical:
				case BombType.Horizontal:
					return 1;
				case BombType.Round:
					return 2;
				case BombType.Cube:
					return 5;
			}

			return 0;
		}
	}
}
