/*
 * A bomb that clears every colour tile of one chosen colour. Setup positions it and starts its
 * state machine in Execute. OnBeforeExecute reserves the bomb's own cell, and OnExecuting then
 * waits on that cell, picks the colour, destroys the bomb tile and the matching tiles, and plays
 * the effects. Despawn returns it to its typed pool.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Colour clear: every colour tile of the board's most common colour is cleared.
    /// </summary>
    public class CubeBomb : Bomb
    {
        [Injection] TileCounter tileCounter;

        public bool Setup(PointI cell)
        {
            // Cell and the sound must be set between BeginSetup and EndSetup, and EndSetup's
            // result is Setup's result.
            BeginSetup();
            Cell = cell;
            SetBoomSound("CubeExplosion");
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
            // The colour is picked before any tile is destroyed, so the count still includes every
            // tile on the board.
            var color = tileCounter.PickMostColorByColorOrder(null);
            DestroyTile(Cell, Tile.DestroyAnimation.Fade);
            // ToArray makes a fixed copy, so the loop is not affected if destroying tiles changes
            // the grid's collection.
            foreach (var tile in Grid.GetTiles<ColorTile>(false).ToArray())
            {
                if (((ColorTile)tile).TileColor == color)
                    DestroyTile(tile.Cell, Tile.DestroyAnimation.FlyAway, Cell);
            }
            NotifyBursted();
            PlayBoomSound();
            TriggerBoomHaptic();
            yield return WaitFor.GameSeconds(0.3f);
        }

        protected override void Despawn()
        {
            Bomb<CubeBomb>.Despawn(this);
        }
    }
}
