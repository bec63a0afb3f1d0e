// Stand-in for Master Audio's SoundGroupVariation: one silent sound being played, with its volume.
namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation
    {
        public delegate void SoundFinishedEventHandler();

        public event SoundFinishedEventHandler SoundFinished;

        public string GroupName { get; internal set; }
        public float Volume { get; internal set; }
        internal float EndTime;

        internal void Finish()
        {
            SoundFinished?.Invoke();
        }
    }
}
