// Stands in for the Unity engine (Audio): a group of a mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer = new AudioMixer();
    }
}
