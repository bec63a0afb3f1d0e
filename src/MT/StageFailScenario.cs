/*
 * Runs the end-of-stage flow after a loss, a give-up or a stuck board as a coroutine state machine
 * whose state methods share the names of the State values. Setup picks the entry state from the
 * ScenarioType. Fail and GiveUp settle the board and the sound, then hand off to CheckContinue
 * (plain fails only) or to CheckRetry. CheckContinue sells extra moves priced by the finisher's
 * ContinueCount, CheckRetry reports the result and offers a retry with an optional recommended
 * booster, and Ended closes out. The outcome leaves the scenario only as a dispatched Continued,
 * Retried or Completed message, which StageFinishDirect handles.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Protocol;
using MT.Model;
using Dest.Math;

namespace MT
{
    /// <summary>
    /// Price tier for one continue: the coin cost, the moves added, the purchase kind passed to the
    /// purchase helper, and the boosters that StageFinishDirect turns into bombs on the board.
    /// BonusBoosters may be null, as in the first tier.
    /// </summary>
    public class ContinueInfo
    {
        public int Cost;
        public int BonusAction;
        public PurchaseKind Kind;
        public BoosterType[] BonusBoosters;
    }

    public class StageFailScenario : StageFinishScenario, IResettableEntity<StageFailScenario.ScenarioType>
    {
        /// <summary>
        /// Sent when the player bought or earned a continue; StageFinishDirect adds
        /// Info.BonusAction moves, deploys the bonus bombs and counts the continue.
        /// </summary>
        public class Continued : MessageBase
        {
            public ContinueInfo Info;
        }

        /// <summary>
        /// Sent when the player confirms the retry prepare dialog; the six flags are copied from
        /// that dialog into the next stage's play info.
        /// </summary>
        public class Retried : MessageBase
        {
            public bool UseBooster1;
            public bool UseBooster2;
            public bool UseBooster3;
            public bool InfiniteBooster1;
            public bool InfiniteBooster2;
            public bool InfiniteBooster3;
        }

        /// <summary>
        /// Sent from Ended when neither a continue nor a retry is taken; StageFinishDirect then
        /// leaves the stage.
        /// </summary>
        public class Completed : MessageBase
        { }

        /// <summary>
        /// Continue tiers indexed by how many continues this stage has had. Past the last entry the
        /// last tier repeats, so a sixth or later continue still costs 3300 coins.
        /// </summary>
        private static readonly ContinueInfo[] CONTINUE_INFOS =
        {
            new ContinueInfo()
            {
                Cost = 900,
                BonusAction = 5,
                Kind = PurchaseKind.MoreTurnLv1
            },
            new ContinueInfo()
            {
                Cost = 1200,
                BonusAction = 5,
                Kind = PurchaseKind.MoreTurnLv2,
                BonusBoosters = new[] { BoosterType.LineBomb }
            },
            new ContinueInfo()
            {
                Cost = 2000,
                BonusAction = 5,
                Kind = PurchaseKind.MoreTurnLv3,
                BonusBoosters = new[] { BoosterType.RoundBomb, BoosterType.Eraser }
            },
            new ContinueInfo()
            {
                Cost = 2800,
                BonusAction = 5,
                Kind = PurchaseKind.MoreTurnLv4,
                BonusBoosters = new[] { BoosterType.RoundBomb, BoosterType.CubeBomb }
            },
            new ContinueInfo()
            {
                Cost = 3300,
                BonusAction = 5,
                Kind = PurchaseKind.MoreTurnLv5,
                BonusBoosters = new[] { BoosterType.LineBomb, BoosterType.RoundBomb, BoosterType.CubeBomb }
            }
        };

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas dialogCanvas = default;

        [Injection]
        private SyncReportModule syncModule = default;
        [Injection]
        private StageDirectorModule directorModule = default;
        [Injection]
        private StagePlayDirect stagePlayDirect = default;
        [Injection]
        private StageFinishDirect stageFinishDirect = default;
        [Injection]
        private StageData stageData = default;
        [Injection]
        private TurnCounter turnCounter = default;
        [Injection]
        private Stage stage = default;
        [Injection]
        private AdModule adModule = default;

        private const string STAGE_FAILED_SOUND = "StageFailed_Jingle";
        private const string BUY5_TURN_SOUND = "BuyMoves";
        private const string STAGE_FAILED_END_SOUND = "Match3Lose_Jingle";

        /// <summary>
        /// Coroutine state machine owned by this scenario and stepped from Update; the [FSM]
        /// methods below are named after its State values.
        /// </summary>
        private FSM<State> fsm = new FSM<State>();

        /// <summary>
        /// Why the scenario started; it decides the entry state and whether the continue offer is
        /// made.
        /// </summary>
        public ScenarioType Type { get; private set; }

        public enum ScenarioType
        {
            Fail,
            GiveUp,
            /// <summary>
            /// Stuck follows the Fail path but skips the continue offer and the automatic booster
            /// recommendation.
            /// </summary>
            Stuck
        }

        public enum State
        {
            Fail,
            GiveUp,
            CheckContinue,
            CheckRetry,
            Ended
        }

        /// <summary>
        /// GiveUp enters the GiveUp state, while Fail and Stuck both enter Fail; the result of
        /// EndSetup is returned as the setup outcome.
        /// </summary>
        public bool Setup(ScenarioType scenarioType)
        {
            BeginSetup();

            Type = scenarioType;
            fsm.Setup(this, scenarioType == ScenarioType.GiveUp ? State.GiveUp : State.Fail);

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            // Tears down the state machine when the scenario is cleaned up.
            fsm.Cleanup(false);
        }

        public override void Update()
        {
            fsm.Update();
        }

        [FSM]
        private IEnumerator Fail(Updating e)
        {
            // Waits one game-time second before the fail jingle, one of two voice lines picked at
            // random, and the partner character pop-in.
            yield return WaitFor.GameSeconds(1f);

            SoundModule.StopBGM(0f);
            SoundModule.PlaySound(STAGE_FAILED_SOUND, 1f, 0f);
            StageDirectorModule.PlayVoice(UnityEngine.Random.value < 0.5f ? "DontGiveUp" : "ImSorry", 0.5f, true, false, 0f);

            new UICharacterEffect.Show()
            {
                ShowLeftForce = true,
                ShowRight = false,
                LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
                LeftAnimation = CharacterAnimation.AnimType.Suspicion,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                SortingOrder = dialogCanvas.sortingOrder + 1
            }.Dispatch();

            // Keeps the stage paused while the dialogs are open; StageFinishDirect unpauses it
            // after a continue. A Fail goes on to the continue offer, a Stuck straight to the
            // retry offer.
            stage.IsPaused = true;
            yield return Exit.SwitchTo(fsm, Type == ScenarioType.Fail ? State.CheckContinue : State.CheckRetry);
        }

        [FSM]
        private IEnumerator GiveUp(Updating e)
        {
            // A give-up arrives from the stage menu rather than through the stage-finish request,
            // which is where input is otherwise disabled, so input is switched off here.
            StageInputModule.IsEnabled = false;

            // Starts fresh accumulated-failure counting when this stage differs from the last one
            // played.
            if (BasicStorage.ContinuousPlayedStageId != stageData.PlayInfo.StageId)
            {
                BasicStorage.ContinuousPlayedStageId = stageData.PlayInfo.StageId;
                BasicStorage.AccumulatedStageFailed = 0;
            }

            // A give-up breaks the consecutive-fail streak. CheckRetry then raises it to 1, so a
            // give-up never reaches the threshold of 4 for the automatic booster offer.
            BasicStorage.ContinuousStageFailed = 0;

            // Lets cascades settle and collect animations finish before the music stops and the
            // retry step runs.
            yield return WaitForStable();
            yield return WaitForCollecting();
            SoundModule.StopBGM(0f);

            yield return Exit.SwitchTo(fsm, State.CheckRetry);
        }

        [FSM]
        private IEnumerator CheckContinue(Updating e)
        {
            var summary = SummarizeObjective();
            // Tier index is the continue count capped at the last entry: count 0 gives the
            // 900-coin tier, and count 7 gives min(7, 4) = 4, the 3300-coin tier.
            var continueInfo = CONTINUE_INFOS[Mathf.Min(stageFinishDirect.ContinueCount, CONTINUE_INFOS.Length - 1)];
            // An ad continue is offered only on the first tier, and only when the ad module
            // reports a LevelContinue ad available.
            bool adAvailable = (continueInfo.Kind == PurchaseKind.MoreTurnLv1) && adModule.IsAvailable(Common.AdKind.LevelContinue);
            var continueDialog = StageContinueDialog.Show(continueInfo.Cost, summary, continueInfo.BonusBoosters, stageData.PlayInfo, adAvailable, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return continueDialog.WaitForClose();

            if (continueDialog.IsConfirmed == true)
            {
                // adAvailable is checked first, so IsAdWatched is not consulted when no ad was
                // offered.
                bool adWatched = (adAvailable) && (continueDialog.IsAdWatched() == true);

                // A watched ad skips both the coin check and the purchase. Otherwise the player
                // must hold at least Cost coins; for example, 1200 coins exactly covers the second
                // tier.
                if ((adWatched == true) || (continueInfo.Cost <= SyncResources.Coin))
                {
                    if (adWatched == false)
                    {
                        var purchase = PurchaseHelper.WaitForPurchaseReturn(continueInfo.Kind);
                        yield return purchase;

                        // A failed purchase re-enters CheckContinue through a reserved call, so
                        // the continue dialog is shown again.
                        if (purchase.Value == false)
                        {
                            DPCModule.Reserve(0f, () => fsm.SwitchTo(State.CheckContinue, true));
                            yield break;
                        }
                    }

                    // Success path: restores the voices muted when the finish began, hides the
                    // character and resumes the stage music, using the intense track if play had
                    // switched to it.
                    SoundModule.PlaySound(BUY5_TURN_SOUND, 1f, 0f);
                    directorModule.VoiceMute = false;
                    new UICharacterEffect.Hide().Dispatch();
                    yield return WaitFor.GameSeconds(0.5f);

                    if (stagePlayDirect.IsPlayIntenseBGM == true)
                    {
                        SoundModule.PlayBGM("StageBgm_Intense");
                    }
                    else
                    {
                        SoundModule.PlayBGM(stageData.PlayInfo.GetStageBGMName());
                    }
                }
                else
                {
                    // Not enough coins: shows the coin purchase flow, then re-enters CheckContinue
                    // so the offer is made again with any coins just bought.
                    yield return DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin"), DialogOptions.AutoClose);

                    DPCModule.Reserve(0f, () => fsm.SwitchTo(State.CheckContinue, true));
                    yield break;
                }

                // Hands the chosen tier to StageFinishDirect, which cleans up this scenario and
                // grants the moves and bombs.
                yield return Exitable.Dispatch(new Continued() { Info = continueInfo });
            }
            else
            {
                // Declining the continue dialog, or tapping outside it, falls through to the retry
                // offer.
                yield return Exit.SwitchTo(fsm, State.CheckRetry);
            }
        }

        /// <summary>
        /// Entry step of CheckRetry: reports the final result, spends the reserved heart (or
        /// battery pack on nonstop stages) and sends the finish report to the sync module.
        /// </summary>
        [FSM]
        private void CheckRetry(BeginState e)
        {
            bool isGiveUp = (Type == ScenarioType.GiveUp);

            new StageFinishDirect.StageTotallyFinished()
            {
                StageGroup = stageData.PlayInfo.Group,
                StageNumber = stageData.PlayInfo.StageNumber,
                FinishType = isGiveUp ? FinishType.GiveUp : FinishType.Fail
            }.Dispatch();

            // Nonstop stages draw on battery packs and notify their event data; other stages draw
            // on hearts. stage.Success is passed in both cases.
            if (stageData.PlayInfo.IsNonstopStage() == true)
            {
                BatteryPack.CheckAndUseReserved(stage.Success, false);
                new NonstopEventDataManager.StageFinished()
                {
                    Success = stage.Success,
                }.Dispatch();
            }
            else
            {
                Heart.CheckAndUseReserved(stage.Success, false);
            }

            // 튜토리얼 스테이지의 경우: 게임을 포기하거나 턴수가 다 떨어진 경우에는 통신이 일어나면 안된다.
            if (directorModule.IsBoostersConsumed == true)
            {
                // The sync report runs only when IsBoostersConsumed is set. exchangeCount carries
                // the number of continues taken, and reward is passed as 0 for a loss.
                syncModule.FinishStage(stageData,
                                       success: false,
                                       giveUp: isGiveUp,
                                       progress: CalculateTotalProgress(),
                                       turn: turnCounter.CurrentTurn,
                                       actionCount: stage.RemainActionCount,
                                       exchangeCount: stageFinishDirect.ContinueCount,
                                       reward: 0,
                                       heart: Heart.CurrentState);
            }
        }

        /// <summary>
        /// Updating part of CheckRetry: either ends the scenario, or runs the retry offer with its
        /// optional booster recommendation.
        /// </summary>
        [FSM]
        private IEnumerator CheckRetry(Updating e)
        {
            var next = stageData.PlayInfo;

            // A retry needs one heart; with none, or on a stage that cannot be retried, the
            // scenario ends.
            bool heartEmpty = (Heart.CanUse(1) == false);

            if ((heartEmpty == true) ||
                (next.IsRetriableStage() == false))
            {
                /////////////
                // 하트 X //
                /////////////

                Heart.BuyAtTown = heartEmpty && (next.IsNonstopStage() == false);
                // Flags the town to offer a refill: hearts for normal stages, or battery packs for
                // nonstop stages when none is usable.
                BatteryPack.BuyAtTown = (BatteryPack.CanUse(1) == false) && (next.IsNonstopStage() == true);

                yield return Exit.SwitchTo(fsm, State.Ended);
            }
            else
            {
                //////////////////
                // 재도전 팝업 //
                //////////////////

                new UICharacterEffect.Animation()
                {
                    LeftCharacter = CharacterAnimation.AnimType.Sad,
                    LeftAnimationLoop = CharacterAnimation.AnimType.Standing
                }.Dispatch();

                // Both counters rise with each retry offer. ContinuousStageFailed drives the
                // booster recommendation, and AccumulatedStageFailed drives the town interaction
                // chosen on exit.
                BasicStorage.ContinuousStageFailed++;
                BasicStorage.AccumulatedStageFailed++;

                // Booster preselection for the prepare dialog, indexed 0 to 2; only the
                // recommended booster can be set here.
                Fixed3<bool> usedBoosters = new Fixed3<bool>();

                /////////////////////////
                // 자동 부스터 지원   //
                /////////////////////////

                if (Type != ScenarioType.Stuck &&
                    4 <= BasicStorage.ContinuousStageFailed &&
                    (next.Group != "Main" || 13 < next.StageNumber))
                {
                    // Threshold met (4 consecutive fails, not Stuck, and any non-Main stage or a
                    // Main stage above 13). The streak resets, so the offer comes back only after
                    // four more fails.
                    BasicStorage.ContinuousStageFailed = 0;

                    // Boosters eligible for recommendation: 3 for non-Main groups or Main stages
                    // above 22, 2 for stages 20 to 22, and 1 for stages 14 to 19. For example,
                    // Main stage 21 gives 2, so indices 0 and 1.
                    int boosterCount = ((next.Group != "Main") || (22 < next.StageNumber)) ? 3 :
                                       (19 < next.StageNumber) ? 2 : 1;

                    // Fallback pick, used when the player owns none of the eligible boosters.
                    int recommendBoosterIndex = UnityEngine.Random.Range(0, boosterCount);

                    // 부스터 선택
                    var boosterIndex = new List<int>();
                    // Collects the eligible booster indices the player holds at least one of; the
                    // shuffle then picks one of them at random.
                    for (int i = 0; i < boosterCount; ++i)
                    {
                        if (0 < SyncResources.BoosterIndexToCount(i))
                        {
                            boosterIndex.Add(i);
                        }
                    }

                    // 유더가 가지고 있는 부스터 중에서 하나를 추천
                    if (0 < boosterIndex.Count)
                    {
                        boosterIndex.Shuffle();
                        recommendBoosterIndex = boosterIndex[0];
                    }

                    // Confirming marks the recommended booster as used in the prepare dialog.
                    var boosterDialog = BoosterRecommendDialog.Show(recommendBoosterIndex, DialogOptions.AutoCloseChildDialog);
                    yield return boosterDialog.WaitForClose();

                    if (boosterDialog.IsConfirmed == true)
                    {
                        usedBoosters[recommendBoosterIndex] = true;
                    }
                }

                /////////////////////
                // 재도전 준비 창 //
                /////////////////////

                new UICharacterEffect.Hide() { Instant = true }.Dispatch();

                // Hides the character instantly, before the jingle, the voice line and the retry
                // prepare dialog.
                var title = next.GetStageTitle();
                SoundModule.PlaySound(STAGE_FAILED_END_SOUND, 1f, 0f);
                StageDirectorModule.PlayVoice(UnityEngine.Random.value < 0.5f ? "TryAgain" : "Sigh", 0.5f, true, false, 0f);

                var summary = SummarizeObjective();

                // Shows the first two objectives and the preselected boosters; the final booster
                // choices are read back from the dialog on confirm.
                var dialog = StagePrepareDialog.Show(title: title,
                                                     isRetry: true,
                                                     objective1: summary.Results[0].Info,
                                                     objective2: summary.Results[1].Info,
                                                     useBooster1: usedBoosters[0],
                                                     useBooster2: usedBoosters[1],
                                                     useBooster3: usedBoosters[2],
                                                     playInfo: next,
                                                     options: DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
                yield return dialog.WaitForClose();

                if (dialog.IsConfirmed == true)
                {
                    // Confirm dispatches Retried with the dialog's booster and infinite-booster
                    // flags; StageFinishDirect restarts the stage with them.
                    yield return Exitable.Dispatch(new Retried
                    {
                        UseBooster1 = dialog.UseBooster1,
                        UseBooster2 = dialog.UseBooster2,
                        UseBooster3 = dialog.UseBooster3,
                        InfiniteBooster1 = dialog.InfiniteBooster1,
                        InfiniteBooster2 = dialog.InfiniteBooster2,
                        InfiniteBooster3 = dialog.InfiniteBooster3,
                    });
                }
                else
                {
                    // Cancelling the retry ends the scenario.
                    yield return Exit.SwitchTo(fsm, State.Ended);
                }
            }
        }

        [FSM]
        private IEnumerator Ended(Updating e)
        {
            // Final state: tells StageFinishDirect to leave the stage.
            yield return Exitable.Dispatch(new Completed());
        }

        /// <summary>
        /// Returns at once when the board is already stable; otherwise waits for the next
        /// Stage.Stabled message.
        /// </summary>
        private IEnumerator WaitForStable()
        {
            if (stage.IsStable == false)
            {
                yield return WaitFor.Message<Stage.Stabled>();
            }
        }

        /// <summary>
        /// Polls every 0.2 game seconds until each collectable objective finishes collecting, one
        /// objective at a time.
        /// </summary>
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
        /// Copies the results of the first two objectives into a new summary; a missing objective
        /// leaves its slot as the summary created it.
        /// </summary>
        private ObjectiveSummary SummarizeObjective()
        {
            var objectiveContainer = EntitySystem.GetContainer<Objective>();

            var summary = new ObjectiveSummary();

            var objective0 = objectiveContainer.ElementAtOrDefault(0);
            if (objective0 != null)
            {
                summary.Results[0] = objective0.Result;
            }

            var objective1 = objectiveContainer.ElementAtOrDefault(1);
            if (objective1 != null)
            {
                summary.Results[1] = objective1.Result;
            }

            return summary;
        }

        /// <summary>
        /// Average piece progress over all objectives; for example, 0.5 and 1.0 average to 0.75.
        /// With no objectives, num stays 0 and the float division gives NaN.
        /// </summary>
        private float CalculateTotalProgress()
        {
            var total = 0f;
            var num = 0;

            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                num++;
                total += objective.GetPieceProgress();
            }

            return total / num;
        }
    }
}
