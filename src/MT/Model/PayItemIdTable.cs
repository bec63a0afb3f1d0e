/*
 * Loads Id to ProductId pairs from a two-column CSV resource into Rows and IdMap. LoadCSV clears
 * both first and returns false with them empty when the base loader returns no lines.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 결제 ID.
    /// </summary>
    [Serializable]
    public class PayItemIdTable : TableLoader<PayItemIdRow>
    {
        private const string FIRST_LINE = "ID,ProductId";
        private const string SECOND_LINE = "TYPE,string";

        public PayItemIdTable()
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

                PayItemIdRow info = new PayItemIdRow();
                info.Id = parsedLine[0];
                // ProductId is trimmed but Id is not, so an Id with surrounding spaces is stored
                // and keyed with them.
                info.ProductId = parsedLine[ColumnIndices[1]].Trim();

                Rows.Add(info);
                if (!IdMap.TryAdd(info.Id, info))
                {
                    UnityEngine.Debug.LogWarning("PayItemIdTable.LoadCSV(): Id Conflict: " + info.Id);
                }
            }

            return true;
        }
    }
}
