/*
 * Decides from the tiles around a cell whether a match forms there and which bomb it would make.
 * The single-cell MatchTest counts matching neighbours outward in the four directions and checks
 * the four 2x2 squares the cell belongs to, and GetBombType grades those counts. GetBestResult
 * flood-fills the connected matching cells and re-tests each one to pick the largest result, and
 * the list overloads use it to return one best result per connected group. CheckMatch is the
 * shared neighbour filter: it rejects blocked cells, inactive cells (or muffler cells when
 * inactive cells are allowed), cells locked by anything but a waiting Match, and tiles that are
 * not idle, are still due to fall, or are not matchable with the origin tile.
 */
using System.Collections.Generic;
using Melvezo;

namespace MT
{

  /// <summary>
  /// 주변 셀들을 가들 Match가 생산 가능한지 테스트 하는 녀석
  /// 이 녀석이 주는 Match가 터질 수 도 있고, 한 번 더 처리 과정을 거친 다음 터질수도 있어서
  /// 여기서 계산된 결과로 판정 결과 전체를 판단하면 안 됨.
  /// </summary>
  public class MatchTester : ResettableEntity
  {

    // 주입 /////////////////////////////////////////////////////////////////////

    [Injection] private Grid grid = null;
    [Injection] private StageData stageData = null;
    [Injection] private Gravity gravity = null;


    // 변수 /////////////////////////////////////////////////////////////////////

    private List<PointI> listTemp = new List<PointI>();
    /// <summary>
    /// Flood-fill frontier for GetBestResult; it grows while being iterated.
    /// </summary>
    private List<PointI> checkTemp = new List<PointI>();


    // 구독 메서드 /////////////////////////////////////////////////////////////////////

    protected override bool OnSetup()
    {
      return true;
    }


    protected override void OnCleanup()
    {
    }


    // 공개 메서드 /////////////////////////////////////////////////////////////////////

    public List<MatchTestResult> MatchTest(RectI rect)
    {
      // An empty rectangle gives null, whereas an empty cell list gives an empty result list.
      if (rect.Empty) return null;

      List<PointI> testCells = new List<PointI>();

      // Both bounds are inclusive, and only active cells holding a ColorTile are tested.
      for (int x = rect.left; x <= rect.right; x++)
      {
        for (int y = rect.top; y <= rect.bottom; y++)
        {
          var cell = new PointI(x, y);
          if (this.grid.IsActive(cell) && this.grid.GetTile<ColorTile>(cell) != null)
          {
            testCells.Add(cell);
          }
        }
      }

      return MatchTest(testCells);
    }


    /// <summary>
    /// Consumes the caller's list: tested cells and every cell claimed by a result are removed from
    /// it.
    /// </summary>
    public List<MatchTestResult> MatchTest(List<PointI> testCells)
    {
      List<PointI> assignedCells = new List<PointI>();
      List<MatchTestResult> validResultList = new List<MatchTestResult>();

      while (testCells.Count > 0)
      {
        var cell = testCells[0];
        testCells.Remove(cell);

        var result = this.MatchTest(cell);
        if (!result.Success) continue;

        // The seed cell's own result is excluded from the re-test, since it is already the
        // starting best.
        var bestResult = this.GetBestResult(result, true, null);

        // 성공 처리된 곳에서 연결된 셀은 모두 빼줌
        bestResult.GetTiles(this.listTemp);

        // Locking with the tester as owner makes CheckMatch reject these cells for later seeds, so
        // groups found in one batch never share a cell.
        this.grid.Lock(this.listTemp, this, true);
        assignedCells.AddRange(this.listTemp);

        // 성공한 결과에서 연결된 셀의 테스트는 하지 않음
        foreach (var p in this.listTemp)
        {
          testCells.Remove(p);
        }

        validResultList.Add(bestResult);
      }

      // All claims are released together, so the locks exist only for the length of this call.
      this.grid.Unlock(assignedCells, this, true);

      return validResultList;
    }


