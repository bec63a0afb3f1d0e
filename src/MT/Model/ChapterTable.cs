/*
 * Fills the inherited Rows list and IdMap lookup with chapter rows from a CSV resource. LoadCSV
 * empties both first, so each call replaces the previous load. When the base loader returns a null
 * line array, LoadCSV returns false and both collections stay empty.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// 챕터 테이블.
    /// </summary>
    [Serializable]
    public class ChapterTable : TableLoader<ChapterRow>
    {
        private const string FIRST_LINE = "ID,ChapterNum,Title,EndingPrefab,StartRegionId";
        private const string SECOND_LINE = "TYPE,int,string,string,string";

        public ChapterTable()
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

            string[] parsedLine = new string[OriginalColumnCount];

            // The first two entries are the header and type lines, so data begins at index 2.
            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                ChapterRow info = new ChapterRow();
                info.Id = parsedLine[0];
                info.ChapterNum = int.Parse(parsedLine[ColumnIndices[1]]);
                info.Title = parsedLine[ColumnIndices[2]].Trim();
                info.EndingPrefab = parsedLine[ColumnIndices[3]].Trim();
                info.StartRegionId = parsedLine[ColumnIndices[4]].Trim();

                Rows.Add(info);
                // Rows.Add runs before this check, so a duplicate Id stays in Rows and only the
                // warning marks it.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    Debug.LogWarning("ChapterTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
