/*
 * Town menu button for game settings. A click while visible plays a sound, dispatches the menu's
 * selected message and asks the settings dialog to show. The button is hidden directly when a town
 * tutorial other than the drag-chapter one begins, unless the popup sequence has ended, and it is
 * shown again when a tutorial ends. Show and Hide snap between x -52 and 140, and the animations
 * move between the same two positions.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class GameSettingMenu : MenuEntity
	{
		[SceneObject("UIRoot/TownMenuCanvas/GameSetting")]
		public override RectTransform RectTr { get; protected set; }

		[SceneObject("UIRoot/TownMenuCanvas/GameSetting")]
		public override Button Button { get; protected set; }

		public override MenuType MenuType => MenuType.GameSetting;

		protected override bool OnSetup()
		{
			return base.OnSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
		}

		[Handler("TownMenuCanvas/GameSetting", ChoreScheme.Single)]
		private IEnumerator Handler(InputAssistant.Clicked msg)
		{
			if (!IsVisible)
				yield break;

			SoundModule.PlaySound("ButtonClick", 1f, 0f);

			this.SelectedMsg.Dispatch();
			
			new GameSettingDialog.DialogShowCall().Dispatch();
		}
		
		[Handler]
		private void Handler(TownTutorial.Begin msg)
		{
			// Once the town popup sequence has ended, a tutorial beginning no longer hides the
			// button.
			if (TownPopupSequenceModule.IsSequenceEnd())
				return;
			
			if (msg.Kind != TownTutorial.Kind.DragChapter)
			{
				SetActiveDirectly(false);
			}
		}
		
		[Handler]
		private void Handler(TownTutorial.End msg)
		{
			SetActiveDirectly(true);
		}
		
		public void SetActiveDirectly(bool status)
		{
			// Does nothing while the menu is not visible, so a tutorial end cannot activate a
			// hidden menu.
			if (!IsVisible)
				return;

			RectTr.SetActive(status);
		}
		
		protected override void Show()
		{
			// -52 is the on-screen x and 140 the off-screen x, matching the animation values
			// below.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-52);
		}

		protected override void Hide()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(140);
		}
		
		protected override IEnumerator ShowAnimation()
		{
			var originPosX = -52;
			var hidePosX = 140;
			
			var from = RectTr.anchoredPosition.OverrideX(hidePosX);
			var to = RectTr.anchoredPosition.OverrideX(originPosX);
			// Slides in over 0.3 seconds of frame time; BackOut passes the target and then
			// settles.
			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);	
			while (!tracker.IsIntervalOver)
			{
				var t = Easing.BackOut(tracker.IntervalRate01);
				// LerpUnclamped keeps the eased values above 1, so the overshoot reaches the
				// screen.
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}

			// The final assignment places the button exactly, since the last frame's rate may stop
			// short of 1.
			RectTr.anchoredPosition = to;
		}

		protected override IEnumerator HideAnimation()
		{
			var originPosX = -52;
			var hidePosX = 140;
			
			var from = RectTr.anchoredPosition.OverrideX(originPosX);
			var to = RectTr.anchoredPosition.OverrideX(hidePosX);
			// Slides out in half the time, 0.15 seconds, at constant speed.
			var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);	
			while (!tracker.IsIntervalOver)
			{
				var t = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = to;
		}
	}
}
