// Stands in for the Unity engine (Audio): a named state of a mixer; no sound is mixed.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;

        /// <summary>Makes this snapshot the mixer's current one.</summary>
        public void TransitionTo(float timeToReach)
        {
            audioMixer.currentSnapshot = this;
        }
    }
}
