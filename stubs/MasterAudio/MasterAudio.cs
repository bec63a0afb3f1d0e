// Stand-in for Master Audio's MasterAudio: silent; keeps the sounds that play (with volume), the buses and the playlists of the scene's instance.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public class Playlist
        {
            public string playlistName;
        }

        private static MasterAudio instance;
        private static readonly List<SoundGroupVariation> playing = new List<SoundGroupVariation>();
        private static bool hooked;

        public List<GroupBus> groupBuses = new List<GroupBus>();
        public List<Playlist> musicPlaylists = new List<Playlist>();

        /// <summary>
        /// The sounds playing now. A sound has no length here: it ends once its delay has passed.
        /// </summary>
        public static List<SoundGroupVariation> PlayingSounds => playing;

        public static List<GroupBus> GroupBuses => instance != null ? instance.groupBuses : new List<GroupBus>();

        public static List<Playlist> MusicPlaylists => instance != null ? instance.musicPlaylists : new List<Playlist>();

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Only the group name, volume and delay are used: pitch, variationName, scheduling and
        /// chaining are ignored, any group name is accepted, and no audio plays, unlike the real
        /// MasterAudio.
        /// </summary>
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f,
            string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            LibraryDriver.Ensure();
            if (!hooked)
            {
                hooked = true;
                LibraryDriver.EveryFrame(EndSounds);
            }
            var variation = new SoundGroupVariation { GroupName = sType, Volume = volumePercentage, EndTime = Time.time + delaySoundTime };
            playing.Add(variation);
            return new PlaySoundResult { ActingVariation = variation };
        }

        public static bool IsSoundGroupPlaying(string sType)
        {
            return playing.Exists(v => v.GroupName == sType);
        }

        public static void StopAllOfSound(string sType)
        {
            foreach (var variation in playing.FindAll(v => v.GroupName == sType))
            {
                playing.Remove(variation);
                variation.Finish();
            }
        }

        public static void MuteBus(string busName)
        {
            SetBusMute(busName, true);
        }

        /// <summary>
        /// stopPlaylist is ignored; only the bus's mute flag changes.
        /// </summary>
        public static void UnmuteBus(string busName, bool stopPlaylist = true)
        {
            SetBusMute(busName, false);
        }

        public static void StartPlaylist(string playlistName)
        {
            if (PlaylistController.Instances.Count > 0)
                PlaylistController.Instances[0].StartPlaylist(playlistName);
        }

        public static void StartPlaylist(string playlistControllerName, string playlistName)
        {
            PlaylistController.InstanceByName(playlistControllerName)?.StartPlaylist(playlistName);
        }

        /// <summary>
        /// playFirstClip is ignored; this just starts the named playlist on that controller, as
        /// StartPlaylist does.
        /// </summary>
        public static void ChangePlaylistByName(string playlistControllerName, string playlistName, bool playFirstClip = true)
        {
            PlaylistController.InstanceByName(playlistControllerName)?.StartPlaylist(playlistName);
        }

        public static void TriggerPlaylistClip(string clipName)
        {
            foreach (var controller in PlaylistController.Instances)
                controller.TriggerPlaylistClip(clipName);
        }

        public static void MutePlaylist(string playlistControllerName)
        {
            var controller = PlaylistController.InstanceByName(playlistControllerName);
            if (controller != null)
                controller.isMuted = true;
        }

        public static void UnmutePlaylist(string playlistControllerName)
        {
            var controller = PlaylistController.InstanceByName(playlistControllerName);
            if (controller != null)
                controller.isMuted = false;
        }

        internal static Playlist FindPlaylist(string playlistName)
        {
            return MusicPlaylists.Find(p => p.playlistName == playlistName);
        }

        private static void SetBusMute(string busName, bool mute)
        {
            var bus = GroupBuses.Find(b => b.busName == busName);
            if (bus != null)
                bus.isMuted = mute;
        }

        private static void EndSounds()
        {
            foreach (var variation in playing.ToArray())
            {
                if (variation.EndTime <= Time.time)
                {
                    playing.Remove(variation);
                    variation.Finish();
                }
            }
        }
    }
}
