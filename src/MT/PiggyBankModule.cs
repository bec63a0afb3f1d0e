/*
 * Runs a time-limited coin-saving offer for one of two in-app products. Its state is the coin
 * balance in StashStorage and the offer timers and flags in BasicStorage. UpdatePiggyBank starts,
 * extends or ends an offer, and AddCoin fills the balance up to the item's ArgMax. The
 * OpenDialogReq handler decides whether to show the purchase dialog. The Purchased and Expired
 * messages both end in Expire, which clears the offer and starts a two-day cooldown before
 * UpdatePiggyBank can pick a new one.
 */
using System;
using System.Collections;
using Melvezo;
using MT;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT
{
	public class PiggyBankModule : Melvezo.Module
	{
		/// <summary>
		/// Injected; GetItem and OpenDialog use it to look up the pay item and store product for
		/// the active product id.
		/// </summary>
		[Melvezo.Injection]
		private BillingModule billingModule;

		public const string TYPE_A_PID = "com.cyletix.melvezo.runwaystory_0041_piggybank";
		public const string TYPE_B_PID = "com.cyletix.melvezo.runwaystory_0042_piggybank";

		/// <summary>
		/// Balance before, and amount actually added by, the most recent AddCoin; both are reset to
		/// 0 on registration.
		/// </summary>
		public int LastCurrentCoin { get; protected set; }
		public int LastAddedCoin { get; protected set; }

		/// <summary>
		/// Set when AddCoin crosses the item's ArgMin and cleared when the dialog opens; it lives
		/// only in memory, so it is lost on restart.
		/// </summary>
		private bool isPurchaseActivated = false;

		public class Purchased : Melvezo.MessageBase
		{
		}
		
		public class OpenDialogReq : Melvezo.SuccessRequestBase
		{
			/// <summary>
			/// Update runs UpdatePiggyBank before the open check, NotOpen suppresses the dialog,
			/// and FromButton forces it open.
			/// </summary>
			public bool Update = false;
			public bool NotOpen = false;
			public bool FromButton = false;
		}

		public class Expired : Melvezo.MessageBase
		{
		}
		
		public class OfferBegined : Melvezo.MessageBase
		{
		}
		
		/// <summary>
		/// The balance is kept in StashStorage rather than BasicStorage and reads as 0 when never
		/// set.
		/// </summary>
		public static int CurrentCoin
		{
			get => StashStorage.GetInt("PIGGY_BANK", 0);
			set => StashStorage.SetInt("PIGGY_BANK", value);
		}
		
		public override void OnRegistered()
		{
			this.LastCurrentCoin = 0;
			this.LastAddedCoin = 0;
		}

		public override void OnUnregistering()
		{
		}

		[Melvezo.RequestHandler(Melvezo.ChoreScheme.Single)]
		private IEnumerator Handler(OpenDialogReq req) 
		{
			// The dialog needs an active product and no NotOpen. It then opens on a button press,
			// after ArgMin was crossed, when the bank is full and the last auto popup is over 30
			// minutes old, or on a new calendar day. For example, with a full bank last shown at
			// 10:00 today, it opens from 10:31 on. Success is set only when the dialog opens, but
			// Reply is always sent.
			if (req.Update)
			{
				UpdatePiggyBank();
			}
			
			var now = Now();
			if (BasicStorage.PiggyBankProductId.IsNullOrEmpty() == false && req.NotOpen == false)
			{
				if (req.FromButton == true
					|| isPurchaseActivated == true
					|| (GetItem() != null && GetItem().ArgMax == CurrentCoin && BasicStorage.LastPiggyBankAutoPopupTime.AddMinutes(30) < now)
					|| BasicStorage.LastPiggyBankAutoPopupTime.Year != now.Year
					|| BasicStorage.LastPiggyBankAutoPopupTime.DayOfYear != now.DayOfYear)
				{
					isPurchaseActivated = false;
					yield return OpenDialog();
					
					req.Success = true;
				}
			}
			
			req.Reply();
		}

		[Melvezo.Handler]
		private void Handler(Purchased msg)
		{
			// Zeroes the balance, and for the A product records a sell-out so IsOfferA never
			// offers A again, before ending the offer.
			CurrentCoin = 0;
			if (BasicStorage.PiggyBankProductId == TYPE_A_PID)
			{
				BasicStorage.IsPiggyBankASoldOut = true;
				StorageModule.Save<BasicStorage>();
			}
			Expire();
		}
		
		[Melvezo.Handler]
		private void Handler(Expired msg)
		{
			Expire();
		}

		[Melvezo.DevCommand("INAPP & TOY", "돼지저금통 초기화")]
		private void ClearPiggyBankDev()
		{
			CurrentCoin = 0;
			BasicStorage.PiggyBankProductId = string.Empty;
			BasicStorage.NextPiggyBankTime = DateTime.MinValue;
			BasicStorage.LastPiggyBankAutoPopupTime = DateTime.MinValue;
			BasicStorage.PiggyBankExpireTime = DateTime.MinValue;
			BasicStorage.IsPiggyBankASoldOut = false;
			BasicStorage.IsPiggyBankATimerInitialized = false;
			BasicStorage.IsPiggyBankBTimerInitialized = false;
			BasicStorage.IsFullPiggyBankPopupped = false;
			StorageModule.Save<BasicStorage>();

			new PiggyBankMenu.UpdateVisible().Dispatch();
		}
		
		[Melvezo.DevCommand("INAPP & TOY", "돼지저금통 받기시도")]
		private void ReceivePiggyBankDev()
		{
			UpdatePiggyBank();
		}
		
		[Melvezo.DevCommand("INAPP & TOY", "돼지저금통 코인수정")]
		private IEnumerator SetCurrentCoin()
		{
			var dialog = InputDialog.Show("돼지저금통 코인", "변경 코인값", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();
			
			if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			var item = GetItem();
			if (item == null)
			{
				yield break;
			}

			// Typed values outside 0..ArgMax are clamped, so 99999 with an ArgMax of 5000 stores
			// 5000.
			CurrentCoin = Mathf.Clamp(dialog.Input.ToInt(), 0, item.ArgMax);
		}
		
		[Melvezo.DevCommand("INAPP & TOY", "돼지저금통 채우기 연출")]
		private IEnumerator PiggyBankShowTest()
		{
			var dialog = InputDialog.Show("돼지저금통 연출", "Min,Max,Cur,Add", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();

			if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}
			var inputs = dialog.Input.Split(',');

			if (inputs.Length != 4)
			{
				yield break;
			}

			// Max is forced to at least min+2000, cur into 0..max and add to the room left. For
			// example, "3000,4000,4800,500" gives max 5000, cur 4800 and add 200.
			var min = inputs[0].ToInt(3000);
			var max = Mathf.Max(min + 2000, inputs[1].ToInt(5000));
			var cur = Mathf.Clamp(inputs[2].ToInt(min), 0, max);
			var add = Mathf.Min(inputs[3].ToInt(100), max - cur);

			PiggyBankResultDialog.Show(min, max, cur, add, DialogOptions.NoBackground);
		}

		public string GetPid()
		{
			return BasicStorage.PiggyBankProductId;
		}

		public bool IsExpired()
		{
			return BasicStorage.PiggyBankExpireTime < Now();
		}

		public PayItemRow GetItem()
		{
			return billingModule.FindPayItemById(BasicStorage.PiggyBankProductId);
		}

		public void AddCoin(int coin)
		{
			var item = GetItem();
			if (item == null)
			{
				return;
			}

			// The crossing test takes the balance before the multiplier and raw coin. With ArgMin
			// 1000, a balance of 980 plus 30 coins sets the flag; 1010 plus 30 does not.
			if (CurrentCoin < item.ArgMin && item.ArgMin <= CurrentCoin + coin)
			{
				isPurchaseActivated = true;
			}

			LastCurrentCoin = CurrentCoin;

			// Example for B with ArgMax 5000: a balance of 4990 and coin 5 gives addCoin 50, but
			// only 10 is added, so the balance stops at 5000.
			var addCoin = GetAddCoinValue(coin);
			LastAddedCoin = Mathf.Min(item.ArgMax - LastCurrentCoin, addCoin);
			CurrentCoin += LastAddedCoin;
		}

		/// <summary>
		/// Multiplies by 4 for A and 10 for B; with no active product it returns 0, so AddCoin adds
		/// nothing.
		/// </summary>
		public int GetAddCoinValue(int coin)
		{
			if (GetPid() == TYPE_A_PID)
			{
				return coin * 4;
			}
			else if (GetPid() == TYPE_B_PID)
			{
				return coin * 10;
			}
			else
			{
				return 0;
			}
		}
		
		public string GetRemainTimeText()
		{
			// A past expiry triggers UpdatePiggyBank, which may extend or end the offer, and
			// returns empty text this time.
			if (BasicStorage.PiggyBankExpireTime < Now())
			{
				UpdatePiggyBank();
				return string.Empty;
			}
			var span = BasicStorage.PiggyBankExpireTime - Now();
			// Spans longer than 30 days, such as from a very distant expiry, are shown as zero.
			if (span.Ticks < 0 || 30 < span.TotalDays)
			{
				span = TimeSpan.Zero;
			}
			return I18N.GetLocalizedTimeSpan(span);
		}

		/// <summary>
		/// Piecewise easing split at pivot: each side rescales t into its own 0..1 range, applies
		/// t1*2 minus a sine ease, and maps the result back into [0,pivot] or [pivot,1].
		/// </summary>
		public static float PiggyBarEase(float t, float pivot)
		{
			t = Mathf.Clamp(t, 0f, 1f);
			
			if (t < pivot)
			{
				var t1 = t / pivot;
				return (t1 * 2f - Easing.SineIn(t1)) * pivot;
			}
			else
			{
				var t1 = (t - pivot) / (1f - pivot);
				return (t1 * 2f - Easing.SineOut(t1)) * (1 - pivot) + pivot;
			}
		}

		void UpdatePiggyBank()
		{
			// Offers only begin from stage 16.
			if (SyncResources.StageNumber < 16)
			{
				return;
			}
			
			var now = Now();
			// Waits out the cooldown that Expire sets.
			if (now < BasicStorage.NextPiggyBankTime)
			{
				return;
			}

			if (BasicStorage.PiggyBankProductId.IsNullOrEmpty())
			{
				// A is offered only if it was never sold out here or bought; it runs 11 hours, and
				// B runs 6 days.
				if (IsOfferA())
				{
					BasicStorage.PiggyBankProductId = TYPE_A_PID;
					BasicStorage.PiggyBankExpireTime = now.AddHours(11);
					BasicStorage.IsPiggyBankATimerInitialized = true;
					BasicStorage.PiggyBankExpiredCount = 0;

					new OfferBegined().Dispatch();
				}
				else
				{
					BasicStorage.PiggyBankProductId = TYPE_B_PID;
					BasicStorage.PiggyBankExpireTime = now.AddDays(6);
					BasicStorage.IsPiggyBankBTimerInitialized = true;

					new OfferBegined().Dispatch();
				}
			}
			else if (BasicStorage.PiggyBankProductId == TYPE_A_PID)
			{
				// The first A expiry (count 0, or a save without the timer flag) extends A by 6
				// days and clears the popup time, so the next request pops the dialog. The next
				// expiry dispatches Expired.
				if (BasicStorage.PiggyBankExpireTime < now)
				{
					if (BasicStorage.PiggyBankExpiredCount == 0 || BasicStorage.IsPiggyBankATimerInitialized == false)
					{
						BasicStorage.PiggyBankExpireTime = now.AddDays(6);
						BasicStorage.PiggyBankExpiredCount = 1;
						BasicStorage.LastPiggyBankAutoPopupTime = DateTime.MinValue;

						new PiggyBankMenu.UpdateVisible().Dispatch();
					}
					else if (BasicStorage.PiggyBankExpiredCount == 1)
					{
						new Expired().Dispatch();
					}
				}
			}
			else if (BasicStorage.PiggyBankProductId == TYPE_B_PID)
			{
				// Saves lacking the B timer flag get a fresh 6-day window instead of expiring at
				// once.
				if (BasicStorage.IsPiggyBankBTimerInitialized == false)
				{
					BasicStorage.PiggyBankExpireTime = now.AddDays(6);
					BasicStorage.IsPiggyBankBTimerInitialized = true;
				}

				if (BasicStorage.PiggyBankExpireTime < now)
				{
					new Expired().Dispatch();
				}
			}

			StorageModule.Save<BasicStorage>();
			new PiggyBankMenu.UpdateVisible().Dispatch();
		}

		private bool IsOfferA()
		{
			return BasicStorage.IsPiggyBankASoldOut == false
				&& SyncResources.InAppPayInfo.BoughtIds.Contains(TYPE_A_PID) == false;
		}

		private IEnumerator OpenDialog()
		{
			var pid = BasicStorage.PiggyBankProductId;
			var product = billingModule.FindProductById(pid);
			var item = billingModule.FindPayItemById(pid);
			// Uses the store's localized price when the product is found, otherwise the pay item's
			// price with a dollar sign.
			var price = product == null ? "$" + item.Price : product.LocalizedPrice;
			var showProgressBar = true;

			BasicStorage.LastPiggyBankAutoPopupTime = Now();
			StorageModule.Save<BasicStorage>();
			
			// The first popup with a full bank shows the progress bar and records that; later full
			// popups hide it until Expire clears the flag.
			if (item.ArgMax == CurrentCoin)
			{
				if (BasicStorage.IsFullPiggyBankPopupped)
				{
					showProgressBar = false;
				}
				else
				{
					BasicStorage.IsFullPiggyBankPopupped = true;
					StorageModule.Save<BasicStorage>();
				}
			}
			yield return DialogSequence.BuyPiggyBank(item, CurrentCoin, price, showProgressBar, DialogOptions.AutoCloseChildDialog);
		}

		private DateTime Now()
		{
			// Every time check here goes through this, so the developer offset shifts expiry,
			// cooldown and popup timing together.
			return TimeModule.Now() + BasicStorage.TimeAdjustForDev;
		}

		private void Expire()
		{
			// Clearing the product id lets UpdatePiggyBank choose a new offer once the two days
			// pass; the coin balance is left as is, and only the Purchased handler zeroes it.
			BasicStorage.NextPiggyBankTime = Now().AddDays(2);
			BasicStorage.PiggyBankProductId = String.Empty;
			BasicStorage.IsFullPiggyBankPopupped = false;
			StorageModule.Save<BasicStorage>();

			new PiggyBankMenu.UpdateVisible().Dispatch();
		}
	}
}
