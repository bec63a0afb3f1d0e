/*
 * Builds StageRow objects from the stage CSV resource and keeps them in load order in Rows and by
 * id in IdMap. The base LoadCSV checks the two header lines and returns null on failure, which
 * makes this return false.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class StageTable : TableLoader<StageRow>
    {
        private const string FIRST_LINE = "ID,StageNumber,File,Group,TutorialGimmick,Specialty";
        private const string SECOND_LINE = "TYPE,int,string,string,string,Enum.MT.StageSpecialty";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            // One buffer is reused for every data line, and ColumnIndices is indexed in the order
            // of the names in FIRST_LINE.
            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                StageRow info = new StageRow();
                info.Id = parsedLine[ColumnIndices[0]].Trim();
                // int.Parse throws on a cell that is not a whole number, which ends the load.
                info.StageNumber = int.Parse(parsedLine[ColumnIndices[1]]);
                info.File = parsedLine[ColumnIndices[2]].Trim();
                info.Group = parsedLine[ColumnIndices[3]].Trim();
                info.TutorialGimmick = parsedLine[ColumnIndices[4]].Trim();
                info.Specialty = ReadEnum<StageSpecialty>(parsedLine[ColumnIndices[5]]);
                Rows.Add(info);
                // A duplicate id is only logged, and the row still stays in Rows.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("StageTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
