/*
 * Loads quest-group rows from a CSV resource into Rows and IdMap. Each row holds chapter and
 * episode numbers, an entry window given by two UTC date columns, and lists of country codes and
 * NPSN last digits. LoadCSV clears both collections before reading and returns false with them
 * empty when the base loader yields no lines.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening.Plugins.Options;

namespace MT.Model
{
    /// <summary>
    /// 스테이지 묶음 테이블.
    /// </summary>
    [Serializable]
    public class QuestGroupTable : TableLoader<QuestGroupRow>
    {
        private const string FIRST_LINE = "ID,ChapterNum,EpisodeNum,EntryStartTime,EntryEndTime,CountryCode,LastNpsnDigit";
        /// <summary>
        /// The DateTime(UTC) entries mark the columns LoadCSV converts with ReadDateTimeUtc; the
        /// two List&lt;string&gt; entries are read with ReadStringList.
        /// </summary>
        private const string SECOND_LINE = "TYPE,int,int,DateTime(UTC),DateTime(UTC),List<string>,List<string>";

        public QuestGroupTable()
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

                QuestGroupRow info = new QuestGroupRow();
                info.Id = parsedLine[0];
                info.ChapterNum = int.Parse(parsedLine[ColumnIndices[1]]);
                info.EpisodeNum = int.Parse(parsedLine[ColumnIndices[2]]);
                // EntryStartTime and EntryEndTime are converted one by one through
                // ReadDateTimeUtc, and LoadCSV stores them without comparing them.
                info.EntryStartTime = ReadDateTimeUtc(parsedLine[ColumnIndices[3]]);
                info.EntryEndTime = ReadDateTimeUtc(parsedLine[ColumnIndices[4]]);
                info.CountryCode = ReadStringList(parsedLine[ColumnIndices[5]]);
                info.LastNpsnDigit = ReadStringList(parsedLine[ColumnIndices[6]]);

                Rows.Add(info);
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("QuestGroupTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
