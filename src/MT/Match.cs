/*
 * Carries one detected match from locking to removal as a pooled entity driven by a
 * Nothing/Wait/Execute state machine. Setup expands the MatchTestResult into cells, rejects any
 * that are locked and enters Wait, which locks them and highlights bomb matches. The Wait
 * coroutine waits for idle tiles, settling neighbours and a configured delay, then re-tests and
 * either hands off a better result or moves to Execute. Execute destroys the tiles and counts
 * Tile.Destroyed messages until all are gone, then dispatches Complete. Cancel or a vanished tile
 * dispatches Canceled instead, and Cleanup unlocks and resets for reuse.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace MT
{
    public class Match : ResettableEntity<MatchTestResult>
    {
        /// <summary>
        /// When set, the Wait coroutine skips both the neighbour settle loop and the execute delay.
        /// It is cleared on cleanup so a pooled instance starts without it.
        /// </summary>
        public bool FastExecute;

        private enum State
        {
            Nothing,
            Wait,
            Execute,
        }

        /// <summary>
        /// Each message type below is held as a single reused instance per Match, so Match and any
        /// payload are assigned right before every dispatch rather than at construction.
        /// </summary>
        public class MatchMessageBase : MessageBase
        {
            public Match Match;
        }

        public class Setuped : MatchMessageBase
        {
        }

        public class CleaningUp : MatchMessageBase
        {
        }

        public class Prepared : MatchMessageBase
        {
        }

        public class MatchBegin : MatchMessageBase
        {
        }

        public class Complete : MatchMessageBase
        {
        }

        public class Canceled : MatchMessageBase
        {
        }

        public class DestroyCell : MatchMessageBase
        {
            public PointI Cell;
        }

        public class BetterResultFound : MatchMessageBase
        {
            public MatchTestResult MatchTestResult;
        }

        private FSM<State> fsm = new FSM<State>();

        [Injection]
        private Grid grid;
        [Injection]
        private Gravity gravity;
        [Injection]
        private MatchTester tester;

        public MatchTestResult Result { get; private set; }

        public PointI Origin => Result.Origin;

        public BombType BombType => Result.BombType;

        // [[ Cell List ]]
        public ReadOnlyCollection<PointI> Cells { get; private set; }

        /// <summary>
        /// Backing list for Cells. The read-only wrapper created on first setup views this list
        /// live, so later setups refill it without needing a new wrapper.
        /// </summary>
        private List<PointI> cellList = new List<PointI>();

        // [[ Tile List ]]
        private HashSet<Tile> waitTiles = new HashSet<Tile>();
        /// <summary>
        /// waitTiles holds the tiles captured at the end of Wait and destroyedTiles collects those
        /// reported destroyed. Equal counts mean Execute is finished.
        /// </summary>
        private HashSet<Tile> destroyedTiles = new HashSet<Tile>();

        // [[ Messages ]]
        private Setuped setupedMsg = new Setuped();
        private CleaningUp cleaningUpMsg = new CleaningUp();

        private Prepared preparedMsg = new Prepared();
        private MatchBegin matchBeginMsg = new MatchBegin();
        private Complete completeMsg = new Complete();
        private Canceled canceledMsg = new Canceled();
        private DestroyCell destroyCellMsg = new DestroyCell();

        private BetterResultFound betterResultFoundMsg = new BetterResultFound();

        // [[ Highlights ]]
        private List<Highlight> highlights = new List<Highlight>();

        public bool IsWaiting => fsm.CurrentState == State.Wait;

        /// <summary>
        /// Returns false, aborting setup, if any match cell is already locked. On success the match
        /// starts in Wait and announces Setuped.
        /// </summary>
        protected override bool OnSetup(MatchTestResult result)
        {
            Result = result;
            Cells = Cells ?? new ReadOnlyCollection<PointI>(cellList);

            Result.GetTiles(cellList);

            foreach (var cell in Cells)
            {
                if (grid.IsLocked(cell))
                {
                    Debug.LogError("매치에 잠겨있는 셀이 포함되어있음");
                    return false;
                }
            }

            fsm.Setup(this, State.Wait);

            setupedMsg.Match = this;
            setupedMsg.Dispatch();

            return true;
        }

        /// <summary>
        /// The order keeps data visible to listeners: the machine stops first, cells are unlocked
        /// while Cells still holds them, and CleaningUp is dispatched before cellList is emptied.
        /// </summary>
        protected override void OnCleanup()
        {
            fsm.Cleanup(false);

            if (Cells.Count > 0)
            {
                grid.Unlock(Cells, this, false);
            }

            cleaningUpMsg.Match = this;
            cleaningUpMsg.Dispatch();

            cellList.Clear();

            waitTiles.Clear();
            destroyedTiles.Clear();

            foreach (var highlight in highlights)
            {
                highlight.Stop(0.05f);
            }
            highlights.Clear();

            FastExecute = false;
        }

        public override void Update()
        {
            fsm.Update();
        }

        /// <summary>
        /// Terminal state after completion or cancel. It logs a warning on every frame it is still
        /// updated.
        /// </summary>
        [FSM(State.Nothing, Updating = true)]
        private void Nothing(Updating e)
        {
            Debug.LogWarning("Exist nothing match...!!");
        }

        [FSM(State.Wait, EnterState = true)]
        private void Wait(BeginState e)
        {
            // The owner is this match, and OnCleanup, Cancel and the Wait coroutine release the
            // cells with the same owner.
            grid.Lock(Cells, this, false);

            if (Result.BombType != BombType.None)
            {
                foreach (var cell in Cells)
                {
                    var highlight = EntityPool<Highlight>.Spawn();
                    highlight.ShowKeep(cell, 0.6f, 0.05f);
                    highlights.Add(highlight);
                }
            }
        }

        /// <summary>
        /// Coroutine for the whole Wait state. It waits for the matched tiles to be idle,
        /// optionally waits for neighbours to settle, waits the configured delay, then waits for
        /// idle again and re-tests before switching to Execute.
        /// </summary>
        [FSM(State.Wait, Updating = true)]
        private IEnumerator Wait(Updating e)
        {
            // wait for state
            var wait = true;
            while (wait)
            {
                // Re-checks every frame until a full pass finds all tiles idle. A missing tile is
                // treated as unexpected and cancels the match.
                wait = false;

                foreach (var cell in Cells)
                {
                    var tile = grid.GetTile(cell);
                    if (tile == null)
                    {
                        // unexpected!
                        fsm.SwitchTo(State.Nothing);
                        canceledMsg.Match = this;
                        yield return Exitable.Dispatch(canceledMsg);
                    }
                    else if (!tile.IsKindOfIdleState())
                    {
                        wait = true;
                        break;
                    }
                }

                yield return WaitFor.Update();
            }

            // wait for gravity
            var nearCells = new List<PointI>();
            // Collects the active neighbours of every match cell, without duplicates, except the
            // one lying in that cell's own gravity direction. For example, with gravity Bottom
            // only the top, right and left neighbours are gathered.
            foreach (var cell in Cells)
            {
                var gravityDir = gravity.GetGravityDir(cell);

                if (gravityDir != PointI.Up && grid.IsActive(cell.NextTop))
                    nearCells.AddIfNotExist(cell.NextTop);
                if (gravityDir != PointI.Right && grid.IsActive(cell.NextRight))
                    nearCells.AddIfNotExist(cell.NextRight);
                if (gravityDir != PointI.Bottom && grid.IsActive(cell.NextBottom))
                    nearCells.AddIfNotExist(cell.NextBottom);
                if (gravityDir != PointI.Left && grid.IsActive(cell.NextLeft))
                    nearCells.AddIfNotExist(cell.NextLeft);
            }

            var originTile = grid.GetTile(Result.Origin);

            var waitTime = 0f;
            // Player-action matches and Cube, Round or Homing bombs skip the settle wait entirely.
            var isGoodBomb = BombType == BombType.Cube || BombType == BombType.Round || BombType == BombType.Homing;

            wait = !Result.IsByPlayerAction && !isGoodBomb;
            // Each pass yields one frame, so once entered the wait lasts at least one frame. It
            // stops after MatchMaxWaitTime seconds of accumulated Time.deltaTime or as soon as
            // FastExecute is set. It keeps going while a gravity-active neighbour is empty, or
            // holds a non-idle tile of the origin tile's kind whose next gravity cell is occupied.
            while (wait && waitTime < Model.StageOptions.MatchMaxWaitTime && !FastExecute)
            {
                wait = false;
                foreach (var cell in nearCells)
                {
                    var gravityInfo = gravity.GetGravityInfo(cell);
                    if (!gravityInfo.Activated)
                        continue;

                    var tile = grid.GetTile(cell);
                    if (tile == null
                        || (tile.IsSameKindOfTarget(originTile)
                        && !grid.IsEmpty(gravity.GetNextCell(tile.Cell))
                        && !tile.IsKindOfIdleState()))
                    {
                        wait = true;
                        break;
                    }
                }
                yield return WaitFor.Update();

                waitTime += Time.deltaTime;
            }

            preparedMsg.Match = this;
            preparedMsg.Dispatch();

            if (!FastExecute)
            {
                if (BombType != BombType.None)
                {
                    yield return WaitFor.GameSeconds(Result.IsByPlayerAction ? Model.StageOptions.MatchExecuteDelayByPlayerActionForBomb : Model.StageOptions.MatchExecuteDelayForBomb);
                }
                else
                {
                    yield return WaitFor.GameSeconds(Result.IsByPlayerAction ? Model.StageOptions.MatchExecuteDelayByPlayerAction : Model.StageOptions.MatchExecuteDelay);
                }
            }

            // Snapshot of the tiles that will actually be destroyed. Cells that became empty are
            // left out, so waitTiles can be smaller than Cells.
            foreach (var cell in Cells)
            {
                var tile = grid.GetTile(cell);
                if (tile != null)
                {
                    waitTiles.Add(tile);
                }
            }

            while (waitTiles.Any(tile => !tile.IsKindOfIdleState()))
            {
                // If a captured tile has left the grid or become Unplaced, the match releases its
                // locks and cancels.
                if (waitTiles.Any(tile => grid.GetTile(tile.Cell) == null || tile.GetCurrentState() == Tile.State.Unplaced))
                {
                    // unexpected!
                    grid.Unlock(Cells, this, false);
                    canceledMsg.Match = this;
                    yield return Exitable.Dispatch(canceledMsg);
                }
                yield return WaitFor.Update();
            }

            // Re-tests after everything has settled. A positive Compare means the tester found a
            // strictly better result, which is passed on in BetterResultFound instead of executing
            // this one.
            var bestResult = tester.GetBestResult(Result, false, this);
            if (Result.Compare(bestResult) > 0)
            {
                betterResultFoundMsg.Match = this;
                betterResultFoundMsg.MatchTestResult = bestResult;
                yield return Exitable.Dispatch(betterResultFoundMsg);
            }

            fsm.SwitchTo(State.Execute);
        }

        /// <summary>
        /// Active only in Wait. A non-player match cancels when any of its tiles is droppable and
        /// its next gravity cell differs from its own, meaning that tile is about to move.
        /// </summary>
        [FSM(State.Wait)]
        [Handler]
        private void Wait(Grid.Unoccupied msg)
        {
            if (Result.IsByPlayerAction)
                return;

            foreach (var cell in Cells)
            {
                var tile = grid.GetTile(cell);

                var isDroppable = tile != null && tile.IsDroppable();
                var isFallingDown = cell != gravity.GetNextCell(cell);

                if (isDroppable && isFallingDown)
                {
                    Cancel();
                    break;
                }
            }
        }

        [FSM(State.Execute, EnterState = true)]
        private void Execute(BeginState e)
        {
            foreach (var highlight in highlights)
            {
                highlight.Stop(0.5f);
            }
            highlights.Clear();

            if (BombType != BombType.None)
            {
                new FlashTileLight().Setup(new FlashTileLight.Option
                {
                    Position = Origin.ToVector2(),
                    Color = new Color(0.1f, 0.5f, 0.75f, 1f),
                    Range = new RangeI(1, 4),
                    LifeTime = 0.5f,
                    Delay = 0.0f,
                    Intensity = 0.9f,
                });
            }

            foreach (var tile in waitTiles)
            {
                destroyCellMsg.Cell = tile.Cell;

                // A match of more than three cells gathers its destruction toward Origin with the
                // landing effect. A three-cell match destroys each tile in place.
                var match4 = Cells.Count > 3;
                var anim = match4 ? Tile.DestroyAnimation.WhiteWithLandingEffect : Tile.DestroyAnimation.White;
                var anchor = match4 ? Origin : tile.Cell;

                tile.Destroy(this, DestroyType.Match, anim, anchor, anchor);

                destroyCellMsg.Match = this;
                destroyCellMsg.Dispatch();
            }

            matchBeginMsg.Match = this;
            matchBeginMsg.Dispatch();

            // Neighbours are pulled only when this match creates a bomb, not when it comes from a
            // bomb tile.
            if (!Result.IsBombTile && BombType != BombType.None)
            {
                PullNear();
            }
        }

        /// <summary>
        /// Counts only tiles belonging to this match. The last one switches to Nothing, and leaving
        /// Execute dispatches Complete.
        /// </summary>
        [FSM(State.Execute)]
        [Handler]
        private void Execute(Tile.Destroyed msg)
        {
            if (!waitTiles.Contains(msg.Tile))
                return;

            destroyedTiles.Add(msg.Tile);

            if (waitTiles.Count == destroyedTiles.Count)
            {
                fsm.SwitchTo(State.Nothing);
            }
        }

        [FSM(State.Execute, ExitState = true)]
        private void Execute(EndState e)
        {
            completeMsg.Match = this;
            completeMsg.Dispatch();
        }

        public void Cancel()
        {
            fsm.SwitchTo(State.Nothing);
            grid.Unlock(Cells, this, false);
            canceledMsg.Match = this;
            canceledMsg.Dispatch();
        }

        private void PullNear()
        {
            Pull(Origin.NextLeft);
            Pull(Origin.NextRight);
            Pull(Origin.NextTop);
            Pull(Origin.NextBottom);
            Pull(Origin.NextLT);
            Pull(Origin.NextRT);
            Pull(Origin.NextRB);
            Pull(Origin.NextLB);
        }

        private void Pull(PointI cell)
        {
            if (!grid.IsInside(cell))
                return;

            var tile = grid.GetTile(cell);
            if (tile == null)
                return;

            if (waitTiles.Contains(tile))
                return;

            var duration = 0.3f;
            var offset = 0.8f;
            if (tile.Animator != null)
            {
                // The pull direction is the tile's offset from Origin in world space. For example,
                // the tile left of Origin receives the world vector of one cell to the left.
                tile.Animator.PlayPull(Coordinates.CellToWorld(tile.Cell - Origin, 0f), duration, offset);
            }
        }

    }
}
