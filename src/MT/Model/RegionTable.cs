/*
 * Loads region rows from a CSV resource into Rows and IdMap. Each row holds an icon name, a map
 * list, a visibility flag, six float offsets and touch bounds, and BGM and stage background names.
 * LoadCSV clears both before reading and returns false with them empty when the base loader yields
 * no lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 퀘스트 목록 맵 테이블.
    /// </summary>
    [Serializable]
    public class RegionTable : TableLoader<RegionRow>
    {
        /// <summary>
        /// Positions here are the ColumnIndices indices LoadCSV reads through, IconName at 1 to
        /// StageBgName at 11; ID comes from cell 0 directly.
        /// </summary>
        private const string FIRST_LINE = "ID,IconName,Maps,WorldMapVisible,IconOffsetX,IconOffsetY,TouchMinX,TouchMinY,TouchMaxX,TouchMaxY,BgmName,StageBgName";
        private const string SECOND_LINE = "TYPE,string,List<string>,bool,float,float,float,float,float,float,string,string";

        public RegionTable()
        {
            // 생성자에서 아무것도 로드하지 않음.
        }

        /// <summary>
        /// CSV 로드.
        /// </summary>
        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear();
            IdMap.Clear();

            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE);
            if (lines == null)
            {
                return false;
            }

            // One buffer sized by OriginalColumnCount is reused; ParseLine overwrites it for each
            // data line starting at index 2.
            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                RegionRow info = new RegionRow();
                info.Id = parsedLine[0];
                info.IconName = parsedLine[ColumnIndices[1]].Trim();
                info.Maps = ReadStringList(parsedLine[ColumnIndices[2]]);
                info.WorldMapVisible = StringExtMethod.IsBoolTrueString(parsedLine[ColumnIndices[3]]);
                // The six float columns are read with the invariant culture, and a blank
                // cell throws.
                info.IconOffsetX = float.Parse(parsedLine[ColumnIndices[4]], CultureInfo.InvariantCulture);
                info.IconOffsetY = float.Parse(parsedLine[ColumnIndices[5]], CultureInfo.InvariantCulture);
                // The touch box is stored as two corners, TouchMin and TouchMax, exactly as
                // parsed; LoadCSV does not compare each minimum with its maximum.
                info.TouchMinX = float.Parse(parsedLine[ColumnIndices[6]], CultureInfo.InvariantCulture);
                info.TouchMinY = float.Parse(parsedLine[ColumnIndices[7]], CultureInfo.InvariantCulture);
                info.TouchMaxX = float.Parse(parsedLine[ColumnIndices[8]], CultureInfo.InvariantCulture);
                info.TouchMaxY = float.Parse(parsedLine[ColumnIndices[9]], CultureInfo.InvariantCulture);
                info.BgmName = parsedLine[ColumnIndices[10]].Trim();
                info.StageBgName = parsedLine[ColumnIndices[11]].Trim();

                Rows.Add(info);
                // A duplicate Id still lands in Rows, because the add comes first, and is only
                // logged.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("RegionTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
