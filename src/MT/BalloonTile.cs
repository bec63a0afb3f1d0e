/*
 * BalloonTile is a pooled board tile with a level, whose cell stays invalid until placement and
 * whose removal is shown by one-shot effects. Spawn hands a level to the pool, which runs Setup to
 * configure hit, move and sound settings, the level sprite, the animator and the state machine;
 * OnLevelDown then plays a ribbon effect at the cell and OnDestroyedBegin a hit effect.
 */
using Melvezo;

namespace MT
{
	public class BalloonTile : LevelTile, IResettableEntity<int>
	{
		private static readonly float CHANGE_FX_TIME = 1f;

		private FXPlayer changeFx;

		[PrefabPool("Tile/BalloonTile", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		// Methods
		public bool Setup(int level)
		{
			BeginSetup();

			OnSetup();

			Cell = Coordinates.INVALID_CELL;
			SetHitCase(HitType.E);
			SetMoveType(MoveType.A);
			SetTapTremble(true);
			SetTapSound("BalloonTap");
			SetDestroySound("BalloonDestroy");
			SetHitSound("BalloonDestroy");

			this.Level = level;
			UpdateLevelSprite();

			View.SetSortingOrder(StageSortingOrder.Tile);

			Animator = EntityPool<TileAnimator>.Spawn<Tile>(this);
			Fsm.Setup(this, State.Unplaced);

			// With the destroy animation set to Manual, the hit effect started in OnDestroyedBegin
			// is what shows the balloon being removed.
			FixedDestoryAnimation = DestroyAnimation.Manual;

			return EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();

			// The reference is dropped so a pooled tile reused later does not keep an effect from
			// its previous life.
			changeFx = null;
		}

		public static BalloonTile Spawn(int level = 1) => EntityPool<BalloonTile>.Spawn(level);
		public static void Despawn(BalloonTile tile) => EntityPool<BalloonTile>.Despawn(tile);

		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is BalloonTile;
		}

		protected override void OnDestroyedBegin()
		{
			FXPlayer.PlayOneShot("FX/Prefab/Fx_balloon_hit_01", Coordinates.CellToWorld(Cell), 1f, 0f, 1.2f, "2DRoot");
		}

		protected override void OnLevelDown()
		{
			PlayChangeFx(Coordinates.CellToWorld(Cell));
		}

		private void PlayChangeFx(UnityEngine.Vector3 vec, string parent = "2DRoot")
		{
			// The returned player is kept in changeFx, and may be null when nothing was spawned.
			changeFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_balloon_ribbon_hit_01", vec, CHANGE_FX_TIME, 0f, 1.2f, parent);
			if (changeFx != null)
			{
				// The cleanup action clears the field when the effect ends, so changeFx is only
				// non-null while a ribbon effect is alive.
				changeFx.SetActionOnCleanup(() => { changeFx = null; });
			}
		}
	}
}
