/*
 * A bomb that goes straight to its execute state once set up. Before executing it locks cells of
 * SEQUENCE. When it executes, it plays its sound and haptic, destroys tiles along SEQUENCE with a
 * fade, waits for that to finish and then reports the burst. Despawn hands it back through
 * Bomb<BalloonBomb>.Despawn.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Burst of a bomb balloon: hits its cell and the eight around it.
    /// </summary>
    public class BalloonBomb : Bomb
    {
        /// <summary>
        /// Two steps of offsets from Cell: first the centre alone, then the four sides and the four
        /// corners.
        /// </summary>
        static readonly PointI[][] SEQUENCE = new PointI[][]
        {
            new PointI[] { PointI.Zero, },
            new PointI[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left,
                new PointI(-1, -1), new PointI(1, -1), new PointI(1, 1), new PointI(-1, 1), },
        };

        public bool Setup(PointI cell)
        {
            BeginSetup();
            Cell = cell;
            SetBoomSound("BalloonBombExplosion");
            Fsm.Setup(this, State.Execute);
            return EndSetup();
        }

        protected override void OnBeforeExecute()
        {
            LockSequenceCells(SEQUENCE, 1);
        }

        protected override IEnumerator OnExecuting()
        {
            PlayBoomSound();
            TriggerBoomHaptic();
            yield return DestroyTileSequential(SEQUENCE, 1, 2, Tile.DestroyAnimation.Fade, false, true, 0.05f, false);
            NotifyBursted();
        }

        protected override void Despawn()
        {
            Bomb<BalloonBomb>.Despawn(this);
        }
    }
}
