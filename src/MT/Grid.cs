/*
 * Tracks which tile occupies each cell of a stage board, which entities lock or deactivate each
 * cell, and which 11 by 9 window of the board is in play. Each tile is stored by its anchor cell
 * in a tile-to-cell map and in every cell of its footprint, which spans GetSize() cells right and
 * down from the anchor; Occupy, Move, Unoccupy and Swap keep the two views in step. Changes are
 * announced by dispatching the nested message types. Queries such as IsActive, GetTile and
 * GetCells combine bounds, deactivation, the active window and the stage's cell set. OnSetup must
 * run before any indexing, since it sizes every per-cell grid from the stage data.
 */
using System;
using UnityEngine;
using Melvezo;
using System.Collections.Generic;

namespace MT
{
	public class Grid : ResettableEntity
	{
		#region properties & fields.
		public PointI Size { get; private set; }
		public RectI ActiveArea { get; private set; }
		public ReadOnlyList<PointI> ActiveCells { get; private set; }
		public int SceneIndex { get; private set; }		// 무효값 == -1

		[Injection]
		StageData stageData;
		/// <summary>
		/// Per-cell occupant. A tile of size w by h appears in all w*h cells of its footprint, and
		/// null means empty.
		/// </summary>
		Melvezo.List2D<Tile> occupancy = new Melvezo.List2D<Tile>();
		/// <summary>
		/// Per-cell set of entities holding a lock. A cell counts as locked while its set is
		/// non-empty, so locking twice with the same entity still needs only one unlock.
		/// </summary>
		Melvezo.List2D<HashSet<EntityBase>> locks = new Melvezo.List2D<HashSet<EntityBase>>();
		/// <summary>
		/// Per-cell set of entities that deactivated the cell. DeactivateCell and ActivateCell
		/// index it without bounds checks.
		/// </summary>
		Melvezo.List2D<HashSet<EntityBase>> deactivates = new Melvezo.List2D<HashSet<EntityBase>>();
		/// <summary>
		/// Anchor cell of each placed tile, which is the top-left of its footprint. Move and
		/// Unoccupy treat a tile missing here as not on the grid.
		/// </summary>
		Dictionary<Tile, PointI> tileToCell = new Dictionary<Tile, PointI>();

		/// <summary>
		/// Scratch buffers reused by each call. GetTiles and GetCells return them directly, so a
		/// caller's list is overwritten by the next call.
		/// </summary>
		List<Tile> tempTiles = new List<Tile>();
		List<PointI> tempCells = new List<PointI>();
		HashSet<PointI> tempSet = new HashSet<PointI>();
		List<PointI> activeCells = new List<PointI>();

		/// <summary>
		/// Single message instances that are mutated and dispatched once per cell, so a listener
		/// that keeps a reference sees later values.
		/// </summary>
		Occupied occupiedMsg = new Occupied();
		Unoccupied unoccupiedMsg = new Unoccupied();
		#endregion
		#region entity features.
		protected override bool OnSetup()
		{
			SceneIndex = -1;
			Size = stageData.Size;
			this.occupancy.SetSize(stageData.Size);

			// The read-only wrapper is built once over activeCells, so it stays valid across
			// cleanup and setup and follows later changes to the active area.
			ActiveCells = ActiveCells ?? new ReadOnlyList<PointI>(activeCells);

			this.locks.SetSize(stageData.Size);
			// Every cell needs its own set, because the lock and deactivation methods index these
			// grids and call into the set with no null check.
			this.locks.FillNew();
			this.deactivates.SetSize(stageData.Size);
			this.deactivates.FillNew();


			return true;
		}

		protected override void OnCleanup()
		{
			Size = PointI.Zero;

			this.occupancy.Clear();
			this.activeCells.Clear();
			this.locks.Clear();
			this.deactivates.Clear();

		}

		public void SetActiveArea(int sceneIndex)
		{
			// The origin overload resets SceneIndex to -1, so the index has to be stored after
			// that call. Only this overload announces ActiveAreaChanged.
			SetActiveArea(stageData.Scenes[sceneIndex].Origin);
			SceneIndex = sceneIndex;

			new ActiveAreaChanged()
			{
				ActiveArea = ActiveArea,
			}.Dispatch();
		}

