/*
 * Defines a colored gift box tile that matches like a color tile of the same color. It shows an
 * idle effect only while its cell is inside the grid's active area and is not a muffler cell.
 * Effect tracking starts when a Deployed message names this tile; after that, Stage.Stabled and
 * Grid.ActiveAreaChanged messages re-check the cell through CheckFx, which starts or stops the
 * effect when availability changes. OnCleanup stops the effect and resets both flags, so a pooled
 * box that is reused waits for its own Deployed message again.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class GiftBoxTile : Tile, IResettableEntity<TileColor>
    {
		[Injection] Muffler muffler;

        FXPlayer idleFx = null;
        /// <summary>
        /// isFxInitialized gates the message handlers; isFxPlaying records whether CheckFx last
        /// chose to show the effect.
        /// </summary>
        bool isFxInitialized = false;
        bool isFxPlaying = false;

        public TileColor TileColor { get; private set; }

        [PrefabPool("Stage/TileView")]
        public override TileView View { get; protected set; }

        public bool Setup(TileColor tileColor)
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.B);
            SetMoveType(MoveType.C);
            SetTapTremble(true);
            SetTapSound("BoxTap");
            SetDestroySound("BoxDestroy");
            TileColor = tileColor;
            View.SetSprite("Tile/GiftBox_" + tileColor);
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);
            Fsm.Setup(this, State.Unplaced);

            FixedDestoryAnimation = DestroyAnimation.Manual;

            return EndSetup();
        }

		protected override void OnCleanup()
		{
			base.OnCleanup();
            StopIdleFx();
            isFxPlaying = false;
            isFxInitialized = false;
			Fsm.Cleanup();

            EntityPool<TileAnimator>.Despawn(ref Animator);
		}

        //-----------------------------------------------------------------
        // MessageHandler.
        //-----------------------------------------------------------------
		[Handler]
		void Handler(Stage.Stabled msg)
		{
            if(false == isFxInitialized)
            {
                return;
            }

			CheckFx();
		}

        [Handler]
        void Handler(Deployed msg)
        {
            if (false == isFxInitialized)
            {
                // Deployed messages for other tiles are ignored, and once the box is initialized,
                // later Deployed messages do nothing.
                if (msg.Tile == this)
                {
                    isFxInitialized = true;
                    CheckFx();
                }
            }
        }

		[Handler]
		void Handler(Grid.ActiveAreaChanged msg)
		{
            if (false == isFxInitialized)
            {
                return;
            }

            CheckFx();
		}

        //-----------------------------------------------------------------
        // Abstract Extends
        //-----------------------------------------------------------------
        public static GiftBoxTile Spawn(TileColor tileColor)
        {
            return EntityPool<GiftBoxTile>.Spawn(tileColor);
        }

        public static void Despawn(GiftBoxTile giftBoxTile)
        {
            EntityPool<GiftBoxTile>.Despawn(giftBoxTile);
        }

        public override bool IsMatchable(Tile tile)
        {
            // Follows the same rules as ColorTile: no match while dropping; otherwise it matches
            // same-colored color tiles, gift boxes, or overlays that contain this color.
            if (CurrentState == State.Drop)
            {
                return false;
            }

            var containableTile = tile as ContainableOverlayTile;
            return IsSameKindOfTarget(tile) ||
                containableTile != null && containableTile.ContainsColorTile(this.TileColor);
        }

		public override bool IsSameKindOfTarget(Tile tile)
		{
            var colorTile = tile as ColorTile;
            if (colorTile != null)
            {
                return colorTile.TileColor == TileColor;
            }
            
            var giftBoxTile = tile as GiftBoxTile;
            return giftBoxTile != null && giftBoxTile.TileColor == this.TileColor;
		}

        protected override void OnDropEnd()
        {
            SoundModule.PlaySound("ElementFall");
        }

        void StopIdleFx()
		{
            if(idleFx != null)
            {
                FXPlayer.Despawn(idleFx);
                idleFx = null;   
            }
		}

        void PlayIdleFx()
		{
            if(Scouter.IsActive() == false)
            {
                // The effect is spawned at the origin, then attached to the tile's sprite and
                // moved 0.39 units down in local space.
                idleFx = FXPlayer.Spawn("FX/Prefab/Fx_magic_hat_idle_01", Vector3.zero, "2DRoot");
                View.AddToSprite(idleFx.Fx);
                idleFx.Fx.localPosition = new Vector3(0.0f, -0.39f, 0.0f);
                idleFx.Run();
            }
		}

        void CheckFx()
        {
            // Acts only on a change. If the effect is playing but no longer available, it stops;
            // if it is stopped but now available, it starts. When nothing has changed, CheckFx
            // does nothing, so repeated messages do not spawn duplicate effects.
            if(isFxPlaying == true && IsFxAvailable() == false)
			{
				StopIdleFx();
                isFxPlaying = false;
			}
            else if(isFxPlaying == false && IsFxAvailable() == true)
			{
                isFxPlaying = true;
				PlayIdleFx();
			}
        }

        bool IsFxAvailable()
		{
            // A muffler cell or a cell outside the active area hides the effect; any other cell
            // shows it.
            if(muffler.IsMufflerCell(Cell) == true)
			{
                return false;
			}

            if(Grid.IsInsideActiveArea(Cell) == false)
			{
                return false;
			}

            return true;
		}
    }
}
