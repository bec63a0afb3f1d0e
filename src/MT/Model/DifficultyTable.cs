/*
 * Loads difficulty rows, each an Id with integer From and To values, from a CSV resource into Rows
 * and IdMap. LoadCSV clears both first and returns false with them empty when the base loader
 * gives no lines.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class DifficultyTable : TableLoader<DifficultyRow>
    {
        private const string FIRST_LINE = "ID,From,To";
        private const string SECOND_LINE = "TYPE,int,int";

        public DifficultyTable()
        {
        }

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                DifficultyRow info = new DifficultyRow();
                info.Id = parsedLine[0];
                // Both values are stored exactly as parsed; LoadCSV compares them neither to each
                // other nor to neighbouring rows.
                info.From = int.Parse(parsedLine[ColumnIndices[1]]);
                info.To = int.Parse(parsedLine[ColumnIndices[2]]);

                Rows.Add(info);
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("DifficultyTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }

    }
}
