/*
 * Keeps a persisted difficulty level, maps it to a tier row, and uses that tier's per-color
 * weights to bias which tile colors are drawn. OnSetup first applies hour-based decay to the
 * stored level, then derives a session level from clear and purchase times, picks the tier name
 * and builds the weight table. During play, turn starts switch weighted picking on at a random
 * turn and may move the tier once as an assist, and objective progress switches it off. When the
 * stage finishes, the stored level is reset on a clear or lowered on a fail or qualifying give-up,
 * then saved. GetRandomColor reads table and total, so UpdateDifficultyData must run whenever
 * DifficultyName or the usable color count changes.
 */
using Melvezo;
using System;
using System.Collections.Generic;
using UnityEngine;
using MT.Model;

namespace MT
{
	public class DifficultyController : ResettableEntity
	{
		public DifficultyController()
			: base()
		{
		}

		[Injection]
		StageData stageData;
		[Injection]
		TurnCounter turnCounter;
		[Injection]
		TileCounter tileCounter;
		[Injection]
		TimeModule timeModule;
		[Injection]
		StagePlayStateModule playStateModule;
		/// <summary>
		/// Reused buffer for the reordered color list in GetRandomColor, so no new list is built
		/// per pick.
		/// </summary>
		List<TileColor> colorListTemp = new List<TileColor>();
		/// <summary>
		/// Per-color weights from the current difficulty row, indexed the same way as
		/// colorListTemp; total is their sum and is the upper bound of the weighted roll.
		/// </summary>
		float[] table;
		float total;
		/// <summary>
		/// Set once the turn-rate threshold is passed, so the assist tier move is evaluated at most
		/// once until OnCleanup resets it.
		/// </summary>
		bool assistChecked;
		bool isDisabled;

		/// <summary>
		/// isActive gates weighted picking; isFinished is set on a clear and stops LastPlayTime
		/// saving; activeTurn is the turn that switches control on, zeroed when control stops.
		/// </summary>
		bool isActive;
		bool isFinished;
		int activeTurn;

		/// <summary>
		/// Session level from GetDifficultyLevel; the finish handler adjusts
		/// BasicStorage.DifficultyLevel instead.
		/// </summary>
		public int DifficultyLevel { get; private set; }

		public string DifficultyName { get; private set; }

		public DifficultyDataRow DifficultyData { get; private set; }

		protected override bool OnSetup()
		{
			// Order matters: the decay writes BasicStorage.DifficultyLevel, which
			// GetDifficultyLevel then reads.
			UpdateDifficultyLevel();
			DifficultyLevel = GetDifficultyLevel();

			// 컨트롤러 사용 조건
			isDisabled = stageData.PlayInfo.Group != "Main" || stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.DisableDifficultyController);
			if (!Scouter.IsActive())
			{
				UnityEngine.Debug.Log(isDisabled ? "컨트롤러 사용안함" : "컨트롤러 사용함");
			}

			isActive = false;
			isFinished = false;

			// The int overload of Random.Range excludes its max, so the +1 makes
			// ControlStartTurnMax reachable; for example 3 and 5 yield 3, 4 or 5.
			activeTurn = UnityEngine.Random.Range(DifficultyOptions.ControlStartTurnMin, DifficultyOptions.ControlStartTurnMax + 1);

			DifficultyName = GetDifficultyName(DifficultyLevel);
			// Must follow the DifficultyName assignment because it looks up the row by that name.
			UpdateDifficultyData();

			return true;
		}

		protected override void OnCleanup()
		{
			// Drops the weight table and re-arms the assist check; isActive, isFinished and
			// activeTurn are reset in OnSetup instead.
			table = null;
			total = 0f;
			assistChecked = false;
		}

