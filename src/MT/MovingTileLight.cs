/*
 * A pooled light that drifts in a straight line while fading in and out over a fixed lifetime.
 * Setup copies the options, starts the light at zero intensity and launches a chore that animates
 * intensity and position each frame. The chore cleans the light up when its lifetime ends, and
 * setup and cleanup each dispatch a message carrying the light.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class MovingTileLight : TileLight, IResettableEntity<MovingTileLight.Option>
    {
        public struct Option
        {
            public Vector2 From;
            public Vector2 Dir;
            public float Speed;
            public Color Color;
            public RangeI Range;
            public float LifeTime;
            public float Delay;
            public float Intensity;
        }

        public Vector2 Dir { get; protected set; }

        public float Speed { get; protected set; }

        public float LifeTime { get; protected set; }

        public float Delay { get; protected set; }

        public float Intensity { get; protected set; }

        [Managed]
        private Chore lightChore;

        public bool Setup(Option option)
        {
            BeginSetup();

            Position = option.From;
            Dir = option.Dir;
            Speed = option.Speed;
            SpecularColor = option.Color;
            // Starts dark so nothing shows during the optional delay.
            SpecularIntensity = 0f;
            SpecularShiness = Model.NormalMapOptions.SpecularShiness;
            LightRange = option.Range;
            LifeTime = option.LifeTime;
            Delay = option.Delay;
            Intensity = option.Intensity;

            lightChore = Chore.Execute(LightChore);

            return EndSetup(new Setuped { Light = this });
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }

        private IEnumerator LightChore()
        {
            if (Delay > 0f)
            {
                yield return WaitFor.GameSeconds(Delay);
            }

            // Fade time is half the lifetime capped at 0.02 s. A 0.5 s light fades over 0.02 s,
            // and a 0.03 s light over 0.015 s.
            var fadeTime = Mathf.Min(LifeTime / 2f, 0.02f);

            var inTracker = TimeTracker.Create(fadeTime, ClockType.UnityFrameTime);
            var outTracker = TimeTracker.Create(LifeTime - fadeTime, fadeTime, ClockType.UnityFrameTime);
            var tracker = TimeTracker.Create(LifeTime, ClockType.UnityFrameTime);
            var from = Position;

            while (!tracker.IsIntervalOver)
            {
                var t = inTracker.IntervalRate01;
                var o = outTracker.InverseIntervalRate01;

                // Intensity is the product of a rising and a falling factor, so it ramps up at the
                // start and down at the end. Position advances Speed units per second along Dir
                // from the starting point.
                SpecularIntensity = t * o * Intensity;
                Position = from + Dir * (tracker.ElapsedTime * Speed);

                yield return WaitFor.Update();
            }

            yield return Exitable.Cleanup(this);
        }

    }
}
