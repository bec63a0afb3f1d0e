/*
 * Darkens the board except chosen cells by spawning pooled sprite masks under the Focusing
 * transform. Tutorial messages supply cells directly, while item activation highlights each cell
 * where the item is usable and then fades the masks in. Setup walks the active area, rounding the
 * hole's outer corners on focused cells and filling the other cells quarter by quarter, then
 * frames the area's bounding box with four large masks. FocusingBegin, FocusingEnd and
 * FocusingUpdate tell the UI what to hide and the current mask alpha. While tutorial focusing is
 * on, item messages are ignored.
 */
using Melvezo;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


namespace MT
{
	public class Focusing : ResettableEntity
	{
		public Focusing() : base()
		{
		}

		[Injection]
		StageData stageData;

		[Injection]
		Grid grid;

		[GameObject("2DRoot", "Focusing")]
		Transform focusingTr;
		
		List<PointI> focusingCells;

		FocusingBegin focusingBegin = new FocusingBegin();
		FocusingEnd focusingEnd = new FocusingEnd();
		FocusingUpdate focusingUpdate = new FocusingUpdate();

		const string FILL_MASK = "Stage/FocusFill";
		const string CORNER_IN_MASK = "Stage/FocusCornerIn";
		const string CORNER_OUT_MASK = "Stage/FocusCornerOut";
		const float STAGE_MASK_X = 11f;
		const float STAGE_MASK_Y = 9f;
		const float TOP_BORDER = 4f;
		const float BOTTOM_BORDER = 3f;
		const float RIGHT_BORDER = 8f;
		const float LEFT_BORDER = 10f;
		const float FOCUS_ALPHA = 0.8f;
		const float TWEEN_DURATION = 0.2f;
		/// <summary>
		/// Quarter-cell offsets for the four corner pieces of a cell; the isolated-cell case draws
		/// one piece at scale 2 with no offset instead of four.
		/// </summary>
		static readonly Vector2 LT_VEC = new Vector2(-0.25f, -0.25f);
		static readonly Vector2 RT_VEC = new Vector2(0.25f, -0.25f);
		static readonly Vector2 LB_VEC = new Vector2(-0.25f, 0.25f);
		static readonly Vector2 RB_VEC = new Vector3(0.25f, 0.25f);

		/// <summary>
		/// Blocks item-driven focusing while a tutorial focus is shown.
		/// </summary>
		bool isTutorialFocusing = false;
		List<SpriteRenderer> masks = new List<SpriteRenderer>();

		Chore maskingTween;

		/// <summary>
		/// Reused query and cell list, so item activation allocates nothing per press.
		/// </summary>
		ItemModule.IsItemUsableQuery isItemUsableQry = new ItemModule.IsItemUsableQuery();
		List<PointI> tempCells = new List<PointI>();

		protected override bool OnSetup()
		{
			isTutorialFocusing = false;
			return true;
		}

		protected override void OnCleanup()
		{
			Clear();
		}

		[Handler]
		void Handler(StageTutorial.FocusingBegin msg)
		{
			// Clear sets every hide flag, then each highlight option turns its own flag off; the
			// clear info and stage number panels stay hidden.
			focusingBegin.Clear();
			focusingBegin.IsHideActionCount = !msg.HighlightActionCount;
			focusingBegin.IsHideObjectiveGroup = !msg.HighlightObjectiveGroup;
			focusingBegin.IsHideEraserButton = !msg.HighlightEraserButton;
			focusingBegin.IsHideScissorsButton = !msg.HighlightScissorsButton;
			focusingBegin.IsHideHammerButton = !msg.HighlightHammerButton;
			focusingBegin.Cells.AddRange(msg.Cells);
			focusingBegin.Dispatch();

			isTutorialFocusing = true;
			// Setup keeps a reference to the passed list, not a copy, and Clear later empties that
			// same list. The tutorial path runs no tween, so masks keep the full FOCUS_ALPHA set
			// in AddPart.
			Setup(msg.Cells);
		}

		[Handler]
		void Handler(StageTutorial.FocusingEnd msg)
		{
			isTutorialFocusing = false;
			focusingEnd.Dispatch();
			Clear();
		}

		[Handler]
		void Handler(ItemButton.Activated msg)
		{
			if (isTutorialFocusing)
			{
				return;
			}

			// 사용할 수 있는 블록들을 하이라이트
			tempCells.Clear();
			// A cell counts only when the query runs and reports the item usable there.
			var cells = grid.GetCells(FindOptions.None);
			foreach (var cell in cells)
			{
				isItemUsableQry.Cell = cell;
				if (isItemUsableQry.Query() && isItemUsableQry.IsItemUsable)
				{
					tempCells.Add(cell);
				}
			}

			focusingBegin.Clear();
			focusingBegin.IsHideActionCount = true;
			focusingBegin.IsHideObjectiveGroup = true;
			// Only the activated item's button stays visible.
			focusingBegin.IsHideEraserButton = !(msg.ItemButton is EraserButton);
			focusingBegin.IsHideScissorsButton = !(msg.ItemButton is ScissorsButton);
			focusingBegin.IsHideHammerButton = !(msg.ItemButton is HammerButton);
			focusingBegin.Cells.AddRange(tempCells);
			focusingBegin.Dispatch();

			Setup(tempCells);

			// Cancels any running fade before starting a fade-in from 0.
			Smart.Cleanup(ref maskingTween);
			maskingTween = Chore.Execute<bool>(TweenChore, true);
		}

