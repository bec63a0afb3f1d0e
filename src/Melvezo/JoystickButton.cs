namespace Melvezo
{
    /// <summary>
    /// The game's own joystick buttons, fed by raw keys and axes.
    /// </summary>
    public enum JoystickButton
    {
        None,
        L1,
        R1,
        DpadLeft,
        DpadRight,
        DpadUp,
        DpadDown,
        Pause,
    }
}
