// Stands in for the Unity engine: UnityEngine.WaitForSecondsRealtime.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            // Timing starts at construction here, where Unity starts it at the first keepWaiting
            // check and resets for reuse.
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
}
