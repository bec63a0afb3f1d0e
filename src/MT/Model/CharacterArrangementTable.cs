/*
 * Loads character placement rows from a CSV resource into Rows and IdMap. LoadCSV clears both,
 * then gets the lines from the base loader, which is handed the header and type constants. Each
 * data line becomes a CharacterArrangementRow with three trimmed text columns, two
 * invariant-culture floats, a boolean and a trimmed direction. A null line array yields false and
 * empty collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Melvezo;
using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// 캐릭터 배치 테이블.
    /// </summary>
    [Serializable]
    public class CharacterArrangementTable : TableLoader<CharacterArrangementRow>
    {
        /// <summary>
        /// Each column name's position here is the ColumnIndices index used to read it, RegionId at
        /// 1 through Direction at 7; ID always comes from cell 0.
        /// </summary>
        private const string FIRST_LINE = "ID,RegionId,Map,Character,PositionX,PositionY,UseCellCenter,Direction";
        private const string SECOND_LINE = "TYPE,string,string,string,float,float,bool,string";

        public CharacterArrangementTable()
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

            // One buffer, sized by OriginalColumnCount, is reused and overwritten by ParseLine for
            // every line.
            string[] parsedLine = new string[OriginalColumnCount];

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                CharacterArrangementRow info = new CharacterArrangementRow();
                // Id is read straight from cell 0 without Trim, so surrounding spaces stay part of
                // the key.
                info.Id = parsedLine[0];
                info.RegionId = parsedLine[ColumnIndices[1]].Trim();
                info.Map = parsedLine[ColumnIndices[2]].Trim();
                info.Character = parsedLine[ColumnIndices[3]].Trim();
                // float.Parse uses the invariant culture, so "1.5" reads the same on any
                // locale.
                info.PositionX = float.Parse(parsedLine[ColumnIndices[4]], CultureInfo.InvariantCulture);
                info.PositionY = float.Parse(parsedLine[ColumnIndices[5]], CultureInfo.InvariantCulture);
                info.UseCellCenter = StringExtMethod.IsBoolTrueString(parsedLine[ColumnIndices[6]]);
                info.Direction = parsedLine[ColumnIndices[7]].Trim();

                Rows.Add(info);
                if (!IdMap.TryAdd(info.Id, info))
                {
                    Debug.LogWarning("CharacterArrangementTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
