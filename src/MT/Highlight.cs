/*
 * A pooled glow sprite on a grid cell. Setup gives the pooled TileView the highlight sprite and
 * tile sorting order and makes it clear. ShowKeep moves it to a cell and fades to the given alpha,
 * where it stays; Stop fades it to zero and then cleans it up. Each call cancels the previous
 * fade, so a new fade always starts from the alpha shown at that moment.
 */
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Glow on a cell: fades in, stays while kept, fades out on Stop and returns to its pool.
    /// </summary>
    public class Highlight : ResettableEntity
    {
        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        TileView view;
        [PrefabPool("Stage/TileView", ChildPath = "Sprite")]
        SpriteRenderer spriteRenderer;
        [Managed]
        Chore fadeChore;

        protected override bool OnSetup()
        {
            view.SetSprite("Tile/Highlight");
            view.SetSortingOrder(StageSortingOrder.Tile_1);
            SetAlpha(0f);
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public void ShowKeep(PointI cell, float alpha, float fade)
        {
            view.transform.localPosition = Coordinates.CellToWorld(cell);
            Smart.Cleanup(ref fadeChore);
            fadeChore = Chore.Execute(Fade(alpha, fade, false));
        }

        public void Stop(float fade)
        {
            Smart.Cleanup(ref fadeChore);
            fadeChore = Chore.Execute(Fade(0f, fade, true));
        }

        IEnumerator Fade(float to, float time, bool despawn)
        {
            // Starting from the current alpha lets an interrupted fade carry on smoothly, with no
            // jump.
            var from = spriteRenderer.color.a;
            // A time of zero or less skips the loop and sets the alpha at once. With time 0.2 and
            // alpha 1 from 0, t = 0.1 gives 0.5.
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                SetAlpha(Mathf.Lerp(from, to, t / time));
                yield return WaitFor.Update();
            }
            SetAlpha(to);
            // Only Stop despawns; a kept highlight stays until stopped.
            if (despawn)
                yield return Exitable.Cleanup(this);
        }

        void SetAlpha(float alpha)
        {
            var color = spriteRenderer.color;
            color.a = alpha;
            spriteRenderer.color = color;
        }
    }
}
