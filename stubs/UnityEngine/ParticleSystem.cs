// Stands in for the Unity engine: UnityEngine.ParticleSystem (keeps its settings and whether it plays; no particles).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        int burstCount;
        Color startColor = Color.white;

        public bool isPlaying { get; private set; }
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct EmissionModule
        {
            readonly ParticleSystem owner;

            internal EmissionModule(ParticleSystem owner)
            {
                this.owner = owner;
            }

            public int burstCount { get => owner.burstCount; set => owner.burstCount = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem owner;

            internal MainModule(ParticleSystem owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Only a single color is kept, unlike Unity, whose MinMaxGradient can also hold
            /// gradients and color ranges by mode.
            /// </summary>
            public MinMaxGradient startColor { get => owner.startColor; set => owner.startColor = value.color; }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
