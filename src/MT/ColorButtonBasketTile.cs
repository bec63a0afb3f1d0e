/*
 * Implements a 2x2 multi-hit tile holding eight colored slots, each drawn as its own pooled
 * TileView under the basket view. SetupSlots fills the slots at random from the stage's usable
 * colors and keeps three parallel lists in step, so slotRemains, slotColors and slotViews share
 * one index per slot. When a neighboring ColorTile is destroyed, DestroyedBySideTile picks the
 * first remaining slot of that color and destroys that slot. OnSlotDestroyed then marks the slot
 * gone and returns its view to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class ColorButtonBasketTile : ExtendedMultiHitTile, IResettableEntity
    {
        [Injection] StageData stageData;

        private List<TileView> slotViews = new List<TileView>();
        private List<TileColor> slotColors = new List<TileColor>();

        [PrefabPool("Tile/ColorButtonBasket")]
        public override TileView View { get; protected set; }

        public bool Setup()
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.D);
            SetTapTremble(true);
            SetTapSound("ButtonboxTap");
            SetDestroySound("ButtonboxDestroy");
            SetHitSound("ButtonboxDestroy");
            View.SetSortingOrder(StageSortingOrder.Tile);

            SetupSlots();
            Size = new PointI(2, 2);
            FadeDelay = 0.5f;

            Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

            return EndSetup();
        }

        //-----------------------------------------------------------------
        // Abstract Extends
        //-----------------------------------------------------------------
        public static new ColorButtonBasketTile Spawn()
        {
            return EntityPool<ColorButtonBasketTile>.Spawn();
        }

        public static new void Despawn(ColorButtonBasketTile tile)
        {
            EntityPool<ColorButtonBasketTile>.Despawn(tile);
        }

		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is ColorButtonBasketTile;
		}

        //-----------------------------------------------------------------
        // InjectionMethods.
        //-----------------------------------------------------------------
        protected override void DestroyedBySideTile(Tile dTile, PointI dCell, DestroyType destroyType, EntityBase destroyedBy)
        {
			if (isInvincible || !IsActive() || CurrentState == Tile.State.Destroying)
			{
				return;
			}

			if (Grid.IsLocked(Cell))
			{
				return;
			}

            // Only color tiles can clear a slot; any other kind of neighbor leaves the basket
            // untouched.
            var colorTile = dTile as ColorTile;
            if (colorTile == null)
            {
                return;
            }

            // Takes the first remaining slot whose color matches. For example, with colors [Red,
            // Blue, Red] and the first Red already cleared, a Red neighbor gives index 2. With no
            // match, slotIndex stays -1 and the hit is ignored.
            int slotIndex = -1;
            for (int i = 0; i < slotRemains.Count; i++)
            {
                if (slotRemains[i] == true && slotColors[i] == colorTile.TileColor)
                {
                    slotIndex = i;
                    break;
                }
            }

            if (slotIndex == -1)
            {
                return;
            }

            // Even with a matching slot, the base check must still return a valid cell before the
            // slot is destroyed.
            var eCell = GetDestroyableBySideTile(dTile, dCell, destroyType, destroyedBy);
            if (eCell != Coordinates.INVALID_CELL)
            {
                Destroy(destroyedBy, slotIndex);
            }
        }

        //-----------------------------------------------------------------
        // OverrideMethods.
        //-----------------------------------------------------------------

        protected override void OnSlotDestroyed(int slotIndex)
        {
            // The view entry is set to null rather than removed, so the three slot lists keep the
            // same indices; the bounds check skips a slot that has no view entry.
            slotRemains[slotIndex] = false;

            if (slotIndex < slotViews.Count)
            {
                PrefabPool.Despawn(slotViews[slotIndex], true);
                slotViews[slotIndex] = null;
            }
        }

        //-----------------------------------------------------------------
        // Local Methods.
        //-----------------------------------------------------------------
        private void AddSlotSprite(TileColor tileColor)
        {
            // The slot index is read from slotRemains.Count before the add. Each slot view is
            // parented to the basket child named after that index, so slot 0 goes under child "0"
            // and sorts one step above the basket, slot 1 two steps, and so on.
            var tr = View.transform.FindChildByPath(slotRemains.Count.ToString());
            var go = PrefabPool.Spawn("Stage/TileView", tr);
            var slotView = go.GetComponent<TileView>();
            slotView.SetSprite(tileColor);
            slotView.SetSortingOrder(StageSortingOrder.Tile);
            slotView.AdjustsortingOrder(slotRemains.Count + 1);
            slotViews.Add(slotView);
            slotRemains.Add(true);
            slotColors.Add(tileColor);
        }

        private void SetupSlots()
        {
            // Each pick draws a random color still in availColors; a repeat pick that brings a
            // color's count to distribution drops that color from the pool. With three usable
            // colors, distribution is ceil(8/3) = 3, so a color can no longer be drawn after its
            // third slot, and the eight slots split 3, 3 and 2 in some order.
            var TempCount = new Dictionary<TileColor, int>();
            var availColors = new List<TileColor>(stageData.UsableColors);
            float distribution = Mathf.Ceil(8f / availColors.Count);

            while (slotRemains.Count < 8)
            {
                int index = UnityEngine.Random.Range(0, availColors.Count);
                TileColor tileColor = availColors[index];
                if (TempCount.ContainsKey(tileColor) == false)
                {
                    TempCount.Add(tileColor, 1);
                    AddSlotSprite(tileColor);
                }
                else
                {
                    TempCount[tileColor]++;
                    AddSlotSprite(tileColor);

                    if (TempCount[tileColor] == distribution)
                    {
                        availColors.RemoveAt(index);
                    }
                }
            }
        }
    }
}