    public MatchTestResult MatchTest(PointI cell, bool allowNotActive = false)
    {
      return this.MatchTest(cell, allowNotActive, false, null);
    }


    public MatchTestResult MatchTest(PointI cell, EntityBase ignoreEntity)
    {
      return this.MatchTest(cell, false, false, ignoreEntity);
    }


    public MatchTestResult MatchTest(PointI cell, bool allowNotActive, bool isByPlayerAction, EntityBase ignore)
    {
      var result = new MatchTestResult();
      result.Origin = cell;

      // A locked cell yields an unsuccessful result with only Origin set.
      if (this.grid.IsLocked(cell, ignore)) return result;

      Tile tile = this.grid.GetTile(cell, allowNotActive);
      // 테스터를 입구 셀에서 호출하면 타일이 없을 수 있다.
      if (tile == null) return result;

      // 플레이어 행동일 때는 검사 조건이 조금 달라짐
      if (!isByPlayerAction)
      {
        // Outside player actions, a tile that is not idle cannot match yet, and neither can a
        // droppable tile whose gravity target differs from its own cell.
        if (!tile.IsKindOfIdleState() || tile.IsDroppable() && this.gravity.GetNextCell(cell) != cell)
          return result;
      }

      result.IsByPlayerAction = isByPlayerAction;

      // A bomb tile succeeds on its own, with no neighbour counts.
      if (tile is BombTile bombTile)
      {
        result.Success = true;
        result.IsBombTile = true;
        result.BombType = bombTile.BombType;

        return result;
      }

      // 메치 테스트 시작
      result.MatchLeft = this.CheckMatchDistance(tile, cell, PointI.Left, allowNotActive, ignore);
      result.MatchRight = this.CheckMatchDistance(tile, cell, PointI.Right, allowNotActive, ignore);
      // Example: one match to the left and one to the right gives 1 + 1 + 1 = 3, a horizontal
      // line.
      result.MatchHorizontal = result.MatchLeft + result.MatchRight + 1 > 2;

      result.MatchTop = this.CheckMatchDistance(tile, cell, PointI.Top, allowNotActive, ignore);
      result.MatchBottom = this.CheckMatchDistance(tile, cell, PointI.Bottom, allowNotActive, ignore);
      result.MatchVertical = result.MatchTop + result.MatchBottom + 1 > 2;

      // LTRB도 판정
      result.MatchLT = result.MatchLeft > 0 && result.MatchTop > 0 && this.CheckMatch(cell + new PointI(-1, -1), tile, allowNotActive, ignore);
      result.MatchRT = result.MatchRight > 0 && result.MatchTop > 0 && this.CheckMatch(cell + new PointI(1, -1), tile, allowNotActive, ignore);
      result.MatchLB = result.MatchLeft > 0 && result.MatchBottom > 0 && this.CheckMatch(cell + new PointI(-1, 1), tile, allowNotActive, ignore);
      result.MatchRB = result.MatchRight > 0 && result.MatchBottom > 0 && this.CheckMatch(cell + new PointI(1, 1), tile, allowNotActive, ignore);

      result.Success = result.MatchHorizontal || result.MatchVertical ||
        result.MatchLT || result.MatchRT || result.MatchLB || result.MatchRB;

      if (result.Success)
      {
        result.BombType = this.GetBombType(result);
      }

      return result;
    }


    public BombType GetBombType(MatchTestResult result)
    {
      // Examples: a run of five in either direction gives Cube. An L or T with three each way
      // gives Round, even when one arm has four. A straight four gives the bomb crossing its line,
      // so a horizontal four yields Vertical. A lone 2x2 square gives Homing.
      int countH = result.MatchLeft + result.MatchRight + 1;
      int countV = result.MatchTop + result.MatchBottom + 1;
      int count = UnityEngine.Mathf.Max(countH, countV);

      /////////////////////////////////////////////////////////////////////

      if (count > 4)
      {
        return BombType.Cube;
      }

      if (result.MatchHorizontal && result.MatchVertical)
      {
        return BombType.Round;
      }

      if (count == 4)
      {
        if (result.MatchHorizontal)
        {
          return BombType.Vertical;
        }

        if (result.MatchVertical)
        {
          return BombType.Horizontal;
        }
      }

      if (result.MatchLT || result.MatchRT || result.MatchLB || result.MatchRB)
      {
        return BombType.Homing;
      }

      return BombType.None;
    }


