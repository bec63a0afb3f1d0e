/*
 * Drives the Back button on the town menu canvas. Clicks arrive through the handler, which ignores
 * them while the menu is hidden and otherwise plays a click sound and runs the region-specific
 * back action. The button is parked at one of two Y positions, 20 when shown and -140 when hidden.
 * Show, Hide and the two animation coroutines move it between those positions.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
  public class BackMenu : MenuEntity
  {
    [SceneObject("UIRoot/TownMenuCanvas/Back")]
    public override RectTransform RectTr { get; protected set; }

    [SceneObject("UIRoot/TownMenuCanvas/Back")]
    public override Button Button { get; protected set; }

    public override MenuType MenuType => MenuType.Back;

    #region Context
    [Injection]
    TownModule townModule;
    [Injection]
    NonstopEventModule nonstopEventModule;
    #endregion Context

    #region Overriders
    [Handler("TownMenuCanvas/Back")]
    IEnumerator Handler(InputAssistant.Clicked msg)
    {
      if (IsVisible == false)
        yield break;

      SoundModule.PlaySound("ButtonClick");
      yield return ProcessButtonClicked();
    }

    /// <summary>
    /// Instant placement with no animation. It uses the same two Y values that the animations start
    /// and end on.
    /// </summary>
    protected override void Show() => RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
    protected override void Hide() => RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);

    protected override IEnumerator ShowAnimation()
    {
      var from = RectTr.anchoredPosition.OverrideY(-140f);
      var to = RectTr.anchoredPosition.OverrideY(20f);
      // The show slide takes 0.3 seconds of frame time.
      var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
      while (!tracker.IsIntervalOver)
      {
        // BackOut can return values above 1 before settling. LerpUnclamped therefore lets the
        // button overshoot Y 20 briefly before easing back, which gives the bounce.
        var t = Easing.BackOut(tracker.IntervalRate01);
        RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
        yield return WaitFor.Update();
      }
      // The loop stops as soon as the interval is over, possibly short of t = 1, so the button is
      // snapped to the exact end position.
      RectTr.anchoredPosition = to;
    }

    protected override IEnumerator HideAnimation()
    {
      var from = RectTr.anchoredPosition.OverrideY(20f);
      var to = RectTr.anchoredPosition.OverrideY(-140f);
      // Hiding takes half as long as showing (0.15 s) and moves at constant speed with no
      // overshoot.
      var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
      while (!tracker.IsIntervalOver)
      {
        var t = Easing.Linear(tracker.IntervalRate01);
        RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
        yield return WaitFor.Update();
      }
      RectTr.anchoredPosition = to;
    }
    #endregion Overriders

    /// <summary>
    /// Only the "JustinStudio" region has a back action, which leaves the event region. The yield
    /// break skips the log below, so a null ID or any other region falls through and is only
    /// logged.
    /// </summary>
    IEnumerator ProcessButtonClicked()
    {
      var regionId = townModule.GetCurrentRegionId();
      if (regionId != null)
      {
        switch (regionId)
        {
          case "JustinStudio":
            yield return nonstopEventModule.ExitFromEventRegion();
            yield break;
        }
      }

      Debug.Log($"유효하지 않은 지역에서 Back 버튼이 클릭되었습니다. Region ID = {regionId}");
    }
  }
}