		public void SetActiveArea(PointI origin)
		{
			SceneIndex = -1;
			// The window is a fixed 11 by 9 cells. The loops treat Right and Bottom as exclusive
			// and keep only cells the stage data lists, adding them column by column.
			ActiveArea = RectI.FromPosSize(origin, new PointI(11, 9));
			this.activeCells.Clear();

			for (int x = ActiveArea.Left; x < ActiveArea.Right; ++x)
			{
				for (int y = ActiveArea.Top; y < ActiveArea.Bottom; ++y)
				{
					var cell = new PointI(x, y);

					if (stageData.Cells.Contains(cell))
					{
						this.activeCells.Add(cell);
					}
				}
			}
		}
		#endregion
		#region feature methods.
		public bool Move(Tile tile, PointI cell)
		{
			if (tile == null) return false;

			// Move only repositions a tile already placed by Occupy. An unplaced tile fails here
			// without touching the board.
			var oldCell = tileToCell.GetOrDefault(tile, Coordinates.INVALID_CELL);
			if (oldCell == Coordinates.INVALID_CELL) return false;

			var oldCells = this.listPool.Spawn();
			var newCells = this.listPool.Spawn();
			oldCells.Clear(); newCells.Clear();

			// Old and new footprints are built in the same order, so the two lists line up cell
			// for cell.
			var tileSize = tile.GetSize();
			for (int y = 0; y < tileSize.y; ++y)
			{
				for (int x = 0; x < tileSize.x; ++x)
				{
					var pad = new PointI(x, y);
					oldCells.Add(oldCell + pad);
					newCells.Add(cell + pad);
				}
			}

			// 한 개라도 범위 밖이거나 비어있지 않다면 실패.
			for (int i = 0; i < newCells.Count; ++i)
			{
				// IsInside is evaluated first, so occupancy is never indexed outside the board. On
				// any failure both pooled lists are returned and nothing changes.
				var newCell = newCells[i];
				// This check runs against the board before the old footprint is cleared, so cells
				// held by the tile itself count as free.
				if (false == (IsInside(newCell) && (IsEmpty(newCell) || occupancy[newCell] == tile)))
				{
					this.listPool.Despawn(oldCells);
					this.listPool.Despawn(newCells);
					return false;
				}
			}

			// Clearing the old footprint before writing the new one leaves the overlapping cells
			// owned by the tile.
			foreach (var oldCell_ in oldCells)
				occupancy[oldCell_] = null;

			foreach (var newCell in newCells)
				occupancy[newCell] = tile;

			// The map and the tile's own cell are updated before any message goes out, so
			// listeners see the new position.
			tileToCell.AddOrUpdate(tile, cell);
			tile.UpdateCellFromGrid();

			// Only cells that leave or join the footprint are announced. Example: a 2 by 1 tile
			// anchored at (3,4) and moved to (4,4) sends Unoccupied for (3,4) and Occupied for
			// (5,4), while (4,4) stays silent.
			foreach (var oldCell_ in oldCells)
			{
				if(newCells.Contains(oldCell_)) continue;

				unoccupiedMsg.Cell = oldCell_;
				unoccupiedMsg.Dispatch();
			}

			foreach (var newCell_ in newCells)
			{
				if (oldCells.Contains(newCell_)) continue;

				occupiedMsg.Tile = tile;
				occupiedMsg.Cell = newCell_;
				occupiedMsg.Dispatch();
			}

			this.listPool.Despawn(oldCells);
			this.listPool.Despawn(newCells);

			return true;
		}

		public bool Occupy(Tile tile, PointI cell)
		{
			if (tile == null) return false;

			var tileSize = tile.GetSize();
			for (int y = 0; y < tileSize.y; ++y)
			{
				for (int x = 0; x < tileSize.x; ++x)
				{
					var cellOffset = new PointI(cell.x + x, cell.y + y);
					// The whole footprint is checked before anything is written, so a failed call
					// leaves the board unchanged. Unlike in Move, a cell already held by this same
					// tile counts as taken.
					if (false == IsInside(cellOffset) || false == IsEmpty(cellOffset))
					{
						return false;
					}
				}
			}

			tileToCell.AddOrUpdate(tile, cell);
			tile.UpdateCellFromGrid();

			var cells = this.listPool.Spawn();
			cells.Clear();
			for (int y = 0; y < tileSize.y; ++y)
			{
				for (int x = 0; x < tileSize.x; ++x)
				{
					var newcell = new PointI(cell.x + x, cell.y + y);
					occupancy[newcell] = tile;
					cells.Add(newcell);
				}
			}

			foreach (var newcell in cells)
			{
				occupiedMsg.Tile = tile;
				occupiedMsg.Cell = newcell;
				occupiedMsg.Dispatch();
			}

			this.listPool.Despawn(cells);

			return true;
		}

