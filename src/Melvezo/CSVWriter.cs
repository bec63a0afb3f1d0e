using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melvezo
{
    /// <summary>
    /// Builds a CSV table line by line; each line starts with its label cell and takes values on
    /// its right.
    /// </summary>
    public class CSVWriter
    {
        List<List<string>> lines = new List<List<string>>();

        /// <summary>
        /// A new line with label as its first cell, at index, or at the end for -1.
        /// </summary>
        public void AddLine(string label, int index)
        {
            var line = new List<string> { label };
            if (index < 0) lines.Add(line);
            else lines.Insert(index, line);
        }

        /// <summary>
        /// Appends value to the last line labelled label.
        /// </summary>
        public void AddValue(string label, string value)
        {
            lines.Last(l => l[0] == label).Add(value);
        }

        public void AddValue(int lineIndex, string value)
        {
            lines[lineIndex].Add(value);
        }

        /// <summary>
        /// Appends a column: values[i] to line i.
        /// </summary>
        public void AddSet(List<string> values)
        {
            for (int i = 0; i < values.Count && i < lines.Count; i++) lines[i].Add(values[i]);
        }

        public void Write(string path)
        {
            File.WriteAllLines(path, lines.Select(l => string.Join(",", l.Select(Quote))));
        }

        public void CleanUp()
        {
            lines.Clear();
        }

        static string Quote(string cell)
        {
            if (cell == null) return "";
            if (cell.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0) return cell;
            return "\"" + cell.Replace("\"", "\"\"") + "\"";
        }
    }
}
