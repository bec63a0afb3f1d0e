/*
 * Loads clear-reward rows from a CSV resource into Rows and IdMap. LoadCSV clears both, reads
 * three integer columns with int.Parse and the item column with ReadStringList. It returns false
 * with empty collections when the base loader gives no lines.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class ClearRewardTable : TableLoader<ClearRewardRow>
    {
        private const string FIRST_LINE = "ID,ChapterNum,EpisodeNum,Coin,Item";
        private const string SECOND_LINE = "TYPE,int,int,int,List<string>";

        public ClearRewardTable()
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

                ClearRewardRow info = new ClearRewardRow();
                info.Id = parsedLine[0];
                // int.Parse uses the current culture and throws on a blank or non-numeric cell or
                // on a value outside the int range. That ends the load with the earlier rows kept.
                info.ChapterNum = int.Parse(parsedLine[ColumnIndices[1]]);
                info.EpisodeNum = int.Parse(parsedLine[ColumnIndices[2]]);
                info.Coin = int.Parse(parsedLine[ColumnIndices[3]]);
                info.Item = ReadStringList(parsedLine[ColumnIndices[4]]);

                Rows.Add(info);
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("ClearRewardTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
