using Melvezo;

namespace MT
{
    /// <summary>
    /// Base of board gimmicks that the stage updates each frame.
    /// </summary>
    public abstract class Gimmick : EntityBase
    {
    }
}
