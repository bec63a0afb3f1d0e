using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using UnityEngine;

namespace MT
{
	public class StageAdjustModule : Module
	{
		public List<StageAdjustRow> StageAdjustRows = new List<StageAdjustRow>();
		public List<StageFixRow> StageFixRows = new List<StageFixRow>();

		public StageAdjustModule()
		{
		}

		public override void OnRegistered()
		{
		}

		public override void OnUnregistering()
		{
		}

		 /// <summary>
		/// 서버에서 내려 받은 스테이지 조정 사항을 적용한다.
		/// </summary>
		/// <param name="stageNumber"> 스테이지 번호. </param>
		/// <param name="file"> 원본 스테이지 정보. </param>
		public void AdjustStage(int stageNumber, StageFile file)
		{
			var adjustRow = this.FindAdjustRow(stageNumber);
			if (adjustRow == null)
			{
				return;
			}

			// Turn limit and color count are always overwritten once a row matches; objectives are
			// bounded by how many the file already has.
			file.MaxActionCount = adjustRow.Turn;
			file.UsableColorCount = adjustRow.ColorCount;

			// Only the first two objectives can be adjusted; any further objectives keep their
			// file values.
			if (0 < file.Objectives.Count)
			{
				// Objectives is read, changed and written back by index, so ObjectiveInfo may be a
				// value type; dropping the write-back would lose the new value.
				var objective = file.Objectives[0];
				objective.ObjectiveValue = adjustRow.Objective1Count;
				file.Objectives[0] = objective;
			}

			if (1 < file.Objectives.Count)
			{
				var objective = file.Objectives[1];
				objective.ObjectiveValue = adjustRow.Objective2Count;
				file.Objectives[1] = objective;
			}
		}

		/// <summary>
		/// 서버에서 내려 받은 스테이지 조정 사항을 적용한다.
		/// </summary>
		/// <param name="path"> 스테이지 파일명. </param>
		/// <param name="file"> 원본 스테이지 정보. </param>
		public void FixStage(string path, StageFile file)
		{
			var fixRow = this.FindFixRow(path);
			if (fixRow == null)
			{
				return;
			}

			// A fix row rebuilds the objective list from scratch, so a row with both types None
			// leaves the stage with no objectives.
			file.Objectives.Clear();

			var objective = new ObjectiveInfo();

			if (fixRow.Objective1Type != ObjectiveType.None)
			{
				objective.ObjectiveType = fixRow.Objective1Type;
				objective.ObjectiveColor = fixRow.Objective1Color;
				objective.ObjectiveValue = fixRow.Objective1Value;

				file.Objectives.Add(objective);
			}

			// The same objective instance is reused for the second entry; this relies on Add
			// storing a separate copy.
			if (fixRow.Objective2Type != ObjectiveType.None)
			{
				objective.ObjectiveType = fixRow.Objective2Type;
				objective.ObjectiveColor = fixRow.Objective2Color;
				objective.ObjectiveValue = fixRow.Objective2Value;

				file.Objectives.Add(objective);
			}
		}

		/// <summary>
		/// 스테이지 수정을 위한 정보를 받는다.
		/// </summary>
		/// <param name="req"> 응답. </param>
		[ReplyHandler]
		private void Handler(SyncReqV3 req)
		{
			if (req.Success == false)
			{
				// Swallow the error.
				return;
			}

			// Both lists are replaced wholesale, not merged; an older adjustment missing from the
			// reply stops applying.
			StageAdjustRows = req.StageAdjustRows;
			StageFixRows = req.StageFixRows;

			this.ReplaceStageFile();
		}

		/// <summary>
		/// 스테이지 조정 정보를 찾는다.
		/// </summary>
		/// <param name="stageNumber"> 스테이지 번호. </param>
		/// <returns> 스테이지 조정 정보. </returns>
		private StageAdjustRow FindAdjustRow(int stageNumber)
		{
			foreach (var row in StageAdjustRows)
			{
				if (row.StageNumber == stageNumber)
				{
					return row;
				}
			}

			return null;
		}

		/// <summary>
		/// 스테이지 수정 정보를 찾는다.
		/// </summary>
		/// <param name="filename"> 스테이지 파일명. </param>
		/// <returns> 스테이지 수정 정보. </returns>
		private StageFixRow FindFixRow(string filename)
		{
			foreach (var row in StageFixRows)
			{
				// File names match regardless of case; the first matching row wins when several
				// share an id.
				if (row.Id.IgnoreCaseEqual(filename))
				{
					return row;
				}
			}

			return null;
		}

		/// <summary>
		/// 스테이지 파일을 새버전으로 교체한다.
		/// </summary>
		private void ReplaceStageFile()
		{
			foreach (var adjustRow in StageAdjustRows)
			{
				if (adjustRow.File.IsNullOrEmpty())
				{
					continue;
				}

				foreach (var stageRow in GameDB.StageTable.Rows)
				{
					// Only the first Main-group row with that stage number gets the new file name.
					if (stageRow.Group == "Main" && stageRow.StageNumber == adjustRow.StageNumber)
					{
						stageRow.File = adjustRow.File;
						break;
					}
				}
			}
		}
	}
}
