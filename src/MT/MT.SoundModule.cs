using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;

using DarkTonic.MasterAudio;
using MT.Model;

namespace MT {
	public class SoundModule : Module {
		// Constants
		public const string ORIGINAL_SNAPSHOT_NAME = "Snapshot";
		public const string FILTERED_SNAPSHOT_NAME = "Snapshot_Filter";
		public const string RUNWAY_SNAPSHOT_NAME = "Snapshot_runway";
		const string PLAYLIST_CONTROLLER_NAME = "PlaylistController";

		// Initialize flag
		static bool isInitialized = false;

		// BGM mute property (persistent)
		public static bool IsBGMMute {
			get { return BasicStorage.BGMMute; }
			set {
				BasicStorage.BGMMute = value;
				// The stored value is saved before the mixer is updated, so the getter and the
				// audio state agree even if the update logs a warning.
				StorageModule.Save<BasicStorage> ();
				UpdateMuteBGMStatus ();
			}
		}

		// SoundEffect mute property (persistent)
		public static bool IsSoundMute {
			get { return BasicStorage.SoundMute; }
			set {
				BasicStorage.SoundMute = value;
				StorageModule.Save<BasicStorage> ();
				UpdateMuteFXStatus ();
			}
		}

		public class MuteBGMCall : MessageBase { public bool Value; }
		public class MuteSoundCall : MessageBase { public bool Value; }

		[Handler]
		void Handler(MuteBGMCall call) {
			// Skipping an unchanged value avoids writing storage and touching Master Audio for
			// nothing.
			if (call.Value == IsBGMMute) { return; } // Not changed
			IsBGMMute = call.Value; // Save, Update
		}

		[Handler]
		void Handler(MuteSoundCall call) {
			if (call.Value == IsSoundMute) { return; } // Not changed
			IsSoundMute = call.Value; // Save, Update
		}

		[Handler]
		/// <summary>
		/// Restore mute-status when foreground
		/// </summary>
		/// <param name="msg">Message.</param>
		void Handler(Execution.Focused msg) {
			// For background
			if (!msg.Focus) {
				return;
			}

			// Error checked
			if (!isInitialized) {
				return;
			}

			// Mute states can be lost while in the background, so both are applied again from
			// storage.
			UpdateMuteBGMStatus ();
			UpdateMuteFXStatus ();
			Debug.Log("SoundModule: Mute statuses are updated.");
		}

		/// <summary>
		/// Unload bundle-sounds
		/// </summary>
		public static void UnloadBundleSounds(string name){
			GameObject obj = GameObjectEx.Find ("Data/" + name);
			if (obj) { GameObjectEx.Destroy (obj); }
		}
		public static IEnumerator LoadBundleSounds(string name){
			// With DLCDownload on, the prefab comes from the "sounds" bundle; otherwise it is
			// instantiated from Resources under "DLC/". Either way the object carries the given
			// name, so the move into "Data" can find it.
			if (GameSystem.IsConfigOn("DLCDownload")) {
				yield return LoadBundlePrefab("sounds", name);
			} else {
				yield return WaitFor.Update ();
				GameObject innerLoadingBarObj = ResourcesEx.Instantiate<GameObject> ("DLC/" + name);
				innerLoadingBarObj.name = name;
			}
			// Parenting under "Data" is what lets UnloadBundleSounds find and destroy it by the
			// same name.
			GameObjectEx.MoveTo (name, "Data");
		}

		/// <summary>
		/// Change and play the BGM with the specific playlist
		/// </summary>
		/// <param name="playListName">Play list name.</param>
		public static void PlayBGM(string playListName) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				return;
			}

