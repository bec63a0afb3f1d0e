/*
 * One text entry: its id plus one string per language column, as TextTable.LoadCSV fills them from
 * the text CSV.
 */
using System;

namespace MT.Model
{
    [Serializable]
    public class TextRow
    {
        public string Id;
        public string KO;
        public string EN;
        public string English;
        public string ZH_CN;
        public string ZH_TW;
        public string DE;
        public string FR;
        public string ES;
    }
}
