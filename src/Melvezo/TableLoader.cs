using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Melvezo
{
    public static class TableLoader
    {
        /// <summary>
        /// Splits a CSV line into into, cell by cell; a quoted cell may hold commas and doubled
        /// quotes. Cells past into's length are dropped, missing ones are empty.
        /// </summary>
        public static void ParseLine(string line, string[] into)
        {
            var cells = Split(line);
            for (int i = 0; i < into.Length; i++) into[i] = i < cells.Count ? cells[i] : string.Empty;
        }

        public static List<string> Split(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < line.Length && line[i + 1] == '"') cell.Append(line[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Length = 0;
                }
                else cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }
    }

    /// <summary>
    /// A CSV table from Resources: line 1 the column names, line 2 their types, data from line 3.
    /// Columns are found by name, so ColumnIndices[i] is where the i-th expected column stands.
    /// </summary>
    public class TableLoader<TRow>
    {
        public List<TRow> Rows = new List<TRow>();
        public Dictionary<string, TRow> IdMap = new Dictionary<string, TRow>();
        public int[] ColumnIndices;
        public int OriginalColumnCount;

        public TRow this[string id]
        {
            get { return Find(id); }
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public bool Contains(string id)
        {
            return IdMap.ContainsKey(id);
        }

        public TRow Find(string id)
        {
            TRow row;
            return id != null && IdMap.TryGetValue(id, out row) ? row : default(TRow);
        }

        /// <summary>
        /// The file's non-empty lines, or null, with an error, when it is missing or lacks an
        /// expected column or has it with another type.
        /// </summary>
        protected string[] LoadCSV(string resourcesPath, string firstLine, string secondLine)
        {
            var asset = Resources.Load<TextAsset>(resourcesPath);
            if (asset == null)
            {
                Debug.LogError("TableLoader.LoadCSV(): Can't load " + resourcesPath);
                return null;
            }

            var lines = asset.text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0).ToArray();
            if (lines.Length < 2)
            {
                Debug.LogError("TableLoader.LoadCSV(): No header in " + resourcesPath);
                return null;
            }

            var names = TableLoader.Split(lines[0]);
            var types = TableLoader.Split(lines[1]);
            var wantedNames = firstLine.Split(',');
            var wantedTypes = secondLine.Split(',');
            OriginalColumnCount = names.Count;
            ColumnIndices = new int[wantedNames.Length];
            for (int i = 0; i < wantedNames.Length; i++)
            {
                int index = names.IndexOf(wantedNames[i]);
                if (index < 0 || index >= types.Count || types[index] != wantedTypes[i])
                {
                    Debug.LogError("TableLoader.LoadCSV(): Column " + wantedNames[i] + " (" + wantedTypes[i] + ") not found in " + resourcesPath);
                    return null;
                }
                ColumnIndices[i] = index;
            }
            return lines;
        }

        /// <summary>
        /// A list cell: items separated by ',', trimmed; empty for an empty cell.
        /// </summary>
        protected static List<string> ReadStringList(string cell)
        {
            return cell.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        protected static T ReadEnum<T>(string cell) where T : struct
        {
            return (T)Enum.Parse(typeof(T), cell.Trim());
        }

        protected static DateTime ReadDateTimeUtc(string cell)
        {
            return DateTime.Parse(cell.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
