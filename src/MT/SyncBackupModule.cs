/*
 * Keeps a client-side snapshot of story, story character, story prop, costume and stash data in
 * step with both local storage and the server. At registration and after a server swap or account
 * clear, CopyFromStorage rebuilds every snapshot from storage and stamps it with that storage's
 * timestamp. During login, the backup request probes server timestamps and, area by area,
 * downloads, accepts or uploads a whole snapshot, passing each outcome back through a per-area
 * bool field. After a storage save succeeds, each affected area whose stored content differs from
 * its snapshot is re-copied and uploaded without waiting for a reply.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Melvezo;
using MT.Model;
using MT.Common;
using MT.Protocol;

namespace MT
{
	/// <summary>
	/// The client* fields are the last known copies; the Is*Changed methods compare them against
	/// live storage, so they must be refreshed after every upload or download to avoid repeated
	/// uploads.
	/// </summary>
	public class SyncBackupModule : Module
	{
		/// <summary>
		/// Save delay, in the same units as SaveDelayInterval, applied to the story and costume
		/// storage modules.
		/// </summary>
		private const float SYNC_MIN_INTERVAL = 5f;

		public SyncBackupModule() {
		}

		/// <summary>
		/// Sets the save delays first, then takes the initial snapshot so later change checks and
		/// the login sync start from the current stored content.
		/// </summary>
		public override void OnRegistered() {
			storyStorageModule.SaveDelayInterval = SYNC_MIN_INTERVAL;
			costumeStorageModule.SaveDelayInterval = SYNC_MIN_INTERVAL;

			CopyFromStorage();
		}

		public override void OnUnregistering() {

		}

		/// <summary>
		/// A different server or a cleared account leaves the old snapshots meaningless, so they
		/// are rebuilt from storage.
		/// </summary>
		[Handler]
		private void Handler(SyncReportModule.ServerSwapped msg) {
			CopyFromStorage();
		}

		[Handler]
		private void Handler(LogoutModule.AccountCleared msg) {
			CopyFromStorage();
		}

		/// <summary>
		/// Runs the five area syncs in a fixed order after one probe; each failed step yields a
		/// false reply through Exit.ReplyResult, and only when all have succeeded is true replied.
		/// </summary>
		[RequestHandler]
		private System.Collections.IEnumerator Handler(ServerModule.LoginTaskBackupReq req) {
			// The probe carries element counts of the local snapshots; its reply supplies the
			// per-area server timestamps and obsoleted flags read by the Sync* coroutines.
			ProbeSolidTimestampsReq probeReq = new ProbeSolidTimestampsReq();
			probeReq.StoryCurrentAreaNumber = clientStory.CurrentAreaNumber;
			probeReq.StoryCurrentDayNumber = clientStory.CurrentDayNumber;
			probeReq.StoryCompletedDayQuestCount = clientStory.CompletedDayQuests.Count;
			probeReq.StoryQuestGroupCount = clientStory.QuestGroups.Sum(pair => pair.Value.Count);
			probeReq.StoryCharacterUnlockInfoCount = clientStoryCharacter.CharacterUnlockInfos.Count;
			probeReq.StoryPropChangeHistoryCount = clientStoryProp.PropChangeHistory.Count;
			probeReq.CostumeWearCount = clientCostume.WearCostumes.Count;
			probeReq.CostumeCollectCount = clientCostume.CollectCostumes.Count;
			probeReq.SeenCostumeCount = clientCostume.SeenCostumes.Count;
			yield return WaitFor.Reply(probeReq);
			if(!probeReq.Success) {
				yield return Exit.ReplyResult(req, false);
			}

			// Iterators cannot return values, so each Sync* coroutine reports success through its
			// own field, which is read right after it finishes.
			yield return SyncStory(probeReq);
			if(!syncStoryChoreRet) {
				yield return Exit.ReplyResult(req, false);
			}

			yield return SyncStoryCharacter(probeReq);
			if(!syncStoryCharacterChoreRet) {
				yield return Exit.ReplyResult(req, false);
			}

			yield return SyncStoryProp(probeReq);
			if(!syncStoryPropChoreRet) {
				yield return Exit.ReplyResult(req, false);
			}

			yield return SyncCostume(probeReq);
			if(!syncCostumeChoreRet) {
				yield return Exit.ReplyResult(req, false);
			}

			yield return SyncStash(probeReq);
			if(!syncStashChoreRet) {
				yield return Exit.ReplyResult(req, false);
			}

			req.ReplyResult(true);
		}

		/// <summary>
		/// One story save can touch three separately uploaded snapshots, so each is checked and
		/// uploaded on its own; an unchanged area sends nothing.
		/// </summary>
		[Handler]
		private void Handler(StorageModule<StoryStorage>.SaveSucceeded msg) {
			if(IsStoryChanged()) {
				// Copying before uploading also refreshes the snapshot timestamp from storage, so
				// the server receives the new time.
				CopyStoryFromStorage();
				Upload(clientStory);
			}

			if(IsStoryCharacterChanged()) {
				CopyStoryCharacterFromStorage();
				Upload(clientStoryCharacter);
			}

			if(IsStoryPropChanged()) {
				CopyStoryPropFromStorage();
				Upload(clientStoryProp);
			}
		}

		[Handler]
		private void Handler(StorageModule<CostumeStorage>.SaveSucceeded msg) {
			if(IsCostumeChanged()) {
				CopyCostumeFromStorage();
				Upload(clientCostume);
			}
		}

		[Handler]
		private void Handler(StorageModule<StashStorage>.SaveSucceeded msg) {
			if(IsStashChanged()) {
				CopyStashFromStorage();
				Upload(clientStash);
			}
		}

		/// <summary>
		/// Chooses a direction by timestamp: server newer or the server's copy marked obsolete
		/// means download, equal means nothing to do, and client newer means upload. For example,
		/// client 10:00 against server 10:05 downloads, while client 10:05 against server 10:00
		/// uploads.
		/// </summary>
		private System.Collections.IEnumerator SyncStory(ProbeSolidTimestampsReq probeReq) {
			System.DateTime serverTimestamp = probeReq.StoryTimestamp;
			if(clientStory.Timestamp < serverTimestamp ||
			   probeReq.StorySolidObsoleted) {
				DownloadStorySolidReq downloadReq = new DownloadStorySolidReq();
				yield return WaitFor.Reply(downloadReq);
				if(!downloadReq.Success) {
					syncStoryChoreRet = false;
					yield break;
				}
				// The downloaded solid replaces the snapshot outright, taking over the server's
				// timestamp, and is then written into storage.
				clientStory = downloadReq.Solid;
				CopyStoryToStorage();
				syncStoryChoreRet = true;
				yield break;
			}

			// Reached only when the client is not older and not obsolete, so this check separates
			// the equal case from the client-newer case.
			if(serverTimestamp == clientStory.Timestamp) {
				syncStoryChoreRet = true;
				yield break;
			}

			UploadStorySolidReq uploadReq = new UploadStorySolidReq();
			uploadReq.Solid = clientStory;
			yield return WaitFor.Reply(uploadReq);
			syncStoryChoreRet = uploadReq.Success;
		}

		/// <summary>
		/// Same decision as SyncStory; the compared client timestamp is the story storage
		/// timestamp, since CopyStoryCharacterFromStorage stamps it from that module.
		/// </summary>
		private System.Collections.IEnumerator SyncStoryCharacter(ProbeSolidTimestampsReq probeReq) {
			System.DateTime serverTimestamp = probeReq.StoryCharacterTimestamp;
			if(clientStoryCharacter.Timestamp < serverTimestamp ||
			   probeReq.StoryCharacterSolidObsoleted) {
				DownloadStoryCharacterSolidReq downloadReq = new DownloadStoryCharacterSolidReq();
				yield return WaitFor.Reply(downloadReq);
				if(!downloadReq.Success) {
					syncStoryCharacterChoreRet = false;
					yield break;
				}
				clientStoryCharacter = downloadReq.Solid;
				CopyStoryCharacterToStorage();
				syncStoryCharacterChoreRet = true;
				yield break;
			}

			if(serverTimestamp == clientStoryCharacter.Timestamp) {
				syncStoryCharacterChoreRet = true;
				yield break;
			}

			UploadStoryCharacterSolidReq uploadReq = new UploadStoryCharacterSolidReq();
			uploadReq.Solid = clientStoryCharacter;
			yield return WaitFor.Reply(uploadReq);
			syncStoryCharacterChoreRet = uploadReq.Success;
		}

		/// <summary>
		/// Same decision as SyncStory, again against the story storage timestamp shared by all
		/// three story snapshots.
		/// </summary>
		private System.Collections.IEnumerator SyncStoryProp(ProbeSolidTimestampsReq probeReq) {
			System.DateTime serverTimestamp = probeReq.StoryPropTimestamp;
			if(clientStoryProp.Timestamp < serverTimestamp ||
			   probeReq.StoryPropSolidObsoleted) {
				DownloadStoryPropSolidReq downloadReq = new DownloadStoryPropSolidReq();
				yield return WaitFor.Reply(downloadReq);
				if(!downloadReq.Success) {
					syncStoryPropChoreRet = false;
					yield break;
				}
				clientStoryProp = downloadReq.Solid;
				CopyStoryPropToStorage();
				syncStoryPropChoreRet = true;
				yield break;
			}

			if(serverTimestamp == clientStoryProp.Timestamp) {
				syncStoryPropChoreRet = true;
				yield break;
			}

			UploadStoryPropSolidReq uploadReq = new UploadStoryPropSolidReq();
			uploadReq.Solid = clientStoryProp;
			yield return WaitFor.Reply(uploadReq);
			syncStoryPropChoreRet = uploadReq.Success;
		}

		/// <summary>
		/// Same decision as SyncStory, using the costume timestamp and costume obsolete flag.
		/// </summary>
		private System.Collections.IEnumerator SyncCostume(ProbeSolidTimestampsReq probeReq) {
			System.DateTime serverTimestamp = probeReq.CostumeTimestamp;
			if(clientCostume.Timestamp < serverTimestamp ||
			   probeReq.CostumeSolidObsoleted) {
				DownloadCostumeSolidReq downloadReq = new DownloadCostumeSolidReq();
				yield return WaitFor.Reply(downloadReq);
				if(!downloadReq.Success) {
					syncCostumeChoreRet = false;
					yield break;
				}
				clientCostume = downloadReq.Solid;
				CopyCostumeToStorage();
				syncCostumeChoreRet = true;
				yield break;
			}

			if(serverTimestamp == clientCostume.Timestamp) {
				syncCostumeChoreRet = true;
				yield break;
			}

			UploadCostumeSolidReq uploadReq = new UploadCostumeSolidReq();
			uploadReq.Solid = clientCostume;
			yield return WaitFor.Reply(uploadReq);
			syncCostumeChoreRet = uploadReq.Success;
		}

		/// <summary>
		/// Unlike the other areas, only the timestamps decide here; no obsolete flag is consulted,
		/// so an older client copy is the only reason to download.
		/// </summary>
		private System.Collections.IEnumerator SyncStash(ProbeSolidTimestampsReq probeReq) {
			System.DateTime serverTimestamp = probeReq.StashTimestamp;
			if(clientStash.Timestamp < serverTimestamp) {
				DownloadStashSolidReq downloadReq = new DownloadStashSolidReq();
				yield return WaitFor.Reply(downloadReq);
				if(!downloadReq.Success) {
					syncStashChoreRet = false;
					yield break;
				}
				clientStash = downloadReq.Solid;
				CopyStashToStorage();
				syncStashChoreRet = true;
				yield break;
			}

			if(serverTimestamp == clientStash.Timestamp) {
				syncStashChoreRet = true;
				yield break;
			}

			UploadStashSolidReq uploadReq = new UploadStashSolidReq();
			uploadReq.Solid = clientStash;
			yield return WaitFor.Reply(uploadReq);
			syncStashChoreRet = uploadReq.Success;
		}

		private System.DateTime GetStoryStorageTimestamp() {
			return storyStorageModule.Timestamp;
		}

		private System.DateTime GetCostumeStorageTimestamp() {
			return costumeStorageModule.Timestamp;
		}

		private System.DateTime GetStashStorageTimestamp() {
			return stashStorageModule.Timestamp;
		}

		/// <summary>
		/// Writes the story snapshot into storage; scalar fields are assigned, collections copied,
		/// and quest groups rebuilt from clones so storage and snapshot do not share mutable
		/// values.
		/// </summary>
		private void CopyStoryToStorage() {
			StorySolid storySolid = clientStory;
			StoryStorage.CurrentAreaNumber = storySolid.CurrentAreaNumber;
			StoryStorage.CurrentDayNumber = storySolid.CurrentDayNumber;
			StoryStorage.CompletedDayQuests.CopyFrom(storySolid.CompletedDayQuests);
			StoryStorage.CurrentQuests.CopyFrom(storySolid.CurrentQuests);
			StoryStorage.ReceivedRewards.CopyFrom(storySolid.ReceivedRewards);
			StoryStorage.SeenCutscenes.CopyFrom(storySolid.SeenCutscenes);
			StoryStorage.UnlockedEpisodes.CopyFrom(storySolid.UnlockedEpisodes);
			// Clearing first drops groups that exist locally but not in the downloaded data.
			StoryStorage.QuestGroups.Clear();
			foreach(var pair in storySolid.QuestGroups) {
				StoryStorage.QuestGroups.Raw.Add(pair.Key, pair.Value.Clone());
			}
		}

		/// <summary>
		/// Rebuilds character unlock info from clones after clearing, so keys absent from the
		/// snapshot are removed from storage.
		/// </summary>
		private void CopyStoryCharacterToStorage() {
			StoryCharacterSolid storyCharacterSolid = clientStoryCharacter;
			StoryStorage.CharacterUnlockInfos.Clear();
			foreach(var pair1 in storyCharacterSolid.CharacterUnlockInfos) {
				StoryStorage.CharacterUnlockInfos.Add(pair1.Key, pair1.Value.Clone());
			}
		}

		/// <summary>
		/// Each history list is rebuilt element by element with cloned entries, giving storage its
		/// own lists.
		/// </summary>
		private void CopyStoryPropToStorage() {
			StoryPropSolid storyPropSolid = clientStoryProp;
			StoryStorage.PropChangeHistory.Clear();
			foreach(var pair in storyPropSolid.PropChangeHistory) {
				List<PropChangeData> hist = new List<PropChangeData>(pair.Value.Count);
				foreach(PropChangeData data in pair.Value) {
					hist.Add(data.Clone());
				}
				StoryStorage.PropChangeHistory.Add(pair.Key, hist);
			}
		}

		/// <summary>
		/// Wear and seen entries are rebuilt from clones after clearing; collected costumes go
		/// through CopyFrom.
		/// </summary>
		private void CopyCostumeToStorage() {
			CostumeSolid costumeSolid = clientCostume;
			CostumeStorage.WearCostumes.Raw.Clear();
			foreach(var pair1 in costumeSolid.WearCostumes) {
				CostumeStorage.WearCostumes.Raw.Add(pair1.Key, pair1.Value.Clone());
			}
			CostumeStorage.CollectCostumes.CopyFrom(costumeSolid.CollectCostumes);

			CostumeStorage.SeenCostumes.Clear();
			foreach(var pair2 in costumeSolid.SeenCostumes) {
				CostumeStorage.SeenCostumes.Add(pair2.Key, pair2.Value.Clone());
			}
		}

		/// <summary>
		/// Stash data is copied key group by key group into storage.
		/// </summary>
		private void CopyStashToStorage() {
			StashSolid stashSolid = clientStash;
			StashStorage.IntKeys.CopyFrom(stashSolid.IntKeys);
			StashStorage.LongKeys.CopyFrom(stashSolid.LongKeys);
			StashStorage.StringKeys.CopyFrom(stashSolid.StringKeys);
		}

		/// <summary>
		/// Refreshes every snapshot from storage, each taking its storage module's current
		/// timestamp.
		/// </summary>
		private void CopyFromStorage() {
			CopyStoryFromStorage();
			CopyStoryCharacterFromStorage();
			CopyStoryPropFromStorage();
			CopyCostumeFromStorage();
			CopyStashFromStorage();
		}

		/// <summary>
		/// Mirrors CopyStoryToStorage in the opposite direction and also sets the snapshot
		/// timestamp from story storage.
		/// </summary>
		private void CopyStoryFromStorage() {
			StorySolid storySolid = clientStory;
			storySolid.Timestamp = GetStoryStorageTimestamp();
			storySolid.CurrentAreaNumber = StoryStorage.CurrentAreaNumber;
			storySolid.CurrentDayNumber = StoryStorage.CurrentDayNumber;
			storySolid.CompletedDayQuests.CopyFrom(StoryStorage.CompletedDayQuests);
			storySolid.CurrentQuests.CopyFrom(StoryStorage.CurrentQuests);
			storySolid.ReceivedRewards.CopyFrom(StoryStorage.ReceivedRewards);
			storySolid.SeenCutscenes.CopyFrom(StoryStorage.SeenCutscenes);
			storySolid.UnlockedEpisodes.CopyFrom(StoryStorage.UnlockedEpisodes);
			// Values are cloned so later edits to storage do not also change the snapshot, which
			// would hide them from IsStoryChanged.
			storySolid.QuestGroups.Clear();
			foreach(var pair in StoryStorage.QuestGroups.Raw) {
				storySolid.QuestGroups.Add(pair.Key, pair.Value.Clone());
			}
		}

		/// <summary>
		/// Takes the story storage timestamp, because character data lives in StoryStorage.
		/// </summary>
		private void CopyStoryCharacterFromStorage() {
			StoryCharacterSolid storyCharacterSolid = clientStoryCharacter;
			storyCharacterSolid.Timestamp = GetStoryStorageTimestamp();
			storyCharacterSolid.CharacterUnlockInfos.Clear();
			foreach(var pair1 in StoryStorage.CharacterUnlockInfos) {
				storyCharacterSolid.CharacterUnlockInfos.Add(pair1.Key, pair1.Value.Clone());
			}
		}

		/// <summary>
		/// Also stamped with the story storage timestamp; each history list is cloned entry by
		/// entry.
		/// </summary>
		private void CopyStoryPropFromStorage() {
			StoryPropSolid storyPropSolid = clientStoryProp;
			storyPropSolid.Timestamp = GetStoryStorageTimestamp();
			storyPropSolid.PropChangeHistory.Clear();
			foreach(var pair in StoryStorage.PropChangeHistory) {
				List<PropChangeData> hist = new List<PropChangeData>(pair.Value.Count);
				foreach(PropChangeData data in pair.Value) {
					hist.Add(data.Clone());
				}
				storyPropSolid.PropChangeHistory.Add(pair.Key, hist);
			}
		}

		/// <summary>
		/// Stamps the costume snapshot with the costume storage timestamp before copying its three
		/// collections.
		/// </summary>
		private void CopyCostumeFromStorage() {
			CostumeSolid costumeSolid = clientCostume;
			costumeSolid.Timestamp = GetCostumeStorageTimestamp();
			costumeSolid.WearCostumes.Clear();
			foreach(var pair1 in CostumeStorage.WearCostumes.Raw) {
				costumeSolid.WearCostumes.Add(pair1.Key, pair1.Value.Clone());
			}
			costumeSolid.CollectCostumes.CopyFrom(CostumeStorage.CollectCostumes);

			costumeSolid.SeenCostumes.Clear();
			foreach(var pair2 in CostumeStorage.SeenCostumes) {
				costumeSolid.SeenCostumes.Add(pair2.Key, pair2.Value.Clone());
			}
		}

		/// <summary>
		/// Stamps the stash snapshot with the stash storage timestamp before copying the three key
		/// groups.
		/// </summary>
		private void CopyStashFromStorage() {
			StashSolid stashSolid = clientStash;
			stashSolid.Timestamp = GetStashStorageTimestamp();
			stashSolid.IntKeys.CopyFrom(StashStorage.IntKeys);
			stashSolid.LongKeys.CopyFrom(StashStorage.LongKeys);
			stashSolid.StringKeys.CopyFrom(StashStorage.StringKeys);
		}

		/// <summary>
		/// Returns true at the first difference; quest groups are compared as nested dictionaries,
		/// entry by entry.
		/// </summary>
		private bool IsStoryChanged() {
			StorySolid storySolid = clientStory;
			if(StoryStorage.CurrentAreaNumber != storySolid.CurrentAreaNumber) { return true; }
			if(StoryStorage.CurrentDayNumber != storySolid.CurrentDayNumber) { return true; }
			if(!StoryStorage.CompletedDayQuests.ContentEquals(storySolid.CompletedDayQuests)) { return true; }
			if(!StoryStorage.CurrentQuests.ContentEquals(storySolid.CurrentQuests)) { return true; }
			if(!StoryStorage.ReceivedRewards.ContentEquals(storySolid.ReceivedRewards)) { return true; }
			if(!StoryStorage.SeenCutscenes.ContentEquals(storySolid.SeenCutscenes)) { return true; }
			if(!StoryStorage.UnlockedEpisodes.ContentEquals(storySolid.UnlockedEpisodes)) { return true; }
			if(!StoryStorage.QuestGroups.Raw.ContentEquals(storySolid.QuestGroups, DictionaryExtMethod.ContentEquals)) { return true; }
			return false;
		}

		/// <summary>
		/// Compares unlock info per key, with values compared as lists.
		/// </summary>
		private bool IsStoryCharacterChanged() {
			StoryCharacterSolid storyCharacterSolid = clientStoryCharacter;
			return !StoryStorage.CharacterUnlockInfos.ContentEquals(storyCharacterSolid.CharacterUnlockInfos, ListExtMethod.ContentEquals);
		}

		/// <summary>
		/// Compares per key, each history list element by element using Equals, so any added,
		/// removed or altered entry counts as a change.
		/// </summary>
		private bool IsStoryPropChanged() {
			StoryPropSolid storyPropSolid = clientStoryProp;
			return !StoryStorage.PropChangeHistory.ContentEquals(storyPropSolid.PropChangeHistory,
				(l, r) => l.ContentEquals(r, (l1, r1) => l1.Equals(r1)));
		}

		/// <summary>
		/// Wear and seen costumes are compared per key and then element by element; collected
		/// costumes use a direct content comparison.
		/// </summary>
		private bool IsCostumeChanged() {
			CostumeSolid costumeSolid = clientCostume;
			if(!CostumeStorage.WearCostumes.Raw.ContentEquals(costumeSolid.WearCostumes,
				(l, r) => l.ContentEquals(r, (l1, r1) => l1.Equals(r1)))) { return true; }
			if(!CostumeStorage.CollectCostumes.ContentEquals(costumeSolid.CollectCostumes)) { return true; }
			if(!CostumeStorage.SeenCostumes.ContentEquals(costumeSolid.SeenCostumes,
				(l, r) => l.ContentEquals(r, (l1, r1) => l1.Equals(r1)))) { return true; }
			return false;
		}

		/// <summary>
		/// Any difference in the int, long or string key groups counts as a change.
		/// </summary>
		private bool IsStashChanged() {
			StashSolid stashSolid = clientStash;
			if(!StashStorage.IntKeys.ContentEquals(stashSolid.IntKeys)) { return true; }
			if(!StashStorage.LongKeys.ContentEquals(stashSolid.LongKeys)) { return true; }
			if(!StashStorage.StringKeys.ContentEquals(stashSolid.StringKeys)) { return true; }
			return false;
		}

		/// <summary>
		/// Sends only while the server connection is open, and ignores the reply; the snapshot is
		/// already updated either way.
		/// </summary>
		private void Upload(StorySolid solid) {
			if(!serverModule.IsOpened) {
				return;
			}

			UploadStorySolidReq request = new UploadStorySolidReq();
			request.Solid = solid;
			request.Request();
		}

		/// <summary>
		/// Same open-connection guard as the story upload; the reply is not awaited.
		/// </summary>
		private void Upload(StoryCharacterSolid solid) {
			if(!serverModule.IsOpened) {
				return;
			}

			UploadStoryCharacterSolidReq request = new UploadStoryCharacterSolidReq();
			request.Solid = solid;
			request.Request();
		}

		/// <summary>
		/// Same open-connection guard; the prop snapshot is sent as it stands.
		/// </summary>
		private void Upload(StoryPropSolid solid) {
			if(!serverModule.IsOpened) {
				return;
			}

			UploadStoryPropSolidReq request = new UploadStoryPropSolidReq();
			request.Solid = solid;
			request.Request();
		}

		/// <summary>
		/// Same open-connection guard for the costume snapshot.
		/// </summary>
		private void Upload(CostumeSolid solid) {
			if(!serverModule.IsOpened) {
				return;
			}

			UploadCostumeSolidReq request = new UploadCostumeSolidReq();
			request.Solid = solid;
			request.Request();
		}

		/// <summary>
		/// Same open-connection guard for the stash snapshot.
		/// </summary>
		private void Upload(StashSolid solid) {
			if(!serverModule.IsOpened) {
				return;
			}

			UploadStashSolidReq request = new UploadStashSolidReq();
			request.Solid = solid;
			request.Request();
		}

		/// <summary>
		/// Logs the total number of quest entries across all groups, then one line per group key,
		/// entry key and value.
		/// </summary>
		private void PrintQuestGroup(string text) {
			Debug.LogFormat("QuestGroup {0}: {1}", text,
				clientStory.QuestGroups.Sum(pair => pair.Value.Count));
			foreach(var pair1 in clientStory.QuestGroups) {
				foreach(var pair2 in pair1.Value) {
					Debug.LogFormat("   {0}, {1}, {2}", pair1.Key, pair2.Key, pair2.Value);
				}
			}
		}

		/// <summary>
		/// Injected storage modules supply both the stored data's timestamps and the SaveSucceeded
		/// messages handled above.
		/// </summary>
		[Injection] private StorageModule<StoryStorage> storyStorageModule;
		[Injection] private StorageModule<CostumeStorage> costumeStorageModule;
		[Injection] private StorageModule<StashStorage> stashStorageModule;
		[Injection] private ServerModule serverModule;

		/// <summary>
		/// Snapshots start empty and are filled by CopyFromStorage in OnRegistered; a download
		/// replaces the object itself.
		/// </summary>
		private StorySolid clientStory = new StorySolid();
		private StoryCharacterSolid clientStoryCharacter = new StoryCharacterSolid();
		private StoryPropSolid clientStoryProp = new StoryPropSolid();
		private CostumeSolid clientCostume = new CostumeSolid();
		private StashSolid clientStash = new StashSolid();

		/// <summary>
		/// Results of the latest Sync* coroutines, valid only right after each one finishes inside
		/// the login handler.
		/// </summary>
		private bool syncStoryChoreRet;
		private bool syncStoryCharacterChoreRet;
		private bool syncStoryPropChoreRet;
		private bool syncCostumeChoreRet;
		private bool syncStashChoreRet;
	}
}
