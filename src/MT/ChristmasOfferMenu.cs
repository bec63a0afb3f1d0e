/*
 * Shows a town menu slot button while one specific limited special offer is on sale, with a
 * countdown label, and opens that offer when clicked. Setup installs a visibility check that, when
 * it passes, restarts a timer chore that refreshes the label every game second. Offer begin and
 * end messages re-run that check. When the remaining-time text comes back empty, the timer hides
 * the label, dispatches an expiry message and stops.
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
	public class ChristmasOfferMenu : MenuSlotEntity
	{
		[Injection]
		private SpecialOfferModule specialOfferModule;

		[Prefab("Town/Menu/ChristmasOffer", "UIRoot/TownMenuCanvas", "ChristmasOffer")]
		public override RectTransform RectTr { get; protected set; }

		[Prefab("Town/Menu/ChristmasOffer", null, null)]
		public override Button Button { get; protected set; }

		[Prefab("Town/Menu/ChristmasOffer", null, null, ChildPath = "Timer/Text")]
		public Text TimeText { get; protected set; }

		[Managed]
		private Chore timerChore;

		protected override bool OnSetup()
		{
			// The check cancels any running timer before deciding, so each evaluation leaves at
			// most one timer chore, and none when it returns false.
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

			// Fills the label once at setup, before any visibility check has run; if the
			// remaining-time text is already empty, this hides the label.
			UpdateTime();

			return base.OnSetup();
		}
		
		protected override void OnCleanup()
		{
			CheckVisibleCondition = null;
			base.OnCleanup();
		}
		
		[Handler("TownMenuCanvas/ChristmasOffer")]
		private void Handler(InputAssistant.Clicked msg)
		{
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
			// Fewer hours left gives a higher priority: 10 hours left gives 990 and 50 hours gives
			// 950, so the offer ending soonest sorts first in a group.
			TimeSpan endTime = specialOfferModule.LimitedOfferEndTime - TimeModule.Now();
			return 1000 - (float)endTime.TotalHours;
		}

		public override bool IsDisplayable()
		{
			// Only the offer whose current id equals this literal counts, and only while an offer
			// is on sale.
			return specialOfferModule.IsLimitedOfferOnSale && specialOfferModule.GetCurrentLimitedOfferId() == "so0005";
		}

		private IEnumerator TimerChore()
		{
			// The label is re-activated here because UpdateTime may have hidden it on an earlier,
			// expired run.
			TimeText.SetActive(true);

			while (true)
			{
				if (!UpdateTime())
				{
					// The expiry message is sent once, and then the loop ends.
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
