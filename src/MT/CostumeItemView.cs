/*
 * A reusable UI cell that shows one costume in a wardrobe grid and carries its purchase flow.
 * OnSetup parents the cell, reads the sale price, starts the thumbnail load and calls SetState,
 * which sets the collected and unlocked flags and toggles the price, lock, progress and new-mark
 * overlays. A click sends a Selected message to Receiver. The list replies with
 * WardrobeCanvasController.Selected, and selecting an uncollected item a second time opens the buy
 * dialog through CostumeBuyChore. Purchases go through the sync and wardrobe modules and end with
 * SetState(Collected), and OnCleanup can record the costume as seen before the cell is reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.AppState.Stage;
using MT.Common;
using MT.Model;

namespace MT
{
	public class CostumeItemView : ResettableEntity<RectTransform, CostumeItem, CostumeState>
	{
		#region Message declarations
		public class Selected : MessageBase
		{
			public CostumeItemView View;
		}
		#endregion

		#region fields
		/// <summary>
		/// Each field below names a child path of the same Town/CostumeItem prefab; the root
		/// transform is the one OnSetup reparents and activates.
		/// </summary>
		[Prefab("Town/CostumeItem", null, "CostumeItem", RegisterDispatcher=true)]
		RectTransform tr;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "Image")]
		Image image;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "Selected")]
		RectTransform selectedTr;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag")]
		RectTransform priceTagTr;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag")]
		RectTransform lockedTagTr;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag/ProgressBar")]
		RectTransform progressTr;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag/ProgressBar/Gauge_0")]
		Image progressGauge;
		
		[Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag/ProgressBar/Text")]
		Text progressText;
		
		[Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/bgGold")]
		RectTransform bgGold;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/bgEventTicket")]
		RectTransform bgEventTicket;
		
		[Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/bgAdWatch")]
		RectTransform bgAdWatch;
		
		[Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/Text")]
		Text priceText;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "BuyTag")]
		RectTransform buyTagTr;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "BuyTag/Text")]
		Text buyTagText;

		[Prefab("Town/CostumeItem", null, null, ChildPath = "NewMark")]
		RectTransform newMarkTr;

		[Injection]
		WardrobeModule wardrobeModule;

		[Injection]
		SyncReportModule syncModule;

		[Injection]
		TailorClassEventModule tailorClassEventModule;
		
		/// <summary>
		/// OnSetup clears this, so the owner sets it after setup; when it is true, OnCleanup marks
		/// Item as seen for TargetCharacter, so TargetCharacter must be non-null whenever it is
		/// set.
		/// </summary>
		public bool ReserveCostumeSeen;
		/// <summary>
		/// Used for the seen-costume lookups; SetState shows no NewMark while it is null.
		/// </summary>
		public Character TargetCharacter;

		[Injection]
		private AdModule adModule;

		public object Receiver;		// The message(s) sent from CostumItemView are dispatched to Receiver

		// select
		Selected selectedMsg = new Selected();

		[Managed]
		Chore loadImageChore;
		#endregion

		#region properties
		public RectTransform Tr
		{
			get { return tr; }
		}

		public RectTransform NewMarkTr
		{
			get { return newMarkTr; }
		}

		public CostumeItem Item
		{
			get;
			private set;
		}

		public bool IsCollected
		{
			get;
			private set;
		}

		public bool IsUnlocked
		{
			get;
			private set;
		}

		public bool IsSelected
		{
			get;
			private set;
		}

		public CostumeSalePrice Price
		{
			get;
			private set;
		}
		#endregion
		
		#region public methods

		/// <summary>
		/// Price must be read before anything uses Price.Advertisement, so it is read before
		/// SetState's buy tag check.
		/// </summary>
		protected override bool OnSetup(RectTransform parent, CostumeItem costumeItem, CostumeState state)
		{
			this.Item = costumeItem;
			Price = CostumePrice.GetPrice(costumeItem);

			tr.SetParent(parent, false);
			tr.SetActive(true);

			// The thumbnail loads as a separate chore so setup finishes at once; the image stays
			// transparent until the chore fades it in.
			loadImageChore = Chore.Execute(LoadImageChore);
			
			SetState(state);
			
			// Selection always starts cleared, so the first WardrobeCanvasController.Selected for
			// this item only highlights it instead of opening the buy dialog.
			IsSelected = false;
			selectedTr.SetActive(false);

			// Ad-priced items show the ad background and no price number; otherwise the currency
			// is Gold when Gold is positive and event tickets when it is not, e.g. Gold 0 and
			// EventTicket 3 shows the ticket background with "3".
			if (Price.Advertisement == true)
			{
				bgGold.SetActive(false);
				bgEventTicket.SetActive(false);
				bgAdWatch.SetActive(true);
				
				priceText.SetText(string.Empty);
				buyTagText.SetText(I18N.GetText("desc_advertise_13"));
			}
			else
			{
				if (0 < Price.Gold)
				{
					bgGold.SetActive(true);
					bgEventTicket.SetActive(false);
					bgAdWatch.SetActive(false);
					
					priceText.SetText(Price.Gold.ToString());
				}
				else
				{
					bgGold.SetActive(false);
					bgEventTicket.SetActive(true);
					bgAdWatch.SetActive(false);
					
					priceText.SetText(Price.EventTicket.ToString());
				}
				
				buyTagText.SetText(I18N.GetText("btn_costumeBuy"));
			}

			// Cleared so values from the cell's previous use do not carry into OnCleanup.
			TargetCharacter = null;
			ReserveCostumeSeen = false;

			return true;
		}

		protected override void OnCleanup()
		{
			if(ReserveCostumeSeen)
			{
				WardrobeModule.TryAddSeenCostume(TargetCharacter.CharacterId, Item);
				ReserveCostumeSeen = false;
			}

			TargetCharacter = null;
		}

		[Handler("./Collider")]
		void Handler(InputAssistant.PointerClicked msg)
		{
			// Without a Receiver the click is ignored entirely, including the tap sound and
			// haptic.
			if (Receiver == null)
			{
				return;
			}

			SoundModule.PlaySound("ItemTap", 1);
			HapticModule.TriggerHaptic(HapticType.UI);
			
			// One message instance is reused for every click, with View overwritten before each
			// dispatch.
			selectedMsg.View = this;
			selectedMsg.DispatchTo(Receiver);
		}

		[Handler]
		void Handler(WardrobeCanvasController.Selected msg)
		{
			// Selections of other item types leave this cell untouched, so each type keeps its own
			// highlighted cell.
			if (msg.Item.ItemType != Item.ItemType)
			{
				return;
			}

			bool selected = (Item == msg.Item);

			// 최초 선택시 NewMark 해제
			if (selected == true && msg.TargetCharacter == TargetCharacter && newMarkTr.GetActiveSelf() == true)
			{
				// Marks the costume as seen only when the selection is for the same character and
				// the mark is still showing, then asks the canvas to refresh its counts.
				WardrobeModule.TryAddSeenCostume(TargetCharacter.CharacterId, Item);
				newMarkTr.SetActive(false);
				new WardrobeCanvasController.UpdateCountCall().Dispatch();
			}

			// The buy tag appears on the selected uncollected item, and stays on for any unlocked
			// ad-priced item whether it is selected or not.
			bool activeBuyTag = (selected == true && IsCollected == false);
			bool activeAdBuyButton = (IsUnlocked == true && Price.Advertisement == true);

			selectedTr.SetActive(selected);
			buyTagTr.SetActive(activeBuyTag || activeAdBuyButton);

			// IsSelected still holds the previous state here, so the dialog opens only on a repeat
			// selection: the first tap goes from false to true and only highlights, and the second
			// tap sees true and starts CostumeBuyChore.
			if ((IsSelected == true) && (activeBuyTag == true))
			{
				Chore.Execute(CostumeBuyChore);
			}
			IsSelected = selected;
		}

		[Handler]
		void Handler(ClothSelectionCanvasController.SelectionChanged msg)
		{
			// Only the highlight changes here; IsSelected and the buy tag are not updated by this
			// message.
			selectedTr.SetActive(msg.Item == Item);
		}
		#endregion

		#region public methods
		public void SetState(CostumeState state)
		{
			// Both flags come from one state, so at most one is true; Locked and Hidden leave both
			// false.
			IsCollected = (state == CostumeState.Collected);
			IsUnlocked = (state == CostumeState.Unlocked);

			priceTagTr.SetActive(IsUnlocked == true);
			buyTagTr.SetActive(IsUnlocked == true && Price.Advertisement == true);
			newMarkTr.SetActive(
				state != CostumeState.Locked &&
				state != CostumeState.Hidden &&
				TargetCharacter != null &&
				WardrobeModule.HasSeenCostume(TargetCharacter.CharacterId, Item) == false);

			lockedTagTr.SetActive(state == CostumeState.Locked
				|| state == CostumeState.Hidden);

			// The progress bar shows only for on-sale rows. For example, a value of 0.376 fills
			// the gauge to 0.376 and the text reads Mathf.Round(37.6) = 38, giving "38%".
			if (lockedTagTr.GetActiveSelf() == true)
			{
				string itemUniqueKey = Item.GetUniqueKey();
				bool exist = CostumeSaleDB.Exist(itemUniqueKey);

				progressTr.SetActive(exist);
				if (exist == true)
				{
					float value = CostumeSaleHelper.GetUnlockProgress(itemUniqueKey);
					progressGauge.fillAmount = value;
					progressText.SetText(string.Format("{0}%", Mathf.Round(value * 100)));
				}
			}
		}
		#endregion
		
		#region ChoreMethods

		public IEnumerator<ChoreReturn<bool>> CostumeBuyByAd()
		{
			if (adModule.IsAvailable(AdKind.BonusCostume) == false)
			{
				yield return false;
			}

			adModule.Show(AdKind.BonusCostume);

			// Waits for the ad module's WatchFinished message; its Success flag decides whether
			// the purchase is recorded.
			var wait = WaitFor.Message<AdModule.WatchFinished>();
			yield return wait;

			if (wait.Message.Success == false)
			{
				yield return false;
			}

			// Price is the ad price read in OnSetup, passed to the sync module as it is.
			syncModule.BuyCostume(Item.GetUniqueKey(), Price);

			wardrobeModule.Collect(Item);
			SetState(CostumeState.Collected);

			yield return ChoreReturn.Control(TownUtility.CostumeRewardDialogChore(Item));

			yield return true;
		}

		IEnumerator LoadImageChore()
		{
			// Alpha is zeroed first so the sprite fades in over 0.5 s with cubic easing after it
			// is assigned.
			image.color = image.color.OverrideAlpha(0f);

			var app = GameSystem.FindModule<AppStateModule>();
			// In Town the thumbnail comes from a request reply, and in Stage the tailor event's
			// next reward sprite is used; in any other state the sprite is left as it is but the
			// fade still runs.
			if(app.CurrentState == AppStateModule.State.Town)
			{
				var req = new CostumeThumbnailModule.ThumbnailRequest { Item = Item };
				yield return WaitFor.Reply(req);
				
				image.sprite = req.Sprite;
			}
			else if(app.CurrentState == AppStateModule.State.Stage)
			{
				image.sprite = tailorClassEventModule.NextRewardSprite;
			}

			yield return TweenAnimation.Play(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.CubicOut,
				Graphic = image,
				AlphaFrom = 0,
				AlphaTo = 1,
				Duration = 0.5f
			});
		}

		IEnumerator CostumeBuyChore()
		{
			// Nothing is bought unless IsConfirmed is true after the dialog closes.
			var dialog = CostumeBuyDialog.Show(Item, Price, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
			yield return DialogEx.WaitForClose(dialog);

			if (dialog.IsConfirmed == true)
			{
				// On success the item is collected and SetState(Collected) hides the price and buy
				// tags. On failure the follow-up depends on the currency: a positive Gold price
				// opens the coin purchase sequence, and any other price shows the event ticket
				// notice.
				if (syncModule.BuyCostume(Item.GetUniqueKey(), Price) == true)
				{
					SoundModule.PlaySound("PayCoin");
					wardrobeModule.Collect(Item);
					SetState(CostumeState.Collected);
				}
				else
				{
					if (0 < Price.Gold)
					{
						yield return DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin"), DialogOptions.AutoCloseChildDialog);
					}
					else
					{
						var system = EntitySystem.Get<EventTicketStatus>();
						yield return system.ShowNoticeDialog();
					}
				}
			}
		}
		#endregion
	}
}
