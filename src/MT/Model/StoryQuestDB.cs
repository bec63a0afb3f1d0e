/*
 * Builds and maintains an in-memory index of story quests from GameDB.QuestTable, grouped by
 * chapter and episode, and answers cost, description and type queries about single quests. Load
 * files only default-group quests. OverrideDataByQuestGroup then replaces an episode's contents
 * with the quests of a non-default group, so Load must already have created that chapter and
 * episode slot. Reload clears the index through Initialize before loading again. CalcCostSum reads
 * the current index, so its totals include any overrides, and it combines per-episode sums with a
 * walk over the unlock conditions gathered by GetAccumulatedUnlockCondition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT.Model
{
    public static class StoryQuestDB
    {
        /// <summary>
        /// Kinds derived from a quest row's icon by GetQuestType; Main is never produced there.
        /// </summary>
        public enum QuestType
        {
            Cosmetic, // 머리 스타일 변경
            Costume, // 의상 변경
            Cleaning, // 정리정돈
            Conversation, // 대화
            NewEpisode, // 새에피소드
            Main
        }

        /// <summary>
        /// Chapters, then episodes, then quests keyed by quest id; numbers are 1-based in the table
        /// and 0-based here, so a quest with ChapterNum 2 and EpisodeNum 3 is stored at
        /// Data[1][2][id].
        /// </summary>
        public static List<List<Dictionary<string, QuestRow>>> Data = new List<List<Dictionary<string, QuestRow>>>();

        public const string QUEST_ICON_FOLDER_PATH = "UI/Icons";

        /// <summary>
        /// Appends to Data without clearing it, so a second call on a filled index meets duplicate
        /// ids in AddData; Reload clears first. An empty QuestTable leaves Data unchanged.
        /// </summary>
        public static void Load()
        {
            if (GameDB.QuestTable.Count == 0)
            {
                Debug.LogError("StoryQuestDB 생성 실패: QuestTable가 비어있습니다.");
                return;
            }

            foreach (QuestRow row in GameDB.QuestTable.Rows)
            {
                // 일반 스토리 퀘스트가 아니면 Pass
                if (QuestGroupModule.IsDefaultQuestGroup(row.QuestGroupId) == false)
                    continue;

                // Grows the lists so the row's slot exists even when rows arrive out of order: if
                // the first row seen is in chapter 3, empty chapters 1 and 2 are created too.
                // Episodes skipped this way stay as empty dictionaries.
                while (Data.Count < row.ChapterNum)
                {
                    Data.Add(new List<Dictionary<string, QuestRow>>());
                }

                while (Data[row.ChapterNum - 1].Count < row.EpisodeNum)
                {
                    Data[row.ChapterNum - 1].Add(new Dictionary<string, QuestRow>());
                }

                AddData(row.Id);
            }
        }

        /// <summary>
        /// Clearing first is what lets Load run again without hitting duplicate keys.
        /// </summary>
        public static void Reload()
        {
            Initialize();
            Load();
        }

        /// <summary>
        /// meta에 퀘스트 그룹 ID가 설정되어있을 때, 
        /// 설정대로 퀘스트 DB를 재구성(기존 설정변경)합니다.
        /// 1. 해당 챕터 및 에피소드의 퀘스트 DATA를 모두 제거합니다.
        /// 2. 이후 QuestTable내의 정보로 퀘스트를 재구성합니다.
        /// </summary>
        public static void OverrideDataByQuestGroup(Melvezo.Dictionary<int, int, string> questGroupIds)
        {
            if (questGroupIds == null)
                return;

            // Each inner value is a quest group id; the outer and inner int keys are not used
            // here.
            foreach (var keys in questGroupIds.Raw.Keys)
            {
                foreach (KeyValuePair<int, string> stringId in questGroupIds.Raw[keys])
                {
                    OverrideDataByQuestGroup(stringId.Value);
                }
            }
        }

        /// <summary>
        /// Acts only on non-default groups that exist in QuestGroupTable. The group's ChapterNum
        /// and EpisodeNum must already have a slot in Data, or the indexing below throws.
        /// </summary>
        public static void OverrideDataByQuestGroup(string questGroupId)
        {
            // 일반 QuestGroup 일때는 재설정하지 않습니다.
            if (QuestGroupModule.IsDefaultQuestGroup(questGroupId) == true)
                return;

            if (GameDB.QuestGroupTable.IdMap.ContainsKey(questGroupId) == false)
            {
                Debug.Log("StoryQuestDB.OverrideDataByQuestGroup, 유효하지 않은 QuestGroup ID 입니다, id=" + questGroupId);
                return;
            }

            QuestGroupRow questGroupRow = GameDB.QuestGroupTable[questGroupId];
            // 기존에 해당 챕터 및 에피소드내에 설정된 퀘스트 정보를 제거합니다.
            List<string> beforeData = Data[questGroupRow.ChapterNum - 1][questGroupRow.EpisodeNum - 1].Keys.ToList();
            // The keys are copied into a list first because RemoveData changes the dictionary they
            // come from.
            foreach (var questId in beforeData)
            {
                RemoveData(questId);
            }

            // 퀘스트 DB 내의 정보로 다시 등록합니다.
            foreach (QuestRow questRow in GameDB.QuestTable.Rows)
            {
                // AddData files each matching row under the row's own ChapterNum and EpisodeNum,
                // not under the group's.
                if (questRow.QuestGroupId == questGroupRow.Id)
                {
                    AddData(questRow.Id);
                }
            }
        }
        
        // 해당 퀘스트에 이르기 위해 필요한 누적 비용을 리턴합니다.
        // 선행 의존 조건들의 비용과 해당 퀘스트의 비용을 모두 더해서 구합니다.
        public static int CalcCostSum(string id)
        {
            // Unknown ids return -1 after a warning.
            if (GameDB.QuestTable.IdMap.ContainsKey(id) == false)
            {
                Debug.LogWarning("StoryQuestDB.CalcCostSum, 유효하지 않은 퀘스트 ID입니다: " + id);
                return -1;
            }

            int sum = 0;
            QuestRow row = GameDB.QuestTable.IdMap[id];

            // The total counts every quest in all earlier chapters, every quest in earlier
            // episodes of this chapter, and every transitive unlock condition. Example: chapter 1
            // costs 10, episode 1 of chapter 2 costs 5, one condition costs 3, and the quest costs
            // 2, so the result is 20. A condition that sits in an earlier episode is counted
            // only once.
            for (int i = 0; i < row.ChapterNum - 1; i++)
            {
                // Earlier-chapter totals come from Data, so only quests currently indexed are
                // counted, including those placed by OverrideDataByQuestGroup.
                sum += Data[i].Sum(episodeQuests => episodeQuests.Sum(quest => quest.Value.Cost));
            }

            for (int i = 0; i < row.EpisodeNum - 1; i++)
            {
                sum += Data[row.ChapterNum - 1][i].Sum(quest => quest.Value.Cost);
            }

            List<string> accumulatedUnlockCondition = GetAccumulatedUnlockCondition(id);
            // Conditions in the same episode, in a later one, or absent from Data are added here
            // one by one; quests in the same episode that are not conditions are never added.
            sum += accumulatedUnlockCondition
                .Where(quest => IsCountedInEarlierEpisodes(quest, row) == false)
                .Sum(quest => GameDB.QuestTable.IdMap[quest].Cost);
            sum += row.Cost;

            return sum;
        }

        /// <summary>
        /// Falls back from the current language's field to Desc_EN, then to Desc_English, and
        /// finally to the quest id. Example: with I18N.Code set to DE and Desc_DE empty, a
        /// non-empty Desc_EN is returned. Any code other than the seven listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetLocalizedDesc(QuestRow row)
        {
            string st;
            switch (I18N.Code)
            {
                case LangCode.KO:
                    st = row.Desc;
                    break;
                case LangCode.EN:
                    st = row.Desc_EN;
                    break;
                case LangCode.ZH_CN:
                    st = row.Desc_ZH_CN;
                    break;
                case LangCode.ZH_TW:
                    st = row.Desc_ZH_TW;
                    break;
                case LangCode.DE:
                    st = row.Desc_DE;
                    break;
                case LangCode.FR:
                    st = row.Desc_FR;
                    break;
                case LangCode.ES:
                    st = row.Desc_ES;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (string.IsNullOrEmpty(st) == false)
            {
                return st;
            }

            if (string.IsNullOrEmpty(row.Desc_EN) == false)
            {
                return row.Desc_EN;
            }

            return string.IsNullOrEmpty(row.Desc_English) == false ? row.Desc_English : row.Id;
        }

        /// <summary>
        /// "quest_top" and "quest_bottoms" both map to Costume, and a conversation icon becomes
        /// NewEpisode when the row starts its episode. Any other icon, including an empty one,
        /// throws.
        /// </summary>
        public static QuestType GetQuestType(QuestRow row)
        {
            switch (row.Icon)
            {
                case "quest_hair":
                    return QuestType.Cosmetic;
                case "quest_top":
                case "quest_bottoms":
                    return QuestType.Costume;
                case "quest_cleaning":
                    return QuestType.Cleaning;
                case "quest_conversation":
                    return row.IsEpisodeFirst ? QuestType.NewEpisode : QuestType.Conversation;
                default:
                    throw new Exception("StoryQuestDB.GetQuestTypeFromIcon: 타입을 유추할 수 없는 아이콘입니다, icon=" + row.Icon);
            }
        }

        /// <summary>
        /// Clears each nested collection before the outer list, so no earlier episode dictionary
        /// keeps its rows.
        /// </summary>
        private static void Initialize()
        {
            foreach (List<Dictionary<string, QuestRow>> episodes in Data)
            {
                foreach (Dictionary<string, QuestRow> episode in episodes)
                {
                    episode.Clear();
                }

                episodes.Clear();
            }

            Data.Clear();
        }

        private static void AddData(string questId)
        {
            if (GameDB.QuestTable.IdMap.ContainsKey(questId) == false)
            {
                Debug.Log("StoryQuestDB.AddData, 유효하지 않은 Quest ID 입니다, id=" + questId);
                return;
            }

            QuestRow row = GameDB.QuestTable[questId];
            // Dictionary.Add throws ArgumentException when the id is already in that episode.
            Data[row.ChapterNum - 1][row.EpisodeNum - 1].Add(row.Id, row);
        }

        private static void RemoveData(string questId)
        {
            if (GameDB.QuestTable.IdMap.ContainsKey(questId) == false)
            {
                Debug.Log("StoryQuestDB.RemoveData, 유효하지 않은 Quest ID 입니다, id=" + questId);
                return;
            }

            QuestRow row = GameDB.QuestTable[questId];
            // Removing an id that is not in the episode does nothing.
            Data[row.ChapterNum - 1][row.EpisodeNum - 1].Remove(row.Id);
        }

        /// <summary>
        /// True only when the condition lies in an earlier chapter, or in an earlier episode of the
        /// same chapter, and is actually present at its slot in Data. That is exactly when the
        /// per-episode sums in CalcCostSum have already counted its cost. The checks keep
        /// non-positive numbers and episode numbers beyond the chapter's list from throwing.
        /// </summary>
        private static bool IsCountedInEarlierEpisodes(string questId, QuestRow row)
        {
            QuestRow condition = GameDB.QuestTable.IdMap[questId];
            bool isEarlier = condition.ChapterNum < row.ChapterNum
                || (condition.ChapterNum == row.ChapterNum && condition.EpisodeNum < row.EpisodeNum);
            return isEarlier
                && 0 < condition.ChapterNum && 0 < condition.EpisodeNum
                && condition.EpisodeNum <= Data[condition.ChapterNum - 1].Count
                && Data[condition.ChapterNum - 1][condition.EpisodeNum - 1].ContainsKey(questId);
        }

        // 선행 조건들이 수직 상승 식으로 꽤 많아질 수 있기 때문에, 선행 조건의 선행 조건을 모두 모으는 함수를 만들었습니다.
        private static List<string> GetAccumulatedUnlockCondition(string id)
        {
            HashSet<string> accumulatedUnlockConditionHashSet = new HashSet<string>();

            QuestRow row = GameDB.QuestTable.IdMap[id];
            List<string> directUnlockCondition = row.UnlockCondition.Clone();

            while (0 < directUnlockCondition.Count)
            {
                int count = directUnlockCondition.Count;

                // Iterates backwards over the items present at the start of the pass. RemoveAt(i)
                // only shifts items after i, including those appended in this pass, so lower
                // indexes stay valid. Appended conditions are handled on the next pass of the
                // while loop.
                for (int i = count - 1; 0 <= i; i--)
                {
                    string condition = directUnlockCondition[i];
                    directUnlockCondition.RemoveAt(i);

                    if (accumulatedUnlockConditionHashSet.Contains(condition))
                        continue;

                    accumulatedUnlockConditionHashSet.Add(condition);
                    directUnlockCondition.AddRange(GameDB.QuestTable.IdMap[condition].UnlockCondition.Clone());
                }
            }

            return accumulatedUnlockConditionHashSet.ToList();
        }
    }
}
