using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A bomb going off: locks its cells, runs its explosion (OnExecuting), then unlocks, reports
    /// Complete and goes back to its pool.
    /// </summary>
    public abstract class Bomb : EntityBase
    {
        public enum State
        {
            Idle,
            Execute,
        }

        public class Spawned : MessageBase
        {
            public Bomb Bomb;
        }

        public class Bursted : MessageBase
        {
            public Bomb Bomb;
            public PointI Cell;
        }

        public class Complete : MessageBase
        {
            public Bomb Bomb;
        }

        [Injection] protected Grid Grid;
        [Injection] Stage stage;

        protected FSM<State> Fsm = new FSM<State>();
        public PointI Cell { get; protected set; }
        protected int DeployOrderAtStart { get; set; }
        public bool IsCompleted { get; internal set; }

        List<PointI> locked = new List<PointI>();
        HashSet<PointI> destroyableUsedBombs = new HashSet<PointI>();
        string boomSound;

        /// <summary>
        /// Sets off a bomb of that kind on the cell.
        /// </summary>
        public static Bomb Spawn(EntityBase orderer, BombType bombType, PointI cell)
        {
            switch (bombType)
            {
                case BombType.Vertical:
                    return Bomb<VerticalBomb>.Spawn(orderer, cell);
                case BombType.Horizontal:
                    return Bomb<HorizontalBomb>.Spawn(orderer, cell);
                case BombType.Homing:
                    return Bomb<HomingBomb>.Spawn(orderer, cell);
                case BombType.Cube:
                    return Bomb<CubeBomb>.Spawn(orderer, cell);
                default:
                    return Bomb<RoundBomb>.Spawn(orderer, cell);
            }
        }

        public override void Update()
        {
            Fsm.Update();
        }

        protected override void OnCleanup()
        {
            Fsm.Cleanup(false);
            if (Grid != null)
                Grid.Unlock(locked, this);
            locked.Clear();
            destroyableUsedBombs.Clear();
            DeployOrderAtStart = 0;
            boomSound = null;
        }

        protected abstract void OnBeforeExecute();
        protected abstract IEnumerator OnExecuting();
        protected abstract void Despawn();

        [FSM(State.Execute, EnterState = true)]
        void Execute(BeginState e)
        {
            if (DeployOrderAtStart == 0 && stage != null)
                DeployOrderAtStart = stage.DeployedTileCount;
            OnBeforeExecute();
            new Spawned { Bomb = this }.Dispatch();
        }

        [FSM(State.Execute, Updating = true)]
        IEnumerator Execute(Updating e)
        {
            yield return OnExecuting();

            IsCompleted = true;
            Grid.Unlock(locked, this);
            locked.Clear();
            new Complete { Bomb = this }.Dispatch();
            Despawn();
        }

        protected void Lock(PointI cell)
        {
            if (!Grid.IsInside(cell) || locked.Contains(cell))
                return;
            locked.Add(cell);
            Grid.Lock(cell, this);
        }

        /// <summary>
        /// Locks the cells of the rings 0 to lastIndex around Cell.
        /// </summary>
        protected void LockSequenceCells(PointI[][] sequence, int lastIndex)
        {
            for (int i = 0; i <= lastIndex && i < sequence.Length; ++i)
            {
                foreach (var offset in sequence[i])
                    Lock(Cell + offset);
            }
        }

        /// <summary>
        /// Lets this bomb destroy the used bomb tile on the cell (its own, or one it set off).
        /// </summary>
        protected void AddDestroyableUsedBomb(PointI cell)
        {
            destroyableUsedBombs.Add(cell);
        }

        protected bool DestroyTile(PointI target, Tile.DestroyAnimation anim, bool newTiles = false, bool triggerBombs = false)
        {
            return DestroyTile(target, anim, target, newTiles, triggerBombs, false);
        }

        /// <summary>
        /// Hits the tile on target (drawn going to "to"). Tiles deployed after the bomb started are
        /// spared unless newTiles; an unused bomb tile is set off instead when triggerBombs; a used
        /// one is only destroyed when marked destroyable.
        /// </summary>
        protected bool DestroyTile(PointI target, Tile.DestroyAnimation anim, PointI to, bool newTiles = false, bool triggerBombs = false, bool completely = false)
        {
            var tile = Grid.GetTile(target);
            if (tile == null || !tile.IsActive() || tile.CurrentState == Tile.State.Destroying)
                return false;

            // A tile a match holds (its cells locked while it waits to clear them) is left to that match.
            if (Grid.IsLocked<Match>(target))
                return false;

            if (!newTiles && DeployOrderAtStart < tile.DeployOrder)
                return false;

            if (tile is BombTile bombTile)
            {
                if (!bombTile.IsUsed)
                {
                    if (!triggerBombs)
                        return false;
                    bombTile.Use();
                    Spawn(this, bombTile.BombType, target);
                    return true;
                }

                if (!destroyableUsedBombs.Contains(target))
                    return false;
            }

            return completely ? tile.DestroyCompletely(this, DestroyType.Bomb) : tile.Destroy(this, DestroyType.Bomb, anim, target, to);
        }

        /// <summary>
        /// Hits the rings 0 to lastIndex around Cell, ringsPerStep rings at a time with interval
        /// seconds between; reverse goes from the outside in.
        /// </summary>
        protected IEnumerator DestroyTileSequential(PointI[][] sequence, int lastIndex, int ringsPerStep, Tile.DestroyAnimation anim, bool newTiles, bool triggerBombs, float interval, bool reverse)
        {
            var count = Mathf.Min(lastIndex + 1, sequence.Length);
            for (int n = 0; n < count; ++n)
            {
                var ring = sequence[reverse ? count - 1 - n : n];
                foreach (var offset in ring)
                    DestroyTile(Cell + offset, anim, newTiles, triggerBombs);

                if ((n + 1) % Mathf.Max(ringsPerStep, 1) == 0)
                    yield return WaitFor.GameSeconds(interval);
            }
        }

        /// <summary>
        /// Waits while the tile on the cell is still moving.
        /// </summary>
        protected IEnumerator Wait(PointI cell)
        {
            while (true)
            {
                var tile = Grid.GetTile(cell);
                if (tile == null || tile.CurrentState != Tile.State.Swap && tile.CurrentState != Tile.State.Drop)
                    yield break;
                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// The tiles beside the cell lean toward the line the bomb travels from origin.
        /// </summary>
        protected void PullNearTile(PointI origin, PointI cell, PointI direction)
        {
            var side = new PointI(direction.y, direction.x);
            foreach (var near in new[] { cell + side, cell - side })
            {
                var tile = Grid.GetTile(near);
                if (tile != null && tile.Animator != null)
                    tile.Animator.PlayPull(Coordinates.CellToWorld(near - cell, 0f), 0.2f, 0.5f);
            }
        }

        protected void TriggerTimerBomb(BombTile tile, float time)
        {
            tile.TriggerTimerBomb(time, tile.IsStained);
        }

        protected void TriggerBoomHaptic()
        {
            HapticModule.TriggerHaptic(HapticType.ExplodeBomb);
        }

        protected void SetBoomSound(string name)
        {
            boomSound = name;
        }

        protected void PlayBoomSound()
        {
            if (boomSound != null)
                SoundModule.PlaySound(boomSound);
        }

        protected void NotifyBursted()
        {
            new Bursted { Bomb = this, Cell = Cell }.Dispatch();
        }
    }

    /// <summary>
    /// Pool of one kind of bomb: Spawn runs the kind's own Setup(cell[, arg]).
    /// </summary>
    public static class Bomb<T> where T : Bomb, new()
    {
        static Stack<T> pool = new Stack<T>();

        public static T Spawn(EntityBase orderer, PointI cell)
        {
            return Setup(cell);
        }

        public static T Spawn<TArg>(EntityBase orderer, PointI cell, TArg arg)
        {
            return Setup(cell, arg);
        }

        public static T Spawn<TArg1, TArg2>(EntityBase orderer, PointI cell, TArg1 arg1, TArg2 arg2)
        {
            return Setup(cell, arg1, arg2);
        }

        /// <summary>
        /// Spawn with what prepare sets on the bomb before its Setup, which starts it at once.
        /// </summary>
        public static T Spawn<TArg1, TArg2>(EntityBase orderer, PointI cell, TArg1 arg1, TArg2 arg2, System.Action<T> prepare)
        {
            return Setup(prepare, cell, arg1, arg2);
        }

        public static void Despawn(T bomb)
        {
            bomb.Cleanup();
            pool.Push(bomb);
        }

        static T Setup(params object[] args)
        {
            return Setup(null, args);
        }

        static T Setup(System.Action<T> prepare, params object[] args)
        {
            var bomb = pool.Count > 0 ? pool.Pop() : new T();
            // Completed stays readable after the bomb goes back to its pool, until it is spawned again.
            bomb.IsCompleted = false;
            prepare?.Invoke(bomb);
            foreach (var m in typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name == "Setup" && m.GetParameters().Length == args.Length)
                {
                    m.Invoke(bomb, args);
                    return bomb;
                }
            }
            throw new System.MissingMethodException(typeof(T).Name, "Setup");
        }
    }
}
