/*
 * Gives plain tiles the sealed refusals of the extended bases. Deploy only logs a warning and
 * returns false, and TryToDrop, IsSwapable, IsDroppable and IsMatchable all return false, so no
 * subclass can make the tile fall, swap or match.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public abstract class ExtendedTile : Tile
    {
        //-----------------------------------------------------------------
        // 차후 Grid로 관리되지않을 Tile을 위한 확장 메소드들 입니다.
        //-----------------------------------------------------------------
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
