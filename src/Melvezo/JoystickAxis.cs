namespace Melvezo
{
    /// <summary>
    /// The game's own stick axes.
    /// </summary>
    public enum JoystickAxis
    {
        None,
        LeftAxisX,
        LeftAxisY,
        RightAxisX,
        RightAxisY,
    }
}
