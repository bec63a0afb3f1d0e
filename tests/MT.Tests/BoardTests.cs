using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class BoardTests
    {
        /// <summary>Pumps GameSystem from the frame loop, as Execution does.</summary>
        public class Driver : MonoBehaviour
        {
            void Update()
            {
                GameSystem.Update();
                GameSystem.LastUpdate();
            }

            void LateUpdate()
            {
                GameSystem.LateUpdate();
                GameSystem.OnDisplaying();
                GameSystem.EndFrame();
            }
        }

        // No match on the board: R R G down column 0 and G G R down column 1 from row 2, so
        // swapping (0,4) and (1,4) makes three reds and three greens under two rows of tiles.
        const string BOARD = "\"BYGBY\", \"YBYGB\", \"RGBYG\", \"RGBYB\", \"GRYBY\"";

        static void Play(string rows, int moves, string objectives, System.Action<Stage, Grid> test, string extra = "", int seed = 1)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "{ \"MaxActionCount\": " + moves + ", \"UsableColorCount\": 4, \"Objectives\": [" + objectives + "], \"Rows\": [" + rows + "]" + extra + " }");
            UnityEngine.Random.InitState(seed);
            GameSystem.Initialize();
            GameSystem.AssemblyCatalog.Add<IModule>();
            GameSystem.AssemblyCatalog.Parse(typeof(StageDomain).Assembly);
            Model.GameDB.Initialize();
            var root = new GameObject("2DRoot");
            new GameObject("Stage").transform.SetParent(root.transform, false);
            var camera = new GameObject("Camera", typeof(Camera));
            camera.transform.SetParent(root.transform, false);
            var driver = new GameObject("Driver", typeof(Driver));
            var module = new DomainModule<StageDomain> { Domain = new StageDomain() };
            var modules = new IModule[] { new TimeModule(), new StagePlayStateModule(), new StageAdjustModule() };
            try
            {
                foreach (var m in modules)
                    GameSystem.RegisterModule(m);
                module.Domain.Setup(StagePlayInfo.CreateWithFileName(path, true));
                GameSystem.RegisterModule(module);
                PlayerLoop.RunFrames(5);
                test(EntitySystem.Get<Stage>(), EntitySystem.Get<Grid>());
            }
            finally
            {
                GameSystem.UnregisterModule(module);
                foreach (var m in modules)
                    GameSystem.UnregisterModule(m);
                Object.DestroyImmediate(driver);
                Object.DestroyImmediate(root);
                GameSystem.Cleanup();
                File.Delete(path);
            }
        }

        static void Swipe(int x, int y, int dx, int dy)
        {
            new StageInputModule.Swipe { TargetCell = new PointI(x, y), OtherCell = new PointI(x + dx, y + dy) }.Dispatch();
        }

        static TileColor ColorAt(Grid grid, int x, int y)
        {
            return grid.GetTile<ColorTile>(new PointI(x, y)).TileColor;
        }

        static void Settle(Stage stage)
        {
            for (int i = 0; i < 600 && !stage.IsStable; ++i)
                PlayerLoop.RunFrames(1);
            Assert.True(stage.IsStable);
        }

        static MatchTestResult Line(byte left, byte right, BombType bomb)
        {
            return new MatchTestResult { Origin = new PointI(3, 3), Success = true, MatchLeft = left, MatchRight = right, MatchHorizontal = true, BombType = bomb };
        }

        [Fact]
        public void StrongerMatchWins()
        {
            // Negative: the first is better. Bombs rank cube, round, line, homing; then length.
            var plain3 = Line(1, 1, BombType.None);
            var plain4 = Line(2, 1, BombType.None);
            var homing = Line(1, 1, BombType.Homing);
            var line = Line(2, 1, BombType.Vertical);
            var round = Line(1, 1, BombType.Round);
            var cube = Line(2, 2, BombType.Cube);
            Assert.True(MatchTestResult.Compare(plain3, new MatchTestResult()) < 0);
            Assert.True(plain3.Compare(plain4) > 0);
            Assert.True(plain4.Compare(homing) > 0);
            Assert.True(homing.Compare(line) > 0);
            Assert.True(line.Compare(round) > 0);
            Assert.True(cube.Compare(round) < 0);
            Assert.True(round.Compare(line) < 0);
            Assert.Equal(0, round.Compare(round));
        }

        [Fact]
        public void SwapWithoutMatchGoesBackAndCostsNoMove()
        {
            Play(BOARD, 5, "", (stage, grid) =>
            {
                Settle(stage);
                Swipe(3, 0, 1, 0);
                Settle(stage);
                Assert.Equal(TileColor.Blue, ColorAt(grid, 3, 0));
                Assert.Equal(TileColor.Yellow, ColorAt(grid, 4, 0));
                Assert.Equal(0, stage.ActionCount);

                // Moving into a cell off the board fails too.
                Swipe(0, 0, -1, 0);
                Settle(stage);
                Assert.Equal(TileColor.Blue, ColorAt(grid, 0, 0));
            });
        }

        [Fact]
        public void MatchClearsFallsRefillsAndWinsTheGoal()
        {
            // The top left tile is a butterfly (homing bomb), hovering as it waits.
            Play("\"mYGBY\", " + BOARD.Substring(BOARD.IndexOf(',') + 2), 5, "{ \"ObjectiveType\": \"Color\", \"ObjectiveValue\": 3, \"ObjectiveColor\": 0 }", (stage, grid) =>
            {
                Settle(stage);
                var top = grid.GetTile(new PointI(0, 0));
                var second = grid.GetTile(new PointI(0, 1));
                Swipe(0, 4, 1, 0);
                Settle(stage);

                Assert.Equal(1, stage.ActionCount);
                // The two tiles above the cleared reds fell three cells; every cell is filled again.
                Assert.Same(top, grid.GetTile(new PointI(0, 3)));
                Assert.Same(second, grid.GetTile(new PointI(0, 4)));
                // The butterfly is drawn on the cell it fell to, hovering there.
                Assert.Equal(Coordinates.CellToWorld(new PointI(0, 3)), top.View.transform.localPosition);
                PlayerLoop.RunFrames(30);
                Assert.Equal(Coordinates.CellToWorld(new PointI(0, 3)), top.View.transform.localPosition);
                Assert.Equal(25, grid.GetTiles<Tile>(false, FindOptions.Occupied).Count);
                Assert.True(stage.IsFinished);
                Assert.True(stage.Success);
            });
        }

        [Fact]
        public void RefilledTilesAreDrawnOnTheirCells()
        {
            // Swapping (5,0) and (6,0) makes a square of greens at (4,0)-(5,1): a butterfly is made and column 4 is refilled
            // from the top with its two cells empty, the first new tile falling on past the top cell.
            Play("\"YYRBGRG\", \"BGBBGGB\", \"YRGYBRY\"", 5, "", (stage, grid) =>
            {
                Settle(stage);
                Swipe(5, 0, 1, 0);
                Settle(stage);
                Assert.Equal(1, stage.ActionCount);
                foreach (var tile in grid.GetTiles<Tile>(false, FindOptions.Occupied))
                    Assert.Equal(Coordinates.CellToWorld(tile.Cell), tile.View.transform.localPosition);
            });
        }

        [Fact]
        public void StartWithEmptyCellsDrawsEachTileOnItsCell()
        {
            // Stage 3's layout: the tiles above the empty row are falling when the start's matches are swapped away (seed 2 swaps one).
            Play("\"*********\", \"*********\", \"**v***h**\", \"*********\", \"***...***\", \"*********\", \"**m***c**\", \"*********\", \"*********\"", 16, "", (stage, grid) =>
            {
                Settle(stage);
                foreach (var tile in grid.GetTiles<Tile>(false, FindOptions.Occupied))
                    Assert.Equal(Coordinates.CellToWorld(tile.Cell), tile.View.transform.localPosition);
            }, seed: 2);
        }

        [Fact]
        public void LastMoveWithoutTheGoalLoses()
        {
            Play(BOARD, 1, "{ \"ObjectiveType\": \"Color\", \"ObjectiveValue\": 50, \"ObjectiveColor\": 0 }", (stage, grid) =>
            {
                Settle(stage);
                Swipe(0, 4, 1, 0);
                Settle(stage);
                Assert.Equal(0, stage.RemainActionCount);
                Assert.True(stage.IsFinished);
                Assert.False(stage.Success);
            });
        }

        [Fact]
        public void FourInARowMakesALineBombThatClearsItsColumn()
        {
            // Swapping (1,1) and (1,2) lines up four reds on row 1; the vertical bomb lands on
            // the moved cell and, set off, clears column 1.
            const string rows = "\"GBYGB\", \"RYRRG\", \"BRGYB\", \"YGBGY\"";
            Play(rows, 5, "", (stage, grid) =>
            {
                Settle(stage);
                Swipe(1, 1, 0, 1);
                Settle(stage);
                var bomb = grid.GetTile<BombTile>(new PointI(1, 1));
                Assert.NotNull(bomb);
                Assert.Equal(BombType.Vertical, bomb.BombType);

                var column = new List<Tile>();
                for (int y = 0; y < 4; ++y)
                    column.Add(grid.GetTile(new PointI(1, y)));
                new StageInputModule.DoubleTap { TargetCell = new PointI(1, 1) }.Dispatch();
                Settle(stage);

                Assert.Equal(2, stage.ActionCount);
                for (int y = 0; y < 4; ++y)
                    Assert.DoesNotContain(grid.GetTile(new PointI(1, y)), column);
            });

            // A swipe as a rocket goes off down column 1: the greens it lines up there wait for the swap while the
            // rocket passes; their match keeps them and the board settles.
            Play("\"BvGBY\", " + BOARD.Substring(BOARD.IndexOf(',') + 2), 5, "", (stage, grid) =>
            {
                Settle(stage);
                new StageInputModule.DoubleTap { TargetCell = new PointI(1, 0) }.Dispatch();
                Swipe(0, 4, 1, 0);
                Settle(stage);
                Assert.Equal(2, stage.ActionCount);
            });
        }

        [Fact]
        public void MatchOverTheWireLightsTheBulb()
        {
            // A wire runs from the battery T at (0,1) to the bulb L at (4,1); swapping (2,1) and
            // (2,0) matches the three greens lying on it. In the second layout a second battery
            // below (1,1) gives a second path through the same cells; the bulb still lights once.
            const string rest = "{\"Cell\": {\"x\": 2, \"y\": 1}, \"Dir\": 12}, {\"Cell\": {\"x\": 3, \"y\": 1}, \"Dir\": 12}]";
            foreach (var (rows, firstDir) in new[] { ("\"RBGYR\", \"TGYGL\", \"GBYRG\"", 12), ("\"RBGYR\", \"TGYGL\", \"GTYRG\"", 14) })
                Play(rows, 5, "", (stage, grid) =>
                {
                    var lit = new List<PointI>();
                    GameSystem.Dispatcher.RegisterHandler((System.Action<BulbTile.TurnedOn>)(m => lit.Add(m.Cell)), null, HandlerPriority.Default, DispatchKind.Message, false);
                    Settle(stage);
                    Assert.Empty(lit);
                    Swipe(2, 1, 0, -1);
                    Settle(stage);
                    Assert.Equal(new[] { new PointI(4, 1) }, lit);
                }, ", \"Wires\": [{\"Cell\": {\"x\": 1, \"y\": 1}, \"Dir\": " + firstDir + "}, " + rest);
        }
    }
}
