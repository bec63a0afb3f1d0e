/*
 * Builds and persists a table of which costume items become available at which quest, and how they
 * open. Refresh walks every quest's unlock and clear cutscenes from GameDB and records costume
 * rewards as Unlock entries. It then adds each spawned character's default jacket, pants and first
 * cosmetic as Collect entries. Load reads the same list back from a JSON resource and falls back
 * to Refresh when nothing is stored, while Save writes the list to the project asset path. The
 * list and map are shared static state exposed through read-only wrappers, and the first entry for
 * a costume item wins.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// One timeline entry: a costume item, the quest at which it opens, and the condition and type
    /// of opening. It is serializable so the list can round-trip through JsonUtilityEx.
    /// </summary>
    [System.Serializable]
    public class TimelineItem
    {
        public CostumeItem Item;
        public string QuestId;
        public OpenCondition OpenCondition;
        public OpenType OpenType;
    }

    public static class CostumeTimeline
    {
        /// <summary>
        /// Project-relative asset path. Load reads it through ResourcesEx, and Save converts it to
        /// a full path and writes there.
        /// </summary>
        private const string SAVE_PATH = "Assets/MT/Resources/Character/CostumeTimeline.json";

        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// The wrappers are created once over the private collections below. Those collections are
        /// only cleared and refilled, never replaced, so callers holding Items or ItemMap see every
        /// reload.
        /// </summary>
        public static ReadOnlyList<TimelineItem> Items { get; private set; }
        public static ReadOnlyDictionary<CostumeItem, TimelineItem> ItemMap { get; private set; }

        private static List<TimelineItem> items = new List<TimelineItem>();
        /// <summary>
        /// Uses CostumeItemEqualityComparer.Default, so costume items that compare equal share one
        /// entry.
        /// </summary>
        private static Dictionary<CostumeItem, TimelineItem> itemMap = new Dictionary<CostumeItem, TimelineItem>(CostumeItemEqualityComparer.Default);

        /// <summary>
        /// Scratch maps from character id to the first quest that spawned or rewarded that
        /// character. They exist only while Refresh runs, so ParseCutscene and AddDefaultCostumes
        /// work only when called from Refresh.
        /// </summary>
        private static Dictionary<string, string> spawnedCharactersTemp;
        private static Dictionary<string, string> rewardedCharactersTemp;

        static CostumeTimeline()
        {
            Items = new ReadOnlyList<TimelineItem>(items);
            ItemMap = new ReadOnlyDictionary<CostumeItem, TimelineItem>(itemMap);
        }

        public static void Load()
        {
            // Load runs once; Reload clears the flag to force another pass.
            if (IsInitialized)
            {
                Debug.LogWarning($"CostumeTimeline은 이미 로드되었습니다.");
                return;
            }
            items.Clear();
            itemMap.Clear();

            var json = ResourcesEx.LoadText(SAVE_PATH, null);
            if (!json.IsNullOrEmpty())
            {
                // The map is rebuilt from the loaded list with AddOrUpdate. If the file holds
                // duplicate items, the list keeps all of them and the map keeps the last.
                JsonUtilityEx.FromJson(items, json);
                IsInitialized = true;
                foreach (var item in items)
                {
                    itemMap.AddOrUpdate(item.Item, item);
                }
            }
            else
            {
                Debug.LogWarning("저장된 CostumeTimeline 정보를 읽을 수 없습니다.");
                // With no stored data the table is rebuilt from GameDB. If GameDB is not ready,
                // Refresh returns early and IsInitialized stays false.
                Refresh();
            }
        }

        public static void Reload()
        {
            items.Clear();
            itemMap.Clear();
            IsInitialized = false;
            Load();
        }

        public static void Refresh()
        {
            if (!GameDB.IsInitialized)
            {
                Debug.LogError($"GameDB가 준비되지 않았습니다.");
                return;
            }
            items.Clear();
            itemMap.Clear();
            spawnedCharactersTemp = new Dictionary<string, string>();
            rewardedCharactersTemp = new Dictionary<string, string>();

            // For each quest in table order, unlock cutscenes are parsed before clear cutscenes.
            // Earlier quests therefore claim spawns, rewards and costume items first.
            foreach (var questRow in GameDB.QuestTable.Rows)
            {
                ParseCutscenes(questRow.Id, OpenCondition.ChapterUnlock, questRow.UnlockCutscene);
                ParseCutscenes(questRow.Id, OpenCondition.ChapterClear, questRow.ClearCutscene);
            }
            // Default costumes are added after all cutscenes. Because AddTimelineItem keeps the
            // first entry, a reward entry for an item takes precedence over its default Collect
            // entry.
            AddDefaultCostumes();

            spawnedCharactersTemp = null;
            rewardedCharactersTemp = null;
            IsInitialized = true;
        }

        public static void Save()
        {
            // Saving is skipped until Load or Refresh has marked the table initialized.
            if (!IsInitialized)
            {
                Debug.LogError($"CostumeTimeline이 준비되지 않앗습니다.");
                return;
            }
            var path = UnityPath.ProjectToFullPath(SAVE_PATH);
            JsonUtilityEx.SaveToJson(items, path, false);
        }

        private static void ParseCutscenes(string questId, OpenCondition condition, List<string> cutscenes)
        {
            if (cutscenes == null || cutscenes.Count == 0)
            {
                return;
            }
            foreach (var cutsceneName in cutscenes)
            {
                // Cutscene names missing from the town cutscene table are skipped without a log;
                // the table row supplies the file to load.
                if (!GameDB.TownCutsceneTable.Contains(cutsceneName))
                {
                    continue;
                }
                ParseCutscene(questId, condition, GameDB.TownCutsceneTable[cutsceneName].File);
            }
        }

        private static void ParseCutscene(string questId, OpenCondition condition, string cutscene)
        {
            TownCutsceneData data = new TownCutsceneData();
            if (!data.LoadFromName(cutscene))
            {
                Debug.LogErrorFormat("컷씬을 열 수 없습니다. {0} {1}", questId, cutscene);
                return;
            }
            var actions = data.GetActionList();
            foreach (var action in actions)
            {
                // Spawn and reward actions each record only the first quest seen for a character.
                if (action is TownCutsceneSpawnAction spawn)
                {
                    if (!spawnedCharactersTemp.ContainsKey(spawn.CharacterId))
                    {
                        spawnedCharactersTemp.Add(spawn.CharacterId, questId);
                    }
                }
                if (action is TownCutsceneRewardAction reward)
                {
                    string cid = reward.GetCharacterId();
                    if (!rewardedCharactersTemp.ContainsKey(cid))
                    {
                        rewardedCharactersTemp.Add(cid, questId);
                    }
                    // Every reward action in the cutscene becomes timeline items, whatever its
                    // character.
                    ParseReward(questId, condition, reward.RewardInfo);
                }
            }
        }

        private static void ParseReward(string questId, OpenCondition condition, RewardInfo rewardInfo)
        {
            List<CostumeItem> costumeItems;
            // Only Cloth and Cosmetic rewards carry costume items; other reward types are logged
            // and skipped.
            if (rewardInfo.Type == RewardType.Cloth)
            {
                var clothReward = (ClothRewardInfo)rewardInfo;
                costumeItems = clothReward.GetRewardItems();
            }
            else if (rewardInfo.Type == RewardType.Cosmetic)
            {
                var clothReward = (CosmeticRewardInfo)rewardInfo;
                costumeItems = clothReward.GetRewardItems();
            }
            else
            {
                Debug.LogError($"처리되지 않은 RewardType입니다.");
                return;
            }
            foreach (var costumeItem in costumeItems)
            {
                AddTimelineItem(costumeItem, questId, condition, OpenType.Unlock);
            }
        }

        private static void AddDefaultCostumes()
        {
            foreach (var kv in spawnedCharactersTemp)
            {
                string characterId = kv.Key;
                string questId = kv.Value;
                // A character rewarded in a quest of the same chapter as its first spawn gets its
                // defaults tied to the reward quest; otherwise they are tied to the spawn quest.
                // For example, spawned in A (chapter 2) and rewarded in B (chapter 2) gives B;
                // rewarded in a chapter 3 quest gives A.
                if (rewardedCharactersTemp.ContainsKey(characterId))
                {
                    var rewardedQuestId = rewardedCharactersTemp[characterId];
                    if (GameDB.QuestTable[rewardedQuestId].ChapterNum == GameDB.QuestTable[questId].ChapterNum)
                    {
                        AddDefaultCostume(characterId, rewardedQuestId);
                        continue;
                    }
                }
                AddDefaultCostume(characterId, questId);
            }
        }

        /// <summary>
        /// Reads the character's spine data and adds its named jacket, named pants and first
        /// cosmetic, all as EpisodeClear/Collect. A missing character or spine is logged and adds
        /// nothing.
        /// </summary>
        private static void AddDefaultCostume(string characterId, string questId)
        {
            var characterRow = GameDB.CharacterTable[characterId];
            if (characterRow == null)
            {
                Debug.LogErrorFormat("캐릭터를 찾을 수 없습니다. {0} {1}", questId, characterId);
                return;
            }
            var spineRow = SpineDB.GetOrDefault(characterRow.Spine);
            if (spineRow == null)
            {
                Debug.LogErrorFormat("캐릭터의 스파인을 찾을 수 없습니다. {0} {1} {2}", questId, characterId, characterRow.Spine);
                return;
            }

            if (!spineRow.Info.Jacket.IsNullOrEmpty())
            {
                AddTimelineItem(new CostumeItem(CostumeItemType.Jacket, characterId, spineRow.Info.Jacket),
                    questId,
                    OpenCondition.EpisodeClear,
                    OpenType.Collect);
            }

            if (!spineRow.Info.Pants.IsNullOrEmpty())
            {
                AddTimelineItem(new CostumeItem(CostumeItemType.Pants, characterId, spineRow.Info.Pants),
                    questId,
                    OpenCondition.EpisodeClear,
                    OpenType.Collect);
            }

            if (spineRow.Cosmetics.Count > 0)
            {
                AddTimelineItem(new CostumeItem(CostumeItemType.Cosmetic, characterId, spineRow.Cosmetics[0].Id),
                    questId,
                    OpenCondition.EpisodeClear,
                    OpenType.Collect);
            }
        }

        private static void AddTimelineItem(CostumeItem costumeItem, string questId, OpenCondition condition, OpenType type)
        {
            var timelineItem = new TimelineItem
            {
                Item = costumeItem,
                QuestId = questId,
                OpenCondition = condition,
                OpenType = type,
            };
            // TryAdd keeps the first entry for a costume item. A later duplicate is dropped from
            // both the map and the list, which keeps the two in step.
            if (itemMap.TryAdd(costumeItem, timelineItem))
            {
                items.Add(timelineItem);
            }
        }
    }
}
