/*
 * Builds TownInteractionRow objects from the town interaction CSV and keeps them in load order in
 * Rows and by id in IdMap. A false result means the base LoadCSV gave no lines.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class TownInteractionTable : TableLoader<TownInteractionRow>
    {
        private const string FIRST_LINE = "ID,RegionId,Map,PropName,InteractionType";
        private const string SECOND_LINE = "TYPE,string,string,string,Enum.MT.InteractionType";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            // ColumnIndices is indexed in the order of the names in FIRST_LINE.
            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                TownInteractionRow info = new TownInteractionRow();
                info.Id = parsedLine[ColumnIndices[0]].Trim();
                info.RegionId = parsedLine[ColumnIndices[1]].Trim();
                info.Map = parsedLine[ColumnIndices[2]].Trim();
                info.PropName = parsedLine[ColumnIndices[3]].Trim();
                // The last cell goes through ReadEnum as an InteractionType, as SECOND_LINE
                // declares.
                info.InteractionType = ReadEnum<InteractionType>(parsedLine[ColumnIndices[4]]);
                Rows.Add(info);
                // A repeated id is logged, yet the row still joins Rows.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("TownInteractionTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
