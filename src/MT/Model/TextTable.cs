/*
 * Builds TextRow objects from the text CSV resource and keeps them in load order in Rows and by id
 * in IdMap. It returns false when the base LoadCSV, which checks the header lines, gives null.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class TextTable : TableLoader<TextRow>
    {
        private const string FIRST_LINE = "ID,KO,EN,English,ZH_CN,ZH_TW,DE,FR,ES";
        private const string SECOND_LINE = "TYPE,string,string,string,string,string,string,string,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null) { return false; }

            // The buffer is sized by the file's column count and reused for every line.
            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                TextRow info = new TextRow();
                info.Id = parsedLine[ColumnIndices[0]].Trim();
                // Only the id is trimmed, so text cells keep their leading and trailing spaces.
                info.KO = parsedLine[ColumnIndices[1]];
                info.EN = parsedLine[ColumnIndices[2]];
                info.English = parsedLine[ColumnIndices[3]];
                info.ZH_CN = parsedLine[ColumnIndices[4]];
                info.ZH_TW = parsedLine[ColumnIndices[5]];
                info.DE = parsedLine[ColumnIndices[6]];
                info.FR = parsedLine[ColumnIndices[7]];
                info.ES = parsedLine[ColumnIndices[8]];
                Rows.Add(info);
                // A duplicate id is only logged, and the row stays in Rows.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("TextTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
