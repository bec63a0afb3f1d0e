/*
 * Loads event-reward rows from a CSV resource into Rows and IdMap. LoadCSV clears both and reads
 * each line into an EventRewardRow with two trimmed strings, an int.Parse kind and two
 * ReadStringList columns. It returns false with empty collections when the base loader yields no
 * lines.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// Event Reward 테이블.
    /// </summary>
    [Serializable]
    public class EventRewardTable : TableLoader<EventRewardRow>
    {
        private const string FIRST_LINE = "ID,EventId,Kind,ServerItem,CostumeItem,NoticeText";
        private const string SECOND_LINE = "TYPE,string,int,List<string>,List<string>,string";

        public EventRewardTable()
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

                EventRewardRow info = new EventRewardRow();
                info.Id = parsedLine[0];
                info.EventId = parsedLine[ColumnIndices[1]].Trim();
                // Kind must be an integer cell; int.Parse throws on blank or text values and ends
                // the load there.
                info.Kind = int.Parse(parsedLine[ColumnIndices[2]]);
                info.ServerItem = ReadStringList(parsedLine[ColumnIndices[3]]);
                info.CostumeItem = ReadStringList(parsedLine[ColumnIndices[4]]);
                info.NoticeText = parsedLine[ColumnIndices[5]].Trim();

                Rows.Add(info);
                // A duplicate Id is appended to Rows before this check and only produces a
                // warning.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("EventRewardTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
