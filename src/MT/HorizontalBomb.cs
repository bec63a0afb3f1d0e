/*
 * A rocket that clears its whole row. Setup gives it the cell and launch sound and starts its
 * state machine in Execute. When executing it first clears its own cell, then steps outward one
 * cell left and right at a time with a short pause.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Rocket that clears its row, outward from its cell both ways.
    /// </summary>
    public class HorizontalBomb : Bomb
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
            // The bomb's own cell is cleared first, together with the sound and haptic.
            DestroyTile(Cell, Tile.DestroyAnimation.Fade);
            NotifyBursted();
            // The loop runs until both sides are past the grid, so the nearer edge's side goes on
            // being given cells outside the grid. From x = 2 in a row of x 0 to 6 it runs i = 1 to
            // 4.
            for (int i = 1; Grid.IsInside(Cell + PointI.Left * i) || Grid.IsInside(Cell + PointI.Right * i); ++i)
            {
                DestroyTile(Cell + PointI.Left * i, Tile.DestroyAnimation.Fade, false, true);
                DestroyTile(Cell + PointI.Right * i, Tile.DestroyAnimation.Fade, false, true);
                // The 0.03 s pause spreads the clear: in that example the last cell goes about
                // 0.12 s after the first.
                yield return WaitFor.GameSeconds(0.03f);
            }
        }

        protected override void Despawn()
        {
            Bomb<HorizontalBomb>.Despawn(this);
        }
    }
}
