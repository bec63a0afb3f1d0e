/*
 * Loads quest rows from a twenty-column CSV resource into Rows and IdMap. LoadCSV clears both,
 * then gets the lines from the base loader with the expected header and type lines. Each QuestRow
 * is built from trimmed strings, three int.Parse numbers, two IsBoolTrueString flags, three
 * ReadStringList columns, and a Desc column plus seven Desc_ columns. A null line array returns
 * false and leaves both collections empty.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening.Plugins.Options;

namespace MT.Model
{
    /// <summary>
    /// 퀘스트 테이블
    /// </summary>
    [Serializable]
    public class QuestTable : TableLoader<QuestRow>
    {
        /// <summary>
        /// Positions here are the ColumnIndices indices LoadCSV reads through, QuestGroupId at 1 to
        /// Client at 19; Desc_English and Desc_EN are separate columns at 11 and 12.
        /// </summary>
        private const string FIRST_LINE = "ID,QuestGroupId,ChapterNum,EpisodeNum,Cost,Icon,Desc,IsEpisodeFirst,UnlockCondition,UnlockCutscene,ClearCutscene,Desc_English,Desc_EN,Desc_ZH_CN,Desc_ZH_TW,Desc_DE,Desc_FR,Desc_ES,IsFinal,Client";
        private const string SECOND_LINE = "TYPE,string,int,int,int,string,string,bool,List<string>,List<string>,List<string>,string,string,string,string,string,string,string,bool,string";

        public QuestTable()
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

                QuestRow info = new QuestRow();
                info.Id = parsedLine[0];
                info.QuestGroupId = parsedLine[ColumnIndices[1]].Trim();
                // ChapterNum, EpisodeNum and Cost are required integers: int.Parse throws on an
                // empty cell, stopping the load with the earlier rows already stored.
                info.ChapterNum = int.Parse(parsedLine[ColumnIndices[2]]);
                info.EpisodeNum = int.Parse(parsedLine[ColumnIndices[3]]);
                info.Cost = int.Parse(parsedLine[ColumnIndices[4]]);
                info.Icon = parsedLine[ColumnIndices[5]].Trim();
                info.Desc = parsedLine[ColumnIndices[6]].Trim();
                // Both flag columns, this one and IsFinal, go through
                // StringExtMethod.IsBoolTrueString rather than bool.Parse.
                info.IsEpisodeFirst = StringExtMethod.IsBoolTrueString(parsedLine[ColumnIndices[7]]);
                info.UnlockCondition = ReadStringList(parsedLine[ColumnIndices[8]]);
                info.UnlockCutscene = ReadStringList(parsedLine[ColumnIndices[9]]);
                info.ClearCutscene = ReadStringList(parsedLine[ColumnIndices[10]]);
                info.Desc_English = parsedLine[ColumnIndices[11]].Trim();
                info.Desc_EN = parsedLine[ColumnIndices[12]].Trim();
                info.Desc_ZH_CN = parsedLine[ColumnIndices[13]].Trim();
                info.Desc_ZH_TW = parsedLine[ColumnIndices[14]].Trim();
                info.Desc_DE = parsedLine[ColumnIndices[15]].Trim();
                info.Desc_FR = parsedLine[ColumnIndices[16]].Trim();
                info.Desc_ES = parsedLine[ColumnIndices[17]].Trim();
                info.IsFinal = StringExtMethod.IsBoolTrueString(parsedLine[ColumnIndices[18]]);
                info.Client = parsedLine[ColumnIndices[19]].Trim();

                Rows.Add(info);
                // The row is already in Rows when TryAdd fails, so a duplicate Id remains in the
                // list and is only logged.
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("QuestTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
