using System;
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

        /// <summary>A fresh install (no saves, a new player on the local server) with the tutorial off, from the title into the town.</summary>
        static void Run(Action check)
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
                    Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                    for (int i = 0; i < 20 && !GameSystem.FindModule<TimeModule>().IsInitialized; i++)
                    {
                        Chore.Execute(ConnectionModule.WaitForLoginReturn());
                        JobRun.Frames(150);
                    }
                    JobRun.Frames(300);
                    JobRun.SkipCutscene();
                    UnityEngine.Random.InitState(2);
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

        [Fact]
        public void J10_J11_J14_PlaySwipeFailRetryGiveUp()
        {
            Run(() =>
            {
                Assert.Equal("1", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
                PlayStage();
                Assert.Equal("20", Text("UIRoot/StageCanvas/TurnText"));
                Assert.Equal("15", Text("UIRoot/StageCanvas/Objectives/Objective0/CountText"));

                // Swipes from the board's middle: a swap that makes a run of three costs a move, one that does not is undone for free.
                var grid = EntitySystem.Get<Grid>();
                var camera = PlayerLoop.FindActive("2DRoot/Camera").GetComponent<Camera>();
                var from = PlayerLoop.ScreenPoint(PlayerLoop.FindActive("UIRoot/ScreenCanvas/ScreenPanel"));
                var cell = Coordinates.RoundToCell(Coordinates.ScreenToCellPos(from, camera));
                int matched = 0, failed = 0;
                foreach (var d in new[] { new Vector2(0, 150), new Vector2(150, 0), new Vector2(0, -150), new Vector2(-150, 0) })
                {
                    for (int i = 0; i < 20 && !Stage.IsStable; i++)
                        JobRun.Frames(60);
                    var step = Coordinates.ScreenToCellPos(from + d, camera) - Coordinates.ScreenToCellPos(from, camera);
                    var to = new PointI(cell.x + Math.Sign(Mathf.Round(step.x * 2)), cell.y + Math.Sign(Mathf.Round(step.y * 2)));
                    var a = grid.GetTile(cell) as ColorTile;
                    var b = grid.GetTile(to) as ColorTile;
                    if (a == null || b == null || a.TileColor == b.TileColor)
                        continue;
                    bool match = Runs(grid, to, a.TileColor, cell) || Runs(grid, cell, b.TileColor, to);
                    int before = Stage.ActionCount;
                    Assert.Null(JobRun.Do($"drag UIRoot/ScreenCanvas/ScreenPanel {d.x} {d.y}"));
                    JobRun.Frames(300);
                    Assert.Equal(match ? before + 1 : before, Stage.ActionCount);
                    if (!match)
                        Assert.Same(a, grid.GetTile(cell));
                    matched += match ? 1 : 0;
                    failed += match ? 0 : 1;
                }
                Assert.True(matched > 0 && failed > 0);
                Assert.Equal((20 - Stage.ActionCount).ToString(), Text("UIRoot/StageCanvas/TurnText"));
                Assert.True(Heart.ReserveUse);

                // Out of moves: the continue dialog (900 coins), closed; the retry's prepare dialog, closed: back in town, the heart spent.
                new Stage.DevForceFinish { Success = false }.Dispatch();
                JobRun.Frames(600);
                Assert.Equal("900", Text("UIRoot/DialogCanvas/StageContinueDialog/OkButton/GoldValueText"));
                CloseDialog("StageContinueDialog");
                CloseDialog("StagePrepareDialog");
                Assert.Equal(AppStateModule.State.Town, JobRun.State);
                Assert.Equal(4, Heart.CurrentState.Count);
                Assert.False(Heart.ReserveUse);
                Assert.Equal("1", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
            });
        }

        [Fact]
        public void J12_J15_BoosterBuyCanceledThenClearTheStage()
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
                new Stage.DevForceFinish { Success = true }.Dispatch();
                JobRun.Frames(600);
                Assert.Equal("50", Text("UIRoot/StageResultCanvas/Summary/GoldText"));
                Assert.Null(JobRun.Do("click UIRoot/StageResultCanvas/Summary/OkButton"));
                JobRun.Frames(600);
                Assert.Equal(AppStateModule.State.Town, JobRun.State);
                Assert.Equal(50, SyncResources.Coin);
                Assert.Equal("2", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
                Assert.Equal(5, Heart.CurrentState.Count);
            });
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
                Assert.Equal("tutorial_booster1Locked", Text("UIRoot/DialogCanvas/TutorialTextBox/Box/Text"));
                Assert.Equal(0, Stage.ActionCount);
            });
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
