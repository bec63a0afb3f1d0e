/*
 * Removing 3 while the walk is on 2 hides it at once: only 1, 2 and 4 are visited. RawCount stays
 * at 4 until the foreach ends, then drops to 3.
 */
using Melvezo;
using Xunit;

namespace MT.Tests
{
    public class FlexListTests
    {
        [Fact]
        public void RemovalDuringEnumerationIsDeferredUntilTheWalkEnds()
        {
            var list = new FlexList<int>(new[] { 1, 2, 3, 4 });
            var seen = 0;
            foreach (var v in list)
            {
                seen += 1;
                if (v == 2) list.Remove(list.FindFirst(3));
                if (v == 2) Assert.Equal(4, list.RawCount);
            }
            Assert.Equal(3, seen);
            Assert.Equal(3, list.Count);
            Assert.Equal(3, list.RawCount);
            Assert.False(list.Contains(3));
        }
    }
}
