/*
 * Moves a tile from an entry cell to an exit cell. A three-state machine sleeps until the exit is
 * free, sits in Ready watching the entry for a droppable tile, and in Warp locks the exit and
 * plays a fading drop into the portal. When that drop animation completes, it redeploys the tile
 * at the exit and returns to Sleep. warpTile holds the tile tracked across these states and is
 * cleared when Sleep begins, after a warp, and on cleanup. Generators and portals whose cell
 * equals the entry react to the Warped message it dispatches.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Warp 될 타일이 IN 칸에 들어와있고, OUT 칸에 타일이 들어와있지 않다면 
    /// IN 칸의 타일을 OUT 칸으로 순간이동 시킨다.
    /// </summary>
    public class Portal : ResettableEntity<PortalInfo>
    {
        [PrefabPool("Stage/PortalIn", "2DRoot/Stage")]
        Transform portalInTr = default;

        [PrefabPool("Stage/PortalOut", "2DRoot/Stage")]
        Transform portalOutTr = default;

        /// <summary>
        /// Effect anchors placed 0.85 units beyond the markers. Their positions are reused as spawn
        /// points for the one-shot warp effects.
        /// </summary>
        [PrefabPool("FX/Prefab/FX_portal_01", "2DRoot/Stage")]
        Transform portalInTr2 = default;

        [PrefabPool("FX/Prefab/FX_portal_02", "2DRoot/Stage")]
        Transform portalOutTr2 = default;
        
        #region Entity
        public PortalInfo Info { get; private set; }

        enum State
        {
            Sleep, Ready, Warp
        }
        FSM<State> fsm = new FSM<State>();

        protected override bool OnSetup(PortalInfo info)
        {
            Info = info;
            
            portalInTr.SetActive(true);
            portalOutTr.SetActive(true);
            portalInTr2.SetActive(true);
            portalOutTr2.SetActive(true);
            
            //Set Portal Pos and Rot
            portalInTr.localPosition = Coordinates.CellToWorld(Info.In);
            portalInTr.localRotation = GetRotation(Info.In);
            portalOutTr.localPosition = Coordinates.CellToWorld(Info.Out);
            portalOutTr.localRotation = GetRotation(Info.Out);
            
            var inDir = gravity.GetGravityDir(Info.In);
            var outDir = gravity.GetGravityDir(Info.Out);
            // Gravity vectors become local directions with x negated. For example, an entry
            // gravity of (0,-1) gives vecDir (0,-1,0), so the entry anchor sits at
            // CellToWorld(In)+(0,0.85,0). The same exit gravity puts the exit anchor at
            // CellToWorld(Out)+(0,-0.85,0).
            var vecDir = new Vector3(-inDir.x, inDir.y);
            var vecODir = new Vector3(-outDir.x, outDir.y);
            
            portalInTr2.localPosition = Coordinates.CellToWorld(Info.In) + (vecDir * -0.85f);
            portalInTr2.localRotation = GetRotation(Info.In);
            portalOutTr2.localPosition = Coordinates.CellToWorld(Info.Out) + (vecODir * 0.85f);
            portalOutTr2.localRotation = GetRotation(Info.Out);
            
            // Start asleep; entering Sleep immediately checks whether the portal can move to Ready
            // or Warp.
            fsm.Setup(this, State.Sleep);

            new Setuped
            {
                Portal = this
            }.Dispatch();
            return true;
        }

        public override void Update()
        {
            fsm.Update();
        }

        protected override void OnCleanup()
        {
            warpTile = null;
            fsm.Cleanup();
        }
        #endregion

        #region Observer
        public class Setuped : MessageBase
        {
            public Portal Portal;
        }

        public class Warped : MessageBase
        {
            public PointI WarpIn;
        }
        #endregion

        [Injection]
        Grid grid = default;

        [Injection]
        Gravity gravity = default;

        [Injection]
        Stage stage = default;

        /// <summary>
        /// Candidate tile for warping. It is set from BeginDrop or GetPortalInTile and compared by
        /// reference in the Ready handlers.
        /// </summary>
        Tile warpTile = default;

        Warped warpedMsg = new Warped();

        [FSM]
        void Sleep(BeginState e)
        {
            warpTile = null;

            // Each Sleep handler calls SwitchReadyOrWarp when the exit may have been freed or the
            // stage resumed.
            SwitchReadyOrWarp();
        }

        [FSM] [Handler]
        void Sleep(Stage.Resumed msg)
        {
            SwitchReadyOrWarp();
        }

        [FSM] [Handler]
        void Sleep(Grid.Unoccupied msg)
        {
            if (msg.Cell == Info.Out)
            {
                SwitchReadyOrWarp();
            }
        }

        [FSM] [Handler]
        void Sleep(Grid.Unlocked msg)
        {
            if (msg.Cells.Contains(Info.Out))
            {
                SwitchReadyOrWarp();
            }
        }

        // ContainableOverlayTile의 경우, 속에 들어있던 타일이 파괴되어
        // 사라진 경우에도 Destroyed 메세지가 발생한다.
        [FSM] [Handler]
        void Sleep(Tile.Destroyed msg)
        {
            var overlayMsg = msg.Tile as ContainableOverlayTile;
            if (msg.Tile.IsIncluedeCell(Info.Out)
                && !msg.StillAlive)
            {
                // For an overlay that contains tiles, the exit counts as freed only if nothing
                // remains inside or the overlay was destroyed completely.
                if (overlayMsg == null
                    || overlayMsg.ContainTileRaw == null
                    || msg.DestroyedCompeletely)
                {
                    SwitchReadyOrWarp();
                }
            }
        }

        [FSM] [Handler]
        void Sleep(Tile.Exiled msg)
        {
            if (msg.Cell == Info.Out)
            {
                SwitchReadyOrWarp();
            }
        }

        [FSM] [Handler]
        void Sleep(Warped msg)
        {
            if (msg.WarpIn == Info.Out)
            {
                SwitchReadyOrWarp();
            }
        }

        [FSM] [Handler]
        void Ready(Stage.Paused msg)
        {
            fsm.SwitchTo(State.Sleep);
        }

        [FSM]
        [Handler]
        void Ready(Grid.Occupied msg)
        {
            // A tile or lock arriving on the exit leaves nowhere to warp to, so the portal goes
            // back to sleep.
            if (msg.Cell == Info.Out && !IsPortalOutAvailable())
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        // 포탈 IN에서 떨어지기 시작하는 타일을 가로챔.
        [FSM] [Handler]
        void Ready(Tile.BeginDrop msg)
        {
            if (msg.Cell == Info.In)
            {
                // A used bomb is let fall through. Any other tile leaving the entry becomes the
                // candidate, and the entry cell stays deactivated for this portal until Ready
                // ends.
                if (msg.Tile != null && IsBoomTile(msg.Tile))
                {
                    // Skip.
                }
                else
                {
                    warpTile = msg.Tile;
                    grid.DeactivateCell(Info.In, this);
                }
            }
        }

        // 포탈 IN에 타일이 배치되면 그 타일의 warp를 시도.
        [FSM] [Handler]
        void Ready(Tile.Deployed msg)
        {
            // A tile placed on the entry tries to warp at once. GetPortalInTile returns null for a
            // locked entry or an ineligible tile, in which case TryToWarp does nothing.
            if (msg.Cell == Info.In)
            {
                warpTile = GetPortalInTile();
                TryToWarp();
            }
        }

        [FSM] [Handler]
        void Ready(Grid.Unlocked msg)
        {
            if (msg.Cells.Contains(Info.In))
            {
                warpTile = GetPortalInTile();
                TryToWarp();
            }
        }

        [FSM] [Handler]
        void Ready(Grid.Locked msg)
        {
            if (msg.Cells.Contains(Info.Out) && !IsPortalOutAvailable())
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        [FSM] [Handler]
        void Ready(Tile.Dropped msg)
        {
            // Only the tracked candidate's landing matters, and a used bomb is never warped even
            // if it was picked earlier.
            if (!ReferenceEquals(msg.Tile, warpTile))
            {
                return;
            }

            if (msg.Tile != null && IsBoomTile(msg.Tile))
            {
                return;
            }

            TryToWarp();
        }

        [FSM] [Handler]
        void Ready(Tile.DropContinue msg)
        {
            // If the candidate drops on past the entry, is destroyed or is exiled, the portal
            // gives up and sleeps; entering Sleep clears warpTile.
            if (ReferenceEquals(msg.Tile, warpTile))
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        [FSM] [Handler]
        void Ready(Tile.Destroyed msg)
        {
            if (ReferenceEquals(msg.Tile, warpTile))
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        [FSM] [Handler]
        void Ready(Tile.Exiled msg)
        {
            if (ReferenceEquals(msg.Tile, warpTile))
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        [FSM] [Handler]
        void Ready(Match.CleaningUp msg)
        {
            // A match clearing cells that include the entry re-evaluates whatever tile is now
            // there.
            if (msg.Match.Cells.Contains(Info.In))
            {
                warpTile = GetPortalInTile();
                TryToWarp();
            }
        }

        [FSM]
        void Ready(EndState e)
        {
            // Whatever state follows, leaving Ready reactivates the entry cell deactivated in the
            // BeginDrop handler.
            grid.ActivateCell(Info.In, this);
        }

        [FSM]
        void Warp(BeginState e)
        {
            // The exit stays locked for the whole animation, so generators and portals that check
            // the lock leave it alone. It is unlocked in the Completed handler just before the
            // redeploy.
            grid.Lock(Info.Out, this);
            SoundModule.PlaySound("PortalTeleport");

            warpTile.Isolate();
            // The Completed message for this drop is handled in Warp; the receiver override is
            // cleared again before the tile is redeployed.
            warpTile.Animator.OverrideReceiver = this;

            // The target is one cell further along gravity, into the portal. For example, a tile
            // at (3,5) with gravity (0,-1) drops toward (3,4).
            var moveTo = Coordinates.CellToWorld(warpTile.Cell + gravity.GetGravityDir(Info.In));

            // A tile already dropping keeps its speed and excess trip; a resting tile starts from
            // the initial velocity with no excess trip.
            var animation = warpTile.Animator.Find<DropAnimation>();
            if (animation != null)
            {
                warpTile.Animator.PlayDrop(
                    moveTo, animation.Velocity, animation.ExcessTrip, 
                    DropAnimation.Option.FadeOut | DropAnimation.Option.ZoomOut);
            }
            else
            {
                warpTile.Animator.PlayDrop(
                    moveTo, Model.StageOptions.InitialVeloecity, 0f, 
                    DropAnimation.Option.FadeOut | DropAnimation.Option.ZoomOut);
            }

            warpedMsg.WarpIn = Info.In;
            warpedMsg.Dispatch();
        }

        [FSM] [Handler]
        void Warp(TileAnimator.Completed msg)
        {
            // Completions of other animation types are ignored.
            if (!(msg.Animation is DropAnimation))
            {
                return;
            }
            
            var portalWarp = FXPlayer.PlayOneShot("FX/Prefab/FX_portal_01_in",portalInTr2.localPosition,0.5f, "2DRoot");
            if (portalWarp != null)
                portalWarp.Fx.localRotation = GetRotation(Info.In);
            
            var portalWarp2 = FXPlayer.PlayOneShot("FX/Prefab/FX_portal_02_out",portalOutTr2.localPosition,0.5f , "2DRoot");
            if (portalWarp2 != null)
                portalWarp2.Fx.localRotation = GetRotation(Info.Out);
            grid.Unlock(Info.Out, this);

            warpTile.Animator.OverrideReceiver = null;
            var animation = warpTile.Animator.Find<DropAnimation>();
            // The tile reappears entering the exit from one cell against the exit's gravity. It
            // reuses the drop's velocity and excess trip, and fades and zooms in.
            warpTile.Deploy(
                Info.Out, Info.Out - gravity.GetGravityDir(Info.Out), 
                animation.Velocity, animation.ExcessTrip,
                DropAnimation.Option.FadeIn | DropAnimation.Option.ZoomIn);

            warpTile = null;
            // Entering Sleep re-evaluates at once, so a queued tile can warp next.
            fsm.SwitchTo(State.Sleep);
        }

        public virtual bool IsSleepOrReady()
        {
            return fsm.CurrentState == State.Sleep || fsm.CurrentState == State.Ready;
        }

        public bool IsContainDroppableTile()
        {
            return GetPortalInTile() != null;
        }

        /// <summary>
        /// Returns the entry tile only if the entry is unlocked and the tile is droppable,
        /// deployed, not being destroyed and not a used bomb; otherwise it returns null.
        /// </summary>
        Tile GetPortalInTile()
        {
            if (grid.IsLocked(Info.In))
            {
                return null;
            }

            Tile tile = grid.GetTile(Info.In);
            if (tile == null || !tile.IsDroppable() || !tile.IsDeployed()
                || tile.CurrentState == Tile.State.Destroying)
            {
                return null;
            }

            if (IsBoomTile(tile))
            {
                return null;
            }

            return tile;
        }

        // Return true if tile is a bomb that has already been used.
        private bool IsBoomTile(Tile tile)
        {
            var bombTile = tile as BombTile;
            
            if (bombTile != null && bombTile.IsUsed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The exit is usable only when it is both empty and unlocked.
        /// </summary>
        bool IsPortalOutAvailable()
        {
            if (!grid.IsEmpty(Info.Out) || grid.IsLocked(Info.Out)) 
            {
                return false;
            }

            return true;
        }

        void SwitchReadyOrWarp()
        {
            if (stage.IsPaused || !IsPortalOutAvailable())
                return;
            
            warpTile = GetPortalInTile();
            // A tile still in Drop state is left to land, and Ready's Dropped handler then calls
            // TryToWarp. A resting tile goes straight to Warp. With no eligible tile, the portal
            // waits in Ready.
            fsm.SwitchTo((warpTile == null || warpTile.CurrentState == Tile.State.Drop)
                    ? State.Ready
                    : State.Warp);
        }

        void TryToWarp()
        {
            if (warpTile == null)
                return;

            if (!IsPortalOutAvailable())
                return;

            fsm.SwitchTo(State.Warp);
        }

        /// <summary>
        /// Rotation from the gravity direction at the cell: Right gives 90 degrees, Top 180, Left
        /// 270, and any other direction none.
        /// </summary>
        Quaternion GetRotation(PointI cell)
        {
            var inDir = gravity.GetGravityDir(cell);
            if(inDir == PointI.Right)
                return Quaternion.Euler(0f, 0f, 90f);
            
            if(inDir == PointI.Top)
                return Quaternion.Euler(0f, 0f, 180f);

            if(inDir == PointI.Left)
                return Quaternion.Euler(0f, 0f, 270f);
            
            return Quaternion.identity;
        }
    }
}
