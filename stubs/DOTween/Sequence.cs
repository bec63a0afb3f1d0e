// Stand-in for DOTween's Sequence: tweens and callbacks placed on one timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private struct Item
        {
            public float Start;
            public Tween Tween;
            public TweenCallback Callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float previous = -1f;

        internal float LastStart { get; private set; }

        internal Sequence()
        {
        }

        internal void Add(float start, Tween tween)
        {
            DOTween.Remove(tween);
            items.Add(new Item { Start = start + tween.delay, Tween = tween });
            LastStart = start;
            duration = Math.Max(duration, start + tween.delay + tween.FullDuration);
        }

        internal void Add(float at, TweenCallback callback)
        {
            items.Add(new Item { Start = at, Callback = callback });
        }

        internal override void Startup()
        {
        }

        internal override void Render(float position)
        {
            bool forward = position >= previous;
            for (int n = 0; n < items.Count; n++)
            {
                Item item = items[forward ? n : items.Count - 1 - n];
                if (item.Callback != null)
                {
                    if (forward ? previous < item.Start && item.Start <= position : position <= item.Start && item.Start < previous)
                        item.Callback();
                    continue;
                }
                Tween tween = item.Tween;
                float local = position - item.Start;
                if (!tween.isActive || (local < 0 && !tween.started))
                    continue;
                if (tween.Goto(Math.Max(0, Math.Min(local, tween.FullDuration))) && !tween.isComplete)
                    tween.Finish();
            }
            previous = position;
        }
    }
}
