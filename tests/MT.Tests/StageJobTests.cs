using System;
using System.Collections;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class StageJobTests
    {
        static Stage Stage => EntitySystem.Get<Stage>();

        static string Text(string path) => PlayerLoop.FindActive(path)?.GetComponent<UnityEngine.UI.Text>()?.text;

        /// <summary>A fresh install (no saves, a new player on the local server) with the tutorial off, from the title into the town (or, untouched, where the start leads).</summary>
        static void Run(Action check, bool touchTitle = true)
        {
            foreach (var dir in new[] { Application.persistentDataPath, "LocalServer" })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            Model.TutorialOptions.IsTutorialOn = false;
            UnityEngine.Random.InitState(2);
            try
            {
                JobRun.Start(() =>
                {
                    if (touchTitle)
                        Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                    for (int i = 0; i < 20 && !GameSystem.FindModule<TimeModule>().IsInitialized; i++)
                    {
                        Chore.Execute(ConnectionModule.WaitForLoginReturn());
                        JobRun.Frames(150);
                    }
                    JobRun.Frames(300);
                    JobRun.SkipCutscene();
                    Assert.Equal(AppStateModule.State.Town, JobRun.State);
                    try
                    {
                        check();
                    }
                    finally
                    {
                        new AppStateModule.ExitCall { ForceToReturnTitle = true }.Dispatch();
                        JobRun.Frames(600);
                    }
                });
            }
            finally
            {
                Model.TutorialOptions.IsTutorialOn = true;
            }
        }

        /// <summary>The play button, the prepare dialog's OK, the stage.</summary>
        static void PlayStage()
        {
            Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
            JobRun.Frames(120);
            Assert.IsType<StagePrepareDialog>(DialogModule.CurrentDialog);
            Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
            JobRun.Frames(600);
            Assert.Equal(AppStateModule.State.Stage, JobRun.State);
            Assert.Null(DialogModule.CurrentDialog);
        }

        static void CloseDialog(string name)
        {
            Assert.Equal(name, DialogModule.CurrentDialog?.GetType().Name);
            Assert.Null(JobRun.Do($"click UIRoot/DialogCanvas/{name}/CloseButton"));
            JobRun.Frames(300);
        }

        /// <summary>
        /// Swipes the board's first tile view (a corner tile) towards the board's inside, the way that makes a run of
        /// three if one does: the tiles swap; with a run it costs a move and the tile stays moved, without one the
        /// swap is undone for free.
        /// </summary>
        static void SwipeFirstTile()
        {
            for (int i = 0; i < 20 && !Stage.IsStable; i++)
                JobRun.Frames(60);
            var grid = EntitySystem.Get<Grid>();
            var view = PlayerLoop.FindActive("TileView");
            ColorTile a = null;
            foreach (ColorTile t in EntitySystem.Enumerable<ColorTile>())
                a = t.View.gameObject == view ? t : a;
            var cell = a.Cell;
            Assert.True((cell.x == 0 || cell.x == 6) && (cell.y == 0 || cell.y == 6));
            var steps = new[] { new PointI(cell.x == 0 ? 1 : -1, 0), new PointI(0, cell.y == 0 ? 1 : -1) };
            var step = steps[0];
            foreach (var s in steps)
                if (grid.GetTile(cell + s) is ColorTile b && Runs(grid, cell + s, a.TileColor, cell) | Runs(grid, cell, b.TileColor, cell + s))
                    step = s;
            var other = (ColorTile)grid.GetTile(cell + step);
            bool match = Runs(grid, cell + step, a.TileColor, cell) || Runs(grid, cell, other.TileColor, cell + step);
            int before = Stage.ActionCount;
            var swapped = WaitFor.Message<Judge.Swapped>();
            var undone = WaitFor.Message<Judge.SwapFailed>();
            Assert.Null(JobRun.Do($"drag TileView {step.x * 150} {-step.y * 150}"));
            JobRun.Frames(300);
            Assert.True(match ? swapped.IsTriggered : undone.IsTriggered);
            Assert.Equal(match ? before + 1 : before, Stage.ActionCount);
            Assert.Equal(match, grid.GetTile(cell) != a);
        }

        [Fact]
        public void J10_J11_J14_SwipeACornerFailContinueGiveUp()
        {
            Run(() =>
            {
                Assert.Equal("1", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
                PlayStage();
                Assert.Equal("20", Text("UIRoot/StageCanvas/TurnText"));
                Assert.Equal("15", Text("UIRoot/StageCanvas/Objectives/Objective0/CountText"));
                SwipeFirstTile();
                Assert.Equal((20 - Stage.ActionCount).ToString(), Text("UIRoot/StageCanvas/TurnText"));
                // The cell at the screen's centre takes a swipe under the difficulty overlay, which is only shown.
                Assert.NotNull(Text("UIRoot/DifficultyDebugCanvas/Text"));
                var centre = EntitySystem.Get<Grid>().GetTile(new PointI(3, 3)).View.gameObject;
                int n = 1;
                while (n < 100 && PlayerLoop.FindActive("TileView#" + n) != centre)
                    n++;
                Assert.Null(JobRun.Do($"drag TileView#{n} 150 0"));
                JobRun.Frames(300);

                // Out of moves: the continue dialog (900 coins) paid by an ad gives five moves and the stage goes on.
                new Stage.DevForceFinish { Success = false }.Dispatch();
                JobRun.Frames(600);
                Assert.Equal("900", Text("UIRoot/DialogCanvas/StageContinueDialog/OkButton/GoldValueText"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StageContinueDialog/AdWatchButton"));
                JobRun.Frames(600);
                Assert.Null(DialogModule.CurrentDialog);
                Assert.False(Stage.IsFinished);
                Assert.True(StageInputModule.IsEnabled);
                SwipeFirstTile();

                // Out of moves again: the continue dialog (now 1200), closed; the retry's prepare dialog, closed: back in town.
                new Stage.DevForceFinish { Success = false }.Dispatch();
                JobRun.Frames(600);
                Assert.Equal("1200", Text("UIRoot/DialogCanvas/StageContinueDialog/OkButton/GoldValueText"));
                CloseDialog("StageContinueDialog");
                CloseDialog("StagePrepareDialog");
                Assert.Equal(AppStateModule.State.Town, JobRun.State);
                Assert.Equal("1", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
            });
        }

        /// <summary>The dev clear (moves left) runs to its result: its coins, then OK back to the town and its next stage.</summary>
        static void ClearToTown(string gold, string next, bool movesLeft = false)
        {
            // The moves left turn into bombs of the stage's kinds (line bombs at stage 2), all on the board before they go off.
            int moves = EntitySystem.Get<Stage>().RemainActionCount, most = 0;
            Assert.True(JobRun.ClearToSummary(() => most = Math.Max(most, Bombs(t => t == BombType.Vertical || t == BombType.Horizontal))));
            if (movesLeft)
                Assert.InRange(most, moves / 2, int.MaxValue);
            if (gold != null)
                Assert.Equal(gold, Text("UIRoot/StageResultCanvas/Summary/GoldText"));
            Assert.Null(JobRun.Do("click " + JobRun.SummaryOk));
            for (int i = 0; i < 30 && JobRun.State != AppStateModule.State.Town; i++)
                JobRun.Frames(60);
            JobRun.Frames(300);
            Assert.Equal(AppStateModule.State.Town, JobRun.State);
            Assert.Equal(next, Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
        }

        static void BuyBooster(int slot, string price)
        {
            Assert.Null(JobRun.Do($"click UIRoot/DialogCanvas/StagePrepareDialog/BoosterGroup/Booster{slot}"));
            JobRun.Frames(120);
            Assert.Equal(price, Text("UIRoot/DialogCanvas/BoosterBuyDialog/OkButton/GoldValueText"));
            Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/BoosterBuyDialog/OkButton"));
            JobRun.Frames(180);
        }

        static int Bombs(Func<BombType, bool> kind)
        {
            int count = 0;
            foreach (BombTile tile in EntitySystem.Enumerable<BombTile>())
                count += tile.IsDeployed() && kind(tile.BombType) ? 1 : 0;
            return count;
        }

        [Fact]
        public void J10_J12_J15_StagesOneToThreeClearWithMovesLeftBoostersPlaceWhatWasBoughtPartnerSwapHolds()
        {
            Run(() =>
            {
                // A booster with none left opens its buy dialog (1300 coins); closed, the booster stays off.
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(120);
                var prepare = Assert.IsType<StagePrepareDialog>(DialogModule.CurrentDialog);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/BoosterGroup/Booster1"));
                JobRun.Frames(120);
                Assert.Equal("1300", Text("UIRoot/DialogCanvas/BoosterBuyDialog/OkButton/GoldValueText"));
                CloseDialog("BoosterBuyDialog");
                Assert.Same(prepare, DialogModule.CurrentDialog);
                Assert.False(prepare.UseBooster1);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                JobRun.Frames(600);
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);

                // Cleared: 50 coins in the result, then the town with the coins and the next stage; no heart spent.
                ClearToTown("50", "2");
                Assert.Equal(50, SyncResources.Coin);
                Assert.Equal(5, Heart.CurrentState.Count);

                // Stage 2 with booster 3 (a bomb) bought: a second round bomb, of level 2, is placed. Stages 2 and 3 cleared
                // with all their moves left: the moves become bombs that go off, the level 2 bomb twice, before the result.
                var add = Chore.Execute(Coins());
                for (int i = 0; i < 30 && !add.IsDone; i++)
                    JobRun.Frames(10);
                var inventory = GameSystem.FindModule<InventoryModule>().Client;
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(120);
                BuyBooster(3, "1900");
                Assert.Equal(new[] { 0, 0, 1 }, new[] { inventory.BoosterRnB, inventory.BoosterCube, inventory.BoosterBomb });
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                JobRun.Frames(1500);
                Assert.Equal(new[] { 0, 2, 0 }, new[] { Bombs(t => t == BombType.Cube), Bombs(t => t == BombType.Round), Bombs(t => t == BombType.Homing) });
                ClearToTown(null, "3", movesLeft: true);

                // Stage 3 with boosters 1 (butterfly and rocket) and 2 (a cube) bought: each is placed as bought. Given up.
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(120);
                BuyBooster(1, "1300");
                BuyBooster(2, "900");
                Assert.Equal(new[] { 1, 1, 1 }, new[] { inventory.BoosterRnB, inventory.BoosterCube, inventory.BoosterBomb });
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                JobRun.Frames(1500);
                Assert.Equal(new[] { 2, 0, 2, 3 }, new[] { Bombs(t => t == BombType.Cube), Bombs(t => t == BombType.Round), Bombs(t => t == BombType.Homing),
                    Bombs(t => t != BombType.Cube && t != BombType.Round && t != BombType.Homing) });
                new Stage.DevForceFinish { Success = false }.Dispatch();
                JobRun.Frames(600);
                CloseDialog("StageContinueDialog");
                CloseDialog("StagePrepareDialog");

                // Stage 3 again with the partner swapped in the prepare dialog: Jerome is kept and plays the stage.
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(120);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/CharacterSelector/ChangeButton"));
                JobRun.Frames(60);
                Assert.Equal((int)Common.PartnerCharacter.Jerome, Model.StashStorage.GetInt("SelectedCharacter"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                JobRun.Frames(600);
                Assert.Equal(Common.PartnerCharacter.Jerome, EntitySystem.Get<StageData>().PlayInfo.Partner);
                ClearToTown(null, "4");
            });
        }

        static IEnumerator Coins()
        {
            yield return WaitFor.Reply(new ServerDevModule.DevAddItemReq { Item = Common.ServerItem.NewCoin(5000) });
        }

        [Fact]
        public void J13_LockedItemShowsWhy()
        {
            Run(() =>
            {
                PlayStage();
                Assert.Null(JobRun.Do("click UIRoot/StageCanvas/ItemPanel/EraserButton/ItemButton"));
                JobRun.Frames(200);
                Assert.IsType<TutorialTextBoxDialog>(DialogModule.CurrentDialog);
                Assert.Equal(Model.I18N.GetText("tutorial_booster1Locked"), Text("UIRoot/DialogCanvas/TutorialTextBox/Box/Text"));
                Assert.Equal(0, Stage.ActionCount);
            });
        }

        [Fact]
        public void J13_HammerAndScissorsBoughtAndUsedOnTheBoardAreCountedOnTheServer()
        {
            Run(() =>
            {
                // The server's dev requests jump the player to stage 21, where the hammer opens, and give coins.
                var setup = Chore.Execute(JumpTo21());
                for (int i = 0; i < 300 && !setup.IsDone; i++)
                    JobRun.Frames(10);
                JobRun.Frames(600);
                for (int i = 0; i < 10 && DialogModule.CurrentDialog != null; i++)
                    CloseDialog(DialogModule.CurrentDialog.Tr.name);
                Assert.Equal("21", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
                PlayStage();
                JobRun.Frames(600);

                // None left: a tap buys one (3800 coins); the next tap takes it up, a tap on a tile uses it there.
                var inventory = GameSystem.FindModule<InventoryModule>();
                Assert.Null(JobRun.Do("click UIRoot/StageCanvas/ItemPanel/HammerButton/ItemButton"));
                JobRun.Frames(300);
                Assert.Equal(1, inventory.Server.Hammer);
                Assert.Equal(10000 - 3800, inventory.Server.Coin);
                // Escape puts it down (its count shows again) and a tap on a tile leaves it unused.
                const string count = "UIRoot/StageCanvas/ItemPanel/HammerButton/ItemButton/CountPanel";
                Assert.Null(JobRun.Do("click UIRoot/StageCanvas/ItemPanel/HammerButton/ItemButton"));
                JobRun.Frames(60);
                Assert.Null(PlayerLoop.FindActive(count));
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(60);
                Assert.NotNull(PlayerLoop.FindActive(count));
                Assert.Null(JobRun.Do("click TileView"));
                JobRun.Frames(120);
                Assert.Equal(1, inventory.Client.Hammer);
                Assert.Null(JobRun.Do("click UIRoot/StageCanvas/ItemPanel/HammerButton/ItemButton"));
                JobRun.Frames(60);
                var used = WaitFor.Message<ItemModule.UseFinished>();
                Assert.Null(JobRun.Do("click TileView"));
                JobRun.Frames(300);
                Assert.True(used.IsTriggered);
                Assert.Equal(0, inventory.Client.Hammer);
                Assert.Equal(0, inventory.Server.Hammer);
                Assert.Empty(Model.SyncStorage.Requests);

                // The scissors (3800) cut every tile of the tapped row but the bombs not set off, and the stage goes on to
                // its result; the difficulty overlay shows in the stage only.
                Assert.Null(JobRun.Do("click UIRoot/StageCanvas/ItemPanel/ScissorsButton/ItemButton"));
                JobRun.Frames(300);
                Assert.Equal(1, inventory.Server.Scissors);
                Assert.Null(JobRun.Do("click UIRoot/StageCanvas/ItemPanel/ScissorsButton/ItemButton"));
                JobRun.Frames(60);
                var row = new System.Collections.Generic.List<PointI>();
                var cut = new System.Collections.Generic.List<PointI>();
                GameSystem.Dispatcher.RegisterHandler((Action<ItemModule.UseFinished>)(m =>
                {
                    for (var cell = new PointI(0, m.Cell.y); EntitySystem.Get<Grid>().IsInside(cell); cell = cell + PointI.Right)
                        if (EntitySystem.Get<Grid>().GetTile(cell) is Tile t && !(t is BombTile b && !b.IsUsed))
                            row.Add(cell);
                }), null, HandlerPriority.Default, DispatchKind.Message, false);
                GameSystem.Dispatcher.RegisterHandler((Action<Tile.Destroyed>)(m => { if (m.OrderEntity is ScissorsStraightBomb) cut.Add(m.DestroyCell); }),
                    null, HandlerPriority.Default, DispatchKind.Message, false);
                Assert.Null(JobRun.Do("click TileView"));
                JobRun.Frames(300);
                Assert.NotEmpty(row);
                cut.Sort((a, b) => a.x - b.x);
                Assert.Equal(row, cut);
                Assert.Equal(0, inventory.Server.Scissors);
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/DifficultyDebugCanvas"));
                ClearToTown(null, "22");
                Assert.Null(PlayerLoop.FindActive("UIRoot/DifficultyDebugCanvas"));
            });
        }

        static IEnumerator JumpTo21()
        {
            yield return WaitFor.Reply(new Protocol.DevSetStageReq { StageNumber = 21 });
            yield return WaitFor.Reply(new ServerDevModule.DevAddItemReq { Item = Common.ServerItem.NewCoin(10000) });
            GameSystem.FindModule<ServerModule>().Close();
            yield return ServerModule.TryOpen();
        }

        [Fact]
        public void J44_BootToStageThroughThePrepareDialogOverTheTown()
        {
            GameSystem.Config["StageStart"] = "True";
            GameSystem.Config["StartStage"] = "Main_003";
            try
            {
                Run(() =>
                {
                    for (int i = 0; i < 30 && !(DialogModule.CurrentDialog is StagePrepareDialog); i++)
                        JobRun.Frames(60);
                    Assert.IsType<StagePrepareDialog>(DialogModule.CurrentDialog);
                    Assert.Equal(AppStateModule.State.Town, JobRun.State);
                    Assert.NotNull(PlayerLoop.FindActive("UIRoot/DialogCanvas/CharacterSelector"));
                    Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                    JobRun.Frames(600);
                    Assert.Equal(AppStateModule.State.Stage, JobRun.State);
                    Assert.Equal("Main_003", EntitySystem.Get<StageData>().PlayInfo.StageFileName);
                    Assert.NotNull(Text("UIRoot/DifficultyDebugCanvas/Text"));
                }, touchTitle: false);
            }
            finally
            {
                GameSystem.Config["StageStart"] = "False";
            }
        }

        /// <summary>Whether a tile of this colour put at cell makes a run of three (the cell it came from left out).</summary>
        static bool Runs(Grid grid, PointI cell, TileColor color, PointI from)
        {
            foreach (var axis in new[] { new PointI(1, 0), new PointI(0, 1) })
            {
                int count = 1;
                foreach (var sign in new[] { 1, -1 })
                    for (var p = new PointI(cell.x + axis.x * sign, cell.y + axis.y * sign); p != from && grid.GetTile(p) is ColorTile t && t.TileColor == color; p = new PointI(p.x + axis.x * sign, p.y + axis.y * sign))
                        count++;
                if (count >= 3)
                    return true;
            }
            return false;
        }
    }
}
