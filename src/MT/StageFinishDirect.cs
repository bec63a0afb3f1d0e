/*
 * Drives the end of a stage, from the StageFinish flow-control request through to continuing,
 * retrying or leaving. The request handler disables input and dispatches DirectFinishCall.
 * DirectFinish then spawns a success or fail scenario, or under Scouter reports the result
 * straight to it. Scenario messages come back here: Continued grants moves and bombs and
 * dispatches StageContinued, which releases the waiting request handler; Retried restarts the
 * stage; Completed exits through the app state module. The scenario field holds the single active
 * scenario, and ContinueCount, reset on cleanup, sets the fail scenario's continue price tier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dest.Math;
using Melvezo;
using UnityEngine;
using MT.Protocol;
using MT.Model;

namespace MT
{
    public class StageFinishDirect : ResettableEntity, IBombSpawnable
    {
        /// <summary>
        /// Starts the finish flow. FailedByStuck forces the fail path with the Stuck scenario, even
        /// when the stage reports success.
        /// </summary>
        public class DirectFinishCall : MessageBase
        {
            public bool FailedByStuck;
        }

        public class StageClearProcessing : MessageBase
        { }

        /// <summary>
        /// Final result report, dispatched by the fail scenario's retry step and by the Scouter
        /// path here.
        /// </summary>
        public class StageTotallyFinished : MessageBase
        {
            public string StageGroup;
            public int StageNumber;
            public FinishType FinishType;
        }

        /// <summary>
        /// Dispatched after a continue is fully applied; the stage-finish request handler waits for
        /// it.
        /// </summary>
        public class StageContinued : MessageBase
        { }

        public class StageFailed : MessageBase
        { }

        public class RemainTurnUseStepFinished : MessageBase
        {
        }

        [Injection]
        private Stage stage = default;
        [Injection]
        private Grid grid = default;
        [Injection]
        private StageData stageData = default;
        [Injection]
        private StageDirectorModule directorModule = default;

        private const string BOMB_CREATE_SOUND = "BonusCreate";

        /// <summary>
        /// Number of continues taken on this stage, zero after cleanup; the fail scenario uses it
        /// to pick the price tier.
        /// </summary>
        public int ContinueCount { get; protected set; }

        /// <summary>
        /// The one active finish scenario. A non-null, initialized value stops a second finish or
        /// give-up from spawning another.
        /// </summary>
        private StageFinishScenario scenario;

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref scenario);
            ContinueCount = 0;
        }

        public override void Update()
        {
            // Steps every live finish scenario each frame, which drives their state machines.
            EntitySystem.Update<StageFinishScenario>();
        }

        [Handler]
        private IEnumerator DirectFinish(DirectFinishCall msg)
        {
            // Only starts when no scenario is running, so a repeated finish call is ignored.
            if ((scenario == null) || (scenario.IsInitialized == false))
            {
                // Failure counters restart when the stage differs from the one last played.
                if (BasicStorage.ContinuousPlayedStageId != stageData.PlayInfo.StageId)
                {
                    BasicStorage.ContinuousPlayedStageId = stageData.PlayInfo.StageId;
                    BasicStorage.ContinuousStageFailed = 0;
                    BasicStorage.AccumulatedStageFailed = 0;
                }

                // Voices stay muted through the finish; the fail scenario unmutes them after a
                // continue.
                directorModule.VoiceMute = true;

                // Under Scouter no scenario is spawned; the result goes straight to the Scouter
                // module.
                if (Scouter.IsActive() == true)
                {
                    SoundModule.StopBGM(0f);

                    var scouter = GameSystem.FindModule<Scouter>();

                    if (scouter != null)
                    {
                        new StageTotallyFinished()
                        {
                            StageGroup = stageData.PlayInfo.Group,
                            StageNumber = stageData.PlayInfo.StageNumber,
                            FinishType = stage.Success ? FinishType.Success : FinishType.Fail
                        }.Dispatch();

                        scouter.NextTest(stage.ActionCount, stage.Success);
                    }
                }
                else
                {
                    /////////////////////
                    // 수집 애니메이션 //
                    /////////////////////

                    yield return WaitForCollecting();

                    /////////////////////
                    // 라운드 종료처리 //
                    /////////////////////

                    if ((stage.Success == true) && (msg.FailedByStuck == false))
                    {
                        // A successful stage not flagged as stuck gets the success scenario; every
                        // other case gets a fail scenario of type Stuck or Fail.
                        scenario = EntityPool<StageSuccessScenario>.Spawn();
                    }
                    else
                    {
                        scenario = EntityPool<StageFailScenario>.Spawn(msg.FailedByStuck ? StageFailScenario.ScenarioType.Stuck : StageFailScenario.ScenarioType.Fail);
                    }
                }
            }
        }

        [RequestHandler(FlowControl.Step.StageFinish)]
        private IEnumerator Handler(FlowControl.FlowControlRequest req)
        {
            // Replies at once when the stage has not finished.
            if (stage.IsFinished == false)
            {
                yield return Exit.Reply(req);
            }

            // Input stays off through the finish dialogs and is turned back on only after a
            // continue.
            StageInputModule.IsEnabled = false;

            yield return Exitable.Dispatch(new DirectFinishCall());

            // A success replies with Stop. A loss waits for StageContinued, which only the
            // continue handler dispatches, and then re-enables input.
            if (stage.Success == true)
            {
                req.Control = FlowControl.Control.Stop;
                yield return Exit.Reply(req);
            }

            yield return WaitFor.Message<StageContinued>();

            StageInputModule.IsEnabled = true;

            yield return Exit.Reply(req);
        }

        [Handler]
        private void Handler(StageMenuCanvasController.GiveUpStage msg)
        {
            // Ignores a give-up while a scenario is already running.
            if ((scenario != null) && (scenario.IsInitialized == true))
            {
                return;
            }

            scenario = EntityPool<StageFailScenario>.Spawn(StageFailScenario.ScenarioType.GiveUp);
        }

        [Handler]
        private void Handler(StageSuccessScenario.Completed msg)
        {
            CallExit();
        }

        [Handler]
        private IEnumerator Handler(StageFailScenario.Continued msg)
        {
            // Frees the fail scenario first, then counts the continue, so the next loss is offered
            // the next price tier.
            Smart.Cleanup(ref scenario);
            ContinueCount++;

            // Adds the tier's bonus moves before any bombs; the first tier has no boosters, so the
            // null-conditional check skips deployment.
            yield return stage.AddActionCount(msg.Info.BonusAction);

            if (msg.Info.BonusBoosters?.Length > 0)
            {
                yield return DeployBombs(GetBombs(msg.Info.BonusBoosters));
            }

            // Unpauses the stage paused in the fail scenario's Fail state, then releases the
            // waiting request handler.
            stage.IsPaused = false;
            new StageContinued().Dispatch();
        }

        [Handler]
        private void Handler(StageFailScenario.Retried msg)
        {
            Smart.Cleanup(ref scenario);
            // Restarts the stage with the retry dialog's booster choices.
            CallStart(msg.UseBooster1, msg.UseBooster2, msg.UseBooster3, msg.InfiniteBooster1, msg.InfiniteBooster2, msg.InfiniteBooster3);
        }

        [Handler]
        private void Handler(StageFailScenario.Completed msg)
        {
            CallExit();
        }

        public void CallExit(bool force = false)
        {
            // Picks the town interaction before the exit call is dispatched.
            CheckAndReserveInteraction();

            new AppStateModule.ExitCall()
            {
                ForceToReturnTitle = force
            }.Dispatch();
        }

        private void CallStart(bool use1, bool use2, bool use3, bool infinite1, bool infinite2, bool infinite3)
        {
            // Copies the current play info without its extra data and overwrites only the booster
            // flags. The prepare dialog is skipped because the retry offer already showed one.
            var playInfo = StagePlayInfo.CreateWithOther(stageData.PlayInfo, withExtra: false);

            playInfo.UseBooster1 = use1;
            playInfo.UseBooster2 = use2;
            playInfo.UseBooster3 = use3;
            playInfo.InfiniteBooster1 = infinite1;
            playInfo.InfiniteBooster2 = infinite2;
            playInfo.InfiniteBooster3 = infinite3;

            new AppStateModule.StartStageCall
            {
                PlayInfo = playInfo,
                SkipPrepareDialog = true,
            }.Dispatch();
        }

        private IEnumerator DeployBombs(List<BombType> bombs)
        {
            // With no bombs, or no ColorTile entities, nothing is placed.
            if (bombs == null || bombs.Count == 0)
            {
                yield break;
            }

            if (EntitySystem.IsExist<ColorTile>() == false)
            {
                yield break;
            }

            var targetCells = new List<PointI>();

            // Candidate cells are active, unlocked color tiles.
            foreach (var tile in EntitySystem.Enumerable<ColorTile>())
            {
                if (tile.IsActive() == false || grid.IsLocked(tile.Cell, stage))
                {
                    continue;
                }

                targetCells.Add(tile.Cell);
            }

            targetCells.Shuffle();
            // Places no more bombs than there are candidate cells; for example, 3 bombs and 2
            // cells place only the first 2 bombs.
            var deployBombCount = Mathf.Min(bombs.Count, targetCells.Count);
            for (int i = 0; i < deployBombCount; ++i)
            {
                var cell = targetCells[i];

                var tile = grid.GetTile(cell);

                // The cell stays locked from the tile's destruction until the bomb is deployed on
                // it.
                grid.Lock(cell, stage);
                tile.Destroy(stage, DestroyType.Self, Tile.DestroyAnimation.Fade);

                // Destroyed messages for other tiles are skipped; the loop ends when this tile's
                // message arrives or the tile is no longer active.
                while (tile.IsActive() == true)
                {
                    var wait = WaitFor.Message<Tile.Destroyed>();
                    yield return wait;

                    if (wait.Message.Tile == tile)
                    {
                        break;
                    }
                }

                var spawnedBomb = BombTile.Spawn(bombs[i]);
                SoundModule.PlaySound(BOMB_CREATE_SOUND, 1f, 0);
                HapticModule.TriggerHaptic(HapticType.DeployBomb, 0f);
                spawnedBomb.Deploy(cell);
                FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Coordinates.CellToWorld(cell), 0.5f, "2DRoot");

                grid.Unlock(cell, stage);
            }
        }

        private IEnumerator WaitForCollecting()
        {
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                if (objective is CollectableObjective collectableObjective)
                {
                    while (collectableObjective.IsCollecting() == true)
                    {
                        yield return WaitFor.GameSeconds(0.2f);
                    }
                }
            }
        }

        /// <summary>
        /// LineBomb becomes a random horizontal or vertical bomb; any other booster without a case,
        /// such as Eraser, maps to None.
        /// </summary>
        private BombType ToBombType(BoosterType boosterType)
        {
            switch (boosterType)
            {
                case BoosterType.LineBomb: return RandomEx.CoinToss() ? BombType.Horizontal : BombType.Vertical;
                case BoosterType.RoundBomb: return BombType.Round;
                case BoosterType.CubeBomb: return BombType.Cube;
                default: return BombType.None;
            }
        }

        /// <summary>
        /// Drops boosters that have no bomb type; for example, RoundBomb and Eraser yield a single
        /// Round bomb.
        /// </summary>
        private List<BombType> GetBombs(BoosterType[] boosters)
        {
            var result = new List<BombType>();
            foreach (var booster in boosters)
            {
                var bomb = ToBombType(booster);
                if (bomb != BombType.None)
                {
                    result.Add(bomb);
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the town interaction reserved for the return. After a success it depends on past
        /// failures, which are then cleared; after a loss the counter is kept.
        /// </summary>
        private void CheckAndReserveInteraction()
        {
            if(stage.Success == true)
            {
                // Five or more failures before the clear, for example 6, reserve the hard-clear
                // event.
                if(5 <= BasicStorage.AccumulatedStageFailed)
                {
                    TownInteraction.ReservedInteraction = "event_level_clear_hard";
                }
                else
                {
                    TownInteraction.ReservedInteraction = null;
                }

                BasicStorage.AccumulatedStageFailed = 0;
            }
            else
            {
                // After a loss, the fail event is reserved when the accumulated count is a
                // multiple of 5 (including 0, as well as 5 or 10) and no hearts remain; otherwise
                // any reservation is cleared.
                if((BasicStorage.AccumulatedStageFailed % 5 == 0) && (Heart.CurrentState.Count == 0))
                {
                    TownInteraction.ReservedInteraction = "event_level_clear_fail";
                }
                else
                {
                    TownInteraction.ReservedInteraction = null;
                }
            }
        }
    }
}
