/*
 * Does all its work in OnRegistered. It reads StageData and Grid and deploys a tile per cell in
 * sorted order, with bulb cells held back. It spawns generators, taken from the file or one per
 * column, then vents and goal entities. Finally it removes matches already on the board. In an
 * active Scouter session with auto-play enabled it also spawns an AutoPlay, which is despawned on
 * unregister.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Builds the board of the stage domain from its stage file when StageDomain registers it by
    /// name: tiles, generators, vents and goals, then clears the matches left on the new board.
    /// </summary>
    public class StageBuilder : Module
    {
        AutoPlay autoPlay;

        public override void OnRegistered()
        {
            var stageData = EntitySystem.Get<StageData>();
            var grid = EntitySystem.Get<Grid>();
            var file = stageData.File;

            grid.SetActiveArea(0);

            // Bottom rows first, so no tile falls into a cell not built yet. Bulbs come last, once
            // the batteries their wires lead to are in place; their cells are held till then.
            var cells = new List<PointI>(stageData.Cells);
            // Sorts by larger y first, then by smaller x. For example, (0,0), (1,2) and (0,2)
            // become (0,2), (1,2), (0,0).
            cells.Sort((a, b) => a.y != b.y ? b.y - a.y : a.x - b.x);
            // Bulbs are picked by the cell type of their code; they are deployed after Unlock, in
            // the same sorted order.
            var bulbs = cells.FindAll(cell => StageFile.GetCellType(file.GetCode(cell)) == CellType.Bulb);
            grid.Lock(bulbs, stageData, true);
            foreach (var cell in cells)
            {
                if (!bulbs.Contains(cell))
                    Deploy(CreateTile(stageData, file.GetCode(cell)), cell);
            }
            grid.Unlock(bulbs, stageData, true);
            foreach (var cell in bulbs)
                Deploy(BulbTile.Spawn(), cell);

            if (file.Generators.Count > 0)
            {
                // A generator entry without its own spawn settings falls back to DefaultSpawn.
                foreach (var info in file.Generators)
                    EntityPool<ProbabilityGenerator>.Spawn(info.Cell, info.Spawn ?? DefaultSpawn());
            }
            else
            {
                // Without generators in the file, every column is refilled from its top cell.
                for (int x = 0; x < stageData.Size.x; ++x)
                {
                    // Scanning y upward from 0 stops at the first cell of the column. For example,
                    // a column with cells at y 3 and 4 gets its generator at y 3, and a column
                    // with no cells gets none.
                    for (int y = 0; y < stageData.Size.y; ++y)
                    {
                        if (stageData.Cells.Contains(new PointI(x, y)))
                        {
                            EntityPool<ProbabilityGenerator>.Spawn(new PointI(x, y), DefaultSpawn());
                            break;
                        }
                    }
                }
            }

            foreach (var cell in stageData.VentCells)
                EntityPool<Vent>.Spawn(cell);

            foreach (var info in file.Objectives)
            {
                switch (info.ObjectiveType)
                {
                    case Common.ObjectiveType.Color: EntityPool<ColorObjective>.Spawn(info); break;
                    case Common.ObjectiveType.Icecream: EntityPool<IcecreamObjective>.Spawn(info); break;
                    case Common.ObjectiveType.FlowerPot: EntityPool<FlowerPotObjective>.Spawn(info); break;
                    case Common.ObjectiveType.Bomb: EntityPool<BombObjective>.Spawn(info); break;
                    // Unknown goal types are only logged; the stage still builds without them.
                    default: Debug.LogWarning("StageBuilder: no goal of type " + info.ObjectiveType); break;
                }
            }

            // Runs after every tile is placed, so matches formed by random colors are removed
            // before play starts.
            EntitySystem.Get<SwapMatchRemover>().RemoveAll();

            if (Model.ScouterOptions.EnableAutoPlay && Scouter.IsActive())
                autoPlay = EntityPool<AutoPlay>.Spawn();
        }

        public override void OnUnregistering()
        {
            EntityPool<AutoPlay>.Despawn(ref autoPlay);
        }

        static Tile CreateTile(StageData stageData, char code)
        {
            // Codes of other cell types, such as empty cells and bulbs, return null, and Deploy
            // ignores null.
            switch (StageFile.GetCellType(code))
            {
                case CellType.Filled:
                    return ColorTile.Spawn(stageData.RandomPickUsableTileColor());
                case CellType.Color:
                    return ColorTile.Spawn(StageFile.GetColor(code));
                case CellType.Group:
                    // The digit code picks a group. For example, '2' gives group 2, and every cell
                    // of that group gets the group's color.
                    return ColorTile.Spawn(stageData.GetGroupColor(code - '0'));
                case CellType.Bomb:
                    return BombTile.Spawn(StageFile.GetBombType(code));
                case CellType.Battery:
                    return BatteryTile.Spawn();
                default:
                    return null;
            }
        }

        static void Deploy(Tile tile, PointI cell)
        {
            // A tile that fails to deploy is cleaned up, so it is not left alive off the board.
            if (tile != null && !tile.Deploy(cell))
                tile.Cleanup();
        }

        static SpawnInfo DefaultSpawn()
        {
            // Builds a fresh instance on every call: color tiles only, with weight 1.
            var info = new SpawnInfo { UseProbability = true, SpriteName = "Tile/Generator" };
            info.Elements.Add(new SpawnElement { SpawnTile = SpawnTile.Color, Value = 1 });
            return info;
        }
    }
}
