/*
 * Status bar widget for battery packs, bound to scene objects by path, that shows the pack count
 * and either the time left on the current charge or a localized full label. It redraws on each
 * BatteryPack.StateUpdated, which the charging loop sends as elapsed seconds change. In track mode
 * it follows BatteryPack.CurrentCount; otherwise it shows a value given to SetTrackMode. A click
 * opens the buy flow only after the town popup sequence has ended.
 */
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class BatteryPackStatus : StatusEntity
    {
    	public bool IsTrackMode { get; private set; }
	    
        [SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus")]
        public override RectTransform RectTr { get; protected set; }
        
        [SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus")]
        public override Button Button { get; protected set; }
        
        [SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/Board/PlusMark")]
        public override RectTransform PlusMarkTr { get; protected set; }
        
        [SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/CountText")]
        Text countText;

        [SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/TimeText")]
        Text timeText;

        [SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/Image")]
        RectTransform batteryPackImageTr;

        const float DEFAULT_TRANSFORM_WIDTH = 180;
        const float EXTENDED_TRANSFORM_WIDTH = 200;
        int batteryPackCount;

        public override StatusType StatusType => StatusType.BatteryPack;
        
        protected override bool OnSetup()
        {
	        DefaultWidth = DEFAULT_TRANSFORM_WIDTH;
	        ExtendedWidth = EXTENDED_TRANSFORM_WIDTH;
	        SetTrackMode(true);
            UpdateValue();

            return base.OnSetup();
        }

        [Handler("PlayerStatusCanvas/BatteryPackStatus", ChoreScheme.Single)]
        System.Collections.IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks on a hidden widget are ignored.
            if (!IsVisible)
                yield break;

	        SoundModule.PlaySound("ButtonClick");
	        SelectedMsg.Dispatch();

	        // The click sound and the selection message still fire while the popup sequence runs;
	        // only the purchase is skipped.
	        if (TownPopupSequenceModule.IsSequenceEnd() == false)
                yield break;
	        
            System.Action funcOnSuccess = () => SoundModule.PlaySound("AddLife");
            yield return BatteryPack.Buy(funcOnSuccess);
        }

        [Handler]
        void Handler(BatteryPack.StateUpdated msg)
        {
            UpdateValue();
        }

        public override RectTransform GetIconTransform()
        {
            return batteryPackImageTr.RectTransform();
        }

        protected override System.Collections.IEnumerator ShowAnimation()
        {
            // Slides in from Y 70 to Y -20 over 0.3 s; BackOut with an unclamped lerp overshoots
            // past the target before settling, and the final assignment lands exactly on it.
            Vector2 from = RectTr.anchoredPosition.OverrideY(70);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
        
        protected override System.Collections.IEnumerator HideAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(-20);
            Vector2 to = RectTr.anchoredPosition.OverrideY(70);

            // Leaves faster, in 0.15 s, moving linearly back to Y 70.
            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        void UpdateValue()
        {
        	// Outside track mode the value from SetTrackMode is kept, so count changes do not
        	// overwrite it.
        	if (IsTrackMode)
        		batteryPackCount = BatteryPack.CurrentCount;
        	
            countText.SetText(batteryPackCount.ToString());
            
            // At five or more the timer text is replaced by the full label.
            if (5 <= batteryPackCount)
            {
                timeText.SetLocalizedText("desc_playerStatusBatteryFull");
            }
            else
            {
                timeText.SetText(BatteryPack.GetChargeRemainTimeString());
            }
        }
        
        public void SetTrackMode(bool isTrackMode, int customValue = 0)
        {
        	IsTrackMode = isTrackMode;
	        // When tracking, customValue is overwritten right away, since UpdateValue then reads
	        // CurrentCount.
	        batteryPackCount = customValue;
	        UpdateValue();
        }

    }
}
