/*
 * Drives the coin counter in the player status bar. It shows the coin total, slides the counter
 * with eased animations, shows an ad sign while in town, and places a tutorial arrow during the
 * coin shop tutorial. OnSetup creates the two managed chores that SetPositionX and the app state
 * handler later run. The ad sign chore runs only while the app state is Town and rechecks the sign
 * once per game second. Clicks on the counter and on the ad sign both go through OnButtonClick.
 * Message handlers hide the arrow while mail box or story dialogs are open, and remove it when the
 * tutorial ends or the app state changes.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class CoinStatus : StatusEntity
	{
#region Scene Objects
		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus")]
		public override RectTransform RectTr { get; protected set; }

		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus")]
		public override Button Button { get; protected set; }

		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus/Text")]
		private Text coinText;

		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus/Board/PlusMark")]
		public override RectTransform PlusMarkTr { get; protected set; }

		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus/Image")]
		private RectTransform coinImageTr;

		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus/AdSign")]
		private RectTransform adSignTr;
#endregion

#region Injection
		[Injection]
		private AdModule adModule;

		[Injection]
		private DialogModule dialogModule;

		[Injection]
		private AppStateModule appStateModule;
		#endregion // Injection
		
		#region Member Variables

		/// <summary>
		/// These widths are handed to the base class as DefaultWidth and ExtendedWidth in OnSetup.
		/// </summary>
		private const float DEFAULT_TRANSFORM_WIDTH = 190.0f;
		private const float EXTENDED_TRANSFORM_WIDTH = 210.0f;

		/// <summary>
		/// SetPositionToLeft and SetPositionToRight move to these X targets. IsLeftPosition and
		/// IsRightPosition compare targetPositionX with them exactly, so each is true only when the
		/// last accepted target was that constant.
		/// </summary>
		private const float POSITION_LEFT = 50.0f;
		private const float POSITION_RIGHT = 290.0f;
		
		/// <summary>
		/// This holds the last requested X and starts at 0, so a first SetPositionX(0) is ignored
		/// as unchanged.
		/// </summary>
		private float targetPositionX;
		/// <summary>
		/// The anchored X captured at setup is restored on cleanup, so horizontal moves do not
		/// outlive the entity.
		/// </summary>
		private float originalPositionX;

		[Managed]
		private Chore moveAnimationChore;
		
		[Managed]
		private Chore adSignChore;
		
		private GameObject tutorialArrow;
		
		#endregion //Member Variables
		
		#region Instance Properties

		public override StatusType StatusType => StatusType.Coin;
		
		public bool IsTrackMode { get; private set; }
		
		/// <summary>
		/// In track mode this mirrors SyncResources.Coin; otherwise it holds the custom value
		/// passed to SetTrackMode.
		/// </summary>
		public int CoinValue { get; private set; }

		#endregion //Instance Properties
		
		#region Instance Methods
		
		protected override bool OnSetup()
		{
			DefaultWidth = DEFAULT_TRANSFORM_WIDTH;
			ExtendedWidth = EXTENDED_TRANSFORM_WIDTH;
			
			// Starting in track mode also writes the current coin total to the text through
			// UpdateValue.
			SetTrackMode(true);
			originalPositionX = RectTr.anchoredPosition.x;
			
			// SetPositionX and the app state handler run these chores, so they depend on setup
			// having run.
			moveAnimationChore = Chore.Create(MoveAnimation);
			adSignChore = Chore.Create(AdSignChore);
			
			return base.OnSetup();
		}

		protected override void OnCleanup()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(originalPositionX);
			Smart.Cleanup(ref tutorialArrow);

			base.OnCleanup();
		}
		
		[Handler("PlayerStatusCanvas/CoinStatus")]
		private IEnumerator Handler_CoinStatus(InputAssistant.Clicked msg)
		{
			yield return OnButtonClick();
		}
		
		[Handler("PlayerStatusCanvas/AdSign")]
		private IEnumerator Handler_AdSign(InputAssistant.Clicked msg)
		{
			yield return OnButtonClick();
		}
		
		[Handler]
		private void Handler(Inventory.ItemUpdated msg)
		{
			if (msg.Type == Common.ServerItemType.Coin)
			{
				UpdateValue();
			}	
		}
		
		[Handler]
		private void Handler(TownTutorial.Begin msg)
		{
			// Only one arrow exists at a time; a repeated Begin while an arrow is present does
			// nothing.
			if (msg.Kind == TownTutorial.Kind.CoinShopStart &&
			    !tutorialArrow)
			{
				tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/PlayerStatusCanvas/CoinStatus", "Arrow");
				tutorialArrow.SetActive(true);
				
				// The arrow sits 100 units below the centre of the coin status and is rotated 90
				// degrees about Z from a reset rotation.
				var tr = tutorialArrow.transform.RectTransform();
				tr.anchoredPosition = new Vector2(0, -100);
				tr.anchorMin = new Vector2(0.5f, 0.5f);
				tr.anchorMax = new Vector2(0.5f, 0.5f);
				tr.localRotation = Quaternion.identity;
				tr.Rotate(Vector3.forward, 90);
			}
		}
		
		[Handler]
		private void Handler(TownTutorial.End msg)
		{
			if(tutorialArrow)
				Smart.Cleanup(ref tutorialArrow);
		}

		[Handler]
		private void Handler(MailBoxDialog.Opening msg)
		{
			if (tutorialArrow)
				tutorialArrow.SetActive(false);
		}

		
		[Handler]
		private void Handler(MailBoxDialog.Closed msg)
		{
			if (tutorialArrow)
				tutorialArrow.SetActive(true);
		}
		
		[Handler]
		private void Handler(TownStoryDialogV2.DialogOpening msg)
		{
			if (tutorialArrow)
				tutorialArrow.SetActive(false);
		}

		[Handler]
		private void Handler(TownStoryDialogV2.DialogClosed msg)
		{
			if (tutorialArrow)
				tutorialArrow.SetActive(true);
		}
		
		[Handler]
		private void Handler(AppStateModule.StateChanged msg)
		{
			if (tutorialArrow)
			{
				Smart.Cleanup(ref tutorialArrow);
			}
			
			// The sign is hidden at once on every state change. In Town, the chore's first pass
			// shows it again if IsSignVisible allows.
			adSignTr.SetActive(false);
			
			if (msg.State == AppStateModule.State.Town)
			{
				adSignChore.Execute();
			}
			else
			{
				adSignChore.Cancel();
			}
		}
		
		[Handler]
		private void Handler(Dialog.Opening msg)
		{
			// Dialog handlers touch the sign only in Town, where the chore manages it. On close
			// the sign is re-evaluated at once instead of waiting for the next one-second poll.
			if (appStateModule.CurrentState == AppStateModule.State.Town)
			{
				adSignTr.SetActive(false);
			}
		}
		
		[Handler]
		private void Handler(Dialog.Closed msg)
		{
			if (appStateModule.CurrentState == AppStateModule.State.Town)
			{
				adSignTr.SetActive(IsSignVisible());
			}
		}

		public void SetPositionX(float value)
		{
			// A target equal to the current one is ignored, so repeated calls do not restart the
			// move.
			if (Mathf.Approximately(targetPositionX, value))
			{
				return;
			}

			// The running move is reset before the target changes, because MoveAnimation reads
			// targetPositionX only once, at its start.
			moveAnimationChore.Reset();
			targetPositionX = value;
			moveAnimationChore.Execute();
		}

		public void SetPositionToLeft()
		{
			SetPositionX(POSITION_LEFT);
		}

		public void SetPositionToRight()
		{
			SetPositionX(POSITION_RIGHT);
		}

		public bool IsLeftPosition()
		{
			return targetPositionX == POSITION_LEFT;
		}
		
		public bool IsRightPosition()
		{
			return targetPositionX == POSITION_RIGHT;
		}
		
		public override RectTransform GetIconTransform()
		{
			return coinImageTr;
		}
		
		public void SetTrackMode(bool isTrackMode, int customValue = 0)
		{
			IsTrackMode = isTrackMode;
			CoinValue = customValue;
			UpdateValue();
		}
		
		protected override IEnumerator ShowAnimation()
		{
			const float fromY = 70;
			const float toY = -20;

			// The counter drops from Y 70 to -20 over 0.3 s with a back-out ease, which can pass
			// -20 before settling. X is taken from the current position each frame.
			var tracker = TimeTracker.Create(0.3f);
			while (!tracker.IsIntervalOver)
			{
				var t = Easing.BackOut(tracker.IntervalRate01);
				var from = RectTr.anchoredPosition.OverrideY(fromY);
				var to = RectTr.anchoredPosition.OverrideY(toY);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}

			// Snapping to the final Y keeps the end position from depending on the last frame's
			// rate.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(toY);
		}
		
		protected override IEnumerator HideAnimation()
		{
			const float fromY = -20;
			const float toY = 70;

			// The hide is the reverse move, twice as fast and linear, so it does not overshoot.
			var tracker = TimeTracker.Create(0.15f);
			while (!tracker.IsIntervalOver)
			{
				var t = Easing.Linear(tracker.IntervalRate01);
				var from = RectTr.anchoredPosition.OverrideY(fromY);
				var to = RectTr.anchoredPosition.OverrideY(toY);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(toY);
		}

		private IEnumerator MoveAnimation()
		{
			var fromX = RectTr.anchoredPosition.x;
			var toX = targetPositionX;
			
			Func<float, float> easing;
			
			// Moving right uses a back-out ease that overshoots: from 50 to 290 the counter
			// briefly passes 290. Moving left uses quint-out, which decelerates into the target.
			if (toX > fromX)
			{
				easing = Easing.BackOut; 
			}
			else
			{
				easing = Easing.QuintOut;
			}

			var tracker = TimeTracker.Create(0.3f);
			// The loop stops early if the entity is no longer initialized, but the counter still
			// snaps to toX afterwards.
			while (IsInitialized &&
			       !tracker.IsIntervalOver)
			{
				var t = easing(tracker.IntervalRate01);
				var from = RectTr.anchoredPosition.OverrideX(fromX);
				var to = RectTr.anchoredPosition.OverrideX(toX);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(toX);
		}

		private IEnumerator AdSignChore()
		{
			while (true)
			{
				adSignTr.SetActive(IsSignVisible());
				yield return WaitFor.GameSeconds(1.0f);
			}
		}
		
		private void UpdateValue()
		{
			if (IsTrackMode)
			{
				// Only track mode reads the synced total; a custom value from SetTrackMode stays
				// as set.
				CoinValue = SyncResources.Coin;
			}
			
			if (coinText != null)
			{
				coinText.SetText(CoinValue.ToString());
			}
		}

		private bool IsSignVisible()
		{
			// The sign stays hidden while any dialog is visible. Otherwise it needs level 20
			// cleared, or level 12 cleared together with the CoinShopEnter tutorial; for example,
			// level 12 cleared without that tutorial gives false. Ad availability for the coin
			// shop decides the rest.
			if (dialogModule.AnyVisible() ||
			    !Level.IsCleared(20) && 
			    !(Level.IsCleared(12) && Tutorial.IsCleared(TownTutorial.Kind.CoinShopEnter.ToString())))
			{
				return false;
			}

			return adModule.IsAvailable(Common.AdKind.CoinShop);
		}


		private IEnumerator OnButtonClick()
		{
			// Clicks are ignored while the counter is hidden.
			if (!IsVisible)
			{
				yield break;
			}

			SoundModule.PlaySound("ButtonClick");
			SelectedMsg.Dispatch();

			// The sound and the selected message go out on every visible click, but the arrow
			// cleanup, tutorial finish and purchase run only after the town popup sequence has
			// ended.
			if (TownPopupSequenceModule.IsSequenceEnd())
			{
				if(tutorialArrow)
					Smart.Cleanup(ref tutorialArrow);

				// A click during the coin shop start tutorial finishes that tutorial step before
				// the purchase opens.
				if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.CoinShopStart)
				{
					new TownTutorial.FinishCall {Kind = TownTutorial.Kind.CoinShopStart}.Dispatch();
				}

				yield return DialogSequence.PurchaseCoin();
			}
		}

		#endregion //Instance Methods
	}
}
