/*
 * A one-shot light on a spot, set up from an Option. Setup places the light, starts it dark and
 * launches a chore that waits Delay game seconds, then each frame lowers specular intensity
 * linearly from Intensity towards zero over LifeTime, and finally cleans itself up. Setup ends by
 * announcing Setuped and OnCleanup announces CleaningUp, each carrying this light.
 */
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A light that flashes up and fades on a spot, then cleans itself up.
    /// </summary>
    public class FlashTileLight : TileLight, IResettableEntity<FlashTileLight.Option>
    {
        public struct Option
        {
            public Vector2 Position;
            public Color Color;
            public RangeI Range;
            public float LifeTime;
            public float Delay;
            public float Intensity;
        }

        [Managed]
        Chore lightChore;
        Option option;

        public bool Setup(Option option)
        {
            BeginSetup();
            this.option = option;
            Position = option.Position;
            SpecularColor = option.Color;
            // Intensity starts at zero so nothing shows during the delay.
            SpecularIntensity = 0f;
            SpecularShiness = Model.NormalMapOptions.SpecularShiness;
            LightRange = option.Range;
            // The chore starts inside setup, so the flash begins as soon as Setup returns.
            lightChore = Chore.Execute(LightChore);
            return EndSetup(new Setuped { Light = this });
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }

        IEnumerator LightChore()
        {
            if (option.Delay > 0f)
                yield return WaitFor.GameSeconds(option.Delay);

            var tracker = TimeTracker.Create(option.LifeTime, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Full at once, then fading to nothing over the life time.
                SpecularIntensity = tracker.InverseIntervalRate01 * option.Intensity;
                yield return WaitFor.Update();
            }

            // The light removes itself once the fade is over; the owner does not need to clean it
            // up.
            yield return Exitable.Cleanup(this);
        }
    }
}
