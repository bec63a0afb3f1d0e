using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Plays the tweens of one tile's view on the frame clock and reports each finished one.
    /// </summary>
    public class TileAnimator : ResettableEntity<Tile>
    {
        public class Completed : MessageBase
        {
            public TileAnimation Animation;
        }

        /// <summary>
        /// Tween given by a function of its progress, for the short one-shot moves.
        /// </summary>
        class Curve : TileAnimation
        {
            public Action<float> OnApply;
            public Action OnStop;

            protected override void Apply(float t) { OnApply(t); }
            public override void Stop() { OnStop?.Invoke(); }
        }

        Tile tile;
        Transform tr;
        float scale = 1f;
        List<TileAnimation> animations = new List<TileAnimation>();
        Completed completedMsg = new Completed();

        /// <summary>
        /// Where Completed goes instead of the tile, while set.
        /// </summary>
        public object OverrideReceiver { get; set; }

        public float OverrideScale
        {
            set
            {
                scale = value;
                tr.localScale = Vector3.one * value;
            }
        }

        protected override bool OnSetup(Tile tile)
        {
            this.tile = tile;
            tr = tile.View.transform;
            return true;
        }

        protected override void OnCleanup()
        {
            foreach (var a in animations)
                a.Stop();
            animations.Clear();
            OverrideReceiver = null;
            if (tr != null)
                tr.localScale = Vector3.one;
            scale = 1f;
            tile = null;
            tr = null;
        }

        public override void Update()
        {
            for (int i = 0; i < animations.Count; ++i)
            {
                var a = animations[i];
                if (!a.Step(Time.deltaTime))
                    continue;

                animations.RemoveAt(i--);
                a.Stop();
                completedMsg.Animation = a;
                completedMsg.DispatchTo(OverrideReceiver ?? tile);
            }
        }

        public T Find<T>() where T : TileAnimation
        {
            foreach (var a in animations)
            {
                if (a is T t)
                    return t;
            }
            return null;
        }

        public void StopLoop<T>() where T : TileAnimation
        {
            for (int i = animations.Count - 1; 0 <= i; --i)
            {
                if (animations[i] is T && animations[i].IsLoop)
                {
                    animations[i].Stop();
                    animations.RemoveAt(i);
                }
            }
        }

        public void PlayDrop(Vector3 to, float velocity, float excessTrip, DropAnimation.Option options)
        {
            Remove<DropAnimation>();
            var drop = new DropAnimation { Target = tr };
            drop.Setup(to, velocity, excessTrip, options);
            animations.Add(drop);
        }

        public void PlayBreathing(Vector3 breathScale, float period)
        {
            Remove<BreathingAnimation>();
            animations.Add(new BreathingAnimation { Target = tr, Scale = breathScale * scale, Duration = period, IsLoop = true });
        }

        public void PlayFluttering(float height, float period)
        {
            Remove<FlutteringAnimation>();
            // The hover moves the sprite inside the view, so the falls that move the view to its cell go on under it.
            var a = new FlutteringAnimation { Target = tr.FindChildByPath("Sprite") };
            a.Setup(height, period);
            animations.Add(a);
        }

        public void PlaySnooping(float angle, float turnTime, float period)
        {
            Remove<SnoopingAnimation>();
            animations.Add(new SnoopingAnimation { Target = tr, Angle = angle, TurnTime = turnTime, Duration = period, IsLoop = true });
        }

        // The tremble and the lean move the sprite about its rest inside the view, as the hover does, so a fall of the view
        // goes on under them and the sprite ends at rest when they overlap.
        public void PlayTremble()
        {
            var sprite = tr.FindChildByPath("Sprite");
            Play(0.2f, t => sprite.localPosition = new Vector3(Mathf.Sin(t * Mathf.PI * 6f) * 0.05f * (1f - t), 0f, 0f),
                () => sprite.localPosition = Vector3.zero);
        }

        /// <summary>
        /// Leans the tile by offset cells along dir and back, over duration seconds.
        /// </summary>
        public void PlayPull(Vector3 dir, float duration, float offset)
        {
            var sprite = tr.FindChildByPath("Sprite");
            var lean = -dir.normalized * offset * Coordinates.CELL_SIZE_HALF;
            Play(duration, t => sprite.localPosition = lean * Mathf.Sin(t * Mathf.PI), () => sprite.localPosition = Vector3.zero);
        }

        public void PlayPopIn()
        {
            Play(0.25f, t => tr.localScale = Vector3.one * scale * t, () => tr.localScale = Vector3.one * scale);
        }

        public void PlayBeforeExplosion()
        {
            Play(0.3f, t => tr.localScale = Vector3.one * scale * (1f + 0.2f * Mathf.Sin(t * Mathf.PI)), () => tr.localScale = Vector3.one * scale);
        }

        void Play(float duration, Action<float> apply, Action stop)
        {
            animations.Add(new Curve { Target = tr, Duration = duration, OnApply = apply, OnStop = stop });
        }

        public void Remove<T>() where T : TileAnimation
        {
            animations.RemoveAll(a => a is T);
        }
    }
}
