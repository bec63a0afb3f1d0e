/*
 * Runs the stage loop: it ticks the entity systems in a fixed order each frame, tracks the
 * player's action budget, and decides when the board has settled and when the stage ends.
 * Board-changing messages call WaitIdle, which clears IsStable and sets a flag. Update then checks
 * generators, portals, bombs, matches and deployed tiles each frame and dispatches Stabled once
 * all are quiet. Consuming an action raises ActionCount, reserves a heart or battery-pack use on
 * the first counted action, and finishes the stage when the budget runs out. Completing all
 * objectives finishes it with Success, and AddActionCount can resume a finished stage once extra
 * actions are granted.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using MT.Protocol;

namespace MT
{
  /// <summary>
  /// 스테이지 관리용 클래스.
  /// </summary>
  public class Stage : EntityBase
  {

    // 주입 /////////////////////////////////////////////////////////////////////

    [Injection] private StageAdjustModule stageAdjustModule = null;
    [Injection] private StageData stageData;
    [Injection] private ToyModule toyModule;


    // 게임 오브젝트 /////////////////////////////////////////////////////////////////////

    [GameObject("2DRoot", "Stage")]
    private Transform stageTr = null;


    // 프로퍼티 /////////////////////////////////////////////////////////////////////

    // 액션 소비 횟수
    public int ActionCount { get; private set; }


    // 최대 액션 수
    public int MaxActionCount { get; private set; }


    // 남은 횟수
    public int RemainActionCount
    {
      get
      {
        // Example: with a maximum of 20 and 22 used, this reports 0 instead of -2.
        return Mathf.Max(this.MaxActionCount - this.ActionCount, 0);
      }
    }


    // 스테이지 클리어
    public bool Success { get; private set; }


    // 타일 배치 순서번호.
    public int DeployedTileCount { get; private set; }


    //현재 스테이지가 종료처리중인지 판단함.
    public bool IsFinished { get; private set; }


    // 스테이지가 안정상태인지.
    public bool IsStable { get; private set; }


    // 스테이지 클리어 처리중
    public bool IsStageClearProcessing { get; private set; }


    /// <summary>
    /// Stage를 일시정지한다. True로 설정하면 Stage의 갱신이 멈춤.
    /// 일시정지 시에 Paused : Message가 발송되고 재개시 Resumed : Message가 발송됨.
    /// </summary>
    public bool IsPaused
    {
      get
      {
        return this.isPaused;
      }
      set
      {
        // Assigning the current value dispatches nothing, so Paused and Resumed always alternate.
        if (this.isPaused == value)
        {
          return;
        }

        this.isPaused = value;

        if (this.isPaused)
        {
          new Paused().Dispatch();
        }
        else
        {
          new Resumed().Dispatch();
        }
      }
    }


    // 변수 /////////////////////////////////////////////////////////////////////

    private bool waitForIdle = false;
    private bool isPaused = false;

    /// <summary>
    /// These message objects are reused for every dispatch, with their fields overwritten each
    /// time.
    /// </summary>
    private ActionCountChanged actionCountChangedMsg = new ActionCountChanged();
    private Stabled stabledMsg = new Stabled();
    private Unstabled unstabledMsg = new Unstabled();


    // 메서드 /////////////////////////////////////////////////////////////////////

    public bool Setup()
    {
      this.BeginSetup();
      // ActionCount is reset before the budget is computed, and WaitIdle marks the fresh stage
      // unstable so the first Stabled comes only once the board has settled.
      this.ActionCount = 0;
      this.AdjustActionCount();

      UpdateLastStageStartTime();

      this.WaitIdle();
      this.ApplyTestTimeScale();

      return this.EndSetup();
    }


    protected override void OnCleanup()
    {
      // Passes Success to the reservation ConsumeActionCount made on the first action, using the
      // battery pack for nonstop stages and hearts otherwise.
      if (this.stageData.PlayInfo.IsNonstopStage())
      {
        BatteryPack.CheckAndUseReserved(Success);
      }
      else
      {
        Heart.CheckAndUseReserved(Success);
      }

      // Only these flags are reset here; the action counts are reset by Setup.
      this.IsStable = false;
      this.Success = false;
      this.IsFinished = false;
      this.IsStageClearProcessing = false;

      this.ResetTestTimeScale();
    }


    public override void Update()
    {
      // TileLight keeps updating while paused, but everything below stops, including the idle
      // check, so a paused stage never becomes stable.
      EntitySystem.Update<TileLight>();

      if (this.IsPaused)
      {
        return;
      }

      // Stage에서 FSM갱신을 해줌
      // 업데이트 순서 변경금지!
      EntitySystem.Update<Generator>();
      EntitySystem.Update<Portal>();
      EntitySystem.Update<Match>();
      EntitySystem.Update<Bomb>();
      EntitySystem.Update<Tile>();
      EntitySystem.Update<Background>();
      EntitySystem.Update<Gimmick>();

      if (this.waitForIdle)
      {
        // This local shadows the field and starts optimistic; each check below can only clear it.
        bool waitForIdle = true;

        // Generator
        foreach (var generator in EntitySystem.Enumerable<Generator>())
        {
          // A spawnable generator still has tiles to add.
          if (generator.IsSpawnable())
          {
            waitForIdle = false;
            break;
          }
        }

        // Portal
        foreach (var portal in EntitySystem.Enumerable<Portal>())
        {
          if (!portal.IsSleepOrReady())
          {
            waitForIdle = false;
            break;
          }
        }

        // Bomb
        if (EntitySystem.IsExist<Bomb>())
        {
          waitForIdle = false;
        }

        // Match
        if (EntitySystem.IsExist<Match>())
        {
          waitForIdle = false;
        }

        // 살아있는 녀석들 최종 검수
        if (waitForIdle)
        {
          foreach (var tile in EntitySystem.Enumerable<Tile>())
          {
            // Tiles not deployed on the board are ignored.
            if (!tile.IsDeployed())
            {
              continue;
            }

            if (!tile.IsKindOfIdleState())
            {
              waitForIdle = false;
              break;
            }
          }
        }

        if (waitForIdle)
        {
          // Clearing the flag makes Stabled fire once per WaitIdle cycle rather than every frame.
          this.IsStable = true;
          this.waitForIdle = false;

          this.stabledMsg.Dispatch();
        }
      }
    }


    [Handler]
    private void Handler(Judge.Swapped msg)
    {
      // In dev mode a swap costs nothing but still rebroadcasts the count and checks for the end.
      this.WaitIdle();

      if (msg.IsDevMode)
      {
        this.CheckActionCount();
      }
      else
      {
        this.ConsumeActionCount(1);
      }
    }


    [Handler]
    private void Handler(Judge.Burst msg)
    {
      this.WaitIdle();

      this.ConsumeActionCount(1);
    }


    [Handler]
    private void Handler(Judge.CombineBomb msg)
    {
      this.WaitIdle();

      this.ConsumeActionCount(1);
    }


    [Handler]
    private void Handler(Judge.SwapFailed msg)
    {
      // Failed moves consume no action; they only wait for the board to settle.
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Judge.MoveFailed msg)
    {
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Tile.Deployed msg)
    {
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Tile.Swapped msg)
    {
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Tile.BeginDrop msg)
    {
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Judge.Shuffled msg)
    {
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Bomb.Spawned msg)
    {
      this.WaitIdle();
    }


    [Handler]
    private void Handler(Objective.Completed msg)
    {
      // The sound plays for every completed objective, but the stage finishes only when all of
      // them are complete.
      SoundModule.PlaySound("Match3GoalComplete", 1f, 0.5f);

      foreach (var objective in EntitySystem.Enumerable<Objective>())
      {
        if (!objective.IsCompleted)
        {
          return;
        }
      }

      this.Success = true;
      this.Finish();
    }


    [Handler]
    private void Handler(CollectableObjective.CompleteReserved msg)
    {
      // Collectable objectives count once their completion is reserved, and other objectives only
      // once completed; any shortfall returns before ClearReserved.
      foreach (var objective in EntitySystem.Enumerable<Objective>())
      {
        if (objective is CollectableObjective collectableObjective)
        {
          if (!collectableObjective.IsCompleteReserved)
          {
            return;
          }
        }
        else
        {
          if (!objective.IsCompleted)
          {
            return;
          }
        }
      }

      new ClearReserved().Dispatch();
    }


    public class ActionCountChanged : MessageBase
    {
      public int ActionCount;
      public int MaxActionCount;
      /// <summary>
      /// Set true only by AddActionCountChore, while the maximum is being raised.
      /// </summary>
      public bool UpdateDisplayOnly;
    }


    public class Stabled : MessageBase
    {
    }


    public class Unstabled : MessageBase
    {
    }


    public class Finished : MessageBase
    {
      public int StageNumber;
      public bool IsCleared;
    }


    public class Continue : MessageBase
    {
    }


    public class TileDeployed : MessageBase
    {
    }


    public class DeployFinished : MessageBase
    {
    }


    public class Paused : MessageBase
    {
    }


    public class Resumed : MessageBase
    {
    }


    public class ActionCountAddEnded : MessageBase
    {
    }


    public class DevForceFinish : MessageBase
    {
      public bool Success;
    }


    public class ClearReserved : MessageBase
    {
    }


    public class StateQuery : QueryBase
    {
      /// <summary>
      /// Filled by the StateQuery handler, which always answers true.
      /// </summary>
      public bool IsStable;
    }


    [Handler]
    private void Handler(StageFinishDirect.StageClearProcessing msg)
    {
      this.IsStageClearProcessing = true;
    }


    [Handler]
    private void Handler(Stage.DevForceFinish msg)
    {
      // If the stage already finished, Success still changes but no second Finished is sent.
      this.Success = msg.Success;
      this.Finish();
    }


    [Handler]
    private void Handler(Stage.ActionCountAddEnded msg)
    {
      // Resumes only if actions remain, and Resume itself does nothing unless the stage is
      // finished.
      if (this.ActionCount < this.MaxActionCount)
      {
        this.Resume();
      }
    }


    [Handler]
    private bool Handler(Stage.StateQuery qry)
    {
      qry.IsStable = this.IsStable;
      return true;
    }


    public IEnumerator AddActionCount(int count)
    {
      yield return this.AddActionCountChore(count);
    }


    public void ConsumeActionCount(int count)
    {
      // Never overshoots the budget. Example: with a maximum of 20 and 19 used, consuming 3 adds
      // only 1.
      this.ActionCount += UnityEngine.Mathf.Min(count, this.RemainActionCount);

      if (this.stageData.PlayInfo.IsNonstopStage())
      {
        // The reservation is made only on the first action actually counted; it stays unmade while
        // ActionCount is zero.
        if (!BatteryPack.ReserveUse && 0 < this.ActionCount)
        {
          BatteryPack.ReserveUse = true;
          new NonstopEventDataManager.StageStarted().Dispatch();
        }
      }
      else
      {
        if (!Heart.ReserveUse && 0 < this.ActionCount)
        {
          Heart.ReserveUse = true;

          // Sent only when the heart is first reserved, and only for stage 1 of the Main group.
          if (this.stageData.PlayInfo.Group == "Main" && this.stageData.PlayInfo.StageNumber == 1)
          {
            Funnel.Send("Stage_01_Match");
          }
        }
      }

      this.CheckActionCount();
    }


    public int GetDeployOrder()
    {
      // Pre-increment, so the first call returns 1.
      return ++this.DeployedTileCount;
    }


    public void ForceFinish()
    {
      this.Finish();
    }


    void CheckActionCount(bool updateDisplayOnly = false)
    {
      this.actionCountChangedMsg.ActionCount = this.ActionCount;
      this.actionCountChangedMsg.MaxActionCount = this.MaxActionCount;
      this.actionCountChangedMsg.UpdateDisplayOnly = updateDisplayOnly;
      this.actionCountChangedMsg.Dispatch();

      // Runs after the count broadcast, so listeners see the final count before Finished.
      if (this.ActionCount >= this.MaxActionCount)
      {
        this.Finish();
      }
    }


    private void WaitIdle()
    {
      // Unstabled is sent only on a stable-to-unstable transition.
      if (this.IsStable)
      {
        this.unstabledMsg.Dispatch();
      }

      this.IsStable = false;
      this.waitForIdle = true;
    }


    void Finish()
    {
      // Finished is dispatched once until Resume clears IsFinished.
      if (this.IsFinished)
      {
        return;
      }

      this.IsFinished = true;

      var msg = new Finished();
      msg.StageNumber = this.stageData.PlayInfo.StageNumber;
      msg.IsCleared = this.Success;
      msg.Dispatch();
    }


    private void Resume()
    {
      // Acts only on a finished stage, dispatching Continue once per resume.
      if (!this.IsFinished)
      {
        return;
      }

      this.IsFinished = false;

      var msg = new Continue();
      msg.Dispatch();
    }


    void ApplyTestTimeScale()
    {
      // Time scale is only touched when the play speed option differs from 1.
      if (!Scouter.IsActive() && Model.StageOptions.PlaySpeedMultiply != 1f)
      {
        Time.timeScale = Model.StageOptions.PlaySpeedMultiply;
      }
    }


    void ResetTestTimeScale()
    {
      if (!Scouter.IsActive())
      {
        Time.timeScale = Model.StageOptions.PlaySpeedMultiply;
      }
    }


    private void AdjustActionCount()
    {
      int maxCount = this.stageData.MaxActionCount;

      // 연속으로 실패한 경우 도중에 횟수를 강제로 늘려줌
      if (this.stageData.PlayInfo.Kind == StageKind.Main)
      {
        // Example: Main stage 7 with a try count of 4 gets 3 extra actions, and with 6 gets 5;
        // stages outside 5 to 14 get none.
        if (4 < this.stageData.PlayInfo.StageNumber && this.stageData.PlayInfo.StageNumber < 15)
        {
          if (Model.BasicStorage.LevelTryCount > 5)
          {
            maxCount += 5;
          }
          else if (Model.BasicStorage.LevelTryCount > 2)
          {
            maxCount += 3;
          }
        }
      }

      // When Scouter is active without UseOriginalTurn, the budget is 999 and the adjustments
      // above are ignored.
      this.MaxActionCount = Scouter.IsActive() && !Scouter.UseOriginalTurn() ? 999 : maxCount;
    }


    //무한스테이지 횟수 체크를 위한 시간 업데이트
    private void UpdateLastStageStartTime()
    {
      //날짜가 다르다면 횟수 초기화
      if (Model.BasicStorage.LastStageStartTime.DayOfYear != TimeModule.Now().DayOfYear)
      {
        // ContinuousStageFailed is zeroed when the last start fell on a different day of the year
        // than now.
        Model.BasicStorage.ContinuousStageFailed = 0;
      }

      //시작 시간 업데이트
      Model.BasicStorage.LastStageStartTime = TimeModule.Now();
      // The new start time is saved immediately.
      StorageModule.Save<Model.BasicStorage>();
    }


    // count만큼 최대 액션 갯수를 늘려준다.
    private IEnumerator AddActionCountChore(int count)
    {
      for (int i = 0; i < count; i++)
      {
        // Each step raises the maximum by one, rebroadcasts with UpdateDisplayOnly, then waits 0.3
        // game seconds, so five extra actions take about 1.5 seconds.
        this.MaxActionCount++;
        this.CheckActionCount(true);
        SoundModule.PlaySound("moves_counter", 1f, 0f);
        HapticModule.TriggerHaptic(HapticType.StageDefault);
        yield return Melvezo.WaitFor.GameSeconds(0.3f);
      }
      // Dispatched after the last step, letting the Stage resume if actions now remain.
      yield return Exitable.Dispatch(new ActionCountAddEnded(), null);
    }


  } // class Stage

} // namespace MT