		public void Unoccupy(Tile tile)
		{
			if (tile == null) return;

			var oldCell = tileToCell.GetOrDefault(tile, Coordinates.INVALID_CELL);
			if (oldCell == Coordinates.INVALID_CELL) return;

			var cells = this.listPool.Spawn();
			cells.Clear();

			// The footprint is rebuilt from the tile's current size, so that size must match the
			// one it was placed with, or other cells get cleared.
			var size = tile.GetSize();
			for (int y = 0; y < size.y; ++y)
			{
				for (int x = 0; x < size.x; ++x)
				{
					var cell = new PointI(oldCell.x + x, oldCell.y + y);
					occupancy[cell] = null;
					cells.Add(cell);
				}
			}

			tileToCell.Remove(tile);

			foreach (var cell in cells)
			{
				unoccupiedMsg.Cell = cell;
				unoccupiedMsg.Dispatch();
			}

			this.listPool.Despawn(cells);
		}

		/// <summary>
		/// Pools shared by all methods. Each spawned list or message is handed back before the
		/// method returns.
		/// </summary>
		Pool<List<PointI>> listPool = new Pool<List<PointI>>();
		Pool<Locked> lockedMsgPool = new Pool<Locked>();
		Pool<Unlocked> unlockedMsgPool = new Pool<Unlocked>();

		public void Lock(IEnumerable<PointI> cells, EntityBase entity, bool silently = false)
		{
			var locked = this.listPool.Spawn();
			foreach (var cell in cells)
			{
				if (locks.IsInside(cell) && locks[cell].Add(entity))
				{
					locked.Add(cell);
				}
			}

			if (silently == false)
			{
				var msg = lockedMsgPool.Spawn();
				// Only cells newly locked by this entity are listed, and the message is sent even
				// when that list is empty. The list is cleared and pooled right after dispatch, so
				// listeners must copy Cells rather than keep it.
				msg.Cells = locked;
				msg.Entity = entity;
				msg.Dispatch();
				lockedMsgPool.Despawn(msg);
			}

			locked.Clear();
			this.listPool.Despawn(locked);
		}

		public void Lock(PointI cell, EntityBase entity, bool silently = false)
		{
			// No message is sent when the cell is outside, is already locked by this entity, or
			// silently is set. Because of short-circuit order, the lock is still taken in the
			// silent case.
			if (locks.IsInside(cell) && locks[cell].Add(entity) && silently == false)
			{
				var list = this.listPool.Spawn();
				list.Add(cell);

				var msg = lockedMsgPool.Spawn();
				msg.Cells = list;
				msg.Entity = entity;
				msg.Dispatch();
				lockedMsgPool.Despawn(msg);

				list.Clear();
				this.listPool.Despawn(list);
			}
		}

		public void Unlock(IEnumerable<PointI> cells, EntityBase entity, bool silently = false)
		{
			var unlocked = this.listPool.Spawn();
			foreach (var cell in cells)
			{
				// Unlocking removes the entity's single entry, however many Lock calls added it.
				// Cells it did not lock are left out of the message.
				if (locks.IsInside(cell) && locks[cell].Remove(entity))
				{
					unlocked.Add(cell);
				}
			}

			if (silently == false)
			{
				var msg = unlockedMsgPool.Spawn();
				msg.Cells = unlocked;
				msg.Entity = entity;
				msg.Dispatch();
				unlockedMsgPool.Despawn(msg);
			}

			unlocked.Clear();
			this.listPool.Despawn(unlocked);
		}

