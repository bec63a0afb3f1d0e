/*
 * Chooses one quest group per chapter and episode and records it in StoryStorage.QuestGroups under
 * zero-based chapter and episode indices. On registration it checks every quest group row against
 * the quest table and logs the inconsistent ones. When the server opens, it reloads StoryQuestDB
 * and reapplies the stored groups. DecideQuestGroup takes the first row that passes the time,
 * country and NPSN checks, and otherwise stores "default". Once a choice is stored, it is not made
 * again.
 */
using Melvezo;
using MT.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
	public class QuestGroupModule : Module
	{
		private const string DEFAUL_QUEST_GROUP_ID = "default";

		public override void OnRegistered()
		{
			foreach (QuestGroupRow questGroup in GameDB.QuestGroupTable.Rows)
			{
				if (!IsValidQuestGroup(questGroup.ChapterNum, questGroup.EpisodeNum, questGroup.Id))
				{
					Debug.LogError("유효하지 않은 데이터를 가진 QuestGroup이 있습니다. Id=" + questGroup.Id);
				}
			}
		}

		[Handler]
		private void Handler(ServerModule.Opened msg)
		{
			// Reload comes first so the stored overrides apply to fresh data.
			StoryQuestDB.Reload();
			StoryQuestDB.OverrideDataByQuestGroup(StoryStorage.QuestGroups);
		}

		public void DecideQuestGroup(int chapterNumber, int episodeNumber)
		{
			// Stored keys are zero-based: chapter 3, episode 2 is kept at (2, 1).
			if (StoryStorage.QuestGroups.Contains(chapterNumber - 1, episodeNumber - 1))
			{
				string tempMsg = string.Format("이미 그룹이 결정된 에피소드입니다, chapterNum={0}, episodeNum={1}, Id={2}", chapterNumber, episodeNumber, StoryStorage.QuestGroups.GetOrDefault(chapterNumber - 1, episodeNumber - 1));
				UnityEngine.Debug.LogWarning(tempMsg);
				return;
			}
			
			string decidedQuestGroupId = string.Empty;
			// Rows are tried in table order and the first row that passes every check wins.
			foreach (QuestGroupRow questGroup in GameDB.QuestGroupTable.Rows)
			{
				if (questGroup.ChapterNum != chapterNumber
					|| questGroup.EpisodeNum != episodeNumber)
					continue;

				if (CheckEntryTime(questGroup) && CheckCountryCode(questGroup) && CheckLastNpsnDigit(questGroup))
				{
					decidedQuestGroupId = questGroup.Id;
					break;
				}
			}

			if (!decidedQuestGroupId.IsNullOrEmpty() && IsValidQuestGroup(chapterNumber, episodeNumber, decidedQuestGroupId))
			{
				StoryStorage.QuestGroups.Add(chapterNumber - 1, episodeNumber - 1, decidedQuestGroupId);
				StorageModule.Save<StoryStorage>();

				StoryQuestDB.OverrideDataByQuestGroup(decidedQuestGroupId);
			}
			else
			{
				// Storing "default" when nothing matches makes later calls return early at the
				// check above. No override is applied in this case.
				StoryStorage.QuestGroups.Add(chapterNumber - 1, episodeNumber - 1, DEFAUL_QUEST_GROUP_ID);
				StorageModule.Save<StoryStorage>();
			}
		}

		public static bool IsDefaultQuestGroup(string questGroupId)
		{
			// An empty or null id also counts as the default group.
			return questGroupId.IsNullOrEmpty() || questGroupId == DEFAUL_QUEST_GROUP_ID;
		}

		private bool CheckEntryTime(QuestGroupRow row)
		{
			DateTime now = TimeModule.UtcNow();
			// The interval is half-open: the start time is included and the end time is excluded.
			return row.EntryStartTime <= now && now < row.EntryEndTime;
		}

		private bool CheckCountryCode(QuestGroupRow row)
		{
			// An empty list means there is no restriction. In the editor, a row with a country
			// restriction never matches.
			if (row.CountryCode.Count == 0)
			{
				return true;
			}

			if (UnityPlatform.IsEditor)
			{
				return false;
			}

			var toyModule = GameSystem.FindModule<ToyModule>();
			return row.CountryCode.Contains(toyModule.CountryCode);
		}

		private bool CheckLastNpsnDigit(QuestGroupRow row)
		{
			if (row.LastNpsnDigit.Count == 0)
			{
				return true;
			}

			if (UnityPlatform.IsEditor)
			{
				return false;
			}

			var toyModule = GameSystem.FindModule<ToyModule>();
			// Takes the last character of Npsn as a string, so an id ending in "7" matches a row
			// that lists "7".
			string lastNpsnDigit = toyModule.Npsn.Substring(toyModule.Npsn.Length - 1);
			return row.LastNpsnDigit.Contains(lastNpsnDigit);
		}

		/// <summary>
		/// Valid only if the id exists with the given chapter and episode and at least one quest
		/// row uses it, all with that same chapter and episode.
		/// </summary>
		private bool IsValidQuestGroup(int chapterNumber, int episodeNumber, string questGroupId)
		{
			if (questGroupId.IsNullOrEmpty())
			{
				return false;
			}

			if (!GameDB.QuestGroupTable.IdMap.ContainsKey(questGroupId))
			{
				return false;
			}

			if (GameDB.QuestGroupTable.IdMap[questGroupId].ChapterNum != chapterNumber)
			{
				return false;
			}

			if (GameDB.QuestGroupTable.IdMap[questGroupId].EpisodeNum != episodeNumber)
			{
				return false;
			}

			// Quest.csv의 값도 체크
			List<QuestRow> quests = new List<QuestRow>();
			foreach (QuestRow quest in GameDB.QuestTable.Rows)
			{
				if (quest.QuestGroupId == questGroupId)
				{
					quests.Add(quest);
				}
			}

			if (quests.Count == 0)
			{
				return false;
			}

			foreach (var quest in quests)
			{
				if (quest.ChapterNum != chapterNumber)
				{
					return false;
				}

				if (quest.EpisodeNum != episodeNumber)
				{
					return false;
				}
			}

			return true;
		}
	}
}
