namespace Melvezo
{
    /// <summary>
    /// The clock a TimeTracker reads: the frame clock (Time.time) or the wall clock.
    /// </summary>
    public enum ClockType
    {
        UnityFrameTime,
        DateTime,
    }
}
