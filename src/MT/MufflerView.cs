/*
 * Shows one segment of a muffler path at a grid cell, reusing the TileView prefab pool. The sprite
 * and its rotation are chosen from the offsets stored in from and to, where zero marks a start or
 * end piece. Destroy plays a sound and a 0.3 s collapse toward from, then hides the view and
 * dispatches Destroyed with the cell. Cleanup restores the pooled view's sorting order and sprite
 * transform.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class MufflerView : ResettableEntity<PointI, PointI, PointI>
    {
        public class Destroyed : MessageBase
        {
            public PointI Cell;
        }

        /// <summary>
        /// Cell-space position. Setting it keeps the current z depth.
        /// </summary>
        public Vector2 Position
        {
            get { return Coordinates.WorldToCellPos(PositionRaw); }
            set { PositionRaw = Coordinates.CellToWorld(value, PositionRaw.z); }
        }

        public Vector3 PositionRaw
        {
            get { return tr.localPosition; }
            set { tr.localPosition = value; }
        }

        [Managed]
        private Chore destroyingChore;

        private PointI from;
        private PointI to;
        private PointI cell;

        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        private TileView view;

        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        private Transform tr;

        [PrefabPool("Stage/TileView", ChildPath = "Sprite")]
        private Transform spriteTr;

        [PrefabPool("Stage/TileView", ChildPath = "Sprite")]
        private SpriteRenderer spriteRenderer;

        private Destroyed destroyedMsg = new Destroyed();

        /// <summary>
        /// Equal from and to only logs an error, and setup still succeeds.
        /// </summary>
        protected override bool OnSetup(PointI cell_, PointI from_, PointI to_)
        {
            if (from_ == to_)
            {
                Debug.LogError("로직 오류, MufflerView 의 From/To 가 같게 설정되어있음");
            }

            tr.SetActive(true);
            spriteRenderer.SetSortingOrder(StageSortingOrder.Muffler);

            cell = cell_;
            from = from_;
            to = to_;

            SetMufflerSprite();

            return true;
        }

        /// <summary>
        /// Returns the pooled view to tile sorting order and an untouched sprite transform, undoing
        /// what setup and the collapse changed.
        /// </summary>
        protected override void OnCleanup()
        {
            spriteRenderer.SetSortingOrder(StageSortingOrder.Tile);

            spriteTr.localPosition = Vector3.zero;
            spriteTr.localScale = Vector3.one;
            spriteTr.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Starts the collapse once, and returns false while one is already running.
        /// </summary>
        public bool Destroy()
        {
            if (destroyingChore != null)
                return false;

            destroyingChore = Chore.Execute(DestroyingChore);
            return true;
        }

        /// <summary>
        /// Clearing to makes this the last segment, so the end sprite is then picked by from alone.
        /// </summary>
        public void ChangeToTailSprite()
        {
            to = PointI.Zero;
            SetMufflerSprite();
        }

        private IEnumerator DestroyingChore()
        {
            if (from == PointI.Zero)
                SoundModule.PlaySound("MufflerDisappear", 1f, 0f);
            else
                SoundModule.PlaySound("MufflerWork", 1f, 0f);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);

            // Half the world offset from this cell to the cell at from, so the sprite slides
            // halfway toward that neighbour. For example, from Left moves it half a cell to the
            // left.
            var targetPos = (Coordinates.CellToWorld(cell + from, 0f) - Coordinates.CellToWorld(cell, 0f)) * 0.5f;
            // Height always collapses to zero, and width also does when from is zero.
            var targetScale = new Vector3(from == PointI.Zero ? 0 : 1, 0f, 1f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.CubicOut(tracker.IntervalRate01);
                spriteTr.localScale = Vector3.LerpUnclamped(Vector3.one, targetScale, t);
                spriteTr.localPosition = Vector3.LerpUnclamped(Vector3.zero, targetPos, t);

                yield return WaitFor.Update();
            }

            tr.SetActive(false);

            destroyedMsg.Cell = cell;
            destroyedMsg.Dispatch();

            // Cleared after the message so Destroy can run again on a reused view.
            destroyingChore = null;
        }

        /// <summary>
        /// Rotate accumulates, so the transform is reset first and each branch then adds at most
        /// one rotation.
        /// </summary>
        private void SetMufflerSprite()
        {
            spriteTr.localRotation = Quaternion.identity;
            spriteTr.localPosition = Vector3.zero;
            spriteTr.localScale = Vector3.one;
            spriteRenderer.color = Color.white;

            var isSourceFrom = from == PointI.Zero;
            var isSourceTo = to == PointI.Zero;

            if (isSourceFrom && isSourceTo)
            {
                view.SetSprite("Tile/muffler_start_only");
            }
            else if (isSourceFrom)
            {
                view.SetSprite("Tile/muffler_start");
                // The start sprite is left unrotated when to is Bottom or any other unlisted
                // offset.
                if (to == PointI.Top)
                {
                    spriteTr.Rotate(Vector3.forward, 180f);
                }
                else if (to == PointI.Right)
                {
                    spriteTr.Rotate(Vector3.forward, 90f);
                }
                else if (to == PointI.Left)
                {
                    spriteTr.Rotate(Vector3.forward, 270f);
                }
            }
            else if (isSourceTo)
            {
                view.SetSprite("Tile/muffler_end");
                if (from == PointI.Bottom)
                {
                    spriteTr.Rotate(Vector3.forward, 180f);
                }
                else if (from == PointI.Right)
                {
                    spriteTr.Rotate(Vector3.forward, 270f);
                }
                else if (from == PointI.Left)
                {
                    spriteTr.Rotate(Vector3.forward, 90f);
                }
            }
            else
            {
                var fromT = from == PointI.Top || to == PointI.Top;
                var fromD = from == PointI.Bottom || to == PointI.Bottom;
                var fromR = from == PointI.Right || to == PointI.Right;
                var fromL = from == PointI.Left || to == PointI.Left;

                if (fromT && fromD)
                {
                    view.SetSprite("Tile/muffler_straight");
                }
                else if (fromL && fromR)
                {
                    view.SetSprite("Tile/muffler_straight");
                    spriteTr.Rotate(Vector3.forward, 90f);
                }
                else
                {
                    // The curve is rotated by the two sides it joins: top and right 0°, top and
                    // left 90°, bottom and left 180°, bottom and right 270°.
                    view.SetSprite("Tile/muffler_curb");

                    if (fromT)
                    {
                        if (fromL)
                        {
                            spriteTr.Rotate(Vector3.forward, 90f);
                        }
                    }
                    else if (fromD)
                    {
                        if (fromL)
                        {
                            spriteTr.Rotate(Vector3.forward, 180f);
                        }
                        else
                        {
                            spriteTr.Rotate(Vector3.forward, 270f);
                        }
                    }
                }
            }
        }

    }
}
