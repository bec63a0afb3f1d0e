/*
 * A box tile with a 2x2 Size whose Level counts the buttons left, 8 by default. GetRemainButton
 * returns that count, and the view shows it by toggling child sprites according to Level.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class ButtonBoxTile : ExtendedLevelTile, IResettableEntity<int>
    {
        /// <summary>
        /// Eight offsets, the same count as the default level of 8.
        /// </summary>
        public static readonly Vector3[] BUTTON_FLY_OFFSET =
        {
            new Vector3(0.3f, 0.7f),
            new Vector3(-0.5f, 0.6f),
            new Vector3(0.7f, 0.5f),
            new Vector3(-0.2f, 0.3f),
            new Vector3(-0.5f, 0f),
            new Vector3(0.5f, 0f),
            new Vector3(-0.4f, -0.4f),
            new Vector3(0.4f, -0.4f)
        };

        [PrefabPool("Tile/ButtonBoxTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }

        public bool Setup(int level)
        {
            BeginSetup();

            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.D);

            SetTapTremble(true);
            SetTapSound("ButtonboxTap");
            SetDestroySound("ButtonboxDestroy");
            SetHitSound("ButtonboxDestroy");

            Level = level;
            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            // Set on every Setup, so a pooled box always returns with its 2x2 size.
            Size = new PointI(2,2);

            FadeDelay = 0.5f;

            Animator = EntityPool<TileAnimator>.Spawn(this);

            Fsm.Setup(this, Tile.State.Unplaced);

            return EndSetup();
        }

        /// <summary>
        /// Level defaults to 8, so a box spawned without an argument starts with eight remaining
        /// buttons.
        /// </summary>
        public static ButtonBoxTile Spawn(int level = 8)
        {
            return EntityPool<ButtonBoxTile>.Spawn(level);
        }

        public static void Despawn(ButtonBoxTile tile)
        {
            EntityPool<ButtonBoxTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return (tile is ButtonBoxTile);
        }

        public int GetRemainButton()
        {
            return Level;
        }

        protected override void UpdateLevelSprite()
        {
            // ToggleActive receives Level directly; a view of any other type is left unchanged.
            var multiSpriteTileView = View as MultiSpriteTileView;
            if (multiSpriteTileView != null)
                multiSpriteTileView.ToggleActive(Level);
        }
    }
}