    private byte CheckMatchDistance(Tile tile, PointI origin, PointI dir, bool allowNotActive, EntityBase ignore)
    {
      byte count = 0;
      // Steps outward from the cell next to origin and stops at the first cell CheckMatch rejects,
      // so the count is the unbroken run length.
      while (this.CheckMatch(origin + dir * (count + 1), tile, allowNotActive, ignore))
      {
        count++;
      }

      return count;
    }


    private bool CheckMatch(PointI cell, Tile tile, bool allowNotActive, EntityBase ignore)
    {
      if (this.stageData.IsBlocked(cell)
        || !allowNotActive && !this.grid.IsActive(cell)
        || allowNotActive && this.stageData.IsMufflerCell(cell))
      {
        return false;
      }

      // Match가 Lock 하고 있지만 IsWaiting이 true인 셀은 검사 대상에 포함 시킴
      var entities = this.grid.GetLockedEntities(cell);

      foreach (var entity in entities)
      {
        // 테스트 대상이면 이 Lock은 무시함
        if (entity == ignore)
        {
          continue;
        }

        var other = entity as Match;
        if (other == null)
        {
          // 다른 종류의 Entity가 잠겨있을 경우를 대비한 예외 처리.
          return false;
        }

        // A lock from a match already running means its tiles are taken.
        if (!other.IsWaiting)
        {
          return false;
        }
      }

      Tile target = this.grid.GetTile(cell, allowNotActive);
      if (target == null)
      {
        return false;
      }

      // 떨어지는 셀은 한 칸만 떨어진 상태일 때는 MatchTest를 하고
      // 한 칸 떨어진 상태에서 또 다른 타일이 OnIdle 되면 MatchTest 한다.
      return target.IsKindOfIdleState() && (!target.IsDroppable() || this.gravity.GetNextCell(cell) == cell) && target.IsMatchable(tile);
    }


    public MatchTestResult GetBestResult(MatchTestResult result, bool withoutOrigin, EntityBase ignore)
    {
      if (!result.Success)
      {
        return result;
      }

      // 아래 반복문에서 사용
      result.GetTiles(this.checkTemp);

      Tile originTile = this.grid.GetTile(result.Origin);
      if (originTile == null)
      {
        return result;
      }

      // The loop uses the growing Count, so neighbours appended by a matching cell are visited in
      // turn. Cells that fail CheckMatch stay in checkTemp but add no neighbours, which bounds the
      // fill to the connected group plus its border.
      this.listTemp.Clear();

      // 기존 거 이음
      for (int i = 0; i < this.checkTemp.Count; i++)
      {
        var cell = this.checkTemp[i];

        if (this.CheckMatch(cell, originTile, false, ignore))
        {
          this.listTemp.AddIfNotExist(cell);

          this.checkTemp.AddIfNotExist(cell.NextTop);
          this.checkTemp.AddIfNotExist(cell.NextBottom);
          this.checkTemp.AddIfNotExist(cell.NextLeft);
          this.checkTemp.AddIfNotExist(cell.NextRight);
        }
      }

      if (withoutOrigin)
      {
        // Drops the origin so it is not re-tested against itself.
        this.listTemp.Remove(result.Origin);
      }

      // 정리된 녀석들을 돌면서 가장 큰 결과를 찾아냄
      var checkResult = result;
      var maxResult = result;

      foreach (var cell in this.listTemp)
      {
        checkResult = this.MatchTest(cell, ignore);
        // A candidate replaces the best only when Compare returns a positive value, so ties keep
        // the earlier result.
        if (checkResult.Success && maxResult.Compare(checkResult) > 0)
        {
          maxResult = checkResult;
        }
      }

      return maxResult;
    }


  } // class MatchTester

} // namespace MT
