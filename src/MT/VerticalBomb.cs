/*
 * A bomb that clears its own column. Setup stores the cell and launch sound and starts the state
 * machine at Execute. Before executing, the bomb locks its cell. Executing waits on that cell,
 * destroys it with sound and haptics, then destroys one cell above and one below per step, 0.03
 * game seconds apart, until neither direction is inside the grid.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Rocket that clears its column, outward from its cell both ways.
    /// </summary>
    public class VerticalBomb : Bomb
    {
        public bool Setup(PointI cell)
        {
            BeginSetup();
            Cell = cell;
            SetBoomSound("RocketLaunch");
            Fsm.Setup(this, State.Execute);
            return EndSetup();
        }

        protected override void OnBeforeExecute()
        {
            AddDestroyableUsedBomb(Cell);
            Lock(Cell);
        }

        protected override IEnumerator OnExecuting()
        {
            yield return Wait(Cell);
            PlayBoomSound();
            TriggerBoomHaptic();
            DestroyTile(Cell, Tile.DestroyAnimation.Fade);
            NotifyBursted();
            // The loop runs while either direction is still inside, so it continues until the
            // longer side is cleared.
            for (int i = 1; Grid.IsInside(Cell + PointI.Top * i) || Grid.IsInside(Cell + PointI.Bottom * i); ++i)
            {
                DestroyTile(Cell + PointI.Top * i, Tile.DestroyAnimation.Fade, false, true);
                DestroyTile(Cell + PointI.Bottom * i, Tile.DestroyAnimation.Fade, false, true);
                // The step pause runs in game time.
                yield return WaitFor.GameSeconds(0.03f);
            }
        }

        protected override void Despawn()
        {
            Bomb<VerticalBomb>.Despawn(this);
        }
    }
}
