using System.Collections.Generic;
using Melvezo;
using Xunit;

namespace MT.Tests
{
    public class BoardTests
    {
        static MatchTestResult Line(byte left, byte right, BombType bomb)
        {
            return new MatchTestResult
            {
                Origin = new PointI(3, 3),
                Success = true,
                MatchLeft = left,
                MatchRight = right,
                MatchHorizontal = left + right + 1 > 2,
                BombType = bomb,
            };
        }

        [Fact]
        public void StrongerMatchWins()
        {
            var plain3 = Line(1, 1, BombType.None);
            var plain4 = Line(2, 1, BombType.None);
            var line = Line(2, 1, BombType.Vertical);
            var homing = Line(1, 1, BombType.Homing);
            var round = Line(1, 1, BombType.Round);
            var cube = Line(2, 2, BombType.Cube);

            // Negative: the first is better. Failed results lose to any success.
            Assert.True(MatchTestResult.Compare(plain3, new MatchTestResult()) < 0);
            Assert.True(MatchTestResult.Compare(new MatchTestResult(), plain3) > 0);
            Assert.True(plain3.Compare(plain4) > 0);
            Assert.True(line.Compare(plain4) < 0);
            Assert.True(plain4.Compare(homing) > 0);
            Assert.True(homing.Compare(line) > 0);
            Assert.True(line.Compare(round) > 0);
            Assert.True(round.Compare(cube) > 0);
            Assert.True(cube.Compare(round) < 0);
            Assert.Equal(0, round.Compare(round));
        }

        [Fact]
        public void MatchCellsFollowItsShape()
        {
            var cells = new List<PointI>();
            var o = new PointI(3, 3);

            var cross = new MatchTestResult { Origin = o, Success = true, MatchLeft = 2, MatchTop = 1, MatchBottom = 1, MatchHorizontal = true, MatchVertical = true, BombType = BombType.Round };
            cross.GetTiles(cells);
            Assert.Equal(new[] { o, new PointI(2, 3), new PointI(1, 3), new PointI(3, 2), new PointI(3, 4) }, cells);

            // A square counts its diagonal block only for a homing bomb; the bomb type bits leave the
            // direction flags alone.
            var square = new MatchTestResult { Origin = o, Success = true, MatchRight = 1, MatchBottom = 1, MatchRB = true };
            square.BombType = BombType.Homing;
            Assert.True(square.MatchRB && !square.MatchLB && square.Success);
            square.GetTiles(cells);
            Assert.Equal(new[] { o, new PointI(4, 4), new PointI(4, 3), new PointI(3, 4) }, cells);
            square.BombType = BombType.None;
            square.GetTiles(cells);
            Assert.Equal(new[] { o }, cells);

            var bombTile = new MatchTestResult { Origin = o, Success = true, IsBombTile = true, MatchLeft = 2, MatchHorizontal = true };
            bombTile.GetTiles(cells);
            Assert.Equal(new[] { o }, cells);

            new MatchTestResult { Origin = o, MatchLeft = 2, MatchHorizontal = true }.GetTiles(cells);
            Assert.Empty(cells);
        }
    }
}
