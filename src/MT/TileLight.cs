using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A light over the board's normal-mapped tiles; the board view listens to Setuped and
    /// CleaningUp to add and remove it.
    /// </summary>
    public abstract class TileLight : EntityBase
    {
        public class Setuped : MessageBase
        {
            public TileLight Light;
        }

        public class CleaningUp : MessageBase
        {
            public TileLight Light;
        }

        public Vector2 Position { get; protected set; }
        public RangeI LightRange { get; protected set; }
        public Color SpecularColor { get; protected set; }
        public float SpecularIntensity { get; protected set; }
        public float SpecularShiness { get; protected set; }
    }
}
