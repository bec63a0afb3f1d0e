namespace MT
{
    public static class BombTypeExtMethod
    {
        /// <summary>
        /// Positive when other is the stronger bomb (cube, round, line, homing, none), negative
        /// when this one is, zero when equal.
        /// </summary>
        public static int Compare(this BombType self, BombType other)
        {
            return Rank(other) - Rank(self);
        }

        static int Rank(BombType type)
        {
            switch (type)
            {
                case BombType.Cube: return 4;
                case BombType.Round: return 3;
                case BombType.Homing: return 1;
                case BombType.None: return 0;
                default: return 2;
            }
        }
    }
}
