/*
 * A bomb that clears its own cell, then the four cells around it, and then sends off a butterfly
 * at 90 degrees. Setup gives it the cell and hit sound and starts its state machine in Execute.
 * Before executing it registers its cell as a used bomb and locks the cells of the sequence.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Homing bomb: clears its cell and the four beside it, then lets a butterfly fly off.
    /// </summary>
    public class HomingBomb : Bomb
    {
        /// <summary>
        /// Each row is one step of the sequence: first the bomb's cell, then the cells above,
        /// right, below and left.
        /// </summary>
        static readonly PointI[][] SEQUENCE = new PointI[][]
        {
            new PointI[] { PointI.Zero, },
            new PointI[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left, },
        };

        /// <summary>
        /// One message instance is kept and reused for each dispatch.
        /// </summary>
        BombSpawner.SpawnAngledButterfly butterflyMsg = new BombSpawner.SpawnAngledButterfly();

        public bool Setup(PointI cell)
        {
            BeginSetup();
            Cell = cell;
            SetBoomSound("ButterflyHit");
            Fsm.Setup(this, State.Execute);
            return EndSetup();
        }

        protected override void OnBeforeExecute()
        {
            AddDestroyableUsedBomb(Cell);
            LockSequenceCells(SEQUENCE, 1);
        }

        protected override IEnumerator OnExecuting()
        {
            yield return Wait(Cell);
            yield return DestroyTileSequential(SEQUENCE, 1, 2, Tile.DestroyAnimation.Fade, false, true, 0.2f, false);
            NotifyBursted();

            // The butterfly is dispatched only after the tile sequence has been cleared and the
            // burst announced.
            butterflyMsg.Dispatch(this, Cell, 90f);
            PlayBoomSound();
            TriggerBoomHaptic();
        }

        protected override void Despawn()
        {
            Bomb<HomingBomb>.Despawn(this);
        }
    }
}
