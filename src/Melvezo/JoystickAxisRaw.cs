namespace Melvezo
{
    /// <summary>
    /// A controller's raw axes, read by their names from the engine's input.
    /// </summary>
    public enum JoystickAxisRaw
    {
        None,
        AxisX,
        AxisY,
        Axis3rd,
        Axis4th,
        Axis5th,
        Axis6th,
        Axis7th,
        Axis8th,
        Axis9th,
        Axis10th,
        Axis11th,
        Axis12th,
        Axis13th,
        Axis14th,
        Axis15th,
    }
}
