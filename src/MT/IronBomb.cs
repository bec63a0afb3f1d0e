using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Shot of an iron tile: hits cell after cell from the iron in its direction to the board's edge.
    /// </summary>
    public class IronBomb : Bomb
    {
        PointI direction;

        public bool Setup(PointI cell, PointI direction)
        {
            BeginSetup();
            Cell = cell;
            this.direction = direction;
            SetBoomSound("IronShot");
            Fsm.Setup(this, State.Execute);
            return EndSetup();
        }

        protected override void OnBeforeExecute()
        {
        }

        protected override IEnumerator OnExecuting()
        {
            PlayBoomSound();
            for (var target = Cell + direction; Grid.IsInside(target); target += direction)
            {
                DestroyTile(target, Tile.DestroyAnimation.Fade, false, true);
                yield return WaitFor.GameSeconds(0.03f);
            }
            NotifyBursted();
        }

        protected override void Despawn()
        {
            Bomb<IronBomb>.Despawn(this);
        }
    }
}
