/*
 * Base for subclasses that act on the grid in OnRemove and record cells in failList. RemoveAll
 * then keeps only recorded cells that still test as matches and logs each of them. Helpers narrow
 * a candidate color list by striking colors already present on a cell and its four neighbours.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public abstract class MatchRemover : ResettableEntity
    {
        [Injection]
        protected StageData StageData;
        [Injection]
        protected Grid Grid;
        [Injection]
        protected MatchTester Tester;

        private List<TileColor> colorsTemp = new List<TileColor>();
        protected List<PointI> failList = new List<PointI>();

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        protected abstract void OnRemove();

        public void RemoveAll()
        {
            failList.Clear();

            OnRemove();

            // A recorded cell that no longer forms a match is dropped, so only cells still
            // matching produce a warning.
            failList.RemoveAll(cell => !IsMatchable(cell));

            foreach (var cell in failList)
            {
                Debug.LogWarning("Match remove failed... " + cell);
            }
        }

        protected void RemoveNearColor(PointI cell, List<TileColor> colors)
        {
            RemoveCellColor(cell, colors);
            RemoveCellColor(cell.NextTop, colors);
            RemoveCellColor(cell.NextRight, colors);
            RemoveCellColor(cell.NextBottom, colors);
            RemoveCellColor(cell.NextLeft, colors);
        }

        protected void RemoveCellColor(PointI cell, List<TileColor> colors)
        {
            var tile = Grid.GetTile<ColorTile>(cell);
            if (tile == null)
                return;

            // List.Remove drops only the first occurrence. Empty cells and non-color tiles leave
            // the list unchanged.
            colors.Remove(tile.TileColor);
        }

        /// <summary>
        /// Returns one shared list that is refilled on every call, so a second call overwrites what
        /// an earlier caller still holds.
        /// </summary>
        protected List<TileColor> GetUsableColorsTemp()
        {
            colorsTemp.Clear();
            colorsTemp.AddRange(StageData.UsableColors);
            return colorsTemp;
        }

        protected bool IsMatchable(PointI cell)
        {
            return Tester.MatchTest(cell).Success;
        }

    }

}
