/*
 * Base class for board tiles. An FSM moves each tile through Unplaced, Idle, Swap, Drop and
 * Destroying, and each transition is announced with a message. Deploy or Place occupies a grid
 * cell and enters Idle. Entering Idle tries to fall one cell through Gravity and otherwise asks
 * MatchManager for a match; each Idle update keeps trying to fall. Drop waits between cell steps
 * for a time that shrinks as the velocity grows. Swap waits SWAP_TIME. Destroying waits
 * DESTROY_TIME plus FadeDelay, then frees the cell, sends the prepared Destroyed message and
 * cleans the tile up. Subclasses set hit, move and sound behaviour in OnSetup and through the Set
 * methods, and they hook the phases through the On virtuals.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Base of every board piece: its cell on the grid, its view and animator, and the state
    /// machine that places, drops, swaps and destroys it.
    /// </summary>
    public abstract class Tile : EntityBase
    {
        public enum State
        {
            Unplaced,
            Idle,
            Swap,
            Drop,
            Destroying,
        }

        /// <summary>
        /// A: hit by nothing but items; B: hit by its own matches and bombs; C, D, E: also hit by
        /// matches beside it.
        /// </summary>
        public enum HitType
        {
            A, B, C, D, E,
        }

        /// <summary>
        /// A: drops only; B: fixed; C: drops and swaps.
        /// </summary>
        public enum MoveType
        {
            A, B, C,
        }

        public enum DestroyAnimation
        {
            None, Fade, Focus, Bomb, Manual, FlyAway, White, WhiteWithLandingEffect,
        }

        public class Deployed : MessageBase
        {
            public Tile Tile;
            public PointI Cell;
        }

        public class Destroyed : MessageBase
        {
            public Tile Tile;
            public EntityBase OrderEntity;
            public bool StillAlive;
            public PointI DestroyCell;
            public DestroyType DestroyType;
            public bool DestroyedCompeletely;
        }

        public class DestroyBegined : MessageBase
        {
            public Tile Tile;
        }

        public class BeginDrop : MessageBase
        {
            public Tile Tile;
            public PointI Cell;
            public PointI FromCell;
        }

        public class Dropped : MessageBase
        {
            public Tile Tile;
        }

        public class DropContinue : MessageBase
        {
            public Tile Tile;
        }

        public class Exiled : MessageBase
        {
            public Tile Tile;
            public PointI Cell;
        }

        public class Swapped : MessageBase
        {
            public Tile Tile;
        }

        /// <summary>
        /// Seconds the Swap state waits before it settles; Destroying waits DESTROY_TIME plus
        /// FadeDelay.
        /// </summary>
        const float SWAP_TIME = 0.15f;
        const float DESTROY_TIME = 0.2f;

        [Injection] protected Grid Grid;
        [Injection] Gravity gravity;
        [Injection] Stage stage;
        [Injection] MatchManager matchManager;

        /// <summary>
        /// This FSM can also be switched by other tiles: Swap puts the partner tile into the Swap
        /// state as well.
        /// </summary>
        protected FSM<State> Fsm = new FSM<State>();
        public TileAnimator Animator;

        public abstract TileView View { get; protected set; }
        public PointI Cell { get; protected set; }
        public PointI Size { get; protected set; }
        public int DeployOrder { get; private set; }
        public State CurrentState { get { return Fsm.CurrentState; } }

        protected bool isDroppable;
        protected bool isSwapable;
        protected bool isInvincible;
        protected float FadeDelay;
        protected List<string> FragmentName = new List<string>();
        /// <summary>
        /// When set, this animation replaces Fade for complete destruction and for side hits.
        /// </summary>
        protected DestroyAnimation? FixedDestoryAnimation;
        protected PointI DestroyOrExileCell;
        /// <summary>
        /// True only while DestroyCompletely runs; it lets Destroy skip both the invincibility
        /// check and the hit-type check.
        /// </summary>
        protected bool DestroyingCompeletely { get; private set; }

        HitType hitType;
        string tapSound;
        string destroySound;
        bool tapTremble;
        /// <summary>
        /// Built by Destroy and dispatched only when the Destroying state finishes, so listeners
        /// hear of the destruction after the delay.
        /// </summary>
        Destroyed pendingDestroy;
        /// <summary>
        /// Fall speed in cells per second. Each Idle entry resets it, and chained drops carry it
        /// over from one cell to the next.
        /// </summary>
        float dropVelocity;

        protected virtual void OnSetup()
        {
            Size = new PointI(1, 1);
            FadeDelay = 0f;
            FixedDestoryAnimation = null;
            FragmentName.Clear();
            isDroppable = true;
            isSwapable = true;
            isInvincible = false;
            DestroyingCompeletely = false;
            DeployOrder = 0;
        }

        protected override void OnCleanup()
        {
            // A tile that was never placed, or has already been removed, has no cell to free.
            if (Grid != null && Grid.GetCell(this) != Coordinates.INVALID_CELL)
                Grid.Unoccupy(this);
            Cell = Coordinates.INVALID_CELL;
            pendingDestroy = null;
            tapSound = null;
            destroySound = null;
            tapTremble = false;
        }

        public override void Update()
        {
            Fsm.Update();
            if (Animator != null)
                Animator.Update();
        }

        protected void SetHitCase(HitType type) { hitType = type; }
        protected void SetTapSound(string name) { tapSound = name; }
        protected void SetDestroySound(string name) { destroySound = name; }
        protected void SetTapTremble(bool tremble) { tapTremble = tremble; }

        protected void SetMoveType(MoveType type)
        {
            // MoveType B neither drops nor swaps, A drops only, and C both drops and swaps.
            isDroppable = type != MoveType.B;
            isSwapable = type == MoveType.C;
        }

        public State GetCurrentState() { return Fsm.CurrentState; }
        public PointI GetSize() { return Size; }
        public bool IsActive() { return IsInitialized && IsDeployed(); }
        public bool IsDeployed() { return IsInitialized && CurrentState != State.Unplaced; }
        public bool IsKindOfIdleState() { return IsInitialized && CurrentState == State.Idle; }
        public virtual bool IsDroppable() { return isDroppable; }
        public virtual bool IsSwapable() { return isSwapable; }
        public virtual bool IsMatchable(Tile tile) { return false; }
        public virtual bool IsSameKindOfTarget(Tile tile) { return false; }
        protected virtual bool IsCollectingTile() { return false; }

        public bool IsIncluedeCell(PointI cell)
        {
            // With Cell (2,3) and Size (2,1), the cells (2,3) and (3,3) are included, but (4,3)
            // and (2,4) are not.
            return Cell.x <= cell.x && cell.x < Cell.x + Size.x && Cell.y <= cell.y && cell.y < Cell.y + Size.y;
        }

        public void UpdateCellFromGrid()
        {
            Cell = Grid.GetCell(this);
            // A fall under way would carry the view on to the old cell (the start's match removal swaps tiles still falling).
            if (Animator != null)
                Animator.Remove<DropAnimation>();
            View.transform.localPosition = Coordinates.CellToWorld(Cell);
        }

        /// <summary>
        /// Places the tile at rest on the cell.
        /// </summary>
        public virtual bool Deploy(PointI cell)
        {
            // Returns false, with the state unchanged, when the grid refuses the cell.
            if (!Place(cell))
                return false;

            // Place enters Idle only from Unplaced; this switch also brings a tile that was
            // already in play back to Idle.
            Fsm.SwitchTo(State.Idle);
            return true;
        }

        /// <summary>
        /// Places the tile on the cell and lets it fall there from the cell "from".
        /// </summary>
        public virtual bool Deploy(PointI cell, PointI from, float initialVelocity, float initialTip = 0f, DropAnimation.Option options = DropAnimation.Option.FadeIn)
        {
            if (!Place(cell))
                return false;

            // Set after Place, because Place's Idle entry resets dropVelocity; this way the given
            // speed holds for the fall.
            dropVelocity = initialVelocity;
            // The view starts on the source cell, although the grid already holds the tile on
            // Cell.
            View.transform.localPosition = Coordinates.CellToWorld(from);
            // Place set the tile Idle, which may have dropped it a cell further already: the view falls to where it is now.
            if (Animator != null)
                Animator.PlayDrop(Coordinates.CellToWorld(Cell), initialVelocity, initialTip, options);
            BeginDropFrom(from);
            return true;
        }

        protected bool Place(PointI cell)
        {
            if (!Grid.Occupy(this, cell))
                return false;

            // The order is the one the Stage hands out for this placement, or 0 when there is no
            // Stage.
            DeployOrder = stage != null ? stage.GetDeployOrder() : 0;
            View.transform.localPosition = Coordinates.CellToWorld(cell);
            // Only a first placement enters Idle here; a tile already in play keeps its current
            // state.
            if (Fsm.CurrentState == State.Unplaced)
                Fsm.SwitchTo(State.Idle);
            new Deployed { Tile = this, Cell = cell }.Dispatch();
            return true;
        }

        /// <summary>
        /// Takes the tile off the grid without destroying it.
        /// </summary>
        public void Isolate()
        {
            Grid.Unoccupy(this);
        }

        public void Exile(EntityBase e, DestroyAnimation anim)
        {
            // Exiled carries the cell the tile held. The tile is freed and cleaned up at once,
            // with no Destroying delay and no Destroyed message.
            var cell = Cell;
            Grid.Unoccupy(this);
            new Exiled { Tile = this, Cell = cell }.Dispatch();
            Cleanup();
        }

        public bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim)
        {
            return Destroy(e, dType, anim, Cell, Cell);
        }

        /// <summary>
        /// Returns true when the tile starts being destroyed; false when it is spared.
        /// </summary>
        public virtual bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            // A tile that is already dying, is off the board or is not initialized is not hit
            // again, and the call returns false.
            if (!IsInitialized || CurrentState == State.Destroying || CurrentState == State.Unplaced)
                return false;

            if (!DestroyingCompeletely && !IsHitBy(dType))
                return false;

            DestroyOrExileCell = to;
            // Tile is filled in by Dispatch when the Destroying state ends.
            pendingDestroy = new Destroyed
            {
                OrderEntity = e,
                DestroyCell = DestroyOrExileCell,
                DestroyType = dType,
                DestroyedCompeletely = DestroyingCompeletely,
            };

            // Only destruction by a match spreads to the four neighbours, and each neighbour
            // decides through GetDestroyableBySideTile.
            if (dType == DestroyType.Match)
                HitSideTiles(e, dType);

            Fsm.SwitchTo(State.Destroying);
            new DestroyBegined { Tile = this }.Dispatch();
            return true;
        }

        public bool DestroyCompletely(EntityBase e, DestroyType dType)
        {
            DestroyingCompeletely = true;
            // The flag is set first because Destroy reads it; on failure it is cleared so that
            // later hits are judged normally.
            if (Destroy(e, dType, FixedDestoryAnimation ?? DestroyAnimation.Fade, Cell, Cell))
                return true;

            DestroyingCompeletely = false;
            return false;
        }

        /// <summary>
        /// With HitType A, Match and Bomb return false and every other DestroyType returns true. An
        /// invincible tile returns false for every type.
        /// </summary>
        bool IsHitBy(DestroyType dType)
        {
            if (isInvincible)
                return false;

            switch (dType)
            {
                case DestroyType.Match:
                case DestroyType.Bomb:
                    return hitType != HitType.A;
                default:
                    return true;
            }
        }

        void HitSideTiles(EntityBase e, DestroyType dType)
        {
            // The neighbours are taken around Cell alone, so a tile larger than one cell tests
            // only the sides of that corner.
            foreach (var side in new[] { Cell.NextTop, Cell.NextBottom, Cell.NextLeft, Cell.NextRight })
            {
                var tile = Grid.GetTile(side);
                // Empty cells are skipped, and so is any neighbour cell that the same tile also
                // covers.
                if (tile != null && tile != this)
                    tile.DestroyedBySideTile(this, side, dType, e);
            }
        }

        /// <summary>
        /// A match next to this tile hits it when its hit case takes side hits.
        /// </summary>
        protected virtual void DestroyedBySideTile(Tile dTile, PointI dCell, DestroyType destroyType, EntityBase destroyedBy)
        {
            if (GetDestroyableBySideTile(dTile, dCell, destroyType, destroyedBy) != Coordinates.INVALID_CELL)
                Destroy(destroyedBy, destroyType, FixedDestoryAnimation ?? DestroyAnimation.Fade, dCell, dCell);
        }

        protected PointI GetDestroyableBySideTile(Tile dTile, PointI dCell, DestroyType destroyType, EntityBase destroyedBy)
        {
            // HitType C, D and E rank at or above C in the enum and take side hits. They are hit
            // only by a match, only while active and only when not invincible.
            if (hitType < HitType.C || isInvincible || !IsActive() || destroyType != DestroyType.Match)
                return Coordinates.INVALID_CELL;
            // Only a ColorTile in the match hits its sides, and a cell locked against destroyedBy
            // is spared.
            if (!(dTile is ColorTile) || Grid.IsLocked(Cell, destroyedBy))
                return Coordinates.INVALID_CELL;
            // The returned cell becomes the destroy cell; INVALID_CELL means the tile is spared.
            return dCell;
        }

        protected void Dispatch(Destroyed msg)
        {
            msg.Tile = this;
            msg.Dispatch();
        }

        protected void LaunchFragment(int index)
        {
            // index is 1-based, and 0 or less takes the first name; index must not exceed
            // FragmentName.Count.
            var name = FragmentName[index - 1 < 0 ? 0 : index - 1];
            if (name != null)
                FXPlayer.PlayOneShot("FX/Prefab/" + name, Coordinates.CellToWorld(Cell));
        }

        public void PlayTap()
        {
            if (tapSound != null)
                SoundModule.PlaySound(tapSound);
            if (tapTremble && Animator != null)
                Animator.PlayTremble();
            OnPlayTap();
        }

        protected virtual bool TryToDrop()
        {
            // Fixed tiles, and tiles on a cell locked for them, stay where they are.
            if (!IsDroppable() || Grid.IsLocked(Cell, this))
                return false;

            // When GetNextCell returns the same cell, nothing below is free.
            var next = gravity.GetNextCell(Cell);
            if (next == Cell)
                return false;

            var from = Cell;
            // The view position is saved and restored around Grid.Move so that the drop animation
            // starts from where the view is.
            var position = View.transform.localPosition;
            if (!Grid.Move(this, next))
                return false;

            View.transform.localPosition = position;

            if (Animator != null)
                Animator.PlayDrop(Coordinates.CellToWorld(next), dropVelocity, 0f, DropAnimation.Option.None);
            BeginDropFrom(from);
            return true;
        }

        void BeginDropFrom(PointI from)
        {
            // A tile that is already falling goes on into the next cell with DropContinue, so
            // BeginDrop is sent once per fall.
            if (CurrentState == State.Drop)
            {
                new DropContinue { Tile = this }.Dispatch();
                return;
            }

            Fsm.SwitchTo(State.Drop);
            new BeginDrop { Tile = this, Cell = Cell, FromCell = from }.Dispatch();
        }

        protected virtual void OnDropEnd() { }
        protected virtual void OnDestroyedBegin() { }
        protected virtual void OnDestroyedEnd() { }
        protected virtual void OnIdleUpdating() { }
        protected virtual void OnPlayTap() { }
        protected virtual void OnSwapped() { }

        /// <summary>
        /// Swaps this tile with the one on "to" (or into the empty cell) and animates both.
        /// </summary>
        public void Swap(PointI to)
        {
            // other is read before the grid swap; it is null when the target cell is empty.
            var other = Grid.GetTile(to);
            Grid.Swap(Cell, to);
            Fsm.SwitchTo(State.Swap);
            if (other != null)
                other.Fsm.SwitchTo(State.Swap);
        }

        [Handler]
        protected virtual void Handler(Grid.Unlocked msg)
        {
            // Only an idle tile whose cell was among those unlocked retries a match.
            if (IsKindOfIdleState() && msg.Cells.Contains(Cell) && matchManager != null)
                matchManager.TryMatch(this);
        }

        [FSM(State.Idle, EnterState = true)]
        void Idle(BeginState e)
        {
            // Every Idle entry resets the fall speed, so a new fall starts from
            // StageOptions.InitialVeloecity.
            dropVelocity = Model.StageOptions.InitialVeloecity;
            if (!TryToDrop() && matchManager != null)
                matchManager.TryMatch(this);
        }

        [FSM(State.Idle, Updating = true)]
        void Idle(Updating e)
        {
            // The check runs every frame, so a resting tile starts falling as soon as the cell
            // below becomes free.
            if (!TryToDrop())
                OnIdleUpdating();
        }

        [FSM(State.Swap, Updating = true)]
        IEnumerator Swap(Updating e)
        {
            // The view is snapped to the cell after the wait; any motion during the wait comes
            // from the animator.
            yield return WaitFor.GameSeconds(SWAP_TIME);
            View.transform.localPosition = Coordinates.CellToWorld(Cell);
            OnSwapped();
            new Swapped { Tile = this }.Dispatch();
            Fsm.SwitchTo(State.Idle);
        }

        [FSM(State.Drop, Updating = true)]
        IEnumerator Drop(Updating e)
        {
            while (true)
            {
                // The speed grows by one frame's deltaTime times the acceleration per cell step
                // and is capped at TerminalVelocity. At 8 cells/s each step waits 0.125 s; below 1
                // cell/s the wait is capped at 1 s.
                dropVelocity = Mathf.Min(dropVelocity + Model.StageOptions.GravitationalAccel * Time.deltaTime, Model.StageOptions.TerminalVelocity);
                var time = 1f / Mathf.Max(dropVelocity, 1f);
                yield return WaitFor.GameSeconds(time);

                // Keeps falling while the next cell is free; the drop ends on a supported cell.
                if (!TryToDrop())
                    break;
            }

            OnDropEnd();
            new Dropped { Tile = this }.Dispatch();
            Fsm.SwitchTo(State.Idle);
        }

        [FSM(State.Destroying, Updating = true)]
        IEnumerator Destroying(Updating e)
        {
            OnDestroyedBegin();
            if (destroySound != null)
                SoundModule.PlaySound(destroySound);
            // FadeDelay lengthens the wait for tiles whose destroy animation runs longer.
            yield return WaitFor.GameSeconds(DESTROY_TIME + FadeDelay);

            // The tile is unoccupied before Destroyed is sent, so the grid no longer holds it when
            // listeners run; Cleanup then resets the tile.
            var msg = pendingDestroy;
            Grid.Unoccupy(this);
            Dispatch(msg);
            OnDestroyedEnd();
            Cleanup();
        }
    }
}
