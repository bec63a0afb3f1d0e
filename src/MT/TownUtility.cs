/*
 * Static helpers for the town UI. The main path takes a list of reward icons, makes any hidden HUD
 * status bars or play menu visible, and flies a copy of each icon to its target. It then waits for
 * every flight and restores the earlier visibility. The item type comes from a name or a server
 * item type, and that type picks both the target widget and the sound. The file also has a booster
 * notice loop that never ends, a costume reward dialog, a clip length lookup and a helper that
 * bakes a Spine character into a sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MT.Common;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Melvezo;
using DG.Tweening;

namespace MT
{
	public class TownUtility
	{
		// -----------------------------------------------------------------------------------------

		public enum ItemFlyType
		{
			Invalid,
			Coin,
			Heart,
			Star,
			Item,
			BatteryPack,
			EventTicket,
		}

		/// <summary>
		/// Case-insensitive substring checks run in a fixed order and the first match wins:
		/// "StarCoin" gives Coin, and "ItemTicket" gives EventTicket because Ticket is tested
		/// before Item. trName must not be null. isTypeTest only turns off the warning, so callers
		/// can probe a name without log noise.
		/// </summary>
		static public ItemFlyType GetItemFlyTypeFromName(string trName, bool isTypeTest = false)
		{
			// 1. Name
			if (trName.IndexOf("Coin", StringComparison.OrdinalIgnoreCase) > -1)
			{
				return ItemFlyType.Coin;
			}

			if (trName.IndexOf("Heart", StringComparison.OrdinalIgnoreCase) > -1)
			{
				return ItemFlyType.Heart;
			}

			if (trName.IndexOf("Star", StringComparison.OrdinalIgnoreCase) > -1)
			{
				return ItemFlyType.Star;
			}

            if (trName.IndexOf("BatteryPack", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return ItemFlyType.BatteryPack;
            }
            if (trName.IndexOf("Ticket", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return ItemFlyType.EventTicket;
            }

			if (trName.IndexOf("Booster", StringComparison.OrdinalIgnoreCase) > -1 || 
				trName.IndexOf("Item", StringComparison.OrdinalIgnoreCase) > -1 ||
				trName.IndexOf("Eraser", StringComparison.OrdinalIgnoreCase) > -1)
			{
				return ItemFlyType.Item;
			}

			if (isTypeTest == false)
			{
				Debug.LogWarning("TownUtility.GetItemFlyTypeFromName, Type을 유추할 수 없는 이름입니다. name = " + trName);
			}
			return ItemFlyType.Invalid;
		}

		/// <summary>
		/// Cash and free coins fold into Coin, and infinite hearts into Heart. Boosters, tools and
		/// their infinite forms become Item. Every other server type gives Invalid, which
		/// ItemFlyImplChore skips without animating.
		/// </summary>
		static public ItemFlyType GetItemFlyTypeFromItemType(ServerItemType itemType)
		{
			switch (itemType)
			{
			case ServerItemType.Coin:
			case ServerItemType.CashCoin:
			case ServerItemType.FreeCoin:
				return ItemFlyType.Coin;

			case ServerItemType.Heart:
			case ServerItemType.InfiniteHeart:
				return ItemFlyType.Heart;
			
			case ServerItemType.Star:
				return ItemFlyType.Star;

            case ServerItemType.EventTicket:
                return ItemFlyType.EventTicket;
            case ServerItemType.BoosterRocketAndButterfly:
			case ServerItemType.BoosterBomb:
			case ServerItemType.BoosterCube:
			case ServerItemType.Eraser:
			case ServerItemType.Scissors:
			case ServerItemType.Hammer:

			case ServerItemType.InfiniteBoosterRnB:
			case ServerItemType.InfiniteBoosterBomb:
			case ServerItemType.InfiniteBoosterCube:
				return ItemFlyType.Item;

			default:
				return ItemFlyType.Invalid;
			}
		}

		/// <summary>
		/// Item and Invalid give None: items fly to the play-stage menu, not to a status bar.
		/// </summary>
		static public StatusType GetPlayerStatusTypefromItemFlyType(ItemFlyType itemFlyType)
		{
			switch (itemFlyType)
			{
			case ItemFlyType.Coin:
				return StatusType.Coin;
			case ItemFlyType.Heart:
				return StatusType.Heart;
			case ItemFlyType.Star:
				return StatusType.Star;
			case ItemFlyType.BatteryPack:
				return StatusType.BatteryPack;
            case ItemFlyType.EventTicket:
                return StatusType.EventTicket;
			default:
				return StatusType.None;
			}
		}

		// play chore
		static public IEnumerator ItemFlyChore(List<ItemFlyData> flyDataList, float endDelay = 0f)
		{
			var playerStatus = GameSystem.FindModule<PlayerStatus>();
			var townMenu = GameSystem.FindModule<TownMenu>();
			// This snapshot is taken before any change so the same flags can be restored after the
			// flights.
			var curVisibleStatus = playerStatus.CurVisibleStatus;
			var newVisibleStatus = StatusType.None;
			var menuVisibleStatus = MenuType.None;

			foreach (var flyData in flyDataList)
			{
				switch (flyData.Type)
				{
				case ItemFlyType.Coin:
					if (playerStatus.CurVisibleStatus.HasFlag(StatusType.Coin) == false)
						newVisibleStatus |= StatusType.Coin;
					break;

				case ItemFlyType.Heart:
					if (playerStatus.CurVisibleStatus.HasFlag(StatusType.Heart) == false)
						newVisibleStatus |= StatusType.Heart;
					break;

				case ItemFlyType.Star:
					if (playerStatus.CurVisibleStatus.HasFlag(StatusType.Star) == false)
						newVisibleStatus |= StatusType.Star;
					break;

				case ItemFlyType.BatteryPack:
					if (playerStatus.CurVisibleStatus.HasFlag(StatusType.BatteryPack) == false)
						newVisibleStatus |= StatusType.BatteryPack;
					break;

				case ItemFlyType.EventTicket:
					if (playerStatus.CurVisibleStatus.HasFlag(StatusType.EventTicket) == false)
						newVisibleStatus |= StatusType.EventTicket;
					break;

				case ItemFlyType.Item:
                    // Items fly to the PlayStageMenu icon, so PlayStage is forced visible only
                    // when none of the three play menus is already showing.
                    if (townMenu.GetMenuState(MenuType.PlayStage) == MenuEntity.State.Hide &&
                        townMenu.GetMenuState(MenuType.PlayRepeatStage) == MenuEntity.State.Hide &&
                            townMenu.GetMenuState(MenuType.PlayNonstopEvent) == MenuEntity.State.Hide)
                    {
						menuVisibleStatus |= MenuType.PlayStage;
					}

					break;

				default:
					break;
				}
			}

			if (newVisibleStatus != StatusType.None)
			{
				// A single dispatch adds every missing flag to the snapshot, for example Coin plus
				// the new Heart gives Coin|Heart.
				new PlayerStatus.SetVisibleCall() { VisibleStatus = curVisibleStatus | newVisibleStatus }.Dispatch();
			}

			if (menuVisibleStatus != MenuType.None)
			{
				new TownMenu.SetVisibleCall() { Tag = "TownUtility", ForcedVisibleStatus = menuVisibleStatus }.Dispatch();
			}

			// Every flight starts in the same frame, and each one waits out its own Delay.
			// WaitFor.All resumes only after the last one finishes.
			var innerChores = new List<ChoreSignalChoreFinished>();
			foreach (var flyData in flyDataList)
			{
				var itemChore = Chore.Execute(ItemFlyImplChore(flyData));
				innerChores.Add(WaitFor.Chore(itemChore));
			}
			yield return WaitFor.All(innerChores);

			if (0f < endDelay)
			{
				yield return WaitFor.GameSeconds(endDelay);
			}

			// The status reverts only if it still equals exactly what was set. With snapshot Coin
			// and added Heart, Coin|Heart reverts to Coin, but if another caller changed the flags
			// meanwhile, they are left as they are.
			if (playerStatus.CurVisibleStatus != curVisibleStatus)
			{
				if (playerStatus.CurVisibleStatus == (curVisibleStatus | newVisibleStatus))
				{
					new PlayerStatus.SetVisibleCall() { VisibleStatus = curVisibleStatus }.Dispatch();
				}
			}
			// The forced menu visibility is cleared every time, even when nothing was forced.
			new TownMenu.SetVisibleCall() { Tag = "TownUtility", ForcedVisibleStatus = MenuType.None }.Dispatch();
		}

		static public IEnumerator ItemFlyChore(ItemFlyData flyData, float endDelay = 0f)
		{
			yield return ItemFlyChore(new List<ItemFlyData>() { flyData }, endDelay);
		}

		/// <summary>
		/// Runs in phases: pick the target and sound, wait Delay, clone, pop 0.4s, call
		/// FuncOnBegin, wait FlyDelay, fly 0.5s, play sound and haptic, shrink 0.2s, then destroy
		/// the clone and restore. For Invalid it exits before touching Tr, and none of the
		/// callbacks run.
		/// </summary>
		static private IEnumerator ItemFlyImplChore(ItemFlyData flyData)
		{
			RectTransform destinationTr = null;
			string sound = null;
			switch (flyData.Type)
			{
			case ItemFlyType.Coin:
				{
					var coinStatus = EntitySystem.Get<CoinStatus>();
					destinationTr = coinStatus.RectTr.FindChildByName<RectTransform>("Board");
					sound = "Match3BonusGoldAppear";
				}
				break;
			case ItemFlyType.Star:
				{
					var starStatus = EntitySystem.Get<StarStatus>();
					destinationTr = starStatus.RectTr.FindChildByName<RectTransform>("Image");
					sound = "Match3BonusGoldAppear";
				}
				break;
			case ItemFlyType.Heart:
				{
					var heartStatus = EntitySystem.Get<HeartStatus>();
					destinationTr = heartStatus.RectTr.FindChildByName<RectTransform>("Image");
					sound = "AddLife";
				}
				break;

			case ItemFlyType.BatteryPack:
				{
					var batteryPackStatus = EntitySystem.Get<BatteryPackStatus>();
					destinationTr = batteryPackStatus.RectTr.FindChildByName<RectTransform>("Image");
					sound = "AddLife";
				}
				break;

			case ItemFlyType.EventTicket:
				{
					var EventTicketStatus = EntitySystem.Get<EventTicketStatus>();
					destinationTr = EventTicketStatus.RectTr.FindChildByName<RectTransform>("Image");
					sound = "Match3BonusGoldAppear";
				}
                break;

			case ItemFlyType.Item:
				{
					var playStageMenu = EntitySystem.Get<PlayStageMenu>();
					destinationTr = playStageMenu.RectTr.FindChildByName<RectTransform>("Icon");
					sound = "PopupShow01";
				}
				break;

			case ItemFlyType.Invalid:
			default:
				yield break;
			}

			if (0f < flyData.Delay)
			{
				yield return WaitFor.GameSeconds(flyData.Delay);
			}

			// The clone is parented under CanvasTr at the original's world position. Its local
			// scale comes from the ratio of the original's world scale to the clone's world scale
			// right after instantiation.
			var copyTr = UnityEngine.Object.Instantiate(flyData.Tr, flyData.CanvasTr).GetComponent<RectTransform>();
			copyTr.position = flyData.Tr.position;
			copyTr.localScale = new Vector3(flyData.Tr.lossyScale.x / copyTr.lossyScale.x, flyData.Tr.lossyScale.y / copyTr.lossyScale.y, flyData.Tr.lossyScale.z / copyTr.lossyScale.z);
			
			// FuncOnSetup receives the clone before the first frame has passed, so it can adjust
			// the clone before it animates.
			if (flyData.FuncOnSetup != null)
			{
				flyData.FuncOnSetup(copyTr);
			}

			// The original is hidden only after one frame has passed with the clone in place.
			yield return WaitFor.Update();

			if (flyData.KeepTrVisibleStatus == false)
			{
				flyData.Tr.SetActive(false);
			}

			// The flight start is the original's position, read once, so later movement of the
			// original is ignored.
			var from = flyData.Tr.position;
			{
				var fromScale = copyTr.localScale;
				// ScaleFactors[0] sets the pop size, with 1.1 as the default: a scale of 1 grows
				// to 1.1 over 0.4s with a CubicOut curve.
				var scaleFactor = flyData.ScaleFactors != null && (1 <= flyData.ScaleFactors.Length) ? flyData.ScaleFactors[0] : 1.1f;
				var tracker = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);
				while (tracker.IsIntervalOver == false)
				{
					yield return WaitFor.Update();

					var t = Easing.CubicOut(tracker.IntervalRate01);
					{
						copyTr.localScale = Vector3.LerpUnclamped(fromScale, fromScale * scaleFactor, t);
						// The clone is raised to last sibling every frame, so it draws over
						// anything added to the canvas during the animation.
						copyTr.SetAsLastSibling();
					}
				}
			}

		
			if (flyData.FuncOnBegin != null)
			{
				flyData.FuncOnBegin();
			}

			if (0f < flyData.FlyDelay)
			{
				yield return WaitFor.GameSeconds(flyData.FlyDelay);
			}

			// Easing.SineOut
			{
				var fromScale = copyTr.localScale;
				// ScaleFactors[1] sets the flight scale target, with 1.2 as the default.
				var scaleFactor = flyData.ScaleFactors != null && (2 <= flyData.ScaleFactors.Length) ? flyData.ScaleFactors[1] : 1.2f;
				var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);
				while (tracker.IsIntervalOver == false)
				{
					yield return WaitFor.Update();

					var t = Easing.SineOut(tracker.IntervalRate01);
					{
						// PingPong(x, 0.5) climbs to 0.5 at x=0.5 and falls back to 0 at x=1, so
						// t2 peaks at 0.125. For example, x=0.25 gives 0.25 * 0.25 = 0.0625.
						var t2 = Mathf.PingPong(Easing.CubicOutIn(tracker.IntervalRate01), 0.5f) * 0.25f;

						// The target position is read every frame, so a target that moves is still
						// reached.
						var applyPos = Vector3.LerpUnclamped(from, destinationTr.position, t);

						// The hump offsets y twice as much as x, which bends the path up and to
						// the right before it rejoins the straight line.
						applyPos.x += t2;
						applyPos.y += t2*2f;
						copyTr.position = applyPos;

						// Scale follows the arc offset t2 rather than overall progress, so it
						// swells and settles together with the arc.
						var t3 = Easing.CircOut(t2);
						copyTr.localScale = Vector3.LerpUnclamped(fromScale, fromScale * scaleFactor, t3);

						copyTr.SetAsLastSibling();
                    }
				}
			}

			// Sound and haptic fire when the clone arrives at the target, before it shrinks.
			SoundModule.PlaySound(sound);
			HapticModule.TriggerHaptic(HapticType.UI);

			{
				var fromScale = copyTr.localScale;
				// ScaleFactors[2] sets the final scale, with 0 as the default, so by default the
				// clone shrinks to nothing over 0.2s.
				var scaleFactor = flyData.ScaleFactors != null && (3 <= flyData.ScaleFactors.Length) ? flyData.ScaleFactors[2] : 0f;
				var tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
				while (tracker.IsIntervalOver == false)
				{
					yield return WaitFor.Update();

					var t = tracker.IntervalRate01;
					var t2 = Easing.CubicOut(t);
					copyTr.localScale = Vector3.LerpUnclamped(fromScale, fromScale * scaleFactor, t2);
					copyTr.SetAsLastSibling();
				}
			}
			
			GameObjectEx.Destroy(copyTr.gameObject);

			// With KeepTrVisibleStatus the original was never hidden. SkipRestoreTrVisibleStatus
			// leaves it hidden on purpose.
			if (flyData.KeepTrVisibleStatus == false && flyData.SkipRestoreTrVisibleStatus == false)
			{
				flyData.Tr.SetActive(true);
			}

			// FuncOnEnd runs last, after the clone is gone and the original is restored.
			if (flyData.FuncOnEnd != null)
			{
				flyData.FuncOnEnd();
			}
		}

        // -----------------------------------------------------------------------------------------

        static public IEnumerator RotatedInfiniteBoosterNoticeChore(RectTransform tr, List<RectTransform> itemTrList)
        {
            // Loops until the caller stops the chore, re-checking the three infinite boosters once
            // per game second. itemTrList needs at least three entries.
            List<bool> infiniteItemStatus = new List<bool> { false, false, false };
            int targetItemIndex = -1;
            while (true)
            {
                infiniteItemStatus[0] = InfiniteBooster.IsInfiniteTime(InfiniteBooster.TranslateInfiniteItem(0));
                infiniteItemStatus[1] = InfiniteBooster.IsInfiniteTime(InfiniteBooster.TranslateInfiniteItem(1));
                infiniteItemStatus[2] = InfiniteBooster.IsInfiniteTime(InfiniteBooster.TranslateInfiniteItem(2));

                bool isActive = infiniteItemStatus[0] || infiniteItemStatus[1] || infiniteItemStatus[2];
                if (isActive)
                {
                    tr.SetActive(true);

                    // The index steps with RotateInc(3) at most three times and stops on the first
                    // active booster, so successive ticks cycle through the active ones. Resetting
                    // to -1 while none are active restarts the cycle.
                    for (var i = 0; i < 3; i++)
                    {
                        targetItemIndex = targetItemIndex.RotateInc(3);
                        if (infiniteItemStatus[targetItemIndex])
                            break;
                    }

                    // TargetItemIndex에 위치한 것만 표시함
                    for (var i = 0; i < 3; i++)
                    {
                        itemTrList[i].SetActive(i == targetItemIndex);
                    }
                }
                else
                {
                    tr.SetActive(false);
                    targetItemIndex = -1;
                }

                yield return WaitFor.GameSeconds(1f);
            }
        }

		/// <summary>
		/// Takes the title and description from the arguments, or else picks localized keys. More
		/// than one item gives the plural text, and a single Cosmetic item gives the hair text.
		/// costumeItems must be non-empty when title or desc is empty, because [0] is read.
		/// </summary>
		static public IEnumerator CostumeRewardDialogChore(List<CostumeItem> costumeItems, string title = null, string desc = null, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = PrefabDialog.Show("UI/CostumeDialog", "QuestReward_Jingle", DialogOptions.AutoClose);

			var itemViews = new List<CostumeItemView>();
			var contentTr = dialog.Tr.FindChildByPath<RectTransform>("Scroll View/Content");
			foreach (var item in costumeItems)
			{
				// One pooled view is spawned per costume into the scroll content, and each is
				// shown as Collected.
				itemViews.Add(EntityPool<CostumeItemView>.Spawn(contentTr, item, CostumeState.Collected));
			}

			var titleText = dialog.Tr.FindChildByPath<Text>("TitleFrame/TitleText");
			if (false == title.IsNullOrEmpty())
			{
				titleText.SetText(title);
			}
			else
			{
				titleText.SetText(1 < costumeItems.Count ? Model.I18N.GetText("title_newCostumes") :
					costumeItems[0].ItemType == CostumeItemType.Cosmetic ? Model.I18N.GetText("title_newHair") : Model.I18N.GetText("title_newCostume"));
			}

			var descText = dialog.Tr.FindChildByPath<Text>("DescText");
			if (false == desc.IsNullOrEmpty())
			{
				descText.SetText(desc);
			}
			else
			{
				descText.SetText(1 < costumeItems.Count ? Model.I18N.GetText("desc_newCostumes") :
					costumeItems[0].ItemType == CostumeItemType.Cosmetic ? Model.I18N.GetText("desc_newHair") : Model.I18N.GetText("desc_newCostume"));
			}

			var okButtonText = dialog.Tr.FindChildByPath<Text>("OkButton/Text");
			okButtonText.SetLocalizedText("btn_ok");

			yield return dialog.WaitForClose();

			// The pooled views are released only after the dialog closes, so they stay visible
			// while it is open.
			Smart.Cleanup(ref itemViews);
		}

		static public IEnumerator CostumeRewardDialogChore(CostumeItem costumeItem, string title = null, string desc = null, DialogOptions options = DialogOptions.AutoClose)
		{
			yield return CostumeRewardDialogChore(new List<CostumeItem>() { costumeItem }, title, desc, options);
		}

		/// <summary>
		/// Per-icon settings for ItemFlyImplChore. Tr is the source icon that gets cloned, and
		/// CanvasTr is the parent for the clone.
		/// </summary>
		public struct ItemFlyData
		{
			public ItemFlyType Type;
			public Transform Tr;
			public Transform CanvasTr;
			/// <summary>
			/// When true, the original stays visible for the whole flight.
			/// </summary>
			public bool KeepTrVisibleStatus;
			public bool SkipRestoreTrVisibleStatus;
			/// <summary>
			/// Holds the pop, flight and final scale multipliers in that order. A missing entry
			/// uses the default for its phase.
			/// </summary>
			public float[] ScaleFactors;
			/// <summary>
			/// Delay is waited before cloning. FlyDelay is waited between the pop and the flight.
			/// </summary>
			public float Delay;
			public float FlyDelay;
			public Action<Transform> FuncOnSetup;
			public Action FuncOnBegin;
			public Action FuncOnEnd;
		}

		/// <summary>
		/// Searches the controller's clips linearly for an exact name and takes the first match. It
		/// returns 0 when no clip matches, which looks the same as a clip of zero length.
		/// </summary>
		static public float GetAnimationClipLength(Animator animator, string clipName)
		{
			var animatorController = animator.runtimeAnimatorController;
			var clips = animatorController.animationClips.ToList();
			var clip = clips.Find(x => x.name == clipName);

			return clip != null ? clip.length : 0;
		}

		/// <summary>
		/// The capture box is centred on the named bone plus BoundsCenterOffset, with BoundsSize as
		/// its extent.
		/// </summary>
		public struct BakeCharacterData
		{
			public string BaseBoneName;
			public Vector3 BoundsCenterOffset;
			public Vector3 BoundsSize;
		}

		/// <summary>
		/// Returns null for a null character. Otherwise the caller owns the returned sprite and its
		/// texture.
		/// </summary>
		static public Sprite BakeCharacterImage(SpineCharacter spineCharacter, Image targetImage, BakeCharacterData bakeData)
		{
			if (spineCharacter == null)
			{
				return null;
			}

			var targetMeshFilter = spineCharacter.Tr.GetComponent<MeshFilter>();
			var targetMeshRenderer = spineCharacter.Tr.GetComponent<MeshRenderer>();
			var targetSkeletonAnimation = spineCharacter.Tr.GetComponent<SkeletonAnimation>();

			var origFlipX = spineCharacter.FlipX;
			// Flip is turned off for the capture and restored once the pixels have been read.
			spineCharacter.FlipX = false;

			spineCharacter.ResetPose();
			spineCharacter.PauseAt(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Standing), 10);

			// Forcing Update(0) and LateUpdate rebuilds the Spine mesh now, so the paused pose is
			// what gets rendered instead of the previous frame's mesh.
			targetSkeletonAnimation.Update(0f);
			targetSkeletonAnimation.LateUpdate(); 

			var targetCenter = spineCharacter.GetBonePosition(bakeData.BaseBoneName) + bakeData.BoundsCenterOffset;
			var targetSize = bakeData.BoundsSize;
			var targetBounds = new Bounds(targetCenter, targetSize);


			var targetImageSize = targetImage.transform.RectTransform().sizeDelta;
			// The render texture uses the image's sizeDelta with the fractions truncated, so 120.7
			// × 80.2 becomes 120 × 80.
			var renderTexture = RenderTexture.GetTemporary((int)targetImageSize.x, (int)targetImageSize.y, 0, RenderTextureFormat.ARGB32);

			RenderTextureHelper.RenderNow(renderTexture, targetMeshFilter, targetMeshRenderer, Color.clear, targetBounds);
			// ReadPixels reads from the active render texture, so it must be set before the copy.
			RenderTexture.active = renderTexture;

			var texture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);
			texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
			texture2D.Apply();

			var outputSprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));

			spineCharacter.FlipX = origFlipX;

			// After the character stops, its mesh is rebuilt again so the baking pose doesn't stay
			// on screen.
			spineCharacter.Stop();

			targetSkeletonAnimation.Update(0f);
			targetSkeletonAnimation.LateUpdate();

			// The active target is cleared before the temporary texture goes back to the pool.
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(renderTexture);

			return outputSprite;
		}
	}
}
