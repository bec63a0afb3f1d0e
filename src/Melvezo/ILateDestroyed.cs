namespace Melvezo
{
    /// <summary>
    /// An object whose GameObject GameSystem.LateDestroy destroys at the start of the next frame.
    /// </summary>
    public interface ILateDestroyed
    {
        UnityEngine.GameObject gameObject { get; }
    }
}
