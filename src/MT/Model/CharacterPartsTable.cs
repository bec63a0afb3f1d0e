/*
 * Loads avatar part rows from a CSV resource into Rows and IdMap. LoadCSV clears both, then
 * fetches the lines through the base loader with the expected header and type lines. It builds one
 * CharacterPartsRow per data line, converting three columns with ReadEnum and two with
 * ReadStringList. A null line array returns false and leaves both collections empty.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;

namespace MT.Model
{
    /// <summary>
    /// 캐릭터 아바타 테이블.
    /// </summary>
    [Serializable]
    public class CharacterPartsTable : TableLoader<CharacterPartsRow>
    {
        private const string FIRST_LINE = "ID,Name,PartKind,SourceSkin,BodyType,IgnoreAnims,Specialty,Overrides";
        /// <summary>
        /// The three Enum.MT entries name the enum types ReadEnum is called with in LoadCSV, and
        /// the two List&lt;string&gt; entries match the ReadStringList columns.
        /// </summary>
        private const string SECOND_LINE = "TYPE,string,Enum.MT.PartKind,string,Enum.MT.BodyType,List<string>,Enum.MT.PartsSpecialty,List<string>";

        public CharacterPartsTable()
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

            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                CharacterPartsRow info = new CharacterPartsRow();
                info.Id = parsedLine[0];
                info.Name = parsedLine[ColumnIndices[1]].Trim();
                info.PartKind = ReadEnum<PartKind>(parsedLine[ColumnIndices[2]]);
                info.SourceSkin = parsedLine[ColumnIndices[3]].Trim();
                info.BodyType = ReadEnum<BodyType>(parsedLine[ColumnIndices[4]]);
                info.IgnoreAnims = ReadStringList(parsedLine[ColumnIndices[5]]);
                info.Specialty = ReadEnum<PartsSpecialty>(parsedLine[ColumnIndices[6]]);
                info.Overrides = ReadStringList(parsedLine[ColumnIndices[7]]);

                Rows.Add(info);
                // A failed TryAdd only logs; the row was already appended to Rows, so Rows can
                // hold more entries than IdMap.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("CharacterPartsTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
