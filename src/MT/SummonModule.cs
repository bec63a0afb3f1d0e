/*
 * Handles three summon queries. CheckQuery tells whether a cell holds an idle, unlocked colour
 * tile, and SelectQuery picks cells at random from a group. SummonQuery spawns the piece for an
 * element and deploys it on a cell after removing the tile already there. Create maps the summon
 * type to a tile kind, trying bomb types first and falling back to gift boxes for types not
 * listed.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Answers the summon table: which cells may take a summoned piece, which are picked, and puts
    /// the piece there in place of the colour tile.
    /// </summary>
    public class SummonModule : Module
    {
        public class CheckQuery : QueryBase
        {
            public SummonElement Element;
            public PointI Cell;
            public bool Result;
        }

        public class SelectQuery : QueryBase
        {
            public SummonGroup Group;
            public List<SummonTarget> Targets = new List<SummonTarget>();
        }

        public class SummonQuery : QueryBase
        {
            public EntityBase OrderEntity;
            public SummonElement Element;
            public PointI Cell;
            public Tile Tile;
        }

        [Handler]
        bool Handler(CheckQuery query)
        {
            var grid = EntitySystem.Get<Grid>();
            // Without a grid the tile is null, so the result is false and grid.IsLocked is never
            // reached.
            var tile = grid != null ? grid.GetTile(query.Cell) : null;
            query.Result = tile is ColorTile && tile.IsKindOfIdleState() && !grid.IsLocked(query.Cell);
            return true;
        }

        /// <summary>
        /// Picks up to Count distinct cells of the group, each with an element that fits it.
        /// </summary>
        [Handler]
        bool Handler(SelectQuery query)
        {
            // A new list replaces whatever the caller put in Targets.
            query.Targets = new List<SummonTarget>();
            var cells = new List<PointI>(query.Group.Cells);
            cells.Shuffle();
            foreach (var cell in cells)
            {
                // The loop stops at Count targets, and a group with no elements yields none.
                if (query.Targets.Count >= query.Group.Count || query.Group.Elements.Count == 0)
                    break;

                // Each cell draws one element at random, and a cell the drawn element rejects is
                // skipped rather than retried, so fewer than Count targets may come back.
                var element = query.Group.Elements[Random.Range(0, query.Group.Elements.Count)];
                if (element.Check(cell))
                    query.Targets.Add(new SummonTarget { Element = element, Cell = cell });
            }
            return true;
        }

        [Handler]
        bool Handler(SummonQuery query)
        {
            var grid = EntitySystem.Get<Grid>();
            var tile = Create(query.Element);
            if (tile == null)
                return true;

            // The old tile is removed and cleaned up before Deploy, so if Deploy fails the cell is
            // left without it and Tile comes back null.
            var old = grid.GetTile(query.Cell);
            if (old != null)
            {
                old.Isolate();
                old.Cleanup();
            }

            if (!tile.Deploy(query.Cell))
            {
                tile.Cleanup();
                tile = null;
            }
            query.Tile = tile;
            return true;
        }

        static Tile Create(SummonElement element)
        {
            // Levels below 1 are raised to 1 for the tiles that take a level.
            var level = Mathf.Max(element.Level, 1);
            var bombType = element.Type.ToBombType();
            if (bombType != BombType.None)
                return BombTile.Spawn(bombType);

            switch (element.Type)
            {
                case SummonType.Balloon: return BalloonTile.Spawn(level);
                case SummonType.BombBalloon: return BombBalloonTile.Spawn(level);
                case SummonType.Pudding: return PuddingTile.Spawn(level);
                case SummonType.Gemstone: return GemstoneTile.Spawn(level);
                case SummonType.Coffee: return CoffeeTile.Spawn();
                case SummonType.Pin:
                case SummonType.Ice:
                    Debug.LogWarning("SummonModule: no overlay tile for " + element.Type);
                    return null;
                default:
                    return GiftBoxTile.Spawn(element.Type.ToTileColor());
            }
        }
    }
}
