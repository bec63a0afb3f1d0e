using MT.Common;
using Spine;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Draws costume thumbnails of one body type: Render dresses SpineSkel, the skeleton of that
    /// body, in the item; the picture is taken of it as a square texture.
    /// </summary>
    public abstract class CostumeThumbnailRenderer
    {
        public const int SIZE = 256;

        public abstract BodyType BodyType { get; }

        protected Skeleton SpineSkel { get; private set; }

        protected abstract bool Render(CostumeItem item);

        /// <summary>
        /// Null when the body has no skeleton or the item can't be drawn.
        /// </summary>
        public Sprite RenderToSprite(CostumeItem item)
        {
            var asset = SpineModule.GetSkeletonDataAsset(BodyType.ToString());
            var data = asset == null ? null : asset.GetSkeletonData(false);
            if (data == null) return null;

            SpineSkel = new Skeleton(data);
            SpineSkel.SetSkin(new Skin(BodyType.ToString()));
            if (!Render(item)) return null;

            var texture = new Texture2D(SIZE, SIZE) { name = item.GetUniqueKey() };
            return Sprite.Create(texture, new Rect(0f, 0f, SIZE, SIZE), new Vector2(0.5f, 0.5f));
        }
    }
}
