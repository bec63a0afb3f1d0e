using System.Collections.Generic;
using System.IO;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A stage layout as its JSON file under Resources/Stage gives it. Rows hold one character a
    /// cell: ' ' no cell, '.' empty, '*' random colour, R G Y B C M a colour, 1-6 a colour group,
    /// r v h m c a round, vertical, horizontal, homing or cube bomb, T a battery, L a bulb.
    /// </summary>
    public class StageFile
    {
        public class WireInfo
        {
            public PointI Cell;
            public WireDir Dir;
        }

        public class GeneratorInfo
        {
            public PointI Cell;
            public SpawnInfo Spawn;
        }

        public int MaxActionCount;
        public int UsableColorCount;
        public List<ObjectiveInfo> Objectives = new List<ObjectiveInfo>();
        public List<string> Rows = new List<string>();
        public List<SceneInfo> Scenes = new List<SceneInfo>();
        public List<GeneratorInfo> Generators = new List<GeneratorInfo>();
        public List<PointI> MufflerCells = new List<PointI>();
        public List<PointI> VentCells = new List<PointI>();
        public List<WireInfo> Wires = new List<WireInfo>();

        static string cachedName;
        static StageFile cached;

        /// <summary>
        /// With useCache the file last loaded under that name is handed back, so changes made to
        /// it (StageAdjustModule) reach the stage. loadFromHdd reads fileName as a path on disk
        /// when a file is there; a bare stage name (Scouter's -stageName Main_001) is the stage of that name.
        /// Null, with an error, when it cannot be read.
        /// </summary>
        public static StageFile Load(string fileName, bool useCache, bool loadFromHdd)
        {
            if (useCache && cached != null && cachedName == fileName)
                return cached;

            string text = null;
            if (loadFromHdd && File.Exists(fileName))
            {
                text = File.ReadAllText(fileName);
            }
            else
            {
                var asset = Resources.Load<TextAsset>("Stage/" + fileName);
                text = asset != null ? asset.text : null;
            }

            if (text == null)
            {
                Debug.LogError("StageFile.Load(): Can't load the stage file: " + fileName);
                return null;
            }

            var file = JsonConvert.DeserializeObject<StageFile>(text, MelvezoJsonSerializer.CreateSettings());
            if (useCache)
            {
                cachedName = fileName;
                cached = file;
            }
            return file;
        }

        public PointI GetSize()
        {
            int width = 0;
            foreach (var row in Rows)
                width = Mathf.Max(width, row.Length);
            return new PointI(width, Rows.Count);
        }

        public char GetCode(PointI cell)
        {
            if (cell.y < 0 || cell.y >= Rows.Count || cell.x < 0 || cell.x >= Rows[cell.y].Length)
                return ' ';
            return Rows[cell.y][cell.x];
        }

        public static CellType GetCellType(char code)
        {
            switch (code)
            {
                case ' ': return CellType.None;
                case '.': return CellType.Empty;
                case '*': return CellType.Filled;
                case 'R': case 'G': case 'Y': case 'B': case 'C': case 'M': return CellType.Color;
                case 'r': case 'v': case 'h': case 'm': case 'c': return CellType.Bomb;
                case 'T': return CellType.Battery;
                case 'L': return CellType.Bulb;
                default: return char.IsDigit(code) ? CellType.Group : CellType.None;
            }
        }

        public static TileColor GetColor(char code)
        {
            return (TileColor)"RGYBCM".IndexOf(code);
        }

        public static BombType GetBombType(char code)
        {
            switch (code)
            {
                case 'v': return BombType.Vertical;
                case 'h': return BombType.Horizontal;
                case 'm': return BombType.Homing;
                case 'c': return BombType.Cube;
                default: return BombType.Round;
            }
        }
    }
}
