/*
 * A tile light whose Setup copies position, colour and range from an Option, at full intensity and
 * with the shininess from NormalMapOptions, then announces itself with a Setuped message. Cleanup
 * sends CleaningUp so listeners can drop it.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Steady light of a lit bulb, kept until cleaned up.
    /// </summary>
    public class BulbTileLight : TileLight, IResettableEntity<BulbTileLight.Option>
    {
        public struct Option
        {
            public Vector2 Position;
            public Color Color;
            public RangeI Range;
        }

        public bool Setup(Option option)
        {
            BeginSetup();
            Position = option.Position;
            SpecularColor = option.Color;
            SpecularIntensity = 1f;
            SpecularShiness = Model.NormalMapOptions.SpecularShiness;
            LightRange = option.Range;
            return EndSetup(new Setuped { Light = this });
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }
    }
}
