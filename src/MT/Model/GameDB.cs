/*
 * Holds the static CSV-backed game tables, loads them all from fixed resource paths and builds the
 * derived daily-reward lookup. The order is load, then process, then I18N.Prepare, because
 * processing reads DailyRewardTable rows and Prepare rewrites TextTable rows. Initialize runs this
 * once. Reload runs it again and then dispatches a Reloaded message. FindStage and the
 * daily-reward getters read the results, so they depend on a load having finished.
 */
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using MT.Common;

namespace MT.Model
{
	public static class GameDB
	{
		// assets
		public static StageTable StageTable = new StageTable();
		public static TextTable TextTable = new TextTable();
		public static QuestTable QuestTable = new QuestTable();
		public static ClearRewardTable ClearRewardTable = new ClearRewardTable();
		public static TownCutsceneTable TownCutsceneTable = new TownCutsceneTable();
		public static CharacterTable CharacterTable = new CharacterTable();
		public static DifficultyTable DifficultyTable = new DifficultyTable();
		public static DifficultyDataTable DifficultyDataTable = new DifficultyDataTable();
		public static CharacterPartsTable CharacterPartsTable = new CharacterPartsTable();
		public static TownInteractionTable  TownInteractionTable = new TownInteractionTable();
		public static CharacterArrangementTable CharacterArrangementTable = new CharacterArrangementTable();
		public static PayItemIdTable PayItemIdTable = new PayItemIdTable();
		public static EventRewardTable EventRewardTable = new EventRewardTable();
		public static TutorialGimmickTable TutorialGimmickTable = new TutorialGimmickTable();
		public static ChapterTable ChapterTable = new ChapterTable();
		public static RegionTable RegionTable = new RegionTable();
		public static QuestGroupTable QuestGroupTable = new QuestGroupTable();
		public static DailyRewardTable DailyRewardTable = new DailyRewardTable();

		// process
		private static Dictionary<string, int, EnumDictionary<ServerItemType, ServerItem>> dailyRewardItems = new Dictionary<string, int, EnumDictionary<ServerItemType, ServerItem>>();

		/// <summary>
		/// Set only after every table has loaded and been processed. It is never reset here.
		/// </summary>
		public static bool IsInitialized;

		/// <summary>
		/// Message sent after a successful reload only, not after the first Initialize.
		/// </summary>
		public class Reloaded : MessageBase { }

		/// <summary>
		/// Text rows get their escape sequences replaced here, and again in Reload after the
		/// tables load.
		/// </summary>
		public static bool Initialize()
		{
			// Later calls return at once without touching the tables; Reload is the way to load
			// them again.
			if (IsInitialized)
				return true;

			// On failure IsInitialized stays false, so the next Initialize retries the whole load.
			if (!LoadTables())
				return false;

			ProcessTables();
			I18N.Prepare();
			IsInitialized = true;
			return true;
		}

		public static bool Reload()
		{
			// Before the first load, Reload behaves exactly like Initialize and sends no Reloaded
			// message.
			if (!IsInitialized)
				return Initialize();

			if (!LoadTables())
				return false;

			ProcessTables();
			I18N.Prepare();
			new Reloaded().Dispatch();
			return true;
		}

		private static bool LoadTables()
		{
			// The non-short-circuit &= attempts every table even after one fails; the result is
			// false if any one failed.
			bool ret = true;
			ret &= StageTable.LoadCSV("CSV/Stage/Stage");
			ret &= TextTable.LoadCSV("CSV/Text/Text");
			ret &= QuestTable.LoadCSV("CSV/Quest/Quest");
			ret &= ClearRewardTable.LoadCSV("CSV/ClearReward/ClearReward");
			ret &= TownCutsceneTable.LoadCSV("CSV/TownCutscene/TownCutscene");
			ret &= CharacterTable.LoadCSV("CSV/Character/Character");
			ret &= DifficultyTable.LoadCSV("CSV/Difficulty/Difficulty");
			ret &= DifficultyDataTable.LoadCSV("CSV/DifficultyData/DifficultyData");
			ret &= CharacterPartsTable.LoadCSV("CSV/CharacterParts/CharacterParts");
			ret &= TownInteractionTable.LoadCSV("CSV/TownInteraction/TownInteraction");
			ret &= CharacterArrangementTable.LoadCSV("CSV/CharacterArrangement/CharacterArrangement");
			ret &= PayItemIdTable.LoadCSV("CSV/PayItemId/PayItemId");
			ret &= EventRewardTable.LoadCSV("CSV/EventReward/EventReward");
			ret &= TutorialGimmickTable.LoadCSV("CSV/TutorialGimmick/TutorialGimmick");
			ret &= ChapterTable.LoadCSV("CSV/Chapter/Chapter");
			ret &= RegionTable.LoadCSV("CSV/Region/Region");
			ret &= QuestGroupTable.LoadCSV("CSV/QuestGroup/QuestGroup");
			ret &= DailyRewardTable.LoadCSV("CSV/DailyReward/DailyReward");
			return ret;
		}

