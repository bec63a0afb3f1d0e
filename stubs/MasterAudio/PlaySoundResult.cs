// Stand-in for Master Audio's PlaySoundResult.
namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation { get; set; }
    }
}
