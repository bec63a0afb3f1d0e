namespace Melvezo
{
    /// <summary>
    /// Clocks that any thread may read: the engine's real time since start, and the frame clock.
    /// </summary>
    public static class TimeEx
    {
        public static float RealtimeSinceStartup
        {
            get { return UnityEngine.Time.realtimeSinceStartup; }
        }

        public static float Time
        {
            get { return UnityEngine.Time.time; }
        }
    }
}
