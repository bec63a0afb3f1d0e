/*
 * Builds TownCutsceneRow objects from the town cutscene CSV, two of whose columns are lists, and
 * keeps them in Rows and by id in IdMap.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class TownCutsceneTable : TableLoader<TownCutsceneRow>
    {
        private const string FIRST_LINE = "ID,File,Condition,CharacterArrangement";
        private const string SECOND_LINE = "TYPE,string,List<string>,List<string>";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            string[] parsedLine = new string[OriginalColumnCount];

            // Data lines start after the name and type lines that the base LoadCSV checks.
            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                TownCutsceneRow info = new TownCutsceneRow();
                info.Id = parsedLine[ColumnIndices[0]].Trim();
                info.File = parsedLine[ColumnIndices[1]].Trim();
                // List cells are parsed by ReadStringList and are not trimmed here.
                info.Condition = ReadStringList(parsedLine[ColumnIndices[2]]);
                info.CharacterArrangement = ReadStringList(parsedLine[ColumnIndices[3]]);
                Rows.Add(info);
                // Duplicate ids are logged, but their rows are still kept in Rows.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("TownCutsceneTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