		[Handler]
		void Handler(ItemModule.UseFinished msg)
		{
			if (isTutorialFocusing)
			{
				return;
			}
			focusingEnd.Dispatch();
			Clear();
		}

		[Handler]
		void Handler(ItemButton.Deactivaed msg)
		{
			if (isTutorialFocusing)
			{
				return;
			}
			focusingEnd.Dispatch();
			Clear();
		}

		void Setup(List<PointI> focusingCells_)
		{
			focusingCells = focusingCells_;

			// 전체 영역의 바운더리를 구해둔다.
			int minX = int.MaxValue;
			int minY = int.MaxValue;
			int maxX = 0;
			int maxY = 0;
			// Scans every grid position, tracking the bounding box of the active area and masking
			// each active cell by whether it is focused.
			for (int y = 0; y < stageData.Size.y; ++y)
			{
				for (int x = 0; x < stageData.Size.x; ++x)
				{
					var cell = new PointI(x, y);
					if (!grid.IsInsideActiveArea(cell))
						continue;

					if (x < minX)
						minX = x;
					if (y < minY)
						minY = y;
					if (maxX < x)
						maxX = x;
					if (maxY < y)
						maxY = y;

					if (focusingCells.Contains(cell))
					{
						AddFocusCell(cell);
					}
					else
					{
						AddActiveCell(cell);
					}
				}
			}

			AddOuterMasks(minX, minY, maxX, maxY);
		}

		void AddFocusCell(PointI cell)
		{
			// For each corner whose two adjoining sides have no focused neighbor, an outer-corner
			// piece rounds the hole there; a lone focused cell gets all four.
			bool topExists = focusingCells.Contains(cell + PointI.Top);
			bool bottomExists = focusingCells.Contains(cell + PointI.Bottom);
			bool rightExists = focusingCells.Contains(cell + PointI.Right);
			bool leftExists = focusingCells.Contains(cell + PointI.Left);

			// 모서리의 경우 ㄱ 모양의 마스크 3겹 찢어냄
			if (!leftExists && !topExists)
			{
				AddPart(CORNER_OUT_MASK, cell, LT_VEC, 90);
			}
			if (!rightExists && !topExists)
			{
				AddPart(CORNER_OUT_MASK, cell, RT_VEC);
			}
			if (!leftExists && !bottomExists)
			{
				AddPart(CORNER_OUT_MASK, cell, LB_VEC, 180);
			}
			if (!rightExists && !bottomExists)
			{
				AddPart(CORNER_OUT_MASK, cell, RB_VEC, 270);
			}
		}

		void AddActiveCell(PointI cell)
		{
			bool topExists = focusingCells.Contains(cell + PointI.Top);
			bool bottomExists = focusingCells.Contains(cell + PointI.Bottom);
			bool rightExists = focusingCells.Contains(cell + PointI.Right);
			bool leftExists = focusingCells.Contains(cell + PointI.Left);

			// 정상 영역에서 동떨어진 고립된 블록
			if (!topExists && !bottomExists && !rightExists && !leftExists)
			{
				AddPart(FILL_MASK, cell, Vector2.zero, scaleX: 2, scaleY: 2);
				return;
			}

			// 주변에 활성화되지 않은 블록이 붙어있을 때, 없으면 풀로 채우기
			if (leftExists && topExists)
				AddPart(CORNER_IN_MASK, cell, LT_VEC, 90);
			else
				AddPart(FILL_MASK, cell, LT_VEC, 0);
			if (rightExists && topExists)
				AddPart(CORNER_IN_MASK, cell, RT_VEC, 0);
			else
				AddPart(FILL_MASK, cell, RT_VEC);
			if (leftExists && bottomExists)
				AddPart(CORNER_IN_MASK, cell, LB_VEC, 180);
			else
				AddPart(FILL_MASK, cell, LB_VEC);
			if (rightExists && bottomExists)
				AddPart(CORNER_IN_MASK, cell, RB_VEC, 270);
			else
				AddPart(FILL_MASK, cell, RB_VEC);
		}