		public void Unlock(PointI cell, EntityBase entity, bool silently = false)
		{
			if (locks.IsInside(cell) && locks[cell].Remove(entity) && silently == false)
			{
				var list = this.listPool.Spawn();
				list.Add(cell);

				var msg = unlockedMsgPool.Spawn();
				msg.Cells = list;
				msg.Entity = entity;
				msg.Dispatch();
				unlockedMsgPool.Despawn(msg);

				list.Clear();
				this.listPool.Despawn(list);
			}
		}

		public void DeactivateCell(PointI cell, EntityBase entity)
		{
			// There is no bounds check, so the cell must lie inside the board. Adding the same
			// entity twice counts once.
			deactivates[cell].Add(entity);
		}

		public void ActivateCell(PointI cell, EntityBase entity)
		{
			deactivates[cell].Remove(entity);
		}

		public PointI GetCell(Tile tile)
		{
			return GetCell(tile, Coordinates.INVALID_CELL);
		}

		public PointI GetCell(Tile tile, PointI defaultValue)
		{
			PointI cell;
			// A tile not on the grid yields defaultValue, which is Coordinates.INVALID_CELL for
			// the one-argument overload.
			if (tileToCell.TryGetValue(tile, out cell))
			{
				return cell;
			}

			return defaultValue;
		}

		/// <summary>
		/// cell 이 Active 가 아닌경우 null 리턴.
		/// </summary>
		public Tile GetTile(PointI cell, bool allowNotActive = false)
		{
			if (allowNotActive)
			{
				// With allowNotActive only bounds are checked, so tiles in deactivated cells or
				// outside the window are still returned.
				if (false == IsInside(cell)) return null;
			}
			else
			{
				if (false == IsActive(cell)) return null;
			}

			return occupancy[cell];
		}

		public T GetTile<T>(PointI cell, bool allowNotActive = false) where T : Tile
		{
			return GetTile(cell, allowNotActive) as T;
		}

		public void Swap(PointI cellA, PointI cellB)
		{
			// Swaps the occupants of exactly two cells, with no bounds checks and no Occupied or
			// Unoccupied messages. Either side may be empty, and each occupant's anchor becomes
			// the other cell.
			var tileA = occupancy[cellA];
			var tileB = occupancy[cellB];

			occupancy[cellA] = tileB;
			occupancy[cellB] = tileA;

			if (tileA != null)
			{
				tileToCell[tileA] = cellB;
				tileA.UpdateCellFromGrid();
			}

			if (tileB != null)
			{
				tileToCell[tileB] = cellA;
				tileB.UpdateCellFromGrid();
			}
		}

		public bool IsActive(PointI cell)
		{
			// IsInside comes first, so the deactivates lookup never leaves the board.
			return
				IsInside(cell) 
				&& this.deactivates[cell].Count == 0 
				&& IsInsideActiveArea(cell) 
				&& this.stageData.Cells.Contains(cell);
		}

		// 비효율적일 수 있으니 아래 상황에서만 쓰기 권장.
		// 1. e가 deactivate를 시킨 사람이라고 100% 이해하면서 소스코드를 수정할 수 있는 사람.
		// 2. 반복문.
		public bool IsActive(PointI cell, EntityBase e)
		{
			// Works like IsActive, but a deactivation placed only by e is ignored. With e as the
			// sole deactivator the cell is active, while e plus any other entity keeps it
			// inactive.
			return
				IsInside(cell)
				&& IsInsideActiveArea(cell)
				&& this.stageData.Cells.Contains(cell)
				&& (
					this.deactivates[cell].Count == 0
					|| (this.deactivates[cell].Count == 1 && this.deactivates[cell].Contains(e))
					);
		}

		public bool IsInsideActiveArea(PointI cell)
		{
			return ActiveArea.IsContained(cell);
		}

		public bool IsInside(PointI cell)
		{
			// Board bounds are half-open: with Size (20,15), x runs from 0 to 19 and y from 0 to
			// 14.
			return
				0 <= cell.x && cell.x < Size.x && 0 <= cell.y && cell.y < Size.y;
		}

		public bool IsInside(PointI cell, PointI size)
		{
			// A 1 by 1 size skips the loop. For any other size, every footprint cell must be on
			// the board.
			if (size.x == 1 && size.y == 1) return IsInside(cell);

			for (int y = 0; y < size.y; ++y)
			{
				for (int x = 0; x < size.x; ++x)
				{
					var padding = new PointI(cell.x + x, cell.y + y);
					if (false == IsInside(padding)) return false;
				}
			}

			return true;
		}