		[Handler]
		void Handler(TurnCounter.TurnStart msg)
		{
			if (isDisabled)
			{
				return;
			}

			// 특정 횟수가 지났을 때부터 컨트롤러 켜기
			if (turnCounter.CurrentTurn == activeTurn)
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("컨트롤러 활성화");
				}
				isActive = true;
			}

			// 어시스트
			if (!assistChecked)
			{
				// Share of the allowed actions already used; for example turn 12 of 30 gives 0.4,
				// compared against AssistCheck.
				float turnRate = (float)turnCounter.CurrentTurn / stageData.MaxActionCount;
				if (turnRate > DifficultyOptions.AssistCheck)
				{
					assistChecked = true;

					float progress = GetObjectiveProgress();
					if (progress < DifficultyOptions.AssistProgress)
					{
						var rows = GameDB.DifficultyTable.Rows;
						int currIndex = 0;
						// Finds the current tier's index; if no row matches, the loop ends with
						// currIndex at the last row.
						for (int i = 0; i < rows.Count; ++i)
						{
							currIndex = i;
							if (rows[i].Id == DifficultyName)
								break;
						}

						// Rows are in the descending-From order left by GetDifficultyName, so a
						// larger index is a lower level range. Clamped to the last row: index 2
						// with step 2 of 5 rows gives 4, and index 4 stays 4.
						int assistIndex = Mathf.Min(currIndex + DifficultyOptions.AssistTierStep, rows.Count - 1);
						string assistRow = rows[assistIndex].Id;

						UnityEngine.Debug.LogFormat("컨트롤러 어시스트 Tier {0} -> {1}", DifficultyName, assistRow);

						DifficultyName = assistRow;
						UpdateDifficultyData();
					}
				}
			}
		}

		[Handler]
		void Handler(Objective.Changed msg)
		{
			// Progress cutoff only matters while control is on.
			if (!isActive)
			{
				return;
			}

			// 진행률에 의한 컨트롤러 끄기
			float progress = GetObjectiveProgress();
			if (progress > DifficultyOptions.ControlCutByProgress)
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("진행률에 의한 컨트롤러 중지");
				}
				isActive = false;
				// Zeroing activeTurn keeps later TurnStart messages from switching control back on
				// for this stage.
				activeTurn = 0;
			}
		}

		[Handler]
		void Handler(Stage.ActionCountChanged msg)
		{
			// Stores the clock time on each nonzero action count change until the stage is
			// cleared.
			if (isFinished || msg.ActionCount == 0)
			{
				return;
			}

			BasicStorage.LastPlayTime = timeModule.ClockTime;
			StorageModule.Save<BasicStorage>();
		}

		[Handler]
		void Handler(StageFinishDirect.StageTotallyFinished msg)
		{
			if (isDisabled)
			{
				return;
			}

			// down marks whether the stored level is lowered after the finish type is examined.
			bool down = false;
			if (msg.FinishType == FinishType.Clear)
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("스테이지 클리어에 의한 컨트롤러 중지 / Level 초기화");
				}
				isActive = false;
				activeTurn = 0;

				isFinished = true;

				// A clear resets the stored level to DefaultLevel minus a penalty from the try
				// count: 20 to 29 tries cost 10, 30 to 39 cost 20, 40 or more cost 40. For
				// example, DefaultLevel 100 with 25 tries gives 90, floored at 1.
				int bonus = DifficultyOptions.DefaultLevel;
				if (BasicStorage.LevelTryCount >= 40)
				{
					bonus -= 40;
				}
				else if (BasicStorage.LevelTryCount >= 30)
				{
					bonus -= 20;
				}
				else if (BasicStorage.LevelTryCount >= 20)
				{
					bonus -= 10;
				}

				BasicStorage.DifficultyLevel = Mathf.Max(bonus, 1);
				BasicStorage.LevelTryCount = 0;
			}
			else if (msg.FinishType == FinishType.Giveup)
			{
				if (stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.AlwaysDifficultyLevelDown))
				{
					down = true;
				}
				else
				{
					var stage = EntitySystem.Get<Stage>();
					// Give-up lowers the level only when enough of the actions were used; for
					// example 18 of 30 gives 0.6, compared against
					// AllowDifficultyLevelProgressWhenGiveUp.
					var rate = Mathf.Clamp01((float)stage.ActionCount / stageData.MaxActionCount);
					if (rate >= DifficultyOptions.AllowDifficultyLevelProgressWhenGiveUp)
					{
						down = true;
					}
				}
			}
			else if (msg.FinishType == FinishType.Fail)
			{
				down = true;
			}

			if (down)
			{
				// 무지개 부분 등 특수 스테이지 레벨링 상향
				bool isBoost = stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.EnableDifficultyLevelBoost);
				bool isBoost2 = stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.EnableDifficultyLevelBoost2);
				bool isDifficultStage = stageData.PlayInfo.IsDifficultStage();

				// Step size priority: Boost2 flag, then Boost flag, then difficult stage, then the
				// default delta.
				int delta;
				if (isBoost2)
				{
					delta = DifficultyOptions.DifficultyLevelDeltaBoost2;
				}
				else if (isBoost)
				{
					delta = DifficultyOptions.DifficultyLevelDeltaBoost;
				}
				else if (isDifficultStage)
				{
					delta = DifficultyOptions.DifficultyLevelDeltaOnDifficultLevel;
				}
				else
				{
					delta = DifficultyOptions.DifficultyLevelDelta;
				}

				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.LogFormat("Level 조정 -{0} (boost={1})", delta, isBoost);
				}
				// Floored at 1; each lowering also counts one try toward the penalty applied on
				// the next clear.
				BasicStorage.DifficultyLevel = Mathf.Max(BasicStorage.DifficultyLevel - delta, 1);
				BasicStorage.LevelTryCount++;
			}

			// Runs for every finish type on enabled stages, even when nothing changed.
			StorageModule.SaveNow<BasicStorage>();
		}

		[Handler]
		void Handler(StageData.UsableColorChanged msg)
		{
			UpdateDifficultyData();
		}

		[Handler]
		void Handler(TileCounter.BombCountChanged msg)
		{
			// A positive BombLimit means the limit is in use. These branches only log crossings:
			// rising from limit to limit+1, and falling back to limit. The actual pause is the
			// BombCount check in GetRandomColor.
			if (DifficultyData != null && DifficultyData.BombLimit > 0)
			{
				if (msg.BombCount > msg.PrevBombCount && msg.BombCount == DifficultyData.BombLimit + 1 && isActive && !Scouter.IsActive())
				{
					UnityEngine.Debug.Log("폭탄 수에 의한 컨트롤러 일시중지");
				}
				if (msg.BombCount < msg.PrevBombCount && msg.BombCount == DifficultyData.BombLimit && isActive && !Scouter.IsActive())
				{
					UnityEngine.Debug.Log("폭탄 수에 의한 컨트롤러 일시중지 해제");
				}
			}
		}

		public TileColor GetRandomColor()
		{
			// Weighted picking needs control on and bombs within the limit, or no row or no limit
			// at all.
			if (isActive)
			{
				// 폭탄이 특정 숫자 이하면 컨트롤러 사용
				if (DifficultyData == null || DifficultyData.BombLimit < 1 || tileCounter.BombCount <= DifficultyData.BombLimit)
				{
					// 남은 List를 복사
					colorListTemp.Clear();
					for (int i = 0; i < stageData.UsableColorCount; ++i)
					{
						colorListTemp.Add(tileCounter.GetColor(i));
					}

					// 완료 되지 않은 Objective를 앞으로
					int aheadIndex = 0;
					// Moves each incomplete color objective's color toward the front in
					// enumeration order, so the first weights fall on needed colors. For example
					// [R,G,B,Y] with incomplete B then R becomes [B,G,R,Y] and then [B,R,G,Y]. A
					// color not in the list gives -1, so no swap happens, but aheadIndex still
					// advances.
					foreach (var entity in EntitySystem.Enumerable<Objective>())
					{
						var colorObj = entity as ColorObjective;

						if (colorObj == null)
						{
							continue;
						}

						if (colorObj.IsCompleted)
						{
							continue;
						}

						var index = colorListTemp.IndexOf(colorObj.ObjectiveColor);
						if (index > aheadIndex)
						{
							// Swap
							colorListTemp[index] = colorListTemp[aheadIndex];
							colorListTemp[aheadIndex] = colorObj.ObjectiveColor;
						}
						aheadIndex++;
					}

					// The index is valid only while table length matches UsableColorCount, which
					// UpdateDifficultyData keeps in step.
					return colorListTemp[GetRandomIndex()];
				}
			}

			// With control off or bombs over the limit, colors come from StageData's own pick.
			return stageData.RandomPickUsableTileColor();
		}

		/// <summary>
		/// Sorts the shared rows by From descending in place, returns the first row whose From..To
		/// range holds the level, and clamps that index to lastCount. For example, with 6 rows at
		/// stage 120, lastCount is 4 and a match at index 5 returns row 4. Returns null if no range
		/// matches.
		/// </summary>
		public static string GetDifficultyName(int difficultyLevel)
		{
			if (Scouter.IsActive() && !Scouter.UseOriginalDifficulty())
			{
				return Scouter.CurrentDifficulty;
			}

			// lastOne 은 "새로운 블록" Row이다.
			int lastCount = GameDB.DifficultyTable.Rows.Count - 1;
			if (SyncResources.StageNumber >= 100)
			{
				lastCount--;
			}

			GameDB.DifficultyTable.Rows.Sort((rowA, rowB) => { return rowB.From.CompareTo(rowA.From); });
			for (var i = 0; i < GameDB.DifficultyTable.Rows.Count; ++i)
			{
				var row = GameDB.DifficultyTable.Rows[i];

				if (row.From <= difficultyLevel && difficultyLevel <= row.To)
				{
					var maxIndex = Mathf.Clamp(i, 0, lastCount);
					return GameDB.DifficultyTable.Rows[maxIndex].Id;
				}
			}

			return null;
		}

		/// <summary>
		/// Decays the stored level by one per hour beyond 24 since the later of the group's last
		/// play and the last update, not below 30. For example, level 60 after 30 hours becomes 54,
		/// and level 40 after 40 hours stops at 30. The update time is stamped even when the rule
		/// is skipped, so a gap is not counted twice.
		/// </summary>
		void UpdateDifficultyLevel()
		{
			if (Scouter.IsActive() && !Scouter.UseOriginalDifficulty())
			{
				return;
			}

			var lastPlayTime = playStateModule.GetLastPlayTime(stageData.PlayInfo.Group);

			var updateDate = lastPlayTime > BasicStorage.DifficultyUpdateTime ? lastPlayTime : BasicStorage.DifficultyUpdateTime;
			if (stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.DisableDifficultyAdjustRule))
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("DisableDifficultyAdjustRule 옵션으로 시간 보정 스킵");
				}
			}
			else
			{
				var delta = timeModule.ClockTime - updateDate;
				var diffHour = (int)delta.TotalHours;
				if (BasicStorage.DifficultyLevel > 30 && diffHour > 24)
				{
					var newLevel = BasicStorage.DifficultyLevel;
					newLevel -= (diffHour - 24);
					newLevel = Mathf.Max(newLevel, 30);

					BasicStorage.DifficultyLevel = newLevel;

					if (!Scouter.IsActive())
					{
						UnityEngine.Debug.Log("시간 보정 적용");
					}
				}
				else
				{
					if (!Scouter.IsActive())
					{
						UnityEngine.Debug.Log("시간 보정 조건 충족되지 않음");
					}
				}
			}
			BasicStorage.DifficultyUpdateTime = timeModule.ClockTime;

			StorageModule.Save<BasicStorage>();
		}

		/// <summary>
		/// Computes a session level without saving it. It subtracts 20 if the last clear predates
		/// the last purchase, and 20 per day from that clear to 06:00 of today's date, rounded up.
		/// For example, a clear 30 hours before that point counts 2 days, or -40. The result is
		/// clamped to 1..DefaultLevel, except on the flag path, which returns the stored level
		/// unchanged.
		/// </summary>
		int GetDifficultyLevel()
		{
			if (stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.DisableDifficultyAdjustRule))
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("DisableDifficultyAdjustRule 옵션으로 특별 보정 스킵");
				}
				return BasicStorage.DifficultyLevel;
			}

			int newLevel = BasicStorage.DifficultyLevel;

			// 로컬 시간 0시는 게임 내 기준으로 06시
			var dateGmt2 = timeModule.ClockTime.Date.AddHours(6);

			var clearTime = playStateModule.GetLastClearTime(stageData.PlayInfo.Group);

			if (clearTime < BasicStorage.LastBillingTime)
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("구매 후 첫 플레이 보정");
				}
				newLevel -= 20;
			}

			var day = dateGmt2 - clearTime;
			var dayCount = Mathf.CeilToInt((float)(day.TotalHours / 24f));

			if (dayCount > 0)
			{
				if (!Scouter.IsActive())
				{
					UnityEngine.Debug.Log("클리어 후 지난 날짜 보정");
				}
				newLevel -= (dayCount * 20);
			}

			return Mathf.Clamp(newLevel, 1, DifficultyOptions.DefaultLevel);
		}

		/// <summary>
		/// First row matching both tier name and color count, or null.
		/// </summary>
		DifficultyDataRow GetDifficultyData(string difficultyName, int colorCount)
		{
			foreach (var row in GameDB.DifficultyDataTable.Rows)
			{
				if (row.Difficulty == difficultyName && row.ColorCount == colorCount)
				{
					return row;
				}
			}

			return null;
		}

		/// <summary>
		/// Maps indices 0 to 5 to Color1..Color6; any other index logs an error and weighs 0.
		/// </summary>
		float GetProb(DifficultyDataRow row, int index)
		{
			switch (index)
			{
				case (0):
					return row.Color1;
				case (1):
					return row.Color2;
				case (2):
					return row.Color3;
				case (3):
					return row.Color4;
				case (4):
					return row.Color5;
				case (5):
					return row.Color6;
			}

			UnityEngine.Debug.LogErrorFormat("DifficultyRow의 Color 범위를 초과했습니다. {0} {1}", row.Id, index);
			return 0f;
		}

		/// <summary>
		/// Roulette pick: draws in 0..total and returns the first index whose running sum exceeds
		/// the draw. For example, weights [50,30,20] with a draw of 65 give sums 50 and 80, so
		/// index 1. The final return covers a draw equal to total.
		/// </summary>
		int GetRandomIndex()
		{
			float rand = UnityEngine.Random.Range(0f, total);
			float sum = 0f;
			for (int i = 0; i < table.Length; ++i)
			{
				sum += table[i];

				if (rand < sum)
				{
					return i;
				}
			}

			return table.Length - 1;
		}

		/// <summary>
		/// Mean of each objective's progress clamped to 0..1; for example 0.5 and 1.4 give 0.75.
		/// </summary>
		float GetObjectiveProgress()
		{
			var rate = 0f;
			foreach (var entity in EntitySystem.Enumerable<Objective>())
			{
				rate += Mathf.Clamp01(entity.Progress);
			}

			return rate / EntitySystem.Count<Objective>();
		}

		/// <summary>
		/// Rebuilds table and total for the current tier and color count. Without a row, each color
		/// gets 100 / colorCount, so 4 colors get 25 each. Changed is dispatched afterwards.
		/// </summary>
		void UpdateDifficultyData()
		{
			int colorCount = stageData.UsableColorCount;
			DifficultyData = GetDifficultyData(DifficultyName, colorCount);

			if (DifficultyData == null)
			{
				UnityEngine.Debug.LogErrorFormat("난이도에 대한 정보가 없습니다. {0} {1}", DifficultyName, colorCount);
			}

			table = new float[colorCount];
			total = 0f;
			for (int i = 0; i < colorCount; ++i)
			{
				float prob;
				if (DifficultyData != null)
				{
					prob = GetProb(DifficultyData, i);
				}
				else
				{
					prob = 100f / colorCount;
				}

				table[i] = prob;
				total += prob;
			}
			new Changed().Dispatch();
		}

		public class Changed : MessageBase
		{
			public Changed()
				: base()
			{
			}
		}
	}
}
