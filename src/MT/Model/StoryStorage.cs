/*
 * Keeps story progress in static fields shared by the whole game: the current area and day
 * numbers, lists of ids for quests, rewards, unlocked regions and seen cutscenes, and maps for
 * quest groups, character unlocks, prop changes and clear data. The helper checks read these
 * fields directly. Region ids are matched against GameDB.RegionTable, and an id not found there
 * counts as legacy and never as unlocked. Serialize writes every field into one JSON object, and
 * Deserialize reads them back in the same order or resets everything when the save's format
 * version differs.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;

namespace MT.Model
{
    /// <summary>
    /// Story progress save (StoryStorage.json): chapter (area) and episode (day), the day's quests,
    /// rewards, unlocked regions, seen cutscenes, quest groups, unlocked characters and prop changes.
    /// </summary>
    public class StoryStorage : LocalJsonStorage
    {
        public static int CurrentAreaNumber;
        public static int CurrentDayNumber;
        public static List<string> CompletedDayQuests = new List<string>();
        public static List<string> CurrentQuests = new List<string>();
        public static List<string> ReceivedRewards = new List<string>();
        /// <summary>
        /// Ids of the unlocked regions.
        /// </summary>
        public static List<string> UnlockedEpisodes = new List<string>();
        public static List<string> SeenCutscenes = new List<string>();
        /// <summary>
        /// Quest group id by chapter index and episode index (both from 0).
        /// </summary>
        public static Dictionary<int, int, string> QuestGroups = new Dictionary<int, int, string>();
        /// <summary>
        /// Unlocked character ids by region id.
        /// </summary>
        public static Dictionary<string, List<string>> CharacterUnlockInfos = new Dictionary<string, List<string>>();
        /// <summary>
        /// Prop changes by region map key (TownModule.GetRegionMapKey).
        /// </summary>
        public static Dictionary<string, List<PropChangeData>> PropChangeHistory = new Dictionary<string, List<PropChangeData>>();
        public static Dictionary<string, StoryClearData> StoryClearInfo = new Dictionary<string, StoryClearData>();

        public StoryStorage()
        {
            UseIndentedFormat = true;
        }

        public override string SavePath => "StoryStorage.json";
        public override int SaveFormatVersion => 1;
        public override bool IOSBackupFlag => false;

        /// <summary>
        /// An id that is not a region of the table, as saves before the region table kept.
        /// A "region_map" key counts by its region part.
        /// </summary>
        public static bool IsLegacyId(string id)
        {
            // For example, "a_b" is checked as "a", and an id without an underscore is checked
            // whole. A null or empty id is never legacy.
            if (id.IsNullOrEmpty()) return false;
            int index = id.IndexOf('_');
            return !GameDB.RegionTable.Contains(index < 0 ? id : id.Substring(0, index));
        }

        /// <summary>
        /// The region id, or null for a legacy id (the caller falls back to its default region).
        /// </summary>
        public static string GetCorrectedRegionId(string regionId)
        {
            // Null or empty ids are not legacy, so they come back unchanged.
            return IsLegacyId(regionId) ? null : regionId;
        }

        public static bool CheckRegionUnlocked(string regionId)
        {
            var id = GetCorrectedRegionId(regionId);
            // A legacy id becomes null here and so is never unlocked.
            return !id.IsNullOrEmpty() && UnlockedEpisodes.Contains(id);
        }

        public static bool CheckCharacterUnlocked(string characterId)
        {
            // Searches every region's list, so a character unlocked in any region counts.
            foreach (var pair in CharacterUnlockInfos)
            {
                if (pair.Value.Contains(characterId)) return true;
            }
            return false;
        }

        public static bool HasPropChangeHistory(string regionMapKey)
        {
            // An entry holding an empty list counts as no history.
            return PropChangeHistory.TryGetValue(regionMapKey, out var history) && history.Count > 0;
        }

        public static List<PropChangeData> GetPropChangeHistory(string regionMapKey)
        {
            return PropChangeHistory.GetOrDefault(regionMapKey);
        }

        public override void MakeDefault()
        {
            base.MakeDefault();
            Clear();
            // A fresh story starts at area 1, day 1, with everything else empty.
            CurrentAreaNumber = 1;
            CurrentDayNumber = 1;
        }

        /// <summary>
        /// Empties the collections in place, so the field objects themselves stay the same.
        /// </summary>
        static void Clear()
        {
            CompletedDayQuests.Clear();
            CurrentQuests.Clear();
            ReceivedRewards.Clear();
            UnlockedEpisodes.Clear();
            SeenCutscenes.Clear();
            QuestGroups.Clear();
            CharacterUnlockInfos.Clear();
            PropChangeHistory.Clear();
            StoryClearInfo.Clear();
        }

        protected override void Serialize(JsonWriter w)
        {
            w.StartObject();
            w.Property("CurrentAreaNumber", CurrentAreaNumber);
            w.Property("CurrentDayNumber", CurrentDayNumber);
            w.Property("CompletedDayQuests", CompletedDayQuests);
            w.Property("CurrentQuests", CurrentQuests);
            w.Property("ReceivedRewards", ReceivedRewards);
            w.Property("UnlockedEpisodes", UnlockedEpisodes);
            w.Property("SeenCutscenes", SeenCutscenes);
            // QuestGroups is written in its Raw form, which Deserialize reads back as a dictionary
            // of dictionaries keyed by chapter index, then episode index, with the group id as
            // value.
            w.Property("QuestGroups", QuestGroups.Raw);
            w.Property("CharacterUnlockInfos", CharacterUnlockInfos);
            w.Property("PropChangeHistory", PropChangeHistory);
            w.Property("StoryClearInfo", StoryClearInfo);
            w.End();
        }

        protected override void Deserialize(JsonReader r)
        {
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            // Clearing first means QuestGroups, which is filled here by Add, starts empty and does
            // not mix with entries from an earlier load.
            Clear();
            r.StartObject();
            r.Property("CurrentAreaNumber", out CurrentAreaNumber);
            r.Property("CurrentDayNumber", out CurrentDayNumber);
            r.Property("CompletedDayQuests", CompletedDayQuests);
            r.Property("CurrentQuests", CurrentQuests);
            r.Property("ReceivedRewards", ReceivedRewards);
            r.Property("UnlockedEpisodes", UnlockedEpisodes);
            r.Property("SeenCutscenes", SeenCutscenes);
            r.Property("QuestGroups", out Dictionary<int, Dictionary<int, string>> questGroups);
            foreach (var pair in questGroups)
            {
                // Each chapter's inner map is flattened into QuestGroups one (chapter, episode)
                // pair at a time.
                foreach (var group in pair.Value) QuestGroups.Add(pair.Key, group.Key, group.Value);
            }
            r.Property("CharacterUnlockInfos", out CharacterUnlockInfos);
            r.Property("PropChangeHistory", out PropChangeHistory);
            // Read with TryProperty and an empty dictionary as fallback, so a save that lacks this
            // property still loads.
            r.TryProperty("StoryClearInfo", out StoryClearInfo, new Dictionary<string, StoryClearData>());
            r.EndObject();
        }
    }
}
