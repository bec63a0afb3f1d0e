using UnityEngine;

namespace MT
{
    /// <summary>
    /// Tile view with one sprite layer per level under "Sprite", named 0, 1, 2...; one shows at a
    /// time.
    /// </summary>
    public class MultiSpriteTileView : TileView
    {
        /// <summary>
        /// Back to the plain look: the first layer shown.
        /// </summary>
        public void ApplyNormal()
        {
            ToggleActive(0);
        }

        public void ToggleActive(int level)
        {
            var sprite = Renderer.transform;
            for (int i = 0; i < sprite.childCount; ++i)
            {
                var layer = sprite.GetChild(i);
                int index;
                if (int.TryParse(layer.name, out index))
                    layer.gameObject.SetActive(index == level);
            }
        }
    }
}
