// Stand-in for spine-csharp's AnimationState: tracks of queued animations advanced by time; Start, Complete and End are raised as they play (no pose is applied).
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate Complete;
        public event TrackEntryDelegate End;

        private readonly SkeletonData data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public float TimeScale { get; set; } = 1f;

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Find(animationName), loop);
        }

        /// <summary>
        /// Replaces what plays on the track, and what was queued after it.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            var entry = NewEntry(trackIndex, animation, loop);
            // The old entry's End fires at once and anything queued after it is dropped without an
            // event; spine-csharp raises Interrupt, mixes the old entry out before its End, and
            // raises Dispose for the dropped entries.
            ClearTrack(trackIndex);
            tracks[trackIndex] = entry;
            entry.OnStart(this);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, Find(animationName), loop, delay);
        }

        /// <summary>
        /// Queues after the track's last entry. A delay of 0 or less counts from the end of the
        /// last entry's animation.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                var first = SetAnimation(trackIndex, animation, loop);
                // This delay is kept, but Update never waits on a track's current entry;
                // spine-csharp holds a delayed first entry back until the delay has passed.
                first.Delay = delay;
                return first;
            }
            while (last.Next != null)
                last = last.Next;
            var entry = NewEntry(trackIndex, animation, loop);
            // Only the last animation's length is added; spine-csharp also counts the loops
            // already played and subtracts the mix duration.
            if (delay <= 0)
                delay += last.AnimationEnd - last.AnimationStart;
            entry.Delay = delay;
            last.Next = entry;
            return entry;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < tracks.Count; i++)
                ClearTrack(i);
        }

        public void ClearTrack(int trackIndex)
        {
            while (tracks.Count <= trackIndex)
                tracks.Add(null);
            var entry = tracks[trackIndex];
            tracks[trackIndex] = null;
            if (entry != null)
                entry.OnEnd(this);
        }

        /// <summary>
        /// Advances every track. A queued entry starts once the current one has played for its
        /// delay; Complete is raised each time an animation reaches its end.
        /// </summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null)
                    continue;
                float step = delta * entry.TimeScale;
                var next = entry.Next;
                if (next != null && entry.TrackTime + step >= next.Delay)
                {
                    float rest = entry.TrackTime + step - next.Delay;
                    Advance(entry, next.Delay - entry.TrackTime);
                    if (tracks[i] != entry)
                        continue;
                    tracks[i] = next;
                    entry.OnEnd(this);
                    next.OnStart(this);
                    Advance(next, rest);
                }
                else
                {
                    Advance(entry, step);
                }
            }
        }

        private void Advance(TrackEntry entry, float step)
        {
            float length = entry.AnimationEnd - entry.AnimationStart;
            float before = entry.TrackTime;
            entry.TrackTime += step;
            if (length <= 0)
            {
                if (before == 0 && step > 0)
                    entry.OnComplete(this);
                return;
            }
            int loopsBefore = (int)(before / length), loopsAfter = (int)(entry.TrackTime / length);
            if (entry.Loop ? loopsAfter > loopsBefore : before < length && entry.TrackTime >= length)
                entry.OnComplete(this);
        }

        private TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
        {
            return new TrackEntry
            {
                Animation = animation,
                TrackIndex = trackIndex,
                Loop = loop,
                AnimationEnd = animation.Duration,
            };
        }

        private Animation Find(string animationName)
        {
            return data.FindAnimation(animationName) ?? throw new System.ArgumentException("Animation not found: " + animationName);
        }

        internal void OnStart(TrackEntry entry)
        {
            Start?.Invoke(entry);
        }

        internal void OnComplete(TrackEntry entry)
        {
            Complete?.Invoke(entry);
        }

        internal void OnEnd(TrackEntry entry)
        {
            End?.Invoke(entry);
        }
    }
}
