/*
 * Provides a leveled tile base that opts out of grid movement. Each sealed override here refuses
 * placement, dropping, swapping or matching, so no subclass can turn these back on. Deploy logs a
 * warning and returns false instead of placing the tile.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public abstract class ExtendedLevelTile : LevelTile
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