		public bool IsLocked(PointI cell)
		{
			// There is no bounds check, so the cell must be on the board.
			return locks[cell].Count > 0;
		}

		public bool IsLocked(PointI cell, EntityBase ignore)
		{
			// A null ignore falls back to the plain check. Otherwise, any locker other than ignore
			// makes the cell locked.
			if (ignore == null)
				return IsLocked(cell);

			foreach (var locking in locks[cell])
			{
				if (locking == ignore) continue;
				return true;
			}

			return false;
		}

		public bool IsLocked<T>(PointI cell, EntityBase ignore = null) where T : EntityBase
		{
			// Only lockers of type T count. With ignore left null, no locker is skipped.
			foreach (var locking in locks[cell])
			{
				if (locking == ignore) continue;
				if (locking is T) return true;
			}
			return false;
		}

		public HashSet<EntityBase> GetLockedEntities(PointI cell)
		{
			// Returns the live set, so changing it changes the lock state directly.
			return locks[cell];
		}

		public bool IsEmpty(PointI cell)
		{
			return occupancy[cell] == null;
		}
		#endregion
		#region helper methods.
		public List<Tile> GetTiles<T>(bool recursive = true, FindOptions options = FindOptions.None) where T : Tile
		{
			tempTiles.Clear();
			var cells = GetCells(options);
			foreach (var cell in cells)
			{
				// When recursive is set, a non-matching tile is unwrapped through
				// ContainableOverlayTile layers until a T is found or the chain ends.
				var tile = occupancy[cell];
				while (recursive && !(tile is T))
				{
					if (tile is ContainableOverlayTile containableOverlayTile)
					{
						tile = containableOverlayTile.ContainTileRaw;
					}
					else
					{
						break;
					}
				}

				if (tile is T)
				{
					// The outer tile in the cell is added, not the inner match. It is added only
					// once, since a multi-cell tile fills several cells.
					tempTiles.AddIfNotExist(occupancy[cell]);
				}
			}

			return tempTiles;
		}

