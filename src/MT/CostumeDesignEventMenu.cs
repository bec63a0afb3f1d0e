/*
 * Shows a town menu slot button while the costume design event is in progress. Clicking it asks
 * the event module to display its dialog manually and waits for the reply. Visibility is
 * re-evaluated when an event of this module's type starts or finishes. While the entry is visible,
 * a chore rewrites the countdown label every game second and stops once the entry is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class CostumeDesignEventMenu : MenuSlotEntity
	{
		[Prefab("Town/Menu/MakingCostumeDesign", null, null, ChildPath = "Timer/Text")]
		private Text timerText;
		
		[Prefab("Town/Menu/MakingCostumeDesign", "UIRoot/TownMenuCanvas", "MakingCostumeDesign")]
		public override RectTransform RectTr { get; protected set; }
		
		[Prefab("Town/Menu/MakingCostumeDesign", null, null)]
		public override Button Button { get; protected set; }

		[Injection]
		private CostumeDesignEventModule eventModule;

		[Managed]
		private Chore timerChore;

		protected override bool OnSetup()
		{
			// Cancels any running timer first, so each evaluation leaves at most one timer chore,
			// and none when the entry is not shown.
			CheckVisibleCondition = value =>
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
			CheckVisibleCondition = null;
			base.OnCleanup();
		}

		[Handler("TownMenuCanvas/MakingCostumeDesign", ChoreScheme.Single)]
		private IEnumerator Handler(InputAssistant.Clicked msg)
		{
			// Clicks on a hidden entry are ignored before any sound or request.
			if (!IsVisible)
				yield break;
			
			SoundModule.PlaySound("ButtonClick", 1f, 0f);

			var displayReq = new EventModule.DisplayDialogRequest { Manual = true };
			// Runs as a coroutine so it can wait on the module's reply to the display request.
			yield return WaitFor.Reply(displayReq, eventModule);
		}

		[Handler]
		private void Handler(EventModule.EventStarted msg)
		{
			// Start and finish messages from other event kinds are ignored.
			if (msg.Event is CostumeDesignEventModule)
				RefreshVisible();
		}

		[Handler]
		private void Handler(EventModule.EventFinished msg)
		{
			if (msg.Event is CostumeDesignEventModule)
				RefreshVisible();
		}

		private IEnumerator TimerChore()
		{
			// IsVisible is checked once per second, so the label may update one more time after
			// the entry is hidden.
			while (IsVisible)
			{
				UpdateView();
				yield return WaitFor.GameSeconds(1);
			}
		}

		public override float GetPriority()
		{
			// Same scale as the other slot entries: 24 hours remaining gives 976, so less time
			// left means a higher priority.
			return 1000 - (float)eventModule.RemainTime.TotalHours;
		}

		public override bool IsDisplayable()
		{
			return eventModule.IsEventInProgress;
		}


		private void UpdateView()
		{
			var remainTime = eventModule.RemainTime;
			// A zero or negative remaining time shows the localized end title instead of a
			// countdown.
			if (remainTime > System.TimeSpan.Zero)
				timerText.SetLocalizedTimeSpan(remainTime);
			else
				timerText.SetLocalizedText("desc_timeEndTitle");
		}
	}
}
