/*
 * Wraps a tile's SpriteRenderer, which is found lazily under the child "Sprite". It loads sprites
 * from Resources by path, sets a sorting order with a per-call offset, and attaches or detaches
 * effects under the sprite.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Sprite holder of a tile on the prefab "Stage/TileView": its child "Sprite" draws the tile.
    /// </summary>
    public class TileView : MonoBehaviour
    {
        SpriteRenderer spriteRenderer;
        int baseOrder;

        protected SpriteRenderer Renderer
        {
            get
            {
                // Looked up on first use and cached afterwards.
                if (spriteRenderer == null)
                    spriteRenderer = transform.FindChildByPath<SpriteRenderer>("Sprite");
                return spriteRenderer;
            }
        }

        public void SetSprite(string path)
        {
            Renderer.sprite = Resources.Load<Sprite>(path);
        }

        public void SetSprite(TileColor color)
        {
            // The path is built from the enum value's name after "Tile/".
            SetSprite("Tile/" + color);
        }

        public void SetSprite(BombType bombType)
        {
            SetSprite("Tile/Bomb_" + bombType);
        }

        public void SetSortingOrder(StageSortingOrder order)
        {
            // The base order is remembered so that AdjustsortingOrder offsets from it without
            // accumulating: with base 10, adjusting by 3 and then by 1 gives 13 and then 11.
            baseOrder = (int)order;
            Renderer.sortingOrder = baseOrder;
        }

        public void AdjustsortingOrder(int adjust)
        {
            Renderer.sortingOrder = baseOrder + adjust;
        }

        public void AddToSprite(Transform fx)
        {
            fx.SetParent(Renderer.transform, false);
        }

        public void RemoveAllChildrenFromSprite()
        {
            var sprite = Renderer.transform;
            // The loop runs backwards because each SetParent removes a child and shifts the later
            // indices down.
            for (int i = sprite.childCount - 1; 0 <= i; --i)
                sprite.GetChild(i).SetParent(null, false);
        }
    }
}
