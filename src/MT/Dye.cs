using Melvezo;

namespace MT
{
    /// <summary>
    /// Dye gimmick: a stained round bomb going off spreads dye (Stained); the stages here lay no
    /// dye cells.
    /// </summary>
    public class Dye : Gimmick
    {
        public class Stained : MessageBase
        {
            public Bomb Bomb;
        }

        protected override void OnCleanup()
        {
        }
    }
}
