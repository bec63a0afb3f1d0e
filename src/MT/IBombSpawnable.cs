namespace MT
{
    /// <summary>
    /// Marks what may spawn bombs on the board.
    /// </summary>
    public interface IBombSpawnable
    {
    }
}
