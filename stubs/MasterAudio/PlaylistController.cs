// Stand-in for Master Audio's PlaylistController: silent; keeps its playlist, clip, volume and mute state.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        public delegate void SongChangedEventHandler(string newSongName);

        internal static readonly List<PlaylistController> Instances = new List<PlaylistController>();

        public AudioMixerGroup mixerChannel;
        public bool isAutoAdvance = true;
        public float _playlistVolume = 1f;
        public bool isMuted;

        public event SongChangedEventHandler SongChanged;

        public MasterAudio.Playlist CurrentPlaylist { get; private set; }
        public AudioClip CurrentPlaylistClip { get; private set; }

        private void Awake()
        {
            Instances.Add(this);
        }

        private void OnDestroy()
        {
            Instances.Remove(this);
        }

        public static PlaylistController InstanceByName(string playlistControllerName, bool errorIfNotFound = true)
        {
            var controller = Instances.Find(c => c.name == playlistControllerName);
            if (controller == null && errorIfNotFound)
                Debug.LogError("Could not find Playlist Controller '" + playlistControllerName + "'.");
            return controller;
        }

        internal void StartPlaylist(string playlistName)
        {
            var playlist = MasterAudio.FindPlaylist(playlistName);
            if (playlist == null)
            {
                Debug.LogError("Could not find Playlist '" + playlistName + "'.");
                return;
            }
            CurrentPlaylist = playlist;
            CurrentPlaylistClip = null;
        }

        internal void TriggerPlaylistClip(string clipName)
        {
            if (CurrentPlaylist == null)
                return;
            // The clip is looked up in Resources by name, not among the current playlist's songs
            // as in Master Audio, and nothing plays.
            CurrentPlaylistClip = Resources.Load<AudioClip>(clipName);
            SongChanged?.Invoke(clipName);
        }

        /// <summary>
        /// Moves the volume to the target over fadeTime seconds of the frame clock, then calls back.
        /// </summary>
        public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
        {
            StartCoroutine(Fade(targetVolume, fadeTime, callback));
        }

        /// <summary>
        /// onlyFadingClip is ignored; this only forgets the current clip.
        /// </summary>
        public void StopPlaylist(bool onlyFadingClip = false)
        {
            CurrentPlaylistClip = null;
        }

        private IEnumerator Fade(float target, float time, Action callback)
        {
            float start = _playlistVolume;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                _playlistVolume = start + (target - start) * (t / time);
                yield return null;
            }
            _playlistVolume = target;
            callback?.Invoke();
        }
    }
}
