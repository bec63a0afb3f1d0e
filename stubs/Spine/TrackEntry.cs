// Stand-in for spine-csharp's TrackEntry: one animation queued or playing on a track of an AnimationState.
namespace Spine
{
    public class TrackEntry
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate Complete;
        public event TrackEntryDelegate End;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float TimeScale { get; set; } = 1f;
        public TrackEntry Next { get; internal set; }

        /// <summary>
        /// True once the animation has played to its end at least once.
        /// </summary>
        public bool IsComplete => TrackTime >= AnimationEnd - AnimationStart;

        /// <summary>
        /// The time in the animation, wrapped for a looping entry.
        /// </summary>
        public float AnimationTime
        {
            get
            {
                float length = AnimationEnd - AnimationStart;
                if (Loop && length > 0)
                    return AnimationStart + TrackTime % length;
                return System.Math.Min(TrackTime + AnimationStart, AnimationEnd);
            }
        }

        internal void OnStart(AnimationState state)
        {
            Start?.Invoke(this);
            state.OnStart(this);
        }

        internal void OnComplete(AnimationState state)
        {
            Complete?.Invoke(this);
            state.OnComplete(this);
        }

        internal void OnEnd(AnimationState state)
        {
            End?.Invoke(this);
            state.OnEnd(this);
        }
    }
}