		private static void ProcessTables()
		{
			ProcessDailyRewardItems();
		}

		private static void ProcessDailyRewardItems()
		{
			// Cleared first so a reload rebuilds the map rather than adding to the old entries.
			dailyRewardItems.Clear();

			// Each row becomes a per-type item map holding only the positive amounts, plus a
			// costume when the name is non-empty. For example, FreeCoin 100 with Bomb 0 yields a
			// map with just FreeCoin.
			foreach (DailyRewardRow row in DailyRewardTable.Rows)
			{
				EnumDictionary<ServerItemType, ServerItem> table = new EnumDictionary<ServerItemType, ServerItem>();

				if (row.FreeCoin > 0)
					table.Add(ServerItemType.FreeCoin, ServerItem.NewFreeCoin(row.FreeCoin));

				if (row.Eraser > 0)
					table.Add(ServerItemType.Eraser, ServerItem.NewStackable(ServerItemType.Eraser, row.Eraser));

				if (row.RocketAndButterfly > 0)
					table.Add(ServerItemType.BoosterRocketAndButterfly, ServerItem.NewStackable(ServerItemType.BoosterRocketAndButterfly, row.RocketAndButterfly));

				if (row.Bomb > 0)
					table.Add(ServerItemType.BoosterBomb, ServerItem.NewStackable(ServerItemType.BoosterBomb, row.Bomb));

				if (row.Cube > 0)
					table.Add(ServerItemType.BoosterCube, ServerItem.NewStackable(ServerItemType.BoosterCube, row.Cube));

				if (row.Scissors > 0)
					table.Add(ServerItemType.Scissors, ServerItem.NewStackable(ServerItemType.Scissors, row.Scissors));

				if (row.Hammer > 0)
					table.Add(ServerItemType.Hammer, ServerItem.NewStackable(ServerItemType.Hammer, row.Hammer));

				if (row.EventTicket > 0)
					table.Add(ServerItemType.EventTicket, ServerItem.NewEventTicket(row.EventTicket));

				if (!row.Costume.IsNullOrEmpty())
					table.Add(ServerItemType.Costume, ServerItem.NewCostume(row.Costume));

				if (row.InfiniteHeart > 0)
					table.Add(ServerItemType.InfiniteHeart, ServerItem.NewInfiniteItem(ServerItemType.InfiniteHeart, row.InfiniteHeart));

				if (row.InfiniteBoosterRnB > 0)
					table.Add(ServerItemType.InfiniteBoosterRnB, ServerItem.NewInfiniteItem(ServerItemType.InfiniteBoosterRnB, row.InfiniteBoosterRnB));

				if (row.InfiniteBoosterBomb > 0)
					table.Add(ServerItemType.InfiniteBoosterBomb, ServerItem.NewInfiniteItem(ServerItemType.InfiniteBoosterBomb, row.InfiniteBoosterBomb));

				if (row.InfiniteBoosterCube > 0)
					table.Add(ServerItemType.InfiniteBoosterCube, ServerItem.NewInfiniteItem(ServerItemType.InfiniteBoosterCube, row.InfiniteBoosterCube));

				// Keyed by the row's Table name and day number; the getters below look it up by
				// that same pair.
				dailyRewardItems.Add(row.Table, row.DayNumber, table);
			}
		}

		public static StageRow FindStage(int stageNumber, string group = StageGroup.MAIN)
		{
			// Only logs when called before loading; the search still runs on whatever rows exist.
			if (!IsInitialized)
			{
				UnityEngine.Debug.LogError("GameDB not Initialized.");
			}

			// Returns the first row matching both number and group, or null after an error log.
			int index = StageTable.Rows.FindIndex(x => x.StageNumber == stageNumber && x.Group == group);
			if (index == -1)
			{
				UnityEngine.Debug.LogErrorFormat("Cannot find stage, stageNumber: {0} / group: {1}", stageNumber, group);
				return null;
			}
			return StageTable.Rows[index];
		}

		public static bool IsDifficultStage(this StageRow row)
		{
			// A null row counts as not difficult, so FindStage's null result can be passed
			// straight in.
			return row != null && EnumEx.HasFlag(row.Specialty, StageSpecialty.DifficultLevel);
		}

		public static EnumDictionary<ServerItemType, ServerItem> GetFirstDailyRewardItems(int day)
		{
			// Uses the fixed table name "New"; an absent day gives GetOrDefault's fallback value.
			return dailyRewardItems.GetOrDefault("New", day);
		}

		public static EnumDictionary<ServerItemType, ServerItem> GetBasicDailyRewardItems(BasicDailyRewardTable table, int day)
		{
			// The enum name is the key, so it must match the Table column text in the CSV.
			return dailyRewardItems.GetOrDefault(table.ToString(), day);
		}
	}
}