		/// <summary>
		/// Adds top and bottom bands spanning the mask width plus both borders, and side bands
		/// matching the area's height. For example, width 7 and height 9 give cornerY (9-9)*0.5+4 =
		/// 4 and sideX (11-7)*0.5+10 = 12. Sizes are doubled to match the quarter-cell scale, and
		/// offsets are measured from the min or max cell.
		/// </summary>
		void AddOuterMasks(int minX, int minY, int maxX, int maxY)
		{
			// 실제 구간 사이즈
			var width = maxX - minX + 1;
			var height = maxY - minY + 1;

			var minCell = new PointI(minX, minY);
			var maxCell = new PointI(maxX, maxY);

			// 꼭지점 마스크
			var cornerX = STAGE_MASK_X + LEFT_BORDER + RIGHT_BORDER;
			var cornerY = (STAGE_MASK_Y - height) * .5f + TOP_BORDER;
			AddPart(FILL_MASK, minCell, new Vector2((width - LEFT_BORDER + RIGHT_BORDER) / 2f - .5f, -cornerY / 2f - .5f), 0, cornerX * 2f, cornerY * 2f);
			var cornerX2 = cornerX;
			var cornerY2 = (STAGE_MASK_Y - height) * .5f + BOTTOM_BORDER;
			AddPart(FILL_MASK, maxCell, new Vector2((-width - LEFT_BORDER + RIGHT_BORDER) / 2f + .5f, cornerY2 / 2f + .5f), 0, cornerX2 * 2f, cornerY2 * 2f);

			// 가로 마스크
			var sideX = (STAGE_MASK_X - width) * .5f + LEFT_BORDER;
			AddPart(FILL_MASK, minCell, new Vector2(-sideX / 2f - .5f, height / 2f - .5f), 0, sideX * 2f, height * 2f);
			var sideX2 = ((STAGE_MASK_X - width) * .5f + RIGHT_BORDER);
			AddPart(FILL_MASK, maxCell, new Vector2(sideX2 / 2f + .5f, -height / 2f + .5f), 0, sideX2 * 2f, height * 2f);
		}

		void AddPart(string name, PointI cell, Vector2 offset, float angle = 0, float scaleX = 1, float scaleY = 1)
		{
			var obj = PrefabPool.Spawn(name, focusingTr);
			obj.SetActive(true);
			// Rotate is relative, so the pooled object's rotation is reset first.
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.Rotate(Vector3.forward, angle);
			obj.transform.SetLocalScaleXY(scaleX, scaleY);
			// The cell position plus the quarter offset is converted to world space.
			obj.transform.localPosition = Coordinates.CellToWorld((Vector3)(cell.ToVector2() + offset));

			var renderer = obj.GetComponent<SpriteRenderer>();
			renderer.SetSortingOrder(StageSortingOrder.Focusing);
			renderer.color = Color.white.OverrideAlpha(FOCUS_ALPHA);
			// Kept so the tweens can recolor every piece and Clear can release them.
			masks.Add(renderer);
		}

		void Clear()
		{
			if (focusingCells != null)
			{
				focusingCells.Clear();
			}

			// Runs on focusing end and on cleanup, passing the tween and the mask list to
			// Smart.Cleanup.
			Smart.Cleanup(ref maskingTween);
			Smart.Cleanup(ref masks);
		}

		IEnumerator TweenChore(bool isShowing)
		{
			// Fades over TWEEN_DURATION of Unity frame time; for example, halfway through a
			// fade-in the alpha is 0.4. The final SetMaskAlpha lands exactly on the target,
			// because the loop can end short of it.
			SetMaskAlpha(isShowing ? 0 : FOCUS_ALPHA);
			var tracker = TimeTracker.Create(TWEEN_DURATION, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				var alpha = (isShowing ? tracker.IntervalRate01 : (1f - tracker.IntervalRate01)) * FOCUS_ALPHA;
				Color col = Color.white.OverrideAlpha(alpha);

				focusingUpdate.Alpha = alpha;
				focusingUpdate.Dispatch();

				yield return WaitFor.Update();

				foreach (var mask in masks)
				{
					mask.color = col;
				}
			}
			SetMaskAlpha(isShowing ? FOCUS_ALPHA : 0);
		}

		/// <summary>
		/// Also dispatches FocusingUpdate, so listeners match the masks' alpha.
		/// </summary>
		void SetMaskAlpha(float alpha)
		{
			var col = Color.white.OverrideAlpha(alpha);
			foreach (var mask in masks)
			{
				mask.color = col;
			}

			focusingUpdate.Alpha = col.a;
			focusingUpdate.Dispatch();
		}

		public class FocusingBegin : MessageBase
		{
			public bool IsHideClearInfoPanel;
			public bool IsHideActionCount;
			public bool IsHideObjectiveGroup;
			public bool IsHideStageNumberPanel;
			public bool IsHideEraserButton;
			public bool IsHideScissorsButton;
			public bool IsHideHammerButton;
			public List<PointI> Cells = new List<PointI>();

			/// <summary>
			/// Resets every hide flag to true and empties Cells, so each sender turns off only the
			/// flags it wants shown.
			/// </summary>
			public void Clear()
			{
				IsHideClearInfoPanel = true;
				IsHideActionCount = true;
				IsHideObjectiveGroup = true;
				IsHideStageNumberPanel = true;
				IsHideEraserButton = true;
				IsHideScissorsButton = true;
				IsHideHammerButton = true;
				Cells.Clear();
			}
		}

		public class FocusingEnd : MessageBase { }

		/// <summary>
		/// Sent with the current mask alpha on each fade frame and on each SetMaskAlpha call.
		/// </summary>
		public class FocusingUpdate : MessageBase
		{
			public float Alpha;
		}
	}
}
