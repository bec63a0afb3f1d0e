/*
 * Drives the butterfly-collecting event slot on the town menu. Each visibility check restarts a
 * once-per-second timer chore, which repaints the slot and clears the event once it has ended.
 * StateChanged messages repaint it immediately. A click opens the event dialog. UpdateView
 * switches between a progress gauge during Enter and a countdown or end label during Ranking and
 * Reward.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
  public class ButterflyCollectingEventMenu : MenuSlotEntity
  {
    #region Scene Objects
    [Prefab("Town/Menu/ButterflyCollection", "UIRoot/TownMenuCanvas", "ButterflyCollection")]
    public override RectTransform RectTr { get; protected set; }

    [Prefab("Town/Menu/ButterflyCollection")]
    public override Button Button { get; protected set; }

    [Prefab("Town/Menu/ButterflyCollection", ChildPath = "ProgressBar")]
    RectTransform progressTr = null;
    [Prefab("Town/Menu/ButterflyCollection", ChildPath = "ProgressBar/Gauge_0")]
    Image progressImage = null;
    [Prefab("Town/Menu/ButterflyCollection", ChildPath = "ProgressBar/Text")]
    Text progressText = null;

    [Prefab("Town/Menu/ButterflyCollection", ChildPath = "Timer")]
    RectTransform timerTr = null;
    [Prefab("Town/Menu/ButterflyCollection", ChildPath = "Timer/Text")]
    Text timerText = null;
    #endregion Scene Objects

    #region Context
    [Injection]
    ButterflyCollectingEventModule eventModule = null;
    [Injection]
    TimeModule timeModule = null;

    [Managed]
    Chore timerChore = null;
    #endregion Context

    #region Implements
    protected override bool OnSetup()
    {
      // Every evaluation first cleans up any running timer chore, so at most one chore exists at a
      // time. A new one starts only when the slot is both requested visible and displayable, and
      // the returned flag is the resulting visibility.
      CheckVisibleCondition = (value) =>
      {
        Smart.Cleanup(ref timerChore);
        if (value && IsDisplayable())
        {
          timerChore = Chore.Execute(TimerChore);
          return true;
        }
        return false;
      };
      return base.OnSetup();
    }

    protected override void OnCleanup()
    {
      // Drops the delegate so its captured chore logic cannot run after cleanup.
      CheckVisibleCondition = null;
      base.OnCleanup();
    }

    [Handler("TownMenuCanvas/ButterflyCollection")]
    IEnumerator Handler(InputAssistant.Clicked msg)
    {
      if (IsVisible == false)
        yield break;

      SoundModule.PlaySound("ButtonClick");
      // Manual = true marks the dialog as opened by the player's tap. The coroutine then waits
      // until the request is replied to.
      var req = new ButterflyCollectingEventModule.OpenDialogReq() { Manual = true };
      yield return WaitFor.Reply(req, null);
    }

    [Handler]
    void Handler(ButterflyCollectingEventModule.StateChanged msg)
    {
      var eventState = eventModule.GetEventState();
      UpdateView(eventState);
    }
    #endregion Implements

    IEnumerator TimerChore()
    {
      // Ends on its own once the slot is hidden or the event is no longer activated, so it needs
      // no explicit stop in those cases.
      while (IsVisible && eventModule.IsEventActivated())
      {
        var eventState = eventModule.GetEventState();
        UpdateView(eventState);

        // When the event reaches Ended, the chore clears it and asks for a visibility refresh.
        // IsDisplayable is false for Ended, so that refresh cannot restart the chore.
        if (eventState == ButterflyCollectingEventModule.State.Ended)
        {
          eventModule.TryClearEvent();
          RefreshVisible();
        }

        // Counts game seconds, so the countdown text advances once per second.
        yield return WaitFor.GameSeconds(1);
      }
    }

    public override float GetPriority()
    {
      // Priority grows as the event end nears. For example, 24 hours left gives 1000 - 24 = 976
      // and 2 hours left gives 998. Once the end has passed the time left is negative, which
      // pushes the priority above 1000.
      var eventTimeLeft = eventModule.EventEndDateUtc - timeModule.UniversalTime;
      return 1000f - (float)eventTimeLeft.TotalHours;
    }

    public override bool IsDisplayable()
    {
      var eventState = eventModule.GetEventState();
      return eventState != ButterflyCollectingEventModule.State.Closed
        && eventState != ButterflyCollectingEventModule.State.Ended;
    }

    void UpdateView(ButterflyCollectingEventModule.State eventState)
    {
      // Closed and Ended have no view. The slot is not displayable in those states, so the widgets
      // keep whatever they last showed.
      if (eventState == ButterflyCollectingEventModule.State.Closed || eventState == ButterflyCollectingEventModule.State.Ended)
        return;

      progressTr.SetActive(eventState == ButterflyCollectingEventModule.State.Enter);
      timerTr.SetActive(eventState == ButterflyCollectingEventModule.State.Ranking || eventState == ButterflyCollectingEventModule.State.Reward);
      if (eventState == ButterflyCollectingEventModule.State.Enter)
      {
        // The result is clamped to 0..1 whatever the collected count is.
        var ratio01 = Mathf.Clamp01(Number.Proportion(0, eventModule.CollectedCount, 10, 0, 1));
        // A ratio of 0.5 gives a fill of about 0.574.
        progressImage.fillAmount = Mathf.Pow(ratio01, 0.8f); // ease in
        // The percentage is floored, so a ratio of 0.567 shows "56 %" and only a full ratio shows
        // 100.
        progressText.SetText($"{(Mathf.FloorToInt(ratio01 * 100f))} %");
      }
      else if (eventState == ButterflyCollectingEventModule.State.Ranking)
      {
        var endIsIn = eventModule.EventEndDateUtc - timeModule.UniversalTime;
        // Recomputed on every chore tick, so the text counts down once per second.
        timerText.SetLocalizedTimeSpan(endIsIn);
      }
      else if (eventState == ButterflyCollectingEventModule.State.Reward)
      {
        timerText.SetLocalizedText("desc_timeEndTitle");
      }
    }
  }
}
