/*
 * Loads daily-reward rows from a CSV resource into Rows and IdMap. LoadCSV clears both and gets
 * the lines from the base loader against the sixteen-column header and type lines. It builds each
 * DailyRewardRow from two trimmed strings and thirteen int.Parse columns, with ID taken untrimmed
 * from cell 0. A null line array returns false with both collections empty.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class DailyRewardTable : TableLoader<DailyRewardRow>
    {
        /// <summary>
        /// Each name's position is the ColumnIndices index LoadCSV reads it through, Table at 1 up
        /// to InfiniteBoosterCube at 15, so reordering names here means changing those indices too.
        /// </summary>
        private const string FIRST_LINE = "ID,Table,DayNumber,FreeCoin,Eraser,RocketAndButterfly,Bomb,Cube,Scissors,Hammer,EventTicket,Costume,InfiniteHeart,InfiniteBoosterRnB,InfiniteBoosterBomb,InfiniteBoosterCube";
        private const string SECOND_LINE = "TYPE,string,int,int,int,int,int,int,int,int,int,string,int,int,int,int";

        public DailyRewardTable()
        {

        }

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null)
            {
                return false;
            }

            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                DailyRewardRow info = new DailyRewardRow();
                info.Id = parsedLine[0];
                info.Table = parsedLine[ColumnIndices[1]].Trim();
                // Every int column is required: int.Parse throws on an empty cell, so a reward of
                // nothing has to appear as 0.
                info.DayNumber = int.Parse(parsedLine[ColumnIndices[2]]);
                info.FreeCoin = int.Parse(parsedLine[ColumnIndices[3]]);
                info.Eraser = int.Parse(parsedLine[ColumnIndices[4]]);
                info.RocketAndButterfly = int.Parse(parsedLine[ColumnIndices[5]]);
                info.Bomb = int.Parse(parsedLine[ColumnIndices[6]]);
                info.Cube = int.Parse(parsedLine[ColumnIndices[7]]);
                info.Scissors = int.Parse(parsedLine[ColumnIndices[8]]);
                info.Hammer = int.Parse(parsedLine[ColumnIndices[9]]);
                info.EventTicket = int.Parse(parsedLine[ColumnIndices[10]]);
                info.Costume = parsedLine[ColumnIndices[11]].Trim();
                info.InfiniteHeart = int.Parse(parsedLine[ColumnIndices[12]]);
                info.InfiniteBoosterRnB = int.Parse(parsedLine[ColumnIndices[13]]);
                info.InfiniteBoosterBomb = int.Parse(parsedLine[ColumnIndices[14]]);
                info.InfiniteBoosterCube = int.Parse(parsedLine[ColumnIndices[15]]);

                Rows.Add(info);
                // A duplicate Id is still appended to Rows before this check and is only logged.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("DailyRewardTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
