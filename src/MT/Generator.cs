/*
 * Abstract base for board cells that create tiles. A two-state machine waits in Ready for grid,
 * tile and portal messages that may have left its cell empty, then moves to Spawn. Spawn locks the
 * cell, waits out the drop delay, unlocks it, and lets the subclass choose a tile through OnSpawn.
 * Subclasses call Deploy, which builds the tile through Spawn, drops it into the cell from the
 * neighbour against gravity, and dispatches a reused Spawned message. lastDeployTile and
 * lastContainedTile track the generator's own output, so a chain of drops can shorten the delay
 * and a swap can restart refilling.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using Random = System.Random;

namespace MT
{
    /// <summary>
    /// 타일을 생산하는 공장.
    /// </summary>
    public abstract class Generator : EntityBase
    {
        [Injection]
        protected Grid Grid;

        [Injection]
        StageData stageData;

        [Injection]
        DifficultyController difficultyController;

        [Injection]
        Gravity gravity;

        [Injection]
        Stage stage;

        /// <summary>
        /// Tile most recently produced by Deploy. The BeginDrop handler compares it by reference to
        /// tell that this generator's own tile is leaving, which marks the next spawn as
        /// continuous.
        /// </summary>
        Tile lastDeployTile;
        /// <summary>
        /// Tile last seen sitting on Cell. When a swap moves it away, refilling starts; when
        /// another tile is swapped onto Cell, that tile replaces it.
        /// </summary>
        Tile lastContainedTile;
        /// <summary>
        /// Time.time of the last Deploy call. In continuous mode it is subtracted from the
        /// remaining drop delay.
        /// </summary>
        float lastDeployTime;
        bool isContinuousDeploy;


        #region Entity
        /// <summary>
        /// Ready waits for a reason to refill; Spawn holds the cell lock while the drop delay runs.
        /// </summary>
        protected enum State
        {
            Ready, Spawn
        }
        protected FSM<State> Fsm = new FSM<State>();
        #endregion


        #region Observer
        public class Setuped : MessageBase
        {
            public Generator Generator;
        }

        public class Spawned : MessageBase
        {
            public Generator Generator;
            public Tile Tile;
        }

        /// <summary>
        /// One instance is reused for every Deploy, so its fields are overwritten on each dispatch.
        /// </summary>
        private Spawned spawnedMsg = new Spawned();
        #endregion


        protected Generator() : base() { }
        public PointI Cell { get; protected set; }

        public override void Update()
        {
            Fsm.Update();
        }

        protected override void OnCleanup()
        {
            Fsm.Cleanup();

            lastDeployTile = null;
            lastContainedTile = null;
        }

        [FSM]
        void Ready(BeginState e)
        {
            // Entering Ready clears continuous mode and records the tile now on the cell. It then
            // tries to spawn at once, in case the cell is already empty.
            isContinuousDeploy = false;
            lastContainedTile = Grid.GetTile(Cell);
            SwitchToSpawn();
        }

        [FSM] [Handler]
        void Ready(StageDomain.Initialized msg)
        {
            SwitchToSpawn();
        }

        [FSM] [Handler]
        void Ready(Tile.BeginDrop msg)
        {
            // Only drops that start from this generator's own cell matter.
            if (msg.FromCell != Cell)
                return;

            // If the tile leaving is the one this generator just deployed, the next spawn counts
            // as continuous, and Spawn(Updating) subtracts the time since that deploy.
            isContinuousDeploy = ReferenceEquals(msg.Tile, lastDeployTile);
            SwitchToSpawn();
        }

        [FSM] [Handler]
        void Ready(Tile.Swapped msg)
        {
            // 직전에 타일을 뱉어낸 칸에서 타일이 떠났다면 보충 시작.
            if (ReferenceEquals(msg.Tile, lastContainedTile))
            {
                // Refill only if the cell is now empty and not locked.
                if (Grid.GetTile(Cell, false) == null
                    && !Grid.IsLocked(Cell))
                {
                    SwitchToSpawn();
                }
            }
            // 직전에 타일을 뱉어낸 칸에 다른 타일이 들어왔다면 관찰 대상을 그 타일로 변경.
            else if (msg.Tile.Cell == Cell)
            {
                lastContainedTile = msg.Tile;
            }
        }

        [FSM] [Handler]
        void Ready(Grid.Unoccupied msg)
        {
            if (msg.Cell == Cell)
                SwitchToSpawn();
        }

        [FSM] [Handler]
        void Ready(Grid.Unlocked msg)
        {
            if (msg.Cells.Contains(Cell))
                SwitchToSpawn();
        }

        // 이 제너레이터 위로 타일이 떠나가면 생산 시작.
        [FSM]
        [Handler]
        void Ready(Tile.Destroyed msg)
        {
            var overlayMsg = msg.Tile as ContainableOverlayTile;
            // Only a tile covering this cell that is no longer alive counts. An overlay that still
            // contains a tile keeps the cell filled, so no spawn is attempted.
            if (msg.Tile.IsIncluedeCell(Cell)
                && !msg.StillAlive)
            {
                if (overlayMsg == null
                    || overlayMsg.ContainTileRaw == null)
                {
                    SwitchToSpawn();
                }
            }
        }

        [FSM]
        [Handler]
        void Ready(Tile.Exiled msg)
        {
            if (msg.Tile.IsIncluedeCell(Cell))
                SwitchToSpawn();
        }

        [FSM] [Handler]
        void Ready(Portal.Warped msg)
        {
            if (msg.WarpIn == Cell)
            {
                SwitchToSpawn();
            }
        }

        /// <summary>
        /// Every Ready handler goes through here. IsSpawnable gates the switch, so a trigger that
        /// arrives while the cell is occupied or locked changes nothing.
        /// </summary>
        void SwitchToSpawn()
        {
            if (!IsSpawnable())
                return;

            Fsm.SwitchTo(State.Spawn);
        }

        [FSM]
        void Spawn(BeginState e)
        {
            // The lock is held for the whole delay, so IsSpawnable checks elsewhere see the cell
            // as taken until the tile is placed.
            Grid.Lock(Cell, this);
        }

        [FSM]
        IEnumerator Spawn(Updating e)
        {
            // The wait is the drop delay minus the time already spent in Spawn. For example,
            // DropDelay 0.3 with 0.1 elapsed leaves 0.2. In continuous mode, 0.15 seconds since
            // the last deploy shrinks that to 0.05, and a result of zero or less skips the wait.
            var wait = Model.StageOptions.DropDelay - Fsm.StateElapsedTime;
            if (isContinuousDeploy)
                wait -= (Time.time - lastDeployTime);
            if (wait > 0)
                yield return WaitFor.GameSeconds(wait);

            // The cell is released before OnSpawn places a tile, and the machine then returns to
            // Ready to await the next vacancy.
            Grid.Unlock(Cell, this);

            OnSpawn();

            Fsm.SwitchTo(State.Ready);
        }

        protected abstract void OnSpawn();

        public virtual bool IsSpawnable()
        {
            return Grid.IsEmpty(Cell) && !Grid.IsLocked(Cell, this);
        }

        /// <summary>
        /// The base class reports that it produces no kind; subclasses answer for their own kinds.
        /// </summary>
        public virtual bool IsSpawn(SpawnTile spawnTile)
        {
            return false;
        }

        #region ProtectVoid
        protected void Deploy(SpawnTile spawnTile)
        {
            // Once the stage has finished, any requested kind is replaced by a random colour tile.
            if (stage.IsFinished)
                spawnTile = SpawnTile.Color;

            lastDeployTile = Spawn(spawnTile);
            lastDeployTime = Time.time;
            // Spawn may return null, in which case nothing is deployed and no message is sent.
            if (lastDeployTile != null)
            {
                // The tile starts one cell against gravity and falls into Cell. For example,
                // gravity (0,-1) gives a start cell of Cell-(0,-1) = Cell+(0,1).
                lastDeployTile.Deploy(Cell, Cell - gravity.GetGravityDir(Cell), Model.StageOptions.InitialVeloecity);

                spawnedMsg.Generator = this;
                spawnedMsg.Tile = lastDeployTile;
                spawnedMsg.Dispatch();
            }
        }

        /// <summary>
        /// Maps each SpawnTile value to a factory call. Color asks the difficulty controller for a
        /// colour, Group1 to Group6 look up stage group colours by number, and the Pudding and
        /// Gemstone kinds pass their level. Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        protected Tile Spawn(SpawnTile spawnTile)
        {
            switch (spawnTile)
            {
                case SpawnTile.Color:
                    return ColorTile.Spawn(difficultyController.GetRandomColor());
                case SpawnTile.ColorRed:
                    return ColorTile.Spawn(TileColor.Red);
                case SpawnTile.ColorGreen:
                    return ColorTile.Spawn(TileColor.Green);
                case SpawnTile.ColorBlue:
                    return ColorTile.Spawn(TileColor.Blue);
                case SpawnTile.ColorCyan:
                    return ColorTile.Spawn(TileColor.Cyan);
                case SpawnTile.ColorYellow:
                    return ColorTile.Spawn(TileColor.Yellow);
                case SpawnTile.ColorMagenta:
                    return ColorTile.Spawn(TileColor.Magenta);
                case SpawnTile.Group1:
                    return ColorTile.Spawn(stageData.GetGroupColor(1));
                case SpawnTile.Group2:
                    return ColorTile.Spawn(stageData.GetGroupColor(2));
                case SpawnTile.Group3:
                    return ColorTile.Spawn(stageData.GetGroupColor(3));
                case SpawnTile.Group4:
                    return ColorTile.Spawn(stageData.GetGroupColor(4));
                case SpawnTile.Group5:
                    return ColorTile.Spawn(stageData.GetGroupColor(5));
                case SpawnTile.Group6:
                    return ColorTile.Spawn(stageData.GetGroupColor(6));
                case SpawnTile.Homing:
                    return BombTile.Spawn(BombType.Homing);
                case SpawnTile.Horizontal:
                    return BombTile.Spawn(BombType.Horizontal);
                case SpawnTile.Vertical:
                    return BombTile.Spawn(BombType.Vertical);
                case SpawnTile.Round:
                    return BombTile.Spawn(BombType.Round);
                case SpawnTile.Cube:
                    return BombTile.Spawn(BombType.Cube);
                case SpawnTile.Icecream:
                    return IcecreamTile.Spawn();
                case SpawnTile.PuddingLv1:
                    return PuddingTile.Spawn(1);
                case SpawnTile.PuddingLv2:
                    return PuddingTile.Spawn(2);
                case SpawnTile.PuddingLv3:
                    return PuddingTile.Spawn(3);
                case SpawnTile.GemstoneLv1:
                    return GemstoneTile.Spawn(1);
                case SpawnTile.GemstoneLv2:
                    return GemstoneTile.Spawn(2);
                case SpawnTile.GemstoneLv3:
                    return GemstoneTile.Spawn(3);
                default:
                    throw new System.ArgumentOutOfRangeException("spawnTile", spawnTile, null);
            }
        }

        /// <summary>
        /// Picks the view rotation from the gravity direction at Cell: (0,-1) gives 180 degrees,
        /// (0,1) none, (1,0) 90, and any other direction, including (-1,0), gives -90.
        /// </summary>
        protected Quaternion GetGeneratorAngle()
        {
            var gravityDir = gravity.GetGravityDir(Cell);
            if(gravityDir.x == 0 && gravityDir.y == -1)
                return Quaternion.Euler(0f, 0f, 180f);
            
            if(gravityDir.x == 0 && gravityDir.y == 1)
                return Quaternion.identity;
            
            if(gravityDir.x == 1 && gravityDir.y == 0)
                return Quaternion.Euler(0, 0f, 90f);

            return Quaternion.Euler(0f, 0f, -90f);
        }
        #endregion
    }
}