		public List<PointI> GetCells(FindOptions options = FindOptions.None)
		{
			tempCells.Clear();
			// AllowNotActive starts from every stage cell instead of only the current window's
			// cells.
			if(options.HasFlag(FindOptions.AllowNotActive))
			{
				tempCells.AddRange(this.stageData.Cells);
			}
			else
			{
				tempCells.AddRange(this.activeCells);
			}
			

			if (options.HasFlag(FindOptions.Occupied))
			{
				// Iterating backwards keeps RemoveAt from shifting the indexes still to be
				// visited.
				for(int i = tempCells.Count - 1; 0 <= i; --i)
				{
					if(false == occupancy.IsInside(tempCells[i]) || occupancy[tempCells[i]] == null)
					{
						tempCells.RemoveAt(i);
					}
				}
			}

			// The scene filters form an else-if chain, so only the first set flag in this order
			// applies: CurrentAreaOnly, WithoutNextSceneArea, WithoutNotPlayedSceneArea,
			// PlayedSceneArea.
			if(options.HasFlag(FindOptions.CurrentAreaOnly))
			{
				// With no known scene, the list is returned with only the earlier filters applied.
				if(SceneIndex < 0)
				{
					Debug.LogWarning("Current scene unknown");
					return tempCells;
				}

				var sceneInfo = this.stageData.Scenes[SceneIndex];
				var activeArea = RectI.FromPosSize(sceneInfo.Origin, new PointI(11, 9));

				for (int i = tempCells.Count - 1; 0 <= i; --i)
				{
					if (tempCells[i].x >= activeArea.Left && activeArea.Right > tempCells[i].x)
					{
						if (tempCells[i].y >= activeArea.Top && activeArea.Bottom > tempCells[i].y)
						{
							continue;
						}
					}

					tempCells.RemoveAt(i);
				}
			}
			else if(options.HasFlag(FindOptions.WithoutNextSceneArea))
			{
				if (SceneIndex < 0)
				{
					Debug.LogWarning("Current scene unknown");
					return tempCells;
				}
				// When the current scene is the last one there is no next scene, so nothing more
				// is removed.
				if (SceneIndex + 1 > stageData.Scenes.Count - 1)
				{
					return tempCells;
				}

				var nextSceneInfo = this.stageData.Scenes[SceneIndex + 1];
				var nextActiveArea = RectI.FromPosSize(nextSceneInfo.Origin, new PointI(11, 9));

				for (int x = nextActiveArea.Left; x< nextActiveArea.Right; ++x)
				{
					for(int y = nextActiveArea.Top; y < nextActiveArea.Bottom; ++y)
					{
						var cell = new PointI(x, y);

						tempCells.Remove(cell);	
					}
				}
			}
			else if(options.HasFlag(FindOptions.WithoutNotPlayedSceneArea))
			{
				if (SceneIndex < 0)
				{
					Debug.LogWarning("Current scene unknown");
					return tempCells;
				}
				if (SceneIndex + 1 > stageData.Scenes.Count - 1)
				{
					return tempCells;
				}

				// Removes the windows of every scene after the current one.
				for (int i = SceneIndex + 1; i < stageData.Scenes.Count; ++i)
				{
					var nextSceneInfo = this.stageData.Scenes[i];
					var nextActiveArea = RectI.FromPosSize(nextSceneInfo.Origin, new PointI(11, 9));

					for(int x = nextActiveArea.Left; x < nextActiveArea.Right; ++x)
					{
						for(int y = nextActiveArea.Top; y < nextActiveArea.Bottom; ++y)
						{
							var cell = new PointI(x, y);
							tempCells.Remove(cell);
						}
					}
				}
			}
			else if (options.HasFlag(FindOptions.PlayedSceneArea))
			{
				if (SceneIndex < 0)
				{
					Debug.LogWarning("Current scene unknown");
					return tempCells;
				}
				// On the last scene, all scenes count as played, so every cell is kept.
				if (SceneIndex + 1 > stageData.Scenes.Count - 1)
				{
					return tempCells;
				}

				this.tempSet.Clear();
				// Collects the windows of scenes 0 through SceneIndex into a set, then keeps only
				// cells that fall inside one of them.
				for (int i = 0; i <= SceneIndex; ++i)
				{
					var sceneInfo = this.stageData.Scenes[i];
					var activeArea = RectI.FromPosSize(sceneInfo.Origin, new PointI(11, 9));

					for (int x = activeArea.Left; x < activeArea.Right; ++x)
					{
						for (int y = activeArea.Top; y < activeArea.Bottom; ++y)
						{
							this.tempSet.Add(new PointI(x, y));
						}
					}
				}

				for(int i = tempCells.Count-1; -1 < i; --i)
				{
					if(false == this.tempSet.Contains(tempCells[i]))
					{
						tempCells.RemoveAt(i);
					}
				}
			}

			return tempCells;
		}

		public int GetTileCount<T>(bool recursive = true, FindOptions options = FindOptions.None) where T : Tile
		{
			// Counts distinct outer tiles, in the same way GetTiles collects them.
			var tiles = GetTiles<T>(recursive, options);
			return tiles.Count;
		}

		public void CheckAllLockedCells()
		{
			Debug.Log("PRINT ALL LOCKED CELLS START");
			// Only cells of the current window are reported.
			foreach(var cell in activeCells)
			{
				if (IsLocked(cell))
				{
					foreach(var locker in GetLockedEntities(cell))
					{
						Debug.LogFormat("[{0}] IS LOCKED BY [{1}] ", cell, locker);
					}
				}
			}
			Debug.Log("PRINT ALL LOCKED CELLS END");
		}
		#endregion
		/// <summary>
		/// Occupied and Unoccupied are sent once per cell from the shared instances above.
		/// </summary>
		public class Occupied : MessageBase
		{
			public Tile Tile;
			public PointI Cell;
		}

		public class Unoccupied : MessageBase
		{
			public PointI Cell;
		}

		public class Locked : MessageBase
		{
			/// <summary>
			/// A pooled list that is cleared once dispatch returns.
			/// </summary>
			public List<PointI> Cells;
			public EntityBase Entity;
		}

		public class Unlocked : MessageBase
		{
			public List<PointI> Cells;
			public EntityBase Entity;
		}

		public class ActiveAreaChanged : MessageBase
		{
			public RectI ActiveArea;
		}
	}
}
