using UnityEngine;

namespace MT
{
    public static class SpriteRendererExtMethod
    {
        /// <summary>
        /// Puts the sprite on that board layer.
        /// </summary>
        public static void SetSortingOrder(this SpriteRenderer self, StageSortingOrder order)
        {
            self.sortingOrder = (int)order;
        }
    }
}