			InitializeSoundStatus ();
			MasterAudio.StartPlaylist(PLAYLIST_CONTROLLER_NAME, playListName);
		}

		/// <summary>
		/// Play bgm list with clip name.
		/// </summary>
		/// <param name="playListName">Play list name.</param>
		/// <param name="clipName">Clip name.</param>
		public static void PlayBGM(string playListName, string clipName) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				return;
			}

			InitializeSoundStatus ();
			// The playlist is switched by name and then the given clip is started in it.
			MasterAudio.ChangePlaylistByName(PLAYLIST_CONTROLLER_NAME, playListName);
			PlayBGMClip (clipName);
        }

		/// <summary>
		/// Change the BGM into the specific music (Assuming currently playing the Playlist)
		/// </summary>
		/// <param name="clipName">Clip name.</param>
		public static void PlayBGMClip(string clipName) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				return;
			}

			MasterAudio.TriggerPlaylistClip(clipName);
        }

		/// <summary>
		/// Gets auto advanced boolean value of current playlist controller.
		/// </summary>
		/// <returns>Bool value of curret play-list controller</returns>
		public static bool GetCurrentPlaylistAutoAdvance() {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			// The controller is looked up by name on each call and may be missing, so every
			// accessor warns and returns a default instead of throwing.
			if (controller == null) {
				Debug.LogWarning ("SoundModule.GetCurrentPlaylistAutoAdvance(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
				return false;
			}
			return controller.isAutoAdvance;
		}

		/// <summary>
		/// Sets the auto advanced of current playlist controller.
		/// </summary>
		/// <param name="autoAdvance">Auto advance flag.</param>
		public static void SetCurrentPlaylistAutoAdvance(bool autoAdvance) {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.SetCurrentPlaylistAutoAdvance(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
				return;
			}
			controller.isAutoAdvance = autoAdvance;
        }

		/// <summary>
		/// Gets current playlist.
		/// </summary>
		/// <returns>Play list.</returns>
		public static MasterAudio.Playlist GetCurrentPlaylist() {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.GetCurrentPlaylist(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
				return null;
			}
			MasterAudio.Playlist playlist = controller.CurrentPlaylist;
			if (playlist == null) {
				Debug.LogWarning ("SoundModule.GetCurrentPlaylist(): No current playlist: " + PLAYLIST_CONTROLLER_NAME);
				return null;
			}
			return playlist;
        }

		/// <summary>
		/// Gets the current playlist clip.
		/// </summary>
		/// <returns>The current playlist clip.</returns>
		public static AudioClip GetCurrentPlaylistClip() {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.GetCurrentPlaylistClip(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
				return null;
			}
			AudioClip clip = controller.CurrentPlaylistClip;
			if (clip == null) {
				Debug.LogWarning ("SoundModule.GetCurrentPlaylistClip(): No current clip: " + PLAYLIST_CONTROLLER_NAME);
				return null;
			}
			return clip;
		}

		/// <summary>
		/// Add a delegate method called when a song changes
		/// </summary>
		/// <param name="handler">Handler.</param>
		public static void AddSongChangeEventHandler (PlaylistController.SongChangedEventHandler handler) {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.AddSongChangeEventHandler(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
				return;
			}
			controller.SongChanged += handler;
		}
		public static void RemoveSongChangeEventHandler (PlaylistController.SongChangedEventHandler handler) {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.RemoveSongChangeEventHandler(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
				return;
			}
			controller.SongChanged -= handler;
		}

		/// <summary>
		/// Switch audio filter snapshot
		/// </summary>
		/// <param name="snapshotName">Snapshot name.</param>
		public static void SwitchAudioSnapshot(string snapshotName) {
			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.SwitchAudioSnapshot(): No such controller: " + PLAYLIST_CONTROLLER_NAME);
				return;
			}
			// Snapshots are looked up in the mixer of the playlist controller's channel, so the
			// name must exist in that mixer.
			AudioMixerSnapshot snapshot = controller.mixerChannel.audioMixer.FindSnapshot (snapshotName);
			if(snapshot == null){
				Debug.LogWarning ("SoundModule.SwitchAudioSnapshot() No such snapshot: " + snapshotName);
				return;
			}
			// A near-zero transition time makes the snapshot switch practically instant.
			snapshot.TransitionTo (0.01f);
		}

		/// <summary>
		/// Play the bgm with specific prefix
		///   Pick up one which matches the prefix and play it.
		/// </summary>
		/// <param name="bgmPrefix">Bgm prefix.</param>
		static List<string> candidates = new List<string>();
		public static void PlayPrefixedBGM(string bgmPrefix) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				return;
			}

			InitializeSoundStatus ();
			// The shared list is reused across calls, so it is cleared first; otherwise names from
			// an earlier prefix would stay as candidates.
			candidates.Clear();
			List<MasterAudio.Playlist> playlists = MasterAudio.MusicPlaylists;
			for (int i = 0; i < playlists.Count; i++) {
				MasterAudio.Playlist playlist = playlists [i];
				if (playlist.playlistName.StartsWith (bgmPrefix)) {
					candidates.Add (playlist.playlistName);
				}
			}
			// The playlist is chosen from every playlist whose name starts with the prefix; with
			// no match the result is null or empty and nothing plays.
			string bgm = candidates.Range();
			if (bgm.IsNullOrEmpty ()) {
				Debug.LogError ("SoundModule.PlayPrefixedBGM(): No such BGM: " + bgmPrefix);
				return;
			}
			MasterAudio.StartPlaylist (bgm);
		}

		/// <summary>
		/// Stop the BGM with the fadeout
		/// </summary>
		public static void StopBGM(float fadeTime = 0.0f) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				return;
			}

			PlaylistController controller = GetPlaylistController (PLAYLIST_CONTROLLER_NAME);
			if (controller == null) {
				Debug.LogWarning ("SoundModule.SwitchAudioSnapshot(): No such controller: " + PLAYLIST_CONTROLLER_NAME);
				return;
			}

			// 現在の音量
			if (0.0f < fadeTime) {
				float originalVolume = controller._playlistVolume;
				// Fading drives _playlistVolume down to 0, so the volume read before the fade is
				// written back once the playlist stops; without that, the next start would play at
				// zero volume.
				controller.FadeToVolume (0.0f, fadeTime, () => {
					controller.StopPlaylist ();
					controller._playlistVolume = originalVolume;
				});
			}
			else {
				controller.StopPlaylist ();
			}
		}

		/// <summary>
		/// Disables all sound.
		/// </summary>
		public static void DisableAllSound() {
			// Each flag is set only when it differs, so a save happens only for a real change.
			if (!IsBGMMute) { IsBGMMute = true; }
			if (!IsSoundMute) { IsSoundMute = true; }
		}

		/// <summary>
		/// Enables all sound.
		/// </summary>
		public static void EnableAllSound() {
			if (IsBGMMute) { IsBGMMute = false; }
			if (IsSoundMute) { IsSoundMute = false; }
		}

		/// <summary>
		/// Plays the sound without Location.
		/// </summary>
		/// <param name="name">Name of sound effect.</param>
		public static void PlaySound(string name, float volume = 1f, float delay = 0f) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				return;
			}

			// Initialize is executed once
			InitializeSoundStatus ();

			MasterAudio.PlaySound (name, volume, null, delay);
		}

		/// <summary>
		/// Plays the sound without Location. It will wait until finished.
		/// </summary>
		/// <param name="name">Name of sound effect.</param>
		public static IEnumerator PlaySoundAndWaitUntilFinished(string name, float volume = 1f, float delay = 0f) {
			// For voice moderator (When speaker is on, don't ask to bgm but always play at first)
			if (UnityPlatform.IsForPC && Scouter.IsActive ()) {
				yield break;
			}

			// Initialize is executed once
			InitializeSoundStatus ();

			PlaySoundResult result = MasterAudio.PlaySound (name, volume, null, delay);
			// A null result or a missing variation means nothing started, so the coroutine ends at
			// once instead of waiting for an event that never fires.
			if(result == null || result.ActingVariation == null){
				yield break;
			}

			// The message is sent with the effect name as key, and the wait below listens for that
			// same key, so two effects with different names do not wake each other.
			result.ActingVariation.SoundFinished += () => {
				new PlayCompleted ().Dispatch (name);
			};

			yield return WaitFor.Message<PlayCompleted> (name);
		}

		public class PlayCompleted : MessageBase { }

		/// <summary>
		/// Stop the sound by the name
		/// </summary>
		/// <param name="name">Name.</param>
		public static void StopSound(string name) {
			MasterAudio.StopAllOfSound (name);
		}

		/// <summary>
		/// Determines if is playing the specified name.
		/// </summary>
		/// <returns><c>true</c> if is playing the specified name; otherwise, <c>false</c>.</returns>
		/// <param name="name">Name.</param>
		public static bool IsPlaying(string name){
			return MasterAudio.IsSoundGroupPlaying (name);
		}

		/// <summary>
		/// Loads the bundle prefab.
		/// </summary>
		/// <returns>The bundle prefab.</returns>
		/// <param name="bundle">Bundle.</param>
		/// <param name="prefab">Prefab.</param>
		static IEnumerator LoadBundlePrefab(string bundle, string prefab){
			// Let the surroundings prepare
			yield return WaitFor.Update ();

			// Load the asset
			BundleModule.LoadRequest req = new BundleModule.LoadRequest ();
			req.BundleName = bundle;
			// Assets in the bundle are looked up by file name, so ".prefab" is added to the prefab
			// name.
			req.AssetName = prefab + ".prefab";
			req.Type = typeof(GameObject);
			req.IsAsync = true;
			yield return WaitFor.Reply(req, null);

			// Error check
			if (!req.Success) {
				Debug.LogError ("LoadingController.LoadBundlePrefab(): Can't find the Prefab: " + bundle + " / " + prefab);
				yield break;
			}

			// Create an instance
			UnityEngine.Object instance = UnityEngine.Object.Instantiate (req.Object);
			// The instance is renamed to the bare prefab name so it can be found later by that
			// name.
			instance.name = prefab;
		}

		/// <summary>
		/// Gets the playlist controller.
		/// </summary>
		/// <returns>The playlist controller.</returns>
		/// <param name="controllerName">Controller name.</param>
		static PlaylistController GetPlaylistController(string controllerName) {
			// The second argument is passed as true on every lookup.
			return PlaylistController.InstanceByName (controllerName, true);
		}

		/// <summary>
		/// Mutes the BGM.
		/// </summary>
		static void MuteBGM() {
			MasterAudio.MutePlaylist (PLAYLIST_CONTROLLER_NAME);
		}

		/// <summary>
		/// Mutes the FX.
		/// </summary>
		static void MuteFX() {
			// Effects are muted bus by bus; groups that sit on no bus are not touched here.
			foreach (GroupBus v in MasterAudio.GroupBuses) {
				MasterAudio.MuteBus (v.busName);
			}
		}

		/// <summary>
		/// Unmutes the BGM.
		/// </summary>
		static void UnmuteBGM() {
			MasterAudio.UnmutePlaylist (PLAYLIST_CONTROLLER_NAME);
		}

		/// <summary>
		/// Unmutes the FX.
		/// </summary>
		static void UnmuteFX() {
			foreach (GroupBus v in MasterAudio.GroupBuses) {
				// Each bus that was muted above is unmuted here with the same loop.
				MasterAudio.UnmuteBus (v.busName, true);
			}
		}

		/// <summary>
		/// Updates the mute BGM status.
		/// </summary>
		static void UpdateMuteBGMStatus() {
			if (IsBGMMute) {
				MuteBGM ();
			} else {
				UnmuteBGM ();
			}
		}

		/// <summary>
		/// Updates the mute FX status.
		/// </summary>
		static void UpdateMuteFXStatus() {
			if (IsSoundMute) {
				MuteFX ();
			} else {
				UnmuteFX ();
			}
		}

		/// <summary>
		/// Initializes the sound status.
		/// </summary>
		static void InitializeSoundStatus() {
			// Once
			if (isInitialized) {
				// The snapshot and mute states are applied only on the first play call, so the
				// stored settings reach Master Audio before anything is heard; later calls skip
				// all of it.
				return;
			}

			// Default Snapshot
			SwitchAudioSnapshot (ORIGINAL_SNAPSHOT_NAME);

			// Update Status
			UpdateMuteBGMStatus ();
			UpdateMuteFXStatus ();

			// Completed
			isInitialized = true;
		}
	}
}
