/*
 * Runs the town menu button for the limited offer whose args type is MothersDay. The group's
 * visibility check goes through CheckVisibleCondition, which starts a once-a-second timer chore
 * while the slot is shown. Offer begin and end messages ask the group to lay the slots out again,
 * and a click opens the offer. When the remaining-time text comes back empty, the timer hides its
 * text and dispatches LimitedOfferExpired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using TimeSpan = System.TimeSpan;

namespace MT
{
	public class MothersDayOfferMenu : MenuSlotEntity
	{
		[Injection]
		private SpecialOfferModule specialOfferModule;

		[Prefab("Town/Menu/LimitedCostume_MothersDay", "UIRoot/TownMenuCanvas", "LimitedCostume_MothersDay")]
		public override RectTransform RectTr { get; protected set; }

		[Prefab("Town/Menu/LimitedCostume_MothersDay", null, null)]
		public override Button Button { get; protected set; }

		[Prefab("Town/Menu/LimitedCostume_MothersDay", null, null, ChildPath = "Timer/Text")]
		public Text TimeText { get; protected set; }

		[Managed]
		private Chore timerChore;

		protected override bool OnSetup()
		{
			CheckVisibleCondition = value =>
			{
				// Any running timer is stopped first, so repeated checks never stack timers; a new
				// one starts only when the slot is shown and displayable.
				Smart.Cleanup(ref timerChore);
				if (value && IsDisplayable())
				{
					timerChore = Chore.Execute(TimerChore);
					return true;
				}

				return false;
			};

			// Fills in the remaining time before the first layout; an empty text hides the timer
			// text.
			UpdateTime();

			return base.OnSetup();
		}
		
		protected override void OnCleanup()
		{
			CheckVisibleCondition = null;
			base.OnCleanup();
		}
		
		[Handler("TownMenuCanvas/LimitedCostume_MothersDay")]
		private void Handler(InputAssistant.Clicked msg)
		{
			// A hidden slot can still get a click; it is ignored.
			if (!IsVisible)
				return;
			
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			
			new SpecialOfferModule.OpenLimitedOffer().Dispatch();
		}
		
		[Handler]
		private void Handler(SpecialOfferModule.LimitedOfferBegin msg)
		{
			RefreshVisible();
		}
		
		[Handler]
		private void Handler(SpecialOfferModule.LimitedOfferEnd msg)
		{
			RefreshVisible();
		}

		public override float GetPriority()
		{
			TimeSpan endTime = specialOfferModule.LimitedOfferEndTime - TimeModule.Now();
			// Priority rises as the end nears: 10 hours left gives 990, 2 hours left gives 998.
			return 1000 - (float)endTime.TotalHours;
		}

		public override bool IsDisplayable()
		{
			// Shown only for an offer on sale whose args type is MothersDay; null args mean
			// hidden.
			if (specialOfferModule.IsLimitedOfferOnSale)
			{
				var data = specialOfferModule.GetCurrentLimitedOfferArgs();
				if (data != null && data.Type == "MothersDay")
					return true;
			}
			
			return false;
		}

		private IEnumerator TimerChore()
		{
			TimeText.SetActive(true);

			while (true)
			{
				if (!UpdateTime())
				{
					// Sent once, and the chore ends; it starts again only through a new visibility
					// check.
					new SpecialOfferModule.LimitedOfferExpired().Dispatch();
					yield break;
				}
				
				yield return WaitFor.GameSeconds(1);
			}
		}

		private bool UpdateTime()
		{
			var remainTimeText = specialOfferModule.GetLimitedOfferRemainTimeText();
			if (!remainTimeText.IsNullOrEmpty())
			{
				TimeText.SetText(remainTimeText);
				return true;
			}
			
			TimeText.SetActive(false);
			return false;
		}
	}
}
