using Melvezo;

namespace MT
{
    /// <summary>
    /// Goal of setting off a number of bombs.
    /// </summary>
    public class BombObjective : Objective
    {
        [Handler]
        void Handler(BombTile.Used msg)
        {
            Collect(1);
        }
    }
}
