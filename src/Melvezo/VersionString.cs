using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
    /// <summary>
    /// Dotted version text, for example "1.10.2", kept both as raw parts for text comparison and as
    /// integers for numeric comparison.
    /// </summary>
    public class VersionString
    {
        public List<string> Parts = new List<string>();
        public List<int> Numbers = new List<int>();

        public VersionString()
        { }
        public VersionString(string str)
        {
            Parse(str);
        }

        public int PartCount { get { return Parts.Count; } }
        public bool IsNumberOnly { get; private set; }

        public bool Parse(string str)
        {
            Reset();
            // Null or empty input leaves the instance empty, with IsNumberOnly false, and returns
            // false.
            if (str.IsNullOrEmpty()) return false;

            // Empty segments are dropped, so "1..2" and "1.2." both parse to the two parts "1" and
            // "2".
            Parts = str.Split(Separator.DOT_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries).ToList();

            IsNumberOnly = true;
            Numbers.Fill(Parts.Count);
            for (int i = 0; i < Parts.Count; i++)
            {
                int n;
                // A part that does not parse keeps 0 in Numbers, so "1.beta" compares numerically
                // equal to "1.0"; check IsNumberOnly before trusting the numeric view.
                if (!StringConv.TryParse(Parts[i], out n))
                {
                    IsNumberOnly = false;
                    continue;
                }
                Numbers[i] = n;
            }

            return true;
        }

        public string GetPartString(int index)
        {
            return Parts[index];
        }

        /// <summary>
        /// Throws on a null rhs.
        /// </summary>
        public bool StringEquals(VersionString rhs)
        {
            if (Parts.Count != rhs.Parts.Count) return false;

            for (int i = 0; i < Parts.Count; i++)
            {
                if (Parts[i] != rhs.Parts[i]) return false;
            }

            return true;
        }

        public int StringCompare(VersionString rhs)
        {
            return StringCompare(this, rhs);
        }

        public static int StringCompare(VersionString lhs, VersionString rhs)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.string.compareto?view=netframework-4.7.2
            // CompareTo returns an integer that indicates whether the value of this instance is less than,
            // equal to, or greater than the value of the strB parameter. Less than zero - The current instance
            // precedes strB in the sort order. Zero - This current instance occurs in the same position in the
            // sort order as strB. Greater than zero -This current instance follows strB in the sort order.

            // https://docs.microsoft.com/en-us/dotnet/api/system.version.compareto?view=netframework-4.7.2
            // CompareTo returns an integer whose sign indicates the relative values of this instance and value.
            // Less than zero - This instance is a version before value. Zero - This instance is the same version as value.
            // Greater than zero - This instance is a version subsequent to value, or value is null.

            // 함수 이름과 일치하도록 String.CompareTo와 일치하는 원칙으로 동작시킨다.
            // Version.CompareTo는 null에 대해서 +1을 반환하는데,
            // String.CompareTo는 null은 우선순위가 낮은 것으로 가정하고 -1을 반환한다.

            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null)) return 0;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) return ReferenceEquals(lhs, null) ? -1 : +1;

            // This is ordinal-free string CompareTo per part, so "10" sorts before "9" here;
            // NumberCompare puts 9 before 10.
            for (int i = 0; i < lhs.Parts.Count; i++)
            {
                if (rhs.Parts.Count <= i) return 1;

                int cr = lhs.Parts[i].CompareTo(rhs.Parts[i]);
                if (cr != 0) return cr;
            }

            // A strict prefix sorts first: "1.2" comes before "1.2.0", and neither form compares
            // equal to the other.
            return lhs.Parts.Count == rhs.Parts.Count ? 0 : -1;
        }

        public int GetPartNumber(int index)
        {
            return Numbers[index];
        }

        /// <summary>
        /// Throws on a null rhs.
        /// </summary>
        public bool NumberEquals(VersionString rhs)
        {
            if (Parts.Count != rhs.Parts.Count) return false;

            for (int i = 0; i < Parts.Count; i++)
            {
                if (Numbers[i] != rhs.Numbers[i]) return false;
            }

            return true;
        }

        public int NumberCompare(VersionString rhs)
        {
            return NumberCompare(this, rhs);
        }

        public static int NumberCompare(VersionString lhs, VersionString rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null)) return 0;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) return ReferenceEquals(lhs, null) ? -1 : 1;

            for (int i = 0; i < lhs.Parts.Count; i++)
            {
                if (rhs.Parts.Count <= i) return 1;

                int cr = lhs.Numbers[i].CompareTo(rhs.Numbers[i]);
                if (cr != 0) return cr;
            }

            // Shorter wins only as a prefix, so "1.2" is less than "1.2.0" numerically too.
            return lhs.Parts.Count == rhs.Parts.Count ? 0 : -1;
        }

        public override string ToString()
        {
            return Parts.DumpString(".");
        }

        public override bool Equals(object rhs)
        {
            var vs = rhs as VersionString;
            if (vs == null) return false;
            return Equals(vs);
        }

        /// <summary>
        /// Equals uses the numeric view, so "01.2" equals "1.2".
        /// </summary>
        public bool Equals(VersionString rhs)
        {
            return NumberEquals(rhs);
        }

        public override int GetHashCode()
        {
            // The hash is taken over the numbers, matching the numeric equality, and depends on
            // part order.
            return Numbers.Aggregate(17, (current, n) => unchecked(current * 31 + n));
        }

        /// <summary>
        /// Unlike Equals, the operators treat two nulls as equal and never throw on null.
        /// </summary>
        public static bool operator ==(VersionString lhs, VersionString rhs) { return NumberCompare(lhs, rhs) == 0; }
        public static bool operator !=(VersionString lhs, VersionString rhs) { return NumberCompare(lhs, rhs) != 0; }
        public static bool operator <(VersionString lhs, VersionString rhs) { return NumberCompare(lhs, rhs) < 0; }
        public static bool operator >(VersionString lhs, VersionString rhs) { return NumberCompare(lhs, rhs) > 0; }
        public static bool operator <=(VersionString lhs, VersionString rhs) { return NumberCompare(lhs, rhs) <= 0; }
        public static bool operator >=(VersionString lhs, VersionString rhs) { return NumberCompare(lhs, rhs) >= 0; }

        /// <summary>
        /// Throws when converting a null VersionString.
        /// </summary>
        public static implicit operator string(VersionString lhs) { return lhs.ToString(); }

        void Reset()
        {
            Parts.Clear();
            IsNumberOnly = false;
            Numbers.Clear();
        }
    }
}
