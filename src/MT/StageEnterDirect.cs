/*
 * Runs the stage entry sequence once this entity is set up. Under Scouter it places the camera on
 * the first scene and deploys boosters straight away. Otherwise it shows the objective summary and
 * scrolls the camera from the last scene origin back to the first, then deploys boosters unless a
 * tutorial defers them. Deployment collects active cells in a fixed group order and places bombs
 * on them front first. The bombs come from stage counts, a stored stage bonus and three booster
 * flags. StageEnterBegin and StageEntered bracket the sequence, and DelayedDeployBoosters triggers
 * a deferred deploy.
 */
using Melvezo;
using Dest.Math;
using DG.Tweening;
using MT.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MT
{
    /// <summary>
    /// Owns the entry coroutine and the booster state that other code reads after entry.
    /// BoosterUsed and BoosterApplied exist only between OnSetup and OnCleanup.
    /// </summary>
    public class StageEnterDirect : ResettableEntity
    {
        [Injection]
        private Stage stage;

        [Injection]
        private Grid grid;

        [Injection]
        private StageData stageData;

        [Injection]
        private Adviser adviser;

        [Injection]
        private StageTutorial stageTutorial;

        [Injection]
        private StageCameraController cameraController;

        [Injection]
        private StageDirectorModule stageDirectorModule;

        [Injection]
        private ToyModule toyModule;

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas dialogCanvas;

        private const string ADD_BOOSTER_SOUND = "Boost2";
        private const string SHOW_STAGE_OBJECTIVE_START_SOUND = "level_task_start";
        private const string SHOW_STAGE_OBJECTIVE_END_SOUND = "level_task_close";
        private const string STAGE_START_SOUND = "Match3Target_jingle";

        /// <summary>
        /// Holds whichever entry coroutine EnterStage started, either the Scouter path or the
        /// normal path.
        /// </summary>
        [Managed]
        private Chore enterStageChore;

        /// <summary>
        /// Set only when a pending tutorial defers deployment. The DelayedDeployBoosters handler
        /// does nothing unless it is set. DeployBoosters clears it first, so a repeated message
        /// cannot deploy twice.
        /// </summary>
        private bool isDelayedBoosterDeploy;

        /// <summary>
        /// Index 0..2 maps to boosters 1..3. An entry becomes true only when that booster was
        /// placed and is not marked infinite.
        /// </summary>
        public bool[] BoosterUsed { get; protected set; }
        /// <summary>
        /// Index 0..2 maps to boosters 1..3. An entry becomes true whenever that booster's bombs
        /// were actually placed, infinite or not.
        /// </summary>
        public bool[] BoosterApplied { get; protected set; }
        /// <summary>
        /// Stays false until deployment finishes, is skipped, or is deferred and later run. The
        /// ActionCountChanged handler depends on it.
        /// </summary>
        public bool IsBoosterDeployed { get; protected set; }

        protected override bool OnSetup()
        {
            // The arrays are allocated before EnterStage, because the chores it starts write into
            // them later.
            BoosterUsed = new[] { false, false, false };
            BoosterApplied = new[] { false, false, false };

            EnterStage();
            return true;
        }

        protected override void OnCleanup()
        {
            // After cleanup the arrays are null, so reading them outside a setup/cleanup pair
            // fails.
            BoosterApplied = null;
            BoosterUsed = null;
            IsBoosterDeployed = false;
        }

        [Handler]
        private IEnumerator Handler(Dialog.Closing msg)
        {
            // Only the summary dialog shown during entry triggers this. The close sound plays,
            // then after half a game second the stage BGM starts.
            if (msg.Dialog is StageSummaryDialog)
            {
                SoundModule.PlaySound(SHOW_STAGE_OBJECTIVE_END_SOUND, 1f, 0.2f);

                yield return WaitFor.GameSeconds(0.5f);

                SoundModule.PlayBGM(stageData.PlayInfo.GetStageBGMName());
            }
        }

        [Handler]
        private IEnumerator Handler(DelayedDeployBoosters msg)
        {
            if (!isDelayedBoosterDeploy)
                yield break;

            // If a scene change is under way, deployment waits for the scene index to settle so
            // bombs land on the new scene.
            if (stageDirectorModule.IsChangingScene)
                yield return WaitFor.Message<StageDirectorModule.SceneIndexChanged>();

            // The stage is paused and input and the adviser are disabled for the whole deployment.
            // All three are restored afterwards in the reverse order.
            stage.IsPaused = true;
            adviser.SetActive(false, true);
            StageInputModule.IsEnabled = false;

            yield return DeployBoosters();

            stage.IsPaused = false;
            adviser.SetActive(true, true);
            StageInputModule.IsEnabled = true;
        }

        [Handler]
        private void Handler(Stage.ActionCountChanged msg)
        {
            // 이미 부스터 배치가 끝난 후라면
            if (IsBoosterDeployed &&
                !BasicStorage.UseStageBonus &&
                BasicStorage.StageBonusType != BonusType.None)
            {
                Debug.Log("Reset StageBonusType");
                BasicStorage.StageBonusType = BonusType.None;

                StorageModule.SaveNow<BasicStorage>();
            }
        }

        #region Internal Methods

        private void EnterStage()
        {
            if (Scouter.IsActive())
            {
                // (11,9) minus (1,1), halved, gives (5,4). This is the offset from a scene origin
                // to the centre of an 11 by 9 view.
                var cameraPos = (new Vector2(11, 9) - Vector2.one) / 2f;
                cameraController.Set(stageData.Scenes.First().Origin.ToVector2() + cameraPos);
                StageInputModule.IsEnabled = true;

                // The Scouter path skips the summary dialog, the camera scroll and the funnel
                // event.
                new StageEnterBegin().Dispatch();

                grid.SetActiveArea(stageDirectorModule.SceneIndex);

                enterStageChore = Chore.Execute(ScouterEnterChore);
            }
            else
            {
                // Both cleared flags are reset on every normal entry, before any play happens.
                TownPopupSequenceModule.IsMainStageCleared = false;
                TownPopupSequenceModule.IsRunwayStageCleared = false;

                if (stageData.PlayInfo.Group == "Main")
                {
                    // For example, stage 3 of the Main group sends Stage_03_Start.
                    Funnel.Send($"Stage_0{stageData.PlayInfo.StageNumber}_Start");
                }

                enterStageChore = Chore.Execute(StageEnterChore);
            }
        }

        private IEnumerator ScouterEnterChore()
        {
            yield return DeployBoosters();

            stage.IsPaused = false;
            new StageDirectorModule.StageEntered().DelayedDispatch(0.1f);
        }

        private IEnumerator StageEnterChore()
        {
            // stage init
            stage.IsPaused = true;

            // 실행할 시나리오에 따라 카메라 스크롤 시작 위치를 구한다
            Vector2 camPos;

            // A single scene at origin zero uses the stage size, capped at 11 by 9. For example, a
            // 7 by 12 stage gives (7,9) and an offset of (3,4). Any other layout uses the full 11
            // by 9 view.
            if (stageData.Scenes.Count > 1 || stageData.Scenes[0].Origin != PointI.Zero)
            {
                camPos.x = 11;
                camPos.y = 9;
            }
            else
            {
                camPos.x = Mathf.Min(stageData.Size.x, 11);
                camPos.y = Mathf.Min(stageData.Size.y, 9);
            }

            var cameraPos = (camPos - Vector2.one) / 2f;
            // The camera starts on the last scene; the scroll loop below walks back to the first.
            var lastOrigin = stageData.Scenes.Last().Origin.ToVector2();

            cameraController.Set(lastOrigin + cameraPos);
            StageInputModule.IsEnabled = false;

            // Handle State
            var objectives = EntitySystem.GetContainer<Objective>();
            // ElementAtOrDefault tolerates fewer than two objectives. A missing one is passed to
            // the dialog as a default ObjectiveInfo.
            var obj1 = objectives.ElementAtOrDefault(0);
            var obj2 = objectives.ElementAtOrDefault(1);
            var objectiveInfo0 = obj1 == null ? default(ObjectiveInfo) : obj1.Info;
            var objectiveInfo1 = obj2 == null ? default(ObjectiveInfo) : obj2.Info;

            // --- start
            new StageEnterBegin().Dispatch();

            // If a screen transition is still active, entry waits one frame, allows input blocking
            // and waits for the transition to finish before showing the dialog.
            if (TransitionManager.OnTransition)
            {
                yield return WaitFor.Update();

                InputBlockModule.Allow(true);
                yield return TransitionManager.TransitionOffWithWaiting();
            }

            // --- show summary
            var summary = StageSummaryDialog.Show(objectiveInfo0, objectiveInfo1,
                stageData.PlayInfo.IsDifficultStage(), DialogOptions.AutoClose | DialogOptions.NoBackground);

            SoundModule.PlaySound(STAGE_START_SOUND);
            SoundModule.PlaySound(SHOW_STAGE_OBJECTIVE_START_SOUND);
            new UICharacterEffect.Show
            {
                ShowLeftForce = true,
                ShowRight = false,
                LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
                LeftAnimation = CharacterAnimation.AnimType.Yes,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                SortingOrder = dialogCanvas.sortingOrder + 1
            }.Dispatch();

            // The dialog and character stay up for SummaryDisplayTime. The 0.3 second gap lets the
            // close start before the character is hidden.
            yield return WaitFor.Seconds(StageOptions.SummaryDisplayTime);

            summary.Close();
            yield return WaitFor.Seconds(0.3f);

            new UICharacterEffect.Hide().Dispatch();

            // --- wait for camera move ready
            yield return WaitFor.Seconds(StageOptions.StageStartDelay);

            // --- start camera move
            Vector2 fromDir = Vector2.zero, toDir;
            Vector2 nextPos;
            float time;

            // The extra 1.5 second pause happens only when there is something to scroll.
            if (1 < stageData.Scenes.Count)
                yield return WaitFor.Seconds(1.5f);

            // Runs from the second-to-last scene down to scene 0. Each step moves from the
            // previous origin to the next one and waits for MoveCompleted before starting the next
            // step.
            for (var i = stageData.Scenes.Count - 2; i > -1; i--)
            {
                nextPos = lastOrigin;
                lastOrigin = stageData.Scenes[i].Origin.ToVector2();

                toDir = (lastOrigin - nextPos).normalized;
                // A turn pause is added only when the direction changes. It is never added before
                // the first segment, where i equals Count - 2 and fromDir is still zero.
                if (i < stageData.Scenes.Count - 2 && !fromDir.Approximately(toDir))
                    yield return WaitFor.Seconds(StageOptions.ScrollTurnDelay);

                fromDir = toDir;

                var pos = lastOrigin + cameraPos;
                // Duration equals distance over speed. For example, 10 cells at a ScrollSpeed of 5
                // takes 2 seconds.
                time = Vector2.Distance(cameraController.CellPos, pos) / StageOptions.ScrollSpeed;

                // 씬스크롤 사운드
                SoundModule.PlaySound("ScreenShiftWind");

                cameraController.Move(stageData.Scenes[i].Origin, cameraPos, time);
                yield return WaitFor.Message<StageCameraController.MoveCompleted>();
            }

            // Activates the grid area only after the camera has arrived, using the director's
            // current scene index.
            grid.SetActiveArea(stageDirectorModule.SceneIndex);

            // deploy boosters
            if (Melvezo.EnumEx.HasFlag(stageData.PlayInfo.Specialty, StageSpecialty.BoosterNotAvailable))
            {
                // No bombs are placed and the stored stage bonus is left untouched.
                IsBoosterDeployed = true;
            }
            else
            {
                if (stageTutorial.HasNextTutorial(0))
                {
                    // Input and the stage are still resumed below. Bombs arrive only when
                    // DelayedDeployBoosters is dispatched, and IsBoosterDeployed stays false until
                    // then.
                    isDelayedBoosterDeploy = true;
                }
                else
                {
                    yield return DeployBoosters();
                }
            }


            // -- stage started.
            stage.IsPaused = false;
            adviser.SetActive(true, true);

            StageInputModule.IsEnabled = true;

            new StageDirectorModule.StageEntered().Dispatch();
        }

        /// <summary>
        /// Shuffles fromList in place, then appends only active cells. Order within each group is
        /// random, but groups keep the order of the calls.
        /// </summary>
        private void AppendActiveCells(List<PointI> targetList, List<PointI> fromList)
        {
            fromList.Shuffle();

            foreach (var cell in fromList)
            {
                if (grid.IsActive(cell))
                {
                    targetList.Add(cell);
                }
            }
        }

        /// <summary>
        /// Builds the target list, applies the stored stage bonus, then places stage-count bombs,
        /// booster 1, booster 2 and booster 3 in that order. Each bomb consumes the front cell of
        /// the list.
        /// </summary>
        private IEnumerator DeployBoosters()
        {
            isDelayedBoosterDeploy = false;

            // verified targets
            var verifiedBoosterTargets = new List<PointI>();
            var listToAppend = new List<PointI>();

            // [1] 블럭위,[2] 빈칸,[3] 지정컬러블럭->일단 지정컬러는 제외하고 나머지에 배치
            stageData.GetCells(CellType.Filled, listToAppend, true, true);
            AppendActiveCells(verifiedBoosterTargets, listToAppend);

            stageData.GetCells(CellType.Empty, listToAppend, true, true);
            AppendActiveCells(verifiedBoosterTargets, listToAppend);

            // 1) 해당 컬러 편중되지 않게 지정컬러 배치 prev
            stageData.GetCells(CellType.Color, listToAppend, true, true);
            // Color and Group cells are gathered before one shuffle, so they are mixed together.
            stageData.GetCells(CellType.Group, listToAppend, false);
            AppendActiveCells(verifiedBoosterTargets, listToAppend);

            // 2) 지정컬러 마지막 배치 
            stageData.GetCells(CellType.FilledLock, listToAppend, true, true);
            AppendActiveCells(verifiedBoosterTargets, listToAppend);

            // Fewer than four targets is only logged. Each placement below checks the remaining
            // count itself.
            if (verifiedBoosterTargets.Count < 4)
                Debug.LogError("부스터를 배치할 수 있는 위치가 4개 미만입니다. " + stageData.PlayInfo.StageFileName);

            if (Scouter.IsActive())
                new VerifiedBoosterTargetsCount { Count = verifiedBoosterTargets.Count }.Dispatch();

            var n = stageData.PlayInfo.Rocket; // 로켓 개수
            var b = stageData.PlayInfo.Butterfly; // 나비 개수
            var o = stageData.PlayInfo.Bomb; // 폭탄 개수
            var c = stageData.PlayInfo.Cube; // 큐브 개수

            if (BasicStorage.UseStageBonus)
            {
                // Turn3 and Turn5 add 3 or 5 actions after half a second instead of a bomb. The
                // other bonus types add one bomb of their kind to the counts.
                if (BasicStorage.StageBonusType == BonusType.Turn3 ||
                    BasicStorage.StageBonusType == BonusType.Turn5)
                {
                    yield return WaitFor.Seconds(0.5f);
                    yield return stage.AddActionCount(BasicStorage.StageBonusType == BonusType.Turn5 ? 5 : 3);
                }
                else if (BasicStorage.StageBonusType == BonusType.Rocket)
                {
                    n++;
                }
                else if (BasicStorage.StageBonusType == BonusType.Butterfly)
                {
                    b++;
                }
                else if (BasicStorage.StageBonusType == BonusType.Bomb)
                {
                    o++;
                }
                else if (BasicStorage.StageBonusType == BonusType.Cube)
                {
                    c++;
                }

                // Cleared and saved at once, so the same bonus is not applied on a later entry.
                BasicStorage.UseStageBonus = false;
                StorageModule.SaveNow<BasicStorage>();
            }

            // The half-second lead-in happens only if at least one counted bomb is requested.
            if (0 < n || 0 < b || 0 < o || 0 < c)
            {
                yield return WaitFor.GameSeconds(0.5f);
            }

            // 로켓
            for (var i = 0; i < n; i++)
            {
                // Once targets run out, the remaining iterations place nothing and do not wait.
                // Requests beyond the available cells are dropped.
                if (0 < verifiedBoosterTargets.Count)
                {
                    yield return WaitFor.GameSeconds(0.25f);

                    // Each rocket's orientation is chosen independently by a coin toss.
                    var randBomb = Melvezo.RandomEx.CoinToss() ? BombType.HorizontalRocket : BombType.VerticalRocket;

                    DeployBomb(randBomb, verifiedBoosterTargets);
                    if (!Scouter.IsActive())
                        Debug.LogFormat("로켓배치");
                }
            }

            // 나비
            for (var i = 0; i < b; i++)
            {
                if (0 < verifiedBoosterTargets.Count)
                {
                    yield return WaitFor.GameSeconds(0.25f);
                    DeployBomb(BombType.Homing, verifiedBoosterTargets);
                    if (!Scouter.IsActive())
                        Debug.LogFormat("나비배치");
                }
            }

            // 폭탄
            for (var i = 0; i < o; i++)
            {
                if (0 < verifiedBoosterTargets.Count)
                {
                    yield return WaitFor.GameSeconds(0.25f);
                    DeployBomb(BombType.Round, verifiedBoosterTargets);
                    if (!Scouter.IsActive())
                        Debug.LogFormat("폭탄배치");
                }
            }

            // 큐브
            for (var i = 0; i < c; i++)
            {
                if (0 < verifiedBoosterTargets.Count)
                {
                    yield return WaitFor.GameSeconds(0.25f);
                    DeployBomb(BombType.Cube, verifiedBoosterTargets);
                    if (!Scouter.IsActive())
                        Debug.LogFormat("큐브배치");
                }
            }

            // With no booster flags, deployment ends here, without the booster delay.
            if (!stageData.PlayInfo.UseBooster1 &&
                !stageData.PlayInfo.UseBooster2 &&
                !stageData.PlayInfo.UseBooster3)
            {
                IsBoosterDeployed = true;
                yield break;
            }

            // 부스터 딜레이
            yield return WaitFor.GameSeconds(0.5f);

            // 부스터1 - 나비 + 로켓
            if (stageData.PlayInfo.UseBooster1 && verifiedBoosterTargets.Count > 1)
            {
                yield return WaitFor.GameSeconds(0.25f);
                DeployBomb(BombType.Homing, verifiedBoosterTargets);

                yield return WaitFor.GameSeconds(0.25f);
                DeployBomb(Melvezo.RandomEx.CoinToss() ? BombType.HorizontalRocket : BombType.VerticalRocket,
                    verifiedBoosterTargets);
                BoosterApplied[0] = true;
                BoosterUsed[0] = !stageData.PlayInfo.InfiniteBooster1;
            }

            // 부스터2 - 큐브
            if (stageData.PlayInfo.UseBooster2 && verifiedBoosterTargets.Count > 0)
            {
                yield return WaitFor.GameSeconds(0.25f);
                DeployBomb(BombType.Cube, verifiedBoosterTargets);
                BoosterApplied[1] = true;
                BoosterUsed[1] = !stageData.PlayInfo.InfiniteBooster2;
            }

            // 부스터3 - 폭탄
            if (stageData.PlayInfo.UseBooster3 && verifiedBoosterTargets.Count > 0)
            {
                yield return WaitFor.GameSeconds(0.25f);
                DeployBomb(BombType.Round, verifiedBoosterTargets);

                yield return WaitFor.GameSeconds(0.5f);

                new UICharacterEffect.Show
                {
                    ShowLeftForce = true,
                    ShowRight = false,
                    LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
                    LeftAnimation = CharacterAnimation.AnimType.Change5,
                    LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                    SortingOrder = dialogCanvas.sortingOrder + 1
                }.Dispatch();

                yield return WaitFor.GameSeconds(1.52f);

                SoundModule.PlaySound("BonusCreate");
                HapticModule.TriggerHaptic(HapticType.DeployBomb);

                // Upgrades every level-1 round bomb on the board to level 2, including round bombs
                // placed earlier from stage counts or the bonus.
                foreach (var bombTile in EntitySystem.Enumerable<BombTile>())
                {
                    if (bombTile.BombType == BombType.Round &&
                        bombTile.Level == 1)
                    {
                        bombTile.AddLevel(1);
                        bombTile.UpdateSprite();
                        bombTile.Animator.PlayPopIn();

                        FXPlayer.PlayOneShot("FX/Prefab/Fx_bomb_change", Coordinates.CellToWorld(bombTile.Cell), 1.5f, 0f, 1f);
                    }
                }

                yield return WaitFor.GameSeconds(0.3f);

                new UICharacterEffect.Hide().Dispatch();

                // BoosterApplied[2] and BoosterUsed[2] are set only after the upgrade effect and
                // its closing waits finish.
                yield return WaitFor.GameSeconds(1f);

                BoosterApplied[2] = true;
                BoosterUsed[2] = !stageData.PlayInfo.InfiniteBooster3;
            }

            IsBoosterDeployed = true;
        }

        #endregion

        #region Deploy Bombs

        /// <summary>
        /// Dispatched on both entry paths before the grid area is activated.
        /// </summary>
        public class StageEnterBegin : MessageBase
        {
        }

        /// <summary>
        /// The handler acts on this only while a deferred deploy is pending.
        /// </summary>
        public class DelayedDeployBoosters : MessageBase
        {
        }

        /// <summary>
        /// Dispatched only under Scouter, carrying the number of cells gathered before any bomb is
        /// placed.
        /// </summary>
        public class VerifiedBoosterTargetsCount : MessageBase
        {
            public int Count;
        }

        /// <summary>
        /// The caller must ensure the list is non-empty. The front cell is removed, and the grid is
        /// locked while any existing tile there is exiled without animation and a level-1 bomb is
        /// spawned in its place.
        /// </summary>
        private void DeployBomb(BombType bombType, List<PointI> verifiedboosterTargets)
        {
            var appendPos = verifiedboosterTargets[0];
            verifiedboosterTargets.RemoveAt(0);
            grid.Lock(appendPos, stage, false);

            var tile = grid.GetTile(appendPos);
            if (tile != null)
                tile.Exile(stage, Tile.DestroyAnimation.None);

            var bombTile = BombTile.Spawn(bombType, 1);
            bombTile.Deploy(appendPos);
            FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Coordinates.CellToWorld(appendPos), 0.5f);
            SoundModule.PlaySound(ADD_BOOSTER_SOUND, 1f, 0f);
            HapticModule.TriggerHaptic(HapticType.DeployBomb);

            if (!Scouter.IsActive())
                Debug.LogFormat("DEPLOY BOOSTER {0}", bombType);

            grid.Unlock(appendPos, stage, false);
        }

        #endregion
    }
}
