using System.Collections.Generic;
using Melvezo;
using MT.Common;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The town's isometric walk grid. Cell (x, y) lies at Origin + ((x - y) * w/2, (x + y) * h/2)
    /// for a CellSize (w, h); a smaller x + y is further to the front. The objects placed on the
    /// grid (props and characters) are kept statically, as their owners add and remove them.
    /// </summary>
    public class GridMap : MonoBehaviour
    {
        public enum TownObjectType
        {
            Floor,
            UnderProp,
            Prop,
            Character,
        }

        public class TownObjectInfo
        {
            public TownObjectType Type;
            public string Name;
            public GameObject GameObject;
            public PointI MinCell;
            public PointI MaxCell;
            public int AncillaryOrder;
            public bool IsMovable;
        }

        public class Cell
        {
            public bool IsMovable = true;
        }

        public Vector2 CellSize = new Vector2(1f, 0.5f);
        public Vector3 Origin = Vector3.zero;
        public List2D<Cell> Cells = new List2D<Cell>();

        private static readonly List<TownObjectInfo> spriteInfos = new List<TownObjectInfo>();
        private static readonly List<TownObjectInfo> characterInfos = new List<TownObjectInfo>();

        /// <summary>
        /// Makes a grid of the given size with every cell movable and forgets the placed sprites.
        /// </summary>
        public void Initialize(PointI size)
        {
            Cells.SetSize(size.x, size.y, (x, y) => new Cell());
            spriteInfos.Clear();
        }

        public Vector3 TransCellToWorldCoord(PointF cell)
        {
            return Origin + new Vector3((cell.x - cell.y) * CellSize.x * 0.5f, (cell.x + cell.y) * CellSize.y * 0.5f, 0f);
        }

        public Vector3 TransCellCenterToWorldCoord(PointI cell)
        {
            return TransCellToWorldCoord(new PointF(cell.x + 0.5f, cell.y + 0.5f));
        }

        public PointF TransWorldToCellCoord(Vector3 world)
        {
            var u = (world.x - Origin.x) / (CellSize.x * 0.5f);
            var v = (world.y - Origin.y) / (CellSize.y * 0.5f);
            return new PointF((u + v) * 0.5f, (v - u) * 0.5f);
        }

        public PointI TransWorldToCellBaseCoord(Vector3 world)
        {
            var cell = TransWorldToCellCoord(world);
            return new PointI(Mathf.FloorToInt(cell.x), Mathf.FloorToInt(cell.y));
        }

        /// <summary>
        /// The world length of one cell step.
        /// </summary>
        public float CalcCellUnitDistance()
        {
            return (TransCellToWorldCoord(new PointF(1f, 0f)) - TransCellToWorldCoord(PointF.Zero)).magnitude;
        }

        /// <summary>
        /// Every cell is movable again, then each placed prop that is not movable blocks its cells.
        /// </summary>
        public void UpdateMovableState()
        {
            foreach (var cell in Cells.RawList) cell.IsMovable = true;
            foreach (var info in spriteInfos)
            {
                if (info.Type != TownObjectType.Prop || info.IsMovable || info.GameObject == null || !info.GameObject.activeInHierarchy) continue;
                for (var x = info.MinCell.x; x <= info.MaxCell.x; x++)
                {
                    for (var y = info.MinCell.y; y <= info.MaxCell.y; y++)
                    {
                        var p = new PointI(x, y);
                        if (Cells.IsInside(p)) Cells[p].IsMovable = false;
                    }
                }
            }
        }

        public bool IsMovable(PointI cell)
        {
            return Cells.IsInside(cell) && Cells[cell].IsMovable;
        }

        /// <summary>
        /// A movable cell that no character stands on, or MinusOne when there is none.
        /// </summary>
        public PointI GetRandomMovablePosition()
        {
            var candidates = new List<PointI>();
            Cells.ForEach2D((x, y) =>
            {
                var p = new PointI(x, y);
                if (Cells[p].IsMovable && characterInfos.Find(c => c.MinCell == p) == null) candidates.Add(p);
            });
            return candidates.Count == 0 ? PointI.MinusOne : candidates[Random.Range(0, candidates.Count)];
        }

        /// <summary>
        /// The shortest walk over movable cells (eight directions) from the character's cell to the
        /// destination: the centres of the cells passed, then the destination itself. Empty when
        /// the destination cannot be reached.
        /// </summary>
        public List<PointF> CalcMovePath(Character character, PointF destination)
        {
            var path = new List<PointF>();
            var start = character.CellPosition;
            var goal = new PointI(Mathf.FloorToInt(destination.x), Mathf.FloorToInt(destination.y));
            if (!IsMovable(goal)) return path;

            var from = new Dictionary<PointI, PointI> { { start, start } };
            var queue = new Queue<PointI>();
            queue.Enqueue(start);
            while (queue.Count > 0 && !from.ContainsKey(goal))
            {
                var p = queue.Dequeue();
                for (var dx = -1; dx <= 1; dx++)
                {
                    for (var dy = -1; dy <= 1; dy++)
                    {
                        var n = new PointI(p.x + dx, p.y + dy);
                        // A diagonal step may not cut the corner of a blocked cell.
                        if (from.ContainsKey(n) || !IsMovable(n) || !IsMovable(new PointI(n.x, p.y)) || !IsMovable(new PointI(p.x, n.y))) continue;
                        from.Add(n, p);
                        queue.Enqueue(n);
                    }
                }
            }
            if (!from.ContainsKey(goal)) return path;

            for (var p = goal; p != start; p = from[p])
            {
                if (p != goal) path.Insert(0, new PointF(p.x + 0.5f, p.y + 0.5f));
            }
            path.Add(destination);
            return path;
        }

        public static void AddSpriteGridInfo(TownViewType viewType, Prop prop)
        {
            RemoveSpriteGridInfo(viewType, prop);
            var size = new PointI(Mathf.Max(1, prop.Size.x), Mathf.Max(1, prop.Size.y));
            spriteInfos.Add(new TownObjectInfo
            {
                Type = viewType == TownViewType.Floor ? TownObjectType.Floor : viewType == TownViewType.UnderProp ? TownObjectType.UnderProp : TownObjectType.Prop,
                Name = prop.gameObject.name,
                GameObject = prop.gameObject,
                MinCell = prop.Bottom,
                MaxCell = prop.Bottom + size - new PointI(1, 1),
                AncillaryOrder = prop.AncillaryOrder,
                IsMovable = prop.IsMovable,
            });
        }

        public static void RemoveSpriteGridInfo(TownViewType viewType, Prop prop)
        {
            spriteInfos.RemoveAll(x => x.GameObject == prop.gameObject);
        }

        public static void AddOrChangeCharacterGridInfo(TownObjectInfo info)
        {
            RemoveCharacterGridInfo(info.Name);
            characterInfos.Add(info);
        }

        public static void RemoveCharacterGridInfo(string name)
        {
            characterInfos.RemoveAll(x => x.Name == name);
        }

        /// <summary>
        /// Reads the placed sprites again from the views under the editor's root.
        /// </summary>
        public static void ExtractGridInfoForEditor(GameObject root)
        {
            spriteInfos.Clear();
            Extract(root, "FloorView", TownViewType.Floor);
            Extract(root, "UnderPropView", TownViewType.UnderProp);
            Extract(root, "PropView", TownViewType.Prop);
        }

        private static void Extract(GameObject root, string viewName, TownViewType viewType)
        {
            var view = root.transform.Find(viewName);
            if (view == null) return;
            foreach (Transform child in view)
            {
                var prop = child.GetComponent<Prop>();
                if (prop != null) AddSpriteGridInfo(viewType, prop);
            }
        }

        /// <summary>
        /// Gives the objects under root their drawing order: floors, then under-props, then props
        /// and characters together, each from the back (larger x + y) to the front, ties broken by
        /// AncillaryOrder. With onlyCharacters only the characters' orders are written.
        /// </summary>
        public static void UpdateSortingOrder(GameObject root, bool onlyCharacters)
        {
            var all = new List<TownObjectInfo>(spriteInfos);
            all.AddRange(characterInfos);
            all.RemoveAll(x => x.GameObject == null || !x.GameObject.transform.IsChildOf(root.transform));
            all.Sort((a, b) =>
            {
                var group = Group(a.Type).CompareTo(Group(b.Type));
                if (group != 0) return group;
                var depth = (b.MinCell.x + b.MinCell.y).CompareTo(a.MinCell.x + a.MinCell.y);
                return depth != 0 ? depth : a.AncillaryOrder.CompareTo(b.AncillaryOrder);
            });

            for (var i = 0; i < all.Count; i++)
            {
                if (onlyCharacters && all[i].Type != TownObjectType.Character) continue;
                foreach (var renderer in all[i].GameObject.GetComponentsInChildren<Renderer>(true))
                {
                    renderer.sortingOrder = Group(all[i].Type) * 10000 + i;
                }
            }
        }

        private static int Group(TownObjectType type)
        {
            return type == TownObjectType.Character ? (int)TownObjectType.Prop : (int)type;
        }
    }
}
