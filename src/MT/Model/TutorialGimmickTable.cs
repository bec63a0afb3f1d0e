/*
 * Builds TutorialGimmickRow objects from the tutorial gimmick CSV and keeps them in load order in
 * Rows and by id in IdMap.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class TutorialGimmickTable : TableLoader<TutorialGimmickRow>
    {
        private const string FIRST_LINE = "ID,TutorialGimmick,MainStageNumber";
        private const string SECOND_LINE = "TYPE,string,int";

        public bool LoadCSV(string resourcesPath)
        {
            // Clearing first makes a reload replace the earlier rows.
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            string[] parsedLine = new string[OriginalColumnCount];

            // Data lines start after the two header lines.
            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                TutorialGimmickRow info = new TutorialGimmickRow();
                info.Id = parsedLine[ColumnIndices[0]].Trim();
                info.TutorialGimmick = parsedLine[ColumnIndices[1]].Trim();
                // int.Parse throws on a cell that is not a whole number, which stops the load.
                info.MainStageNumber = int.Parse(parsedLine[ColumnIndices[2]]);
                Rows.Add(info);
                // Duplicate ids are logged but not dropped from Rows.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("TutorialGimmickTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
