/*
 * Loads difficulty-data rows from a CSV resource into Rows and IdMap. LoadCSV clears both, then
 * fetches the lines through the base loader with the expected header and type lines. It fills each
 * DifficultyDataRow from a trimmed difficulty name, two int.Parse columns and six
 * invariant-culture floats. A null line array returns false and leaves both collections empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class DifficultyDataTable : TableLoader<DifficultyDataRow>
    {
        private const string FIRST_LINE = "ID,Difficulty,ColorCount,BombLimit,Color1,Color2,Color3,Color4,Color5,Color6";
        private const string SECOND_LINE = "TYPE,string,int,int,float,float,float,float,float,float";

        public DifficultyDataTable()
        {
        }

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            // The buffer is allocated once by OriginalColumnCount and overwritten by ParseLine for
            // each line from index 2 on.
            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                DifficultyDataRow info = new DifficultyDataRow();
                info.Id = parsedLine[0];
                info.Difficulty = parsedLine[ColumnIndices[1]].Trim();
                // ColorCount and BombLimit use int.Parse with the current culture, unlike the
                // float columns below, and throw on an empty or non-numeric cell.
                info.ColorCount = int.Parse(parsedLine[ColumnIndices[2]]);
                info.BombLimit = int.Parse(parsedLine[ColumnIndices[3]]);
                // Colour weights are parsed with the invariant culture's decimal separator.
                info.Color1 = float.Parse(parsedLine[ColumnIndices[4]], CultureInfo.InvariantCulture);
                info.Color2 = float.Parse(parsedLine[ColumnIndices[5]], CultureInfo.InvariantCulture);
                info.Color3 = float.Parse(parsedLine[ColumnIndices[6]], CultureInfo.InvariantCulture);
                info.Color4 = float.Parse(parsedLine[ColumnIndices[7]], CultureInfo.InvariantCulture);
                info.Color5 = float.Parse(parsedLine[ColumnIndices[8]], CultureInfo.InvariantCulture);
                info.Color6 = float.Parse(parsedLine[ColumnIndices[9]], CultureInfo.InvariantCulture);

                Rows.Add(info);
                // Rows already holds this row when TryAdd fails, so duplicates remain in Rows and
                // are only logged.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("DifficultyDataTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }

    }
}
