/*
 * Converts between integer grid cells, cell-space floating positions, Unity world space and screen
 * space, where a cell is 1.28 world units and cell rows grow downward while world y grows upward.
 * Cell-to-world scales by CELL_SIZE and negates y, world-to-cell divides and negates back, and the
 * screen variants first go through the given camera's ScreenToWorldPoint. The Transform extensions
 * apply the same mapping to localPosition, so cells are relative to the parent. IsInside treats
 * one PointI as an exclusive size and tests another against it.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
	public static class Coordinates
	{
		public static readonly PointI INVALID_CELL = new PointI(-100, -100);

		public const float PIXEL_PER_UNIT = 100;			// x1.00f
		public const float CELL_PIXEL_SIZE = 128;			// x1.28f
		public const float CELL_SIZE = 1.28f;			// 128.0f / 100.0f;
		public const float CELL_SIZE_HALF = 0.64f;		// 128.0f / 100.0f * 0.5f;

		public const int SCENE_WIDTH = 11;
		public const int SCENE_HEIGHT = 9;

		public static PointI RoundToCell(Vector2 pos)
		{
			return new PointI(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
		}

		public static Vector3 CellToWorld(PointI cell, float z = 0f)
		{
			// Example: cell (2, 3) becomes world (2.56, -3.84, z), and WorldToCell maps that back
			// to (2, 3).
			return new Vector3(cell.x * CELL_SIZE, -cell.y * CELL_SIZE, z);
		}

		public static Vector3 CellToWorld(Vector3 cell, float z = 0f)
		{
			return new Vector3(cell.x * CELL_SIZE, -cell.y * CELL_SIZE, z);
		}

		public static PointI WorldToCell(Vector3 pos)
		{
			// Rounds to the nearest cell, so world x 0.70 gives 0.70 / 1.28 ≈ 0.55, which lands in
			// cell 1.
			return new PointI(Mathf.RoundToInt(pos.x / CELL_SIZE), Mathf.RoundToInt(-pos.y / CELL_SIZE));
		}

		public static Vector2 WorldToCellPos(Vector3 pos)
		{
			return new Vector2(pos.x / CELL_SIZE, -pos.y / CELL_SIZE);
		}

		public static PointI ScreenToCell(Vector2 pos, Camera camera2D)
		{
			Vector3 world = camera2D.ScreenToWorldPoint(pos);
			return WorldToCell(world);
		}

		public static Vector2 ScreenToCellPos(Vector2 pos, Camera camera2D)
		{
			Vector3 world = camera2D.ScreenToWorldPoint(pos);
			return WorldToCellPos(world);
		}

		public static bool IsInside(this PointI p, PointI point)
		{
			return p.IsInside(PointI.Zero, point);
		}

		public static bool IsInside(this PointI p, PointI origin, PointI point)
		{
			// The origin bounds only the low side and the upper bound is p - 1 whatever the
			// origin, so for size (11, 9) the point (10, 8) is inside and (11, 0) is not.
			if (point.x < origin.x || point.y < origin.y || point.x > p.x - 1 || point.y > p.y - 1)
				return false;
			return true;
		}

		public static void SetCell(this Transform tr, PointI cell, float z = 0f)
		{
			tr.localPosition = CellToWorld(cell, z);
		}

		public static void SetCellPos(this Transform tr, Vector2 cell, float z = 0f)
		{
			tr.localPosition = CellToWorld((Vector3)cell, z);
		}

		public static PointI GetCell(this Transform tr)
		{
			return WorldToCell(tr.localPosition);
		}

		public static Vector2 GetCellPos(this Transform tr)
		{
			return WorldToCellPos(tr.localPosition);
		}
	}
}
