// Stands in for the Unity engine (Audio): a mixer asset holding its snapshots; no sound is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        public AudioMixerSnapshot currentSnapshot;

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return snapshots.Find(s => s.name == name);
        }
    }
}
