/*
 * Loads character rows from a CSV resource into Rows and IdMap. Each row gets a Spine name, a
 * specialty read with ReadEnum, and a display name plus six localized name columns, all trimmed.
 * LoadCSV clears both collections before reading. A call that gets a null line array from the base
 * loader returns false and leaves them empty.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// 캐릭터 테이블.
    /// </summary>
    [Serializable]
    public class CharacterTable : TableLoader<CharacterRow>
    {
        /// <summary>
        /// Name positions here match the ColumnIndices indices LoadCSV uses, Spine at 1 through
        /// Name_ES at 9; ID is read from cell 0 directly.
        /// </summary>
        private const string FIRST_LINE = "ID,Spine,Specialty,Name,Name_EN,Name_ZH_CN,Name_ZH_TW,Name_DE,Name_FR,Name_ES";
        private const string SECOND_LINE = "TYPE,string,Enum.MT.CharacterSpecialty,string,string,string,string,string,string,string";

        public CharacterTable()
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

            // Entries 0 and 1 are the header and type lines; any exception thrown while reading a
            // line leaves the method, keeping only the rows added before it.
            for (int i = 2; i < lines.Length; ++i)
            {
                TableLoader.ParseLine(lines[i], parsedLine);

                CharacterRow info = new CharacterRow();
                info.Id = parsedLine[0];
                info.Spine = parsedLine[ColumnIndices[1]].Trim();
                info.Specialty = ReadEnum<CharacterSpecialty>(parsedLine[ColumnIndices[2]]);
                info.Name = parsedLine[ColumnIndices[3]].Trim();
                info.Name_EN = parsedLine[ColumnIndices[4]].Trim();
                info.Name_ZH_CN = parsedLine[ColumnIndices[5]].Trim();
                info.Name_ZH_TW = parsedLine[ColumnIndices[6]].Trim();
                info.Name_DE = parsedLine[ColumnIndices[7]].Trim();
                info.Name_FR = parsedLine[ColumnIndices[8]].Trim();
                info.Name_ES = parsedLine[ColumnIndices[9]].Trim();

                Rows.Add(info);
                if (!IdMap.TryAdd(info.Id, info))
                {
                    Debug.LogWarning("CharacterTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
