/*
 * Tracks which costumes the player owns, which costume each character wears in each slot, and
 * which costumes each character has already seen, all stored in CostumeStorage. GetState works out
 * whether an item is Collected, Unlocked, Locked or Hidden for a character, using ownership,
 * default parts, the story timeline, the sale table and the costume-sharing flag. ReserveCollect
 * and ReserveSet queue changes that Get and GetState can already report; ExecuteReserves then
 * applies them through Collect and Set and empties both queues. UpdateCharacterParts copies worn
 * items onto a spine character, and ApplyCharacterParts writes its overrides back into storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Melvezo;
using MT.Model;
using UnityEngine;
using MT.Common;

namespace MT
{
	public class WardrobeModule : Module
	{
		// cache

		[Injection]
		private SyncReportModule          syncModule;
		[Injection]
		private StageProgressModule       stageProgressModule;
		/// <summary>
		/// Items queued by ReserveCollect. Duplicates are allowed because Collect ignores items
		/// already in the set. The list is emptied by ExecuteReserves and OnUnregistering.
		/// </summary>
		private List<CostumeItem>         collectReserveList = new List<CostumeItem>();
		/// <summary>
		/// Wear changes queued by ReserveSet. Get with allowTutorial returns the first entry
		/// matching a character and slot.
		/// </summary>
		private List<ChangeReserveItem>   changeReserveList  = new List<ChangeReserveItem>();


		// property

		public Dictionary  <string, CostumeItemType, CostumeItem> WearCostumes    => CostumeStorage.WearCostumes;
		public HashSet     <CostumeItem>                          CollectCostumes => CostumeStorage.CollectCostumes;


		// event

		public class Collected : MessageBase { }
		/// <summary>
		/// GetState and GetAllValidCostumes read CostumeTimeline.ItemMap and Items, so the timeline
		/// is loaded once here before any lookup.
		/// </summary>
		public override void OnRegistered()
		{
			if (CostumeTimeline.IsInitialized == false) {
				CostumeTimeline.Load();
			}
		}
		/// <summary>
		/// Clearing the queues drops any reservation that ExecuteReserves has not yet applied.
		/// </summary>
		public override void OnUnregistering()
		{
			collectReserveList.Clear();
			changeReserveList.Clear();
		}


		// dev command

		[DevCommand("MT Resource", "의상 얻기")]
		private IEnumerator Dev_AddCostume()
		{
			var dialog = InputDialog.Show("의상 KEY 입력", null, onConfirm: "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();
			if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty()) {
				yield break;
			}

			var costumeKey = dialog.Input;
			CostumeItem costumeItem;
			try {
				// FromUniqueKey can throw on a malformed key; the catch below logs it and ends the
				// command.
				costumeItem = CostumeItem.FromUniqueKey(costumeKey);
				// With printFailLog set, IsValidCostume writes the reason for any rejection to the
				// error log.
				if (costumeItem.ItemType == CostumeItemType.Unknown || !IsValidCostume(costumeItem, true))  {
					yield break;
				}
			}
			catch (Exception e)
			{
				Debug.Log(e);
				yield break;
			}
			Collect(costumeItem);
		}


		// public

		public void Collect(CostumeItem costumeItem)
		{
			// Invalid items are rejected before any state, storage or sync is touched.
			if (!IsValidCostume(costumeItem, true)) {
				return;
			}

			// No characterId is passed, so only the timeline rules can return Collected here. One
			// case is a timeline item whose quest chapter is already passed and whose OpenType is
			// Collect; such an item is never added to the set.
			var state = GetState(costumeItem);
			if (state == CostumeState.Collected) {
				return;
			}
			
			// Add returns false for an item that is already present, so the sync report, save,
			// seen mark and event happen only once per item.
			if (CollectCostumes.Add(costumeItem)) {
				// The purchase is reported with a default-constructed price.
				syncModule.BuyCostume(costumeItem.GetUniqueKey(), new CostumeSalePrice());
				StorageModule.SaveNow<CostumeStorage>();
				// Marks the item as seen for its own character, so HasAnyUnseenCostume does not
				// flag a costume the player has just received.
				TryAddSeenCostume(costumeItem.CharacterId, costumeItem);

				new Collected().Dispatch();
			}
		}
		
		
		/// <summary>
		/// Checks are made in this order: owned or default for its own character, then timeline
		/// rules, then sharing, then the sale table, and otherwise Hidden. An earlier match decides
		/// the result.
		/// </summary>
		public CostumeState GetState(
			CostumeItem costumeItem, string characterId = null, bool allowTutorial = false, bool withDefaultCostume = true)
		{
			// With allowTutorial set, items queued by ReserveCollect count as collected before
			// ExecuteReserves runs.
			var isCollected = CollectCostumes.Contains(costumeItem) || allowTutorial && collectReserveList.Contains(costumeItem);
			// A character's spine default counts as owned, but only when the item belongs to the
			// character being asked about.
			var isDefaultCostume = withDefaultCostume && costumeItem.CharacterId == characterId
								   && costumeItem.CostumeId == GetDefault(costumeItem.ItemType, characterId).CostumeId;

			if (isCollected || isDefaultCostume) {
				// Owned items of another character are not Collected here; they continue to the
				// timeline and sharing checks.
				if (costumeItem.CharacterId == characterId) {
					return CostumeState.Collected;
				}
			}
			
			// The state of a timeline item comes only from GetTimelineItemState, even for
			// characters that can share costumes.
			var timelineItem = CostumeTimeline.ItemMap.GetOrDefault(costumeItem);
			if (timelineItem != null) {
				return GetTimelineItemState(timelineItem, costumeItem, isCollected, characterId);
			}

			// A character with the CostumeShareable flag sees another character's owned,
			// non-timeline item as Collected.
			if (isCollected && characterId != null) {
				var characterRow = GameDB.CharacterTable.IdMap[characterId];
				var isCostumeShareable = characterRow.Specialty.HasFlag(CharacterSpecialty.CostumeShareable);
				if (isCostumeShareable)	{
					return CostumeState.Collected;
				}
			}

			// Sale items reach this point only when not already decided. GetSaleItemState hides
			// them from every character except their owner.
			if (CostumeSaleDB.Exist(costumeItem.GetUniqueKey()))	{
				return GetSaleItemState(costumeItem, characterId);
			}

			return CostumeState.Hidden;
		}


		public void ReserveCollect(CostumeItem costumeItem)
		{
			collectReserveList.Add(costumeItem);
		}
		public void ReserveSet(CostumeItemType itemType, string characterId, CostumeItem costumeItem)
		{
			changeReserveList.Add(new ChangeReserveItem { ItemType = itemType, CharacterId = characterId, CostumeItem = costumeItem });
		}
		/// <summary>
		/// Collects run before wear changes. Collect calls GetState without allowTutorial, so the
		/// queued item is not already treated as collected and skipped. Both lists are cleared
		/// afterwards, so each reservation is applied once.
		/// </summary>
		public void ExecuteReserves()
		{
			foreach (var costumeItem in collectReserveList) {
				Collect(costumeItem);
			}
			foreach (var changeReserveItem in changeReserveList){
				Set(changeReserveItem.ItemType, changeReserveItem.CharacterId, changeReserveItem.CostumeItem);
			}

			collectReserveList.Clear();
			changeReserveList.Clear();
		}


		/// <summary>
		/// Overrides are reset before the slots are filled, so a value from an earlier call cannot
		/// stay on the character. Get includes queued wear changes, so reservations are shown
		/// before ExecuteReserves runs.
		/// </summary>
		public void UpdateCharacterParts(string characterId, CompositeSpineCharacter spineCharacter)
		{
			spineCharacter.OverrideJacket            = default(CostumeItem);
			spineCharacter.OverridePants             = default(CostumeItem);
			spineCharacter.OverrideCosmetic          = default(CostumeItem);
			spineCharacter.OverrideBodyColor         = null;
			spineCharacter.OverrideHairColor         = null;
			spineCharacter.OverrideEyebrowColor      = null;
			spineCharacter.OverrideEyelashesColor    = null;
			spineCharacter.OverrideLipsColor         = null;
			spineCharacter.OverridePupilColor        = null;
            spineCharacter.SetCostume(Get(CostumeItemType.Jacket, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.Pants, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.Cosmetic, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.BodyColor, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.HairColor, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.EyebrowColor, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.EyelashesColor, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.LipsColor, characterId));
			spineCharacter.SetCostume(Get(CostumeItemType.PupilColor, characterId));
			spineCharacter.Apply();
		}
		/// <summary>
		/// Returns true if any slot changed in storage.
		/// </summary>
		public bool ApplyCharacterParts(string characterId, CompositeSpineCharacter spineCharacter)
		{
			var isDirty = false;
			// Set is on the left of the ||, so every slot is written even after an earlier slot
			// has changed; with the operands swapped, the or would skip the remaining calls.
			isDirty = Set(CostumeItemType.Jacket,        characterId, spineCharacter.OverrideJacket)                                 || isDirty;
			isDirty = Set(CostumeItemType.Pants,         characterId, spineCharacter.OverridePants)                                  || isDirty;
			isDirty = Set(CostumeItemType.Cosmetic,      characterId, spineCharacter.OverrideCosmetic)                               || isDirty;
			// Color overrides are converted to their name string and go through the string
			// overload of Set, which turns a null or empty name into a cleared slot.
			isDirty = Set(CostumeItemType.BodyColor,     characterId, spineCharacter.OverrideBodyColor.GetNameIfNotNull())           || isDirty;
			isDirty = Set(CostumeItemType.HairColor,     characterId, spineCharacter.OverrideHairColor.GetNameIfNotNull())           || isDirty;
			isDirty = Set(CostumeItemType.EyebrowColor,  characterId, spineCharacter.OverrideEyebrowColor.GetNameIfNotNull())        || isDirty;
			isDirty = Set(CostumeItemType.EyelashesColor,characterId, spineCharacter.OverrideEyelashesColor.GetNameIfNotNull())      || isDirty;
			isDirty = Set(CostumeItemType.LipsColor,     characterId, spineCharacter.OverrideLipsColor.GetNameIfNotNull())           || isDirty;
			isDirty = Set(CostumeItemType.PupilColor,    characterId, spineCharacter.OverridePupilColor.GetNameIfNotNull())          || isDirty;
			return isDirty;
		}

		public CostumeItem     Get(CostumeItemType itemType, string characterId, bool allowTutorial = true)
		{
			if (allowTutorial) {
				// ChangeReserveItem is a struct, so FirstOrDefault returns all-null fields when
				// nothing matches. The CharacterId test below tells a match from that empty value,
				// unless characterId itself is null.
				var changeReserveItem = changeReserveList.FirstOrDefault(item => item.CharacterId == characterId && item.ItemType == itemType);
				if (changeReserveItem.CharacterId == characterId) {
					return changeReserveItem.CostumeItem;
				}
			}
			if (WearCostumes.TryGetValue(characterId, itemType, out var costumeItem)) {
				return costumeItem;
			}
			// An Unknown item with no costume id means nothing is worn in this slot.
			return InvalidCostumeItem(characterId);
		}
		public CostumeItem     GetOrDefault(CostumeItemType itemType, string characterId)
		{
			var costumeItem = Get(itemType, characterId);
			// An Unknown item from Get fails this check, so the spine default is used in its
			// place.
			if (costumeItem.ItemType == itemType) {
				return costumeItem;
			}
			return GetDefault(itemType, characterId);
		}
		/// <summary>
		/// Returns true only when storage changed.
		/// </summary>
		public bool            Set(CostumeItemType itemType, string characterId, CostumeItem costumeItem)
		{
			if (itemType == CostumeItemType.Unknown) {
				return false;
			}

			// Reservations are ignored here. Otherwise a queued item would compare equal to itself
			// during ExecuteReserves, and it would never be stored.
			var oldCostumeItem = Get(itemType, characterId, allowTutorial: false);
			if (oldCostumeItem == costumeItem) {
				return false;
			}

			// The old entry is always removed. An item with an empty CostumeId, such as default,
			// therefore clears the slot instead of storing a blank entry.
			WearCostumes.Remove(characterId, itemType);
			if (costumeItem.CostumeId.IsNullOrEmpty() == false) {
				WearCostumes.Add(characterId, itemType, costumeItem);
			}

			StorageModule.Save<CostumeStorage>();
			return true;
		}
		public bool Set(CostumeItemType itemType, string characterId, string id)
		{
			// A null or empty id becomes a default item, which removes the slot's entry in Set.
			return Set(itemType, characterId, id.IsNullOrEmpty() ? default : new CostumeItem(itemType, characterId, id));
		}

		public CostumeItem     GetDefault(CostumeItemType itemType, string characterId)
		{
			// If the character or its spine row is missing, an error is logged and an Unknown item
			// is returned.
			var spineRow = FindSpineByCharacterId(characterId);
			if (spineRow == null) {
				return InvalidCostumeItem(characterId);
			}

			string costumeId;
			switch (itemType){
				case CostumeItemType.Jacket:            costumeId = spineRow.Info.Jacket;                                             break;
				case CostumeItemType.Pants:             costumeId = spineRow.Info.Pants;                                              break;
				// The first cosmetic of the spine row is the default. A row with no cosmetics has
				// no default.
				case CostumeItemType.Cosmetic:          costumeId = (spineRow.Cosmetics.Count == 0) ? null : spineRow.Cosmetics[0].Id; break;
				case CostumeItemType.BodyColor:         
				case CostumeItemType.HairColor:         
				case CostumeItemType.EyebrowColor:      
				case CostumeItemType.EyelashesColor:    
				case CostumeItemType.LipsColor:         
				case CostumeItemType.PupilColor:        
					// Color slots have no spine default.
					return InvalidCostumeItem(characterId);
				// CostumeItemType.Unknown is not listed above, so it lands here and throws.
				default: throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
			}
			return costumeId.IsNullOrEmpty() ? InvalidCostumeItem(characterId) : new CostumeItem(itemType, characterId, costumeId);
		}


		public bool HasAnyUnseenCostume()
		{
			var characterViewModule = GameSystem.FindModule<CharacterViewModule>();
			if (characterViewModule == null) {
				return false;
			}
			var characters = characterViewModule.GetCharacters();
			foreach (var character in characters) {
				var result = HasAnyUnseenCostume(character.CharacterId, characterViewModule);
				if (result) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// HasAnyUnseenCostume passes in the module it has already found, so the lookup is not
		/// repeated for each character.
		/// </summary>
		public bool HasAnyUnseenCostume(string characterId, CharacterViewModule characterViewModule = null)
		{
			if (characterViewModule == null) {
				characterViewModule = GameSystem.FindModule<CharacterViewModule>();
				if (characterViewModule == null) {
					return false;
				}
			}

			var character = characterViewModule.FindCharacter(characterId);
			if (character == null) {
				return false;
			}

			var allValidCostumes = GetAllValidCostumes(character);
			foreach (var pair in allValidCostumes) {
				foreach (var costumeItem in pair.Value) {
					var state = GetState(costumeItem, character.CharacterId);
					// Only items that are Collected or Unlocked for this character can count as
					// unseen.
					if (state == CostumeState.Locked || state == CostumeState.Hidden) {
						continue;
					}
					if (!HasSeenCostume(character.CharacterId, costumeItem)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Collects candidates from the timeline, owned items, this character's defaults and valid
		/// sale keys; the HashSet removes duplicates. The filters below drop each candidate that
		/// fails a rule.
		/// </summary>
		public Dictionary<CostumeItemType, List<CostumeItem>> GetAllValidCostumes(Character character)
		{
			var validCostumeMap = new Dictionary<CostumeItemType, List<CostumeItem>>
			{
				{ CostumeItemType.Jacket,   new List<CostumeItem>() },
				{ CostumeItemType.Pants,    new List<CostumeItem>() },
				{ CostumeItemType.Cosmetic, new List<CostumeItem>() },
			};

			var characterRow = GameDB.CharacterTable.IdMap[character.CharacterId];
			var isCostumeShareable = characterRow.Specialty.HasFlag(CharacterSpecialty.CostumeShareable);

			var costumeItemSet = new HashSet<CostumeItem>();
			foreach (var timelineItem in CostumeTimeline.Items) {
				costumeItemSet.Add(timelineItem.Item);
			}
			costumeItemSet.AddRange(CollectCostumes);
			// A missing default arrives here as an Unknown item and is dropped by the first filter
			// below.
			costumeItemSet.Add(GetDefault(CostumeItemType.Jacket, character.CharacterId));
			costumeItemSet.Add(GetDefault(CostumeItemType.Pants, character.CharacterId));
			costumeItemSet.Add(GetDefault(CostumeItemType.Cosmetic, character.CharacterId));

			var allKeys = CostumeSaleDB.GetAllUniqueKeys();
			foreach (var key in allKeys)	{
				if (CostumeSaleHelper.IsValid(key) == false)	{
					continue;
				}
				costumeItemSet.Add(CostumeItem.FromUniqueKey(key));
			}

			var mineSpineRow  = SpineDB.GetRow(GameDB.CharacterTable.IdMap[character.CharacterId].Spine);

			foreach (var costumeItem in costumeItemSet) {
				if (costumeItem.ItemType == CostumeItemType.Unknown) {
					continue;
				}
				// Characters without CostumeShareable keep only their own items.
				var isOtherCharacterItem = costumeItem.CharacterId != character.CharacterId;
				if (!isCostumeShareable && isOtherCharacterItem) {
					continue;
				}
				
				var state = GetState(costumeItem, character.CharacterId);
				if (state == CostumeState.Hidden) {
					continue;
				}
				
				// Items from another character are kept only when that character's spine has the
				// same BodyType.
				var otherSpineRow = SpineDB.GetRow(GameDB.CharacterTable[costumeItem.CharacterId].Spine);
				if (otherSpineRow.Info.BodyType != mineSpineRow.Info.BodyType) {
					continue;
				}
				
				if (!IsValidCostume(costumeItem)) {
					continue;
				}

				switch (costumeItem.ItemType)
				{
					case CostumeItemType.Jacket:
					case CostumeItemType.Pants:
						var characterPartsRow = GameDB.CharacterPartsTable[costumeItem.CostumeId];
						// A part flagged Exclusive stays with the character that owns it.
						if (characterPartsRow.Specialty.HasFlag(PartsSpecialty.Exclusive) && isOtherCharacterItem) {
							continue;
						}
						break;

					case CostumeItemType.Cosmetic:
						// A cosmetic is exclusive if either its hair part or its accessory part is
						// flagged Exclusive. A missing parts row does not block it.
						var cosmeticInfo = otherSpineRow.GetCosmeticInfo(costumeItem.CostumeId);
						var hairRow      = GameDB.CharacterPartsTable[cosmeticInfo.Hair];
						if (hairRow != null && hairRow.Specialty.HasFlag(PartsSpecialty.Exclusive) && isOtherCharacterItem) {
							continue;
						}
						var accessoryRow = GameDB.CharacterPartsTable[cosmeticInfo.Accessory];
						if (accessoryRow != null && accessoryRow.Specialty.HasFlag(PartsSpecialty.Exclusive) && isOtherCharacterItem) {
							continue;
						}
						break;
				}

				var timelineItem = CostumeTimeline.ItemMap.GetOrDefault(costumeItem);
				if (timelineItem != null)	{
					// Lock state is checked for the item's owner, not the viewing character.
					var isLocked = GetState(costumeItem, costumeItem.CharacterId) == CostumeState.Locked;
					if (isLocked)	{
						var costCost = StoryQuestDB.CalcCostSum(timelineItem.QuestId);
						// A CalcCostSum result of -1 always drops the item. Otherwise the sum is
						// compared to MainStageNumberLimit. For example, a sum of 12 is dropped at
						// limit 10 but listed as locked at limit 15.
						if (costCost == -1 || stageProgressModule.MainStageNumberLimit < costCost)	{
							continue;
						}
					}
				}

				validCostumeMap[costumeItem.ItemType].Add(costumeItem);
			}
			return validCostumeMap;
		}



		// seen costume

		public static void CorrectSeenCostumes()
		{
			// Marks every owned item and every spine default as seen. TryAddSeenCostume saves on
			// each new entry, and the call at the end saves once more.
			foreach (var costumeItem in CostumeStorage.CollectCostumes) {
				TryAddSeenCostume(costumeItem.CharacterId, costumeItem);
			}
			var rows = GameDB.CharacterTable.Rows;
			foreach (var characterRow in rows) {
				// Characters without a spine row are skipped.
				if (SpineDB.Exist(characterRow.Spine) == false) { continue; }
				var row = SpineDB.GetRow(characterRow.Spine);
				
				if (row.Info.Jacket.IsNullOrEmpty() == false) {
					TryAddSeenCostume(characterRow.Id, new CostumeItem(CostumeItemType.Jacket, characterRow.Id,row.Info.Jacket));
				}
				if (row.Info.Pants.IsNullOrEmpty() == false) {
					TryAddSeenCostume(characterRow.Id, new CostumeItem(CostumeItemType.Pants, characterRow.Id,row.Info.Pants));
				}
				if (row.Cosmetics.Count > 0 && row.Cosmetics[0].Id.IsNullOrEmpty() == false) {
					TryAddSeenCostume(characterRow.Id, new CostumeItem(CostumeItemType.Cosmetic, characterRow.Id,row.Cosmetics[0].Id));
				}
			}
			StorageModule.Save<CostumeStorage>();
		}
		public static bool HasSeenCostume(string characterId, CostumeItem costumeItem)
		{
			// A character with no seen set has seen nothing.
			if (!CostumeStorage.SeenCostumes.ContainsKey(characterId))	{
				return false;
			}
			return CostumeStorage.SeenCostumes[characterId].Contains(costumeItem);
		}
		public static void TryAddSeenCostume(string characterId, CostumeItem costumeItem)
		{
			// The per-character set is created on first use. Storage is saved only when an item is
			// newly added.
			if (!CostumeStorage.SeenCostumes.ContainsKey(characterId))	{
				CostumeStorage.SeenCostumes.Add(characterId, new HashSet<CostumeItem>());
			}
			if (!CostumeStorage.SeenCostumes[characterId].Contains(costumeItem))	{
				CostumeStorage.SeenCostumes[characterId].Add(costumeItem);
				StorageModule.Save<CostumeStorage>();
			}
		}
		
		
		// private

		private CostumeState   GetTimelineItemState(TimelineItem timelineItem, CostumeItem costumeItem, bool isCollected, string characterId = null)	{
			// Compares the quest's ChapterNum and EpisodeNum with the story's CurrentAreaNumber
			// and CurrentDayNumber.
			var questRow = GameDB.QuestTable[timelineItem.QuestId];
			// An owned item seen by another character stays Locked until the story passes its
			// episode. For example, with quest chapter 2 episode 3: area 2 day 3 gives Locked,
			// while area 2 day 4 or any day in area 3 gives Collected.
			if (isCollected == true && costumeItem.CharacterId != characterId) {
				if (StoryStorage.CurrentAreaNumber < questRow.ChapterNum
					|| (StoryStorage.CurrentAreaNumber == questRow.ChapterNum && StoryStorage.CurrentDayNumber <= questRow.EpisodeNum)) {
					return CostumeState.Locked;
				}
				return CostumeState.Collected;
			}

			if (questRow.ChapterNum > StoryStorage.CurrentAreaNumber) {
				return CostumeState.Locked;
			}

			// The chapter cannot be ahead at this point, so this means either an earlier chapter
			// or an earlier episode of the current chapter. The result is the same for every
			// character.
			if (questRow.ChapterNum < StoryStorage.CurrentAreaNumber || questRow.EpisodeNum < StoryStorage.CurrentDayNumber) {
				return (timelineItem.OpenType == OpenType.Collect) ? CostumeState.Collected : CostumeState.Unlocked;
			}
			if (questRow.EpisodeNum > StoryStorage.CurrentDayNumber) {
				return CostumeState.Locked;
			}

			// From here the quest is exactly the current chapter and episode.
			if (timelineItem.OpenCondition == OpenCondition.EpisodeClear) {
				// An EpisodeClear item counts as Collected only for its owner.
				return (timelineItem.Item.CharacterId == characterId) ? CostumeState.Collected : CostumeState.Locked;
			}

			if (timelineItem.Item.CharacterId != characterId) {
				return CostumeState.Locked;
			}
			if (timelineItem.OpenCondition == OpenCondition.AlwaysOpen){ 
				if (StoryStorage.CurrentQuests.Contains(timelineItem.QuestId)) {
					return CostumeState.Unlocked;
				}
			} else if (timelineItem.OpenCondition == OpenCondition.ChapterClear) {
				if (StoryStorage.CompletedDayQuests.Contains(timelineItem.QuestId)) {
					return CostumeState.Unlocked;
				}
			} else {
				// Open conditions other than the three handled here throw.
				throw new ArgumentOutOfRangeException();
			}
			return CostumeState.Locked;
		}
		private CostumeState   GetSaleItemState(CostumeItem costumeItem, string characterId = null)
		{
			// A sale item is Hidden from every character except its owner, including characters
			// that can share costumes.
			if (costumeItem.CharacterId != characterId) {
				return CostumeState.Hidden;
			}

			return CostumeSaleHelper.IsUnlocked(costumeItem.GetUniqueKey()) ? CostumeState.Unlocked : CostumeState.Locked;
		}

		/// <summary>
		/// An Unknown item passes every check and returns true. The finally block runs after each
		/// return, so each rejection logs its failLog when printFailLog is set.
		/// </summary>
		public bool            IsValidCostume(CostumeItem item, bool printFailLog = false)
		{
			var failLog = string.Empty;
			try {
				// Chracter와 SpineRow
				var characterRow = GameDB.CharacterTable.IdMap.GetOrDefault(item.CharacterId);
				if (characterRow == null) {
					failLog = $"캐릭터 데이터가 존재하지 않습니다, key={item.GetUniqueKey()}";
					return false;
				}
				var spineRow = SpineDB.GetRow(characterRow.Spine);
				if (spineRow == null) {
					failLog = $"스파인 데이터가 존재하지 않습니다, key={item.GetUniqueKey()}";
					return false;
				}

				// CharacterPartsRow와 CosmeticInfo
				switch (item.ItemType){
					case CostumeItemType.Unknown: break;
					case CostumeItemType.Jacket:
					case CostumeItemType.Pants:
					{
						var characterPartsRow = GameDB.CharacterPartsTable.IdMap.GetOrDefault(item.CostumeId);
						if (characterPartsRow == null) {
							failLog = $"존재하지 않는 CharacterParts입니다, key={item.GetUniqueKey()}";
							return false;
						}
						if (characterPartsRow.BodyType != spineRow.Info.BodyType) {
							failLog = $"캐릭터와 파츠의 BodyType이 일치하지 않습니다, key={item.GetUniqueKey()}";
							return false;
						}
					} break;
					case CostumeItemType.Cosmetic:
					{
						var cosmeticInfo = spineRow.GetCosmeticInfo(item.CostumeId);
						if (cosmeticInfo == null) {
							failLog = $"캐릭터에 존재하지 않는 Cosmetic입니다, key={item.GetUniqueKey()}";
							return false;
						}
					} break;
				}
				return true;
			} finally {
				if (!failLog.IsNullOrEmpty() && printFailLog == true) {
					Debug.LogError(failLog);
				}
			}
		}
		private SpineRow       FindSpineByCharacterId(string characterId) {
			var characterRow = GameDB.CharacterTable.Find(characterId);
			if (characterRow == null) {
				Debug.LogError($"존재하지 않는 캐릭터 {characterId}");
				return null;
			}
			var spineRow = SpineDB.GetRow(characterRow.Spine);
			if (spineRow == null) {
				Debug.LogError($"존재하지 않는 스파인 캐릭터 {characterRow.Spine}");
				return null;
			}
			return spineRow;
		}
		/// <summary>
		/// Callers detect this value by its ItemType being Unknown or by its empty CostumeId.
		/// </summary>
		private CostumeItem    InvalidCostumeItem(string characterId)
		{
			return new CostumeItem(CostumeItemType.Unknown, characterId, null);
		}


		/// <summary>
		/// The entry's type field is named CostumeItem, the same as its type.
		/// </summary>
		public struct ChangeReserveItem
		{
			public CostumeItemType ItemType;
			public string          CharacterId;
			public CostumeItem     CostumeItem;
		}
	}
}
