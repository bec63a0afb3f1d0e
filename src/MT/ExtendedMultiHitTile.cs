/*
 * Provides a multi-hit tile base with the same sealed refusals as the other extended bases. Deploy
 * only logs a warning and returns false, and the tile never drops, swaps or matches, so tiles
 * built on it cannot be placed through Deploy.
 */
using DG.Tweening;
using UnityEngine;
using Melvezo;
using UnityRect = UnityEngine.Rect;

namespace MT
{
    public abstract class ExtendedMultiHitTile : MultihitTile
    {
        public sealed override bool Deploy(PointI cell, PointI from, float initialVelocity, float initialTip, DropAnimation.Option options = DropAnimation.Option.FadeIn)
        {
            Debug.LogWarning("Extended Tile은 이 방법으로 배치할 수 없습니다.");
            return false;
        }

        protected sealed override bool TryToDrop()
        {
            return false;
        }

        public sealed override bool IsSwapable()
        {
            return false;
        }

        public sealed override bool IsDroppable()
        {
            return false;
        }

        public sealed override bool IsMatchable(Tile tile)
        {
            return false;
        }
    }
}
