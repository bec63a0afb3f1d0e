/*
 * Turns successful match test results into Match entities one request at a time. When a completed
 * match carries a bomb type, it clears that match's origin cell and deploys a bomb tile there.
 * TryMatch and SpawnMatch append pooled requests to a first-in-first-out queue, and only the call
 * that makes the queue hold exactly one request drains it. ProcessMatch cancels overlapping
 * waiting matches when the new result is larger, and drops the request otherwise. Each bomb spawn
 * runs as a chore that keeps its cell locked by this manager until the chore finishes, and
 * IsActive, driven by the stage domain's Initialized and CleaningUp messages, gates TryMatch,
 * SpawnMatch and the draining loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using MT.Model;

namespace MT
{

  public class MatchManager : ResettableEntity
  {

    // 주입 /////////////////////////////////////////////////////////////////////

    [Injection] private Grid grid = null;
    [Injection] private MatchTester tester = null;


    // 중첩 클래스 /////////////////////////////////////////////////////////////////////

    public class MatchRequest
    {

      /// <summary>
      /// Test result the Match entity is spawned from, once the request wins against every
      /// overlapping match.
      /// </summary>
      public MatchTestResult Result;

      /// <summary>
      /// Copied onto the spawned match's FastExecute flag.
      /// </summary>
      public bool IsFastExecute;

    } // class MatchRequest


    // 변수 /////////////////////////////////////////////////////////////////////

    private Pool<MatchRequest> pool = new Pool<MatchRequest>();
    /// <summary>
    /// Scratch set of the request's cells, reused by every ProcessMatch call.
    /// </summary>
    private HashSet<PointI> cellsTemp = new HashSet<PointI>(PointIEqualityComparer.Default);
    /// <summary>
    /// Waiting matches that overlap the current request; they are cancelled only after the whole
    /// scan shows the request is larger than all of them.
    /// </summary>
    private HashSet<Match> otherMatches = new HashSet<Match>();
    private List<MatchRequest> queue = new List<MatchRequest>();
    private List<Chore> choreList = new List<Chore>();
    /// <summary>
    /// Maps each running bomb chore to the cell it locked, so the finish callback can unlock that
    /// cell and a second bomb on the same cell is refused.
    /// </summary>
    private Dictionary<Chore, PointI> lockCells = new Dictionary<Chore, PointI>();


    // 프로퍼티 /////////////////////////////////////////////////////////////////////

    public bool IsActive { get; private set; }


    // 구독 메서드 /////////////////////////////////////////////////////////////////////

    protected override bool OnSetup()
    {
      return true;
    }


    protected override void OnCleanup()
    {
      // Requests still queued, for example those left when IsActive turned false mid-drain, go
      // back to the pool here.
      foreach (var req in this.queue)
      {
        this.pool.Despawn(req);
      }

      this.queue.Clear();

      Smart.Cleanup(ref this.choreList);
      this.lockCells.Clear();
    }


    [Handler]
    private void Handler(Match.Complete msg)
    {
      var match = msg.Match;

      if (match.BombType != BombType.None)
      {
        var cell = match.Origin;

        if (!this.lockCells.ContainsValue(cell))
        {
          // The cell and bomb type are captured as chore arguments, which lets the match return to
          // its pool before the chore runs.
          var chore = Melvezo.Chore.Create<PointI, BombType>(this.BombTileSpawnChore, cell, match.BombType);
          chore.OnFinished += this.OnBombTileSpawnFinished;

          // While this lock is held, ProcessMatch and the tester's CheckMatch see a locker that is
          // not a Match and refuse any match through this cell.
          this.grid.Lock(cell, this);
          this.lockCells.Add(chore, cell);

          this.choreList.Add(chore);

          EntityPool<Match>.Despawn(match);
          chore.Execute();
        }
        else
        {
          Debug.LogError($"MatchManager.SpawnBombTile(): 이미 처리중인 셀 {cell}");
        }
      }
      else
      {
        EntityPool<Match>.Despawn(match);
      }
    }


    [Handler]
    private void Handler(Match.Canceled msg)
    {
      if (!Scouter.IsActive() && StageOptions.ShowMatchDebug)
      {
        Debug.LogFormat("Match canceled... {0}", msg.Match.Origin);
      }

      EntityPool<Match>.Despawn(msg.Match);
    }


    [Handler]
    private void Handler(StageDomain.Initialized msg)
    {
      this.IsActive = true;
    }


    [Handler]
    private void Handler(StageDomain.CleaningUp msg)
    {
      this.IsActive = false;
    }


    // 공개 메서드 /////////////////////////////////////////////////////////////////////

    public void TryMatch(Tile tile)
    {
      if (!this.IsActive) return;

      // Only colour tiles, or containers holding one, can start a match; the container test binds
      // tighter than the OR.
      if (tile is ColorTile || tile is ContainableOverlayTile container && container.ContainsColorTile())
      {
        if (tile.IsKindOfIdleState() && this.grid.IsActive(tile.Cell))
        {
          var result = this.tester.MatchTest(tile.Cell);

          if (result.Success)
          {
            this.SpawnMatch(result);
          }
        }
      }
    }


    public void SpawnMatch(MatchTestResult result, bool isFastExcute = false)
    {
      if (!this.IsActive) return;

      var req = this.pool.Spawn();
      req.Result = result;
      req.IsFastExecute = isFastExcute;

      // If a request is already being processed, the count becomes two or more here and the
      // running loop picks this one up.
      this.queue.Add(req);

      // 처리중인 매치가 없을 때만 매치를 시작함
      if (this.queue.Count == 1)
      {
        this.ProcessMatches();
      }
    }


    // 내부 메서드 /////////////////////////////////////////////////////////////////////

    private void ProcessMatches()
    {
      // ProcessMatch 에 의해 다른 상황이 발생했을 때 큐에 아이템이 추가될 수 있음
      while (this.IsActive && this.queue.Count > 0)
      {
        var req = this.queue[0];
        this.ProcessMatch(req);

        // Removal comes after ProcessMatch returns, so the queue is never empty while a request
        // runs and a nested SpawnMatch cannot start a second loop.
        this.queue.RemoveAt(0);
        this.pool.Despawn(req);
      }
    }


    private void ProcessMatch(MatchRequest req)
    {
      req.Result.GetTiles(this.cellsTemp);

      // 같은 위치에 Match가 겹쳐진다면 처리중이던 Match를 하나로 합쳐준다.
      // 이 때 여러 개의 Match가 합쳐질 수 있다.
      this.otherMatches.Clear();

      // 현재 처리중인 Match의 좌표들을 돌면서
      foreach (var cell in this.cellsTemp)
      {
        var entities = this.grid.GetLockedEntities(cell);
        foreach (var entity in entities)
        {
          var other = entity as Match;
          if (other == null)
          {
            // 다른 종류의 Entity가 잠겨있을 경우를 대비한 예외 처리.
            Debug.LogError("매치에 잠겨있는 셀이 포함되어있음");
            // A lock held by anything other than a Match, such as a bomb chore's lock from this
            // manager, makes the whole request fail.
            return;
          }

          if (!other.IsWaiting)
          {
            // Match.IsWaiting이 false라는 것은 다른 Match가 이 위치에 있는 타일들에 대한 작업을 현재 처리중이라는 뜻
            // 그 타일들을 사용하는 이 Match는 처리를 중단해야 함.
            Debug.LogError("매치에 이미 다른 매치에 의해 처리되는 셀이 포함되어 있음");
            return;
          }

          // 겹쳐진 Match를 찾으면 목록에 넣어 놓음
          this.otherMatches.Add(other);

          // 겹쳐진 Match와 현재 Match를 비교 했을 때 현재 Match가 크지 않거나 같은 거면 중단
          if (req.Result.Compare(other.Result) >= 0)
          {
            if (!Scouter.IsActive() && StageOptions.ShowMatchDebug)
            {
              Debug.Log("Skipped match... " + req.Result.Origin);
            }

            // A tie also skips, so an equal overlapping match keeps its cells.
            return;
          }
        }
      }

      // 겹쳐쳐 있던 Match들을 모두 Cancel 처리
      foreach (var other in this.otherMatches)
      {
        // Cancelling happens only here, after every cell passed, so a request that stops midway
        // leaves all overlapping matches running.
        other.Cancel();
      }

      // 모든 상황이 끝났고! 이 Match를 시작해도 된다.
      var match = EntityPool<Match>.Spawn(req.Result);
      match.FastExecute = req.IsFastExecute;
    }


    private IEnumerator BombTileSpawnChore(PointI cell, BombType bombType)
    {
      Tile prevTile = null;

      // Destroys whatever tiles occupy the cell one at a time, waiting for each Destroyed message,
      // until the grid reports the cell empty; only then is the bomb tile deployed.
      while (!this.grid.IsEmpty(cell))
      {
        var tile = this.grid.GetTile(cell);
        if (tile == null)
        {
          Debug.LogError("MatchManager.BombTileSpawnChore(): 비활성화 상태인 셀의 타일을 처리하려고 시도하는 것으로 예상됨");
          yield break;
        }

        // If the same tile is still there after its destroy attempt, stopping here prevents an
        // endless loop.
        if (tile == prevTile)
        {
          Debug.LogError("MatchManager.BombTileSpawnChore(): 이미 파괴 시도한 타일을 다시 처리하고 있음 " + tile);
          yield break;
        }

        if (!tile.DestroyCompletely(this, DestroyType.Item))
        {
          Debug.LogError($"MatchManager.BombTileSpawnChore(): 타일 파괴 시도 실패 {tile}");
          yield break;
        }

        // 타일이 파괴되려고 마음 먹었으니까 기다림
        if (tile.CurrentState == Tile.State.Destroying)
        {
          yield return Melvezo.WaitFor.Message<Tile.Destroyed>(tile);
        }

        prevTile = tile;
      }

      var bombTile = BombTile.Spawn(bombType);
      if (!bombTile.Deploy(cell))
      {
        Debug.LogError("MatchManager.BombTileSpawnChore(): 폭탄 타일 Deploy 실패");
        // A bomb that fails to deploy goes straight back to its pool.
        BombTile.Despawn(bombTile);
      }
    }


    // Chore 완료시... 잠금 언락 처리
    private void OnBombTileSpawnFinished(Chore chore)
    {
      // Looks up the cell from lockCells, so the chore must still be registered there when it
      // finishes.
      this.grid.Unlock(this.lockCells[chore], this);
      this.lockCells.Remove(chore);

      this.choreList.Remove(chore);
    }


  } // class MatchManager

} // namespace MT
