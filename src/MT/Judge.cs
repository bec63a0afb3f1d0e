using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Judges the player's moves: a swap stands only when it makes a match or moves a bomb, a
    /// double tap sets off a bomb; a board left without any move is shuffled.
    /// </summary>
    public class Judge : ResettableEntity
    {
        public class Swapped : MessageBase
        {
            public bool IsDevMode;
        }

        public class Burst : MessageBase
        {
            public PointI Cell;
        }

        public class CombineBomb : MessageBase
        {
            public PointI Cell;
        }

        public class SwapFailed : MessageBase
        {
        }

        public class MoveFailed : MessageBase
        {
        }

        public class Shuffled : MessageBase
        {
        }

        /// <summary>
        /// Whether the board holds a match right now.
        /// </summary>
        public class MatchTestAllQuery : QueryBase
        {
            public bool Matched;
        }

        [Injection] Grid grid;
        [Injection] MatchTester tester;
        [Injection] MatchManager matchManager;

        // Stage is set up after the judge, so it is looked up when needed.
        Stage stage { get { return EntitySystem.Get<Stage>(); } }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(StageInputModule.Swipe msg)
        {
            if (stage.IsFinished || stage.IsPaused)
                return;

            var from = msg.TargetCell;
            var to = msg.OtherCell;
            var tile = grid.GetTile(from);
            var other = grid.GetTile(to);
            if (!IsMovable(tile, from) || !grid.IsActive(to) || other != null && !IsMovable(other, to) || other == null && grid.IsLocked(to))
            {
                new MoveFailed().Dispatch();
                return;
            }

            tile.Swap(to);

            var bombA = tile as BombTile;
            var bombB = other as BombTile;
            if (bombA != null && bombB != null)
            {
                Fire(bombA, to);
                Fire(bombB, from);
                new CombineBomb { Cell = to }.Dispatch();
                return;
            }

            if (bombA != null || bombB != null)
            {
                if (bombA != null)
                    Fire(bombA, to);
                if (bombB != null)
                    Fire(bombB, from);
                new Swapped { IsDevMode = Model.StageOptions.FreeSwapMode }.Dispatch();
                return;
            }

            var resultA = tester.MatchTest(to, false, true, null);
            var resultB = tester.MatchTest(from, false, true, null);
            if (!resultA.Success && !resultB.Success)
            {
                if (Model.StageOptions.FreeSwapMode)
                {
                    new Swapped { IsDevMode = true }.Dispatch();
                    return;
                }

                // No match: the tiles go back.
                grid.GetTile(to).Swap(from);
                new SwapFailed().Dispatch();
                return;
            }

            if (resultA.Success)
                matchManager.SpawnMatch(resultA, true);
            if (resultB.Success)
                matchManager.SpawnMatch(resultB, true);
            new Swapped { IsDevMode = Model.StageOptions.FreeSwapMode }.Dispatch();
        }

        [Handler]
        void Handler(StageInputModule.DoubleTap msg)
        {
            if (stage.IsFinished || stage.IsPaused)
                return;

            var bombTile = grid.GetTile(msg.TargetCell) as BombTile;
            if (!IsMovable(bombTile, msg.TargetCell))
            {
                new MoveFailed().Dispatch();
                return;
            }

            Fire(bombTile, msg.TargetCell);
            new Burst { Cell = msg.TargetCell }.Dispatch();
        }

        /// <summary>
        /// A match about to run found a stronger one over its cells: it gives way to that one.
        /// </summary>
        [Handler]
        void Handler(Match.BetterResultFound msg)
        {
            var fast = msg.Match.FastExecute;
            msg.Match.Cancel();
            matchManager.SpawnMatch(msg.MatchTestResult, fast);
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            PointI cell, other;
            if (!stage.IsFinished && !FindMove(out cell, out other))
                Shuffle();
        }

        [Handler]
        bool Handler(MatchTestAllQuery query)
        {
            var cells = new List<PointI>(grid.ActiveCells);
            query.Matched = tester.MatchTest(cells).Count > 0;
            return true;
        }

        public void DevShuffleNow()
        {
            Shuffle();
        }

        bool IsMovable(Tile tile, PointI cell)
        {
            return tile != null && tile.IsKindOfIdleState() && !grid.IsLocked(cell) && (tile.IsSwapable() || tile is BombTile);
        }

        /// <summary>
        /// A used round bomb with levels left goes off again by itself when its timer runs out.
        /// </summary>
        [Handler]
        void Handler(BombTile.BurstSelf msg)
        {
            Bomb.Spawn(this, msg.Tile.BombType, msg.Tile.Cell);
        }

        void Fire(BombTile bombTile, PointI cell)
        {
            if (bombTile.Use())
                Bomb.Spawn(this, bombTile.BombType, cell);
        }

        /// <summary>
        /// Finds a swap that makes a match (or a bomb to set off); the board is left as it was.
        /// </summary>
        public bool FindMove(out PointI cell, out PointI other)
        {
            foreach (var c in grid.ActiveCells)
            {
                var tile = grid.GetTile(c);
                if (tile == null || grid.IsLocked(c))
                    continue;

                cell = other = c;
                if (tile is BombTile)
                    return true;
                if (!tile.IsSwapable())
                    continue;

                foreach (var o in new[] { c.NextRight, c.NextBottom })
                {
                    var near = grid.GetTile(o);
                    if (near == null || !near.IsSwapable() || grid.IsLocked(o))
                        continue;

                    grid.Swap(c, o);
                    var found = tester.MatchTest(c, false, true, null).Success || tester.MatchTest(o, false, true, null).Success;
                    grid.Swap(c, o);
                    if (found)
                    {
                        other = o;
                        return true;
                    }
                }
            }

            cell = other = Coordinates.INVALID_CELL;
            return false;
        }

        /// <summary>
        /// Deals the colour tiles out again until the board has a move and no match.
        /// </summary>
        void Shuffle()
        {
            var cells = new List<PointI>();
            foreach (var c in grid.ActiveCells)
            {
                var tile = grid.GetTile(c);
                if (tile is ColorTile && tile.IsKindOfIdleState() && !grid.IsLocked(c))
                    cells.Add(c);
            }

            PointI a, b;
            for (int retry = 0; retry < Model.StageOptions.StageShuffleRetryLimit; ++retry)
            {
                for (int i = cells.Count - 1; 0 < i; --i)
                    grid.Swap(cells[i], cells[Random.Range(0, i + 1)]);

                if (FindMove(out a, out b) && tester.MatchTest(new List<PointI>(cells)).Count == 0)
                    break;
            }

            new Shuffled().Dispatch();
        }
    }
}
