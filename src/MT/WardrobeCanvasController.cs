/*
 * Runs the wardrobe screen for one chosen character. A town character-selection message fills
 * three scrolling lists (jacket, pants, cosmetic) with pooled costume views sorted by
 * CompareCostumeOrder, and builds a color-customize tab for characters flagged Customizable. Item
 * and color picks go to RunwayCanvasController as preview calls and are rebroadcast as Selected
 * and ColorSelected messages. The OK path runs CheckCostume to buy selected, uncollected items
 * before WardrobeModule applies the parts. OK and cancel both end by clearing the views, nulling
 * targetCharacter and dispatching CharacterSelectionEnded. Most methods read
 * targetCharacter.CharacterId, so they assume a selection is active.
 */
using DarkTonic.MasterAudio;
using DestMath;
using Melvezo;
using MT.Common;
using MT.Model;
using Newtonsoft.Json;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TOYSDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace MT
{
	/// <summary>
	/// Module that owns the wardrobe canvas. OnRegistered dereferences the SceneObject, Prefab,
	/// Injection and Managed fields at once, so they must be assigned by the time it runs, even
	/// though they are declared as null here.
	/// </summary>
	public class WardrobeCanvasController : Module
	{
		#region ID definition

		/// <summary>
		/// Broadcast when a costume becomes the chosen one for its type: for the worn item after
		/// each list is built, and for each user pick. DispatchSelected reuses one instance.
		/// </summary>
		public class Selected : MessageBase
		{
			public CostumeItem Item;
			public Character TargetCharacter;
		}

		/// <summary>
		/// Broadcast per color category. PresetName is null when the picked view has no PresetItem.
		/// DispatchColorSelected reuses one instance.
		/// </summary>
		public class ColorSelected : MessageBase
		{
			public CostumeItemType ItemType;
			public string PresetName;
		}

		/// <summary>
		/// Re-reads every shown item's state and re-sorts the lists. It is ignored while no
		/// character is selected.
		/// </summary>
		public class RefreshCall : MessageBase
		{

		}

		/// <summary>
		/// Recomputes the tab counts and new marks only. It is ignored while no character is
		/// selected.
		/// </summary>
		public class UpdateCountCall : MessageBase
		{

		}

		/// <summary>
		/// Dispatched on tab switches, from Show and after a character change, so the items now in
		/// view can be marked as seen.
		/// </summary>
		public class TabOpened : MessageBase
		{

		}

		/// <summary>
		/// Sent after ChangeTargetCharacter has rebuilt the lists for a different character. The
		/// first selection does not send it.
		/// </summary>
		public class TargetCharacterChanged : MessageBase
		{
			public Character TargetCharacter;
		}

		/// <summary>
		/// Switches the wardrobe to another character. A null TargetCharacter is answered at once
		/// and nothing changes.
		/// </summary>
		public class ChangeTargetCharacterRequest : RequestBase
		{
			public Character TargetCharacter;
		}

		/// <summary>
		/// Immediately snaps the panel into place instead of playing the slide tweens.
		/// </summary>
		public class ShowCall : MessageBase
		{
			public bool Immediately = false;
		}

		/// <summary>
		/// Immediately moves the panel off screen and deactivates the canvas instead of playing the
		/// slide tweens.
		/// </summary>
		public class HideCall : MessageBase
		{
			public bool Immediately = false;
		}
		#endregion

		#region Module Variables
		/// <summary>
		/// Maps item corners to screen points when deciding which new marks sit inside a scroll
		/// viewport.
		/// </summary>
		[SceneObject("UIRoot/Camera")]
		private Camera camera = null;

		/// <summary>
		/// Temporary parent for the spines built only to bake thumbnails at registration.
		/// </summary>
		[SceneObject("CharacterView")]
		private GameObject characterView = null;

		/// <summary>
		/// Prefab instance placed under the runway canvas. The Prefab fields below that set
		/// ChildPath point at children of this same instance.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", "UIRoot/RunwayCanvas", "WardrobeCanvas", RegisterDispatcher = true)]
		private RectTransform canvasTr = null;

		/// <summary>
		/// The sliding frame. Its x position moves between -30 when shown and its width plus 10
		/// when off screen.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "WardrobePanel")]
		private RectTransform panelTr = null;

		/// <summary>
		/// Page roots, one per tab. Only the root of the tab that is on is kept active.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "CustomizeContent")]
		private RectTransform customizeContentRootTr = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "CosmeticContent")]
		private RectTransform cosmeticContentRootTr = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "JacketContent")]
		private RectTransform jacketContentRootTr = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "PantsContent")]
		private RectTransform pantsContentRootTr = null;

		/// <summary>
		/// Scroll contents that receive spawned views. Each new selection resets their y to 0 so
		/// every list starts at the top.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "CustomizeContent/Content")]
		private RectTransform customizeContentTr = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "CosmeticContent/Content")]
		private RectTransform cosmeticContentTr = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "JacketContent/Content")]
		private RectTransform jacketContentTr = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "PantsContent/Content")]
		private RectTransform pantsContentTr = null;

		/// <summary>
		/// ScrollRects on the same objects as the page roots. Their value changes drive the
		/// seen-marking.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "CosmeticContent")]
		private ScrollRect cosmeticScrollRect = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "JacketContent")]
		private ScrollRect jacketScrollRect = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "PantsContent")]
		private ScrollRect pantsScrollRect = null;

		/// <summary>
		/// Slides between y -50 (hidden) and y 50 (shown).
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "BottomButtons")]
		private RectTransform bottomButtonsTr = null;

		/// <summary>
		/// Slides between x -400 (hidden) and x 0 (shown).
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "LeftButtons")]
		private RectTransform leftButtonsTr = null;

		/// <summary>
		/// Its active state gates the back key: back closes the wardrobe only while this button is
		/// active.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "BottomButtons/CancelButton")]
		private RectTransform cancelButtonTr = null;

		/// <summary>
		/// Active only for characters whose table row has the Customizable flag.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/CustomizeTab")]
		private Toggle customizeTab = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/CosmeticTab")]
		private Toggle cosmeticTab = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/JacketTab")]
		private Toggle jacketTab = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/PantsTab")]
		private Toggle pantsTab = null;

		/// <summary>
		/// Show collected/total for each tab, or blank text when a tab has no items.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/CosmeticTab/Count")]
		private Text cosmeticCountText = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/JacketTab/Count")]
		private Text jacketCountText = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/PantsTab/Count")]
		private Text pantsCountText = null;

		/// <summary>
		/// Show the unseen-item count, and are hidden when the count is zero.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/CosmeticTab/NewMark")]
		private RectTransform cosmeticNewMark = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/JacketTab/NewMark")]
		private RectTransform jacketNewMark = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "Tabs/PantsTab/NewMark")]
		private RectTransform pantsNewMark = null;

		/// <summary>
		/// Header of the character picker. It shows the current character's name and thumbnail.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "LeftButtons/CharacterSelectButton/Name")]
		private Text selectedShortcutName = null;

		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "LeftButtons/CharacterSelectButton/CharacterImage/Image")]
		private Image selectedShortcutImage = null;

		/// <summary>
		/// Its x scale flips to -1 while the list is open and back to 1 when the list closes.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "LeftButtons/CharacterSelectButton/Arrow")]
		private Transform shortcutArrow = null;

		/// <summary>
		/// Holds one cloned button per character, each named by character id, so
		/// Handler_CharacterShortcut can find the character from the clicked object's name.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "LeftButtons/CharacterSelectButton/List")]
		private Transform shortcutList = null;

		/// <summary>
		/// Template that is cloned into shortcutList and activated for each entry.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", null, null, ChildPath = "LeftButtons/CharacterSelectButton/ListItem")]
		private GameObject defaultCharacterButton = null;
		
		[Injection]
		private WardrobeModule wardrobeModule = null;

		[Injection]
		private SyncReportModule syncModule = null;

		[Injection]
		private RunwayCanvasController runwayCanvas = null;

		[Injection]
		private CharacterViewModule characterViewModule = null;

		[Injection]
		private AdModule adModule = null;

		/// <summary>
		/// Character being dressed. It is null outside a session, and most lookups below use its
		/// CharacterId without a null check.
		/// </summary>
		private Character targetCharacter = null;

		/// <summary>
		/// Spawned views grouped by item type, kept in display order once RefreshItemViews has run.
		/// </summary>
		private EnumDictionary<CostumeItemType, List<CostumeItemView>> itemViews = new EnumDictionary<CostumeItemType, List<CostumeItemView>>();

		/// <summary>
		/// Reused message objects. Each dispatch overwrites the fields of the same instance.
		/// </summary>
		private Selected selectedMsg = new Selected();
		private ColorSelected colorSelectedMsg = new ColorSelected();
		/// <summary>
		/// Category headers and color groups under the customize tab. They are cleaned up and
		/// rebuilt when the character or the cosmetic changes.
		/// </summary>
		private List<EntityBase> customizeTabItems = new List<EntityBase>();
		private RunwayCanvasController.SetColorCall setColorCall = new RunwayCanvasController.SetColorCall();
		private TabOpened tabOpenedMsg = new TabOpened();

		/// <summary>
		/// Tweens built once in OnRegistered. Show and Hide cancel the opposite set before starting
		/// theirs, so two slides never run against each other.
		/// </summary>
		[Managed]
		private Chore showFrameChore = null;

		[Managed]
		private Chore hideFrameChore = null;

		[Managed]
		private Chore showBottomButtonsChore = null;

		[Managed]
		private Chore hideBottomButtonsChore = null;

		[Managed]
		private Chore showLeftButtonsChore = null;

		[Managed]
		private Chore hideLeftButtonsChore = null;

		/// <summary>
		/// Guards Show and Hide against repeating. While it is false, zoom requests and
		/// tutorial-dialog cancels are ignored.
		/// </summary>
		private bool isVisible = false;
		/// <summary>
		/// Cached by SetupCharacterWardrobe from the Customizable flag in the character table.
		/// </summary>
		private bool isCustomizable = false;
		/// <summary>
		/// Kept only to match Dialog.Canceled messages against this tutorial's own text box.
		/// </summary>
		private Dialog	tutorialDialog = null;
		private GameObject tutorialArrow = null;

		/// <summary>
		/// Static cache of baked icons keyed by character id. BakeCharacterShortcutIcon fills it
		/// and OnUnregistering empties it.
		/// </summary>
		public static Dictionary<string, Sprite> CharacterThumbnails = new Dictionary<string, Sprite>();
		/// <summary>
		/// Scratch buffer for GetWorldCorners, reused on every scroll event instead of being
		/// allocated each time.
		/// </summary>
		private Vector3[] cornerVectors = new Vector3[4];

		/// <summary>
		/// Ranks unlock-record types when both compared items are locked sale items; a lower index
		/// sorts first.
		/// </summary>
		private static readonly List<UserRecordType> LOCKED_SALE_ITEM_SORT_ORDER = new List<UserRecordType>() {
			UserRecordType.GetAttendanceReward,
			UserRecordType.ConnectFacebook,
			UserRecordType.SendHeart,
			UserRecordType.ShareSnapshot,
			UserRecordType.ClearLevel,
			UserRecordType.UseButterfly,
			UserRecordType.UseCoin,
			UserRecordType.WatchAdvertisement,
			UserRecordType.ClearEpisode,
		};
		#endregion

		#region Command Handler
		/// <summary>
		/// Hides the canvas and builds the six slide tweens from the panel's current anchored
		/// position. It then hooks the scroll listeners and bakes thumbnails for every Customizable
		/// character.
		/// </summary>
		public override void OnRegistered()
		{
			// The screenshot button is shown only when the UseScreenshotFeature config is on; it
			// defaults to off.
			canvasTr.FindChildByName("ScreenshotButton").SetActive(GameSystem.IsConfigOn("UseScreenshotFeature", false));
			canvasTr.SetActive(false);
			isVisible = false;

			// Slides from width plus 10, just past the right edge, to -30 over 0.8 s. For example,
			// a 600-wide panel goes from x 610 to x -30. The canvas is activated at the start so
			// the slide is visible.
			showFrameChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data {
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = panelTr,
				AnchoredPositionFrom = panelTr.anchoredPosition.OverrideX(10.0f + panelTr.rect.width),
				AnchoredPositionTo = panelTr.anchoredPosition.OverrideX(-30.0f),
				Duration = 0.8f,
				FuncOnStart = () => {
					canvasTr.SetActive(true);
				},
			});

			// Mirrors the show tween in 0.6 s. The canvas is deactivated only when the tween ends,
			// so the slide-out stays visible.
			hideFrameChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data {
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = panelTr,
				AnchoredPositionFrom = panelTr.anchoredPosition.OverrideX(-30.0f),
				AnchoredPositionTo = panelTr.anchoredPosition.OverrideX(10.0f + panelTr.rect.width),
				Duration = 0.6f,
				FuncOnEnd = () => {
					canvasTr.SetActive(false);
				},
			});

			// The bottom row rises from y -50 to y 50; the hide tween below reverses this.
			showBottomButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data {
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = bottomButtonsTr,
				AnchoredPositionFrom = new Vector3(0.0f, -50.0f),
				AnchoredPositionTo = new Vector3(0.0f, 50.0f),
				Duration = 0.8f,
			});

			hideBottomButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data {
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = bottomButtonsTr,
				AnchoredPositionFrom = new Vector3(0.0f, 50.0f),
				AnchoredPositionTo = new Vector3(0.0f, -50.0f),
				Duration = 0.6f,
			});

			// The left column slides in from x -400 to x 0; the hide tween below reverses this.
			showLeftButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data {
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = leftButtonsTr,
				AnchoredPositionFrom = new Vector3(-400.0f, 0.0f),
				AnchoredPositionTo = new Vector3(0.0f, 0.0f),
				Duration = 0.8f,
			});

			hideLeftButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data {
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = leftButtonsTr,
				AnchoredPositionFrom = new Vector3(0.0f, 0.0f),
				AnchoredPositionTo = new Vector3(-400.0f, 0.0f),
				Duration = 0.6f,
			});

			// Every scroll movement re-checks which new marks are now fully inside the viewport.
			cosmeticScrollRect.onValueChanged.AddListener(x => ReserveExposedCostumeSeen(CostumeItemType.Cosmetic));
			jacketScrollRect.onValueChanged.AddListener(x => ReserveExposedCostumeSeen(CostumeItemType.Jacket));
			pantsScrollRect.onValueChanged.AddListener(x => ReserveExposedCostumeSeen(CostumeItemType.Pants));

			// Fills CharacterThumbnails before any wardrobe session opens.
			BakeAllCustomizableCharacterShorcutIcon();
		}

		/// <summary>
		/// Releases the item views and customize items, empties the thumbnail cache, and removes
		/// the scroll listeners added in OnRegistered.
		/// </summary>
		public override void OnUnregistering()
		{
			targetCharacter = null;
			ClearItemViews();
			Smart.Cleanup(ref customizeTabItems);
			Smart.Cleanup(ref tutorialArrow);
			tutorialDialog = null;
			CharacterThumbnails.Clear();

			cosmeticScrollRect.onValueChanged.RemoveAllListeners();
			jacketScrollRect.onValueChanged.RemoveAllListeners();
			pantsScrollRect.onValueChanged.RemoveAllListeners();
		}

		/// <summary>
		/// Opens the wardrobe for a character, and does nothing when that character is already
		/// selected. A focus transition covers the screen while the lists are rebuilt and the
		/// runway is shown, then it is lifted.
		/// </summary>
		[Handler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(TownCanvasController.CharacterSelectionStarted msg)
		{
			if (targetCharacter == msg.TargetCharacter) yield break;

			yield return TransitionManager.TransitionOn(TransitionType.Focus);
			targetCharacter = msg.TargetCharacter;
			// Scrolls every list back to the top for the new character.
			customizeContentTr.localPosition = customizeContentTr.localPosition.OverrideY(0);
			cosmeticContentTr.localPosition = cosmeticContentTr.localPosition.OverrideY(0);
			jacketContentTr.localPosition = jacketContentTr.localPosition.OverrideY(0);
			pantsContentTr.localPosition = pantsContentTr.localPosition.OverrideY(0);

			SetupCharacterWardrobe(isFirstSetup: true);
			SetupCharacterShortcut();

			// The picker opens right away only when the selection came with the WardrobeMenu
			// filter and this character has no unseen costume. A WardrobeMenu filter with one
			// unseen item leaves the picker closed.
			bool shortcutStatus = msg.Filter != null && msg.Filter.ToString() == "WardrobeMenu" && !wardrobeModule.HasAnyUnseenCostume(targetCharacter.CharacterId);
			SetCharacterShortcutVisible(shortcutStatus);
			
			// Passes true, so the panel snaps in behind the transition instead of sliding.
			Show(true);
			SetupTutorial();

			// Ad
			if (adModule.IsAvailable(AdKind.BonusCostume))
			{
				adModule.Load(AdKind.BonusCostume);
			}

			TransitionManager.TransitionOff();
		}

		/// <summary>
		/// Confirms the outfit. CheckCostume first buys any selected items that are not yet
		/// collected. A false result, from a declined dialog or a shortfall, leaves the wardrobe
		/// open.
		/// </summary>
		[Handler("./OkButton", ChoreScheme.SingleManaged)]
		private IEnumerator Handler_OkButton(InputAssistant.Clicked msg)	
		{	
			var CheckCostumeCoroutine = ChoreReturn.Call<bool>(CheckCostume());	
			yield return CheckCostumeCoroutine;	

			if(!CheckCostumeCoroutine.Value) yield break;
 
			var characterId = targetCharacter.CharacterId;
			// isChanged chooses between the animated path and a plain snap close.
			var isChanged = wardrobeModule.ApplyCharacterParts(characterId, runwayCanvas.SpineCharacter);

			// Changed outfit: plays the effect, slides the panel out, and sends a change-outfit
			// animation plus a 0.2 s move to the origin before the 2 s wait.
			if (isChanged)
			{
				targetCharacter.UpdateCharacterParts();

				new RunwayCanvasController.FxPlayCall().Dispatch();
				Hide(immediately: false);
				UpdateTutorial(false);

				var animReq = new RunwayCanvasController.RandomAnimRequest { AnimGroup = CharacterAnimation.AnimGroup.ChangeOutfit };
				var moveReq = new RunwayCanvasController.MoveRequest { TargetPosition = Vector2.zero, Interval = 0.2f, Easing = Easing.Equation.CubicOut };
				animReq.Request();
				moveReq.Request();

				yield return WaitFor.Seconds(2.0f);
				yield return TransitionManager.TransitionOn(TransitionType.Focus);

				// Only customizable characters get their header thumbnail rebaked with the new
				// outfit.
				if (isCustomizable)
				{
					BakeCharacterShortcutIcon(characterId, targetCharacter.GetSpineCharacter(), selectedShortcutImage);
				}

				ClearItemViews();
			}
			else
			{
				// Unchanged outfit: covers the screen and hides at once, with no animations.
				yield return TransitionManager.TransitionOn(TransitionType.Focus);
				Hide(immediately: true);
				ClearItemViews();
			}

			// ClearTutorial also runs SetupTutorial again for whatever step is current next.
			ClearTutorial(TownTutorial.Kind.SelectWardrobeConfirm);
			// Must be cleared before the selection ends. Otherwise the equality check in the
			// selection-started handler would skip reopening the same character.
			targetCharacter = null;
			DispatchCharacterSelectionEnded();

			// The extra 0.2 s wait happens only on the changed path.
			if (isChanged)
			{
				yield return WaitFor.Seconds(0.2f);
			}

			// During a forced tutorial the transition is left on.
			if (!TownTutorial.IsForcedTutorial())
			{
				TransitionManager.TransitionOff();
			}

			// Waits for the attendance check once the wardrobe has closed.
			var req = new AttendanceModule.CheckAttendanceRequest();
			yield return WaitFor.Reply(req);
		}

		/// <summary>
		/// Discards the preview and closes through Close without buying or applying anything.
		/// </summary>
		[Handler("./CancelButton", ChoreScheme.SingleManaged)]
		private IEnumerator Handler_CancelButton(InputAssistant.Clicked msg)
		{
			yield return Close();
		}

		/// <summary>
		/// The back key closes the wardrobe only while the cancel button is active.
		/// </summary>
		[Handler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(BackKeyModule.CloseWardrobeCall call)
		{
			if(!cancelButtonTr.GetActiveSelf()) yield break;

			yield return Close();
		}

		/// <summary>
		/// Enters screenshot mode with the player status and tutorial arrow hidden, then restores
		/// both when the request replies. The request is built first and only awaited after the
		/// hiding.
		/// </summary>
		[Handler("./ScreenshotButton", ChoreScheme.SingleManaged)]
		private IEnumerator Handler_ScreenshotButton(InputAssistant.Clicked msg)
		{
			var ScreenshotModeReqCoroutine = WaitFor.Reply(new RunwayCanvasController.ScreenshotModeReqeust {	
				Type = RunwayCanvasController.ScreenshotModeType.Wardrobe	
			});

			new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();

			UpdateTutorial(false);	
			yield return ScreenshotModeReqCoroutine;	
			new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.EventTicket }.Dispatch();	
			UpdateTutorial(true);	
		}

		/// <summary>
		/// Handles a tap on a costume. It closes the picker and rejects locked items with an
		/// explanation dialog. Ad-priced unlocked items need a successful ad. The item is then
		/// previewed and broadcast.
		/// </summary>
		[Handler(ChoreScheme.Single)]
		private IEnumerator Handler(CostumeItemView.Selected msg)
		{
			SetCharacterShortcutVisible(false);
			var priorState = wardrobeModule.GetState(msg.View.Item, targetCharacter.CharacterId, allowTutorial: false);

			if (priorState == CostumeState.Locked)
			{
				// 코스튬이 락될 수 있는 방법은 베타 서버로 넘어오기 전에 컨펌을 받고 배포하는 게 원칙이지만,
				// 예기치 못하게 코스튬이 락돼 클라이언트가 크래시나는 일이 없도록 방어 코드를 넣어두도록 한다.
				ShowCostumeUnlockCondition(msg.View.Item);
				yield break;
			}

			// An ad-priced item is equipped only when CostumeBuyByAd yields true. Any other result
			// leaves the preview as it was.
			if (msg.View.IsUnlocked && msg.View.Price.Advertisement)
			{
				var coroutine = ChoreReturn.Call<bool>(msg.View.CostumeBuyByAd());

				yield return coroutine;

				if (coroutine.Value == false)
					yield break;
			}

			new RunwayCanvasController.SetCall { Item = msg.View.Item }.Dispatch();
			DispatchSelected(msg.View.Item);

			// InitializeCustomizeTab reads the runway's current cosmetic for its default colors,
			// so a cosmetic pick rebuilds the tab.
			if (isCustomizable)
			{
				if (msg.View.Item.ItemType == CostumeItemType.Cosmetic)
				{
					Smart.Cleanup(ref customizeTabItems);
					InitializeCustomizeTab();
				}
			}
		}

		/// <summary>
		/// Forwards a color pick to the runway preview through the reused setColorCall, then
		/// rebroadcasts it. The preset name is null when the view has no preset item.
		/// </summary>
		[Handler]
		private void Handler(CustomizeColorItemView.Selected msg)
		{
			setColorCall.ItemType = msg.View.ItemType;
			setColorCall.PresetItem = msg.View.PresetItem;
			setColorCall.Dispatch();
			DispatchColorSelected(msg.View.ItemType, msg.View.PresetItem == null ? null : msg.View.PresetItem.Name);
		}

		/// <summary>
		/// Click handler marked Local; it triggers UI haptic feedback.
		/// </summary>
		[Handler(Local = true)]
		private void Handler_Clicked(InputAssistant.Clicked msg)
		{
			HapticModule.TriggerHaptic(HapticType.UI);
		}

		/// <summary>
		/// Shows or hides the page. When the page opens, it gives haptic feedback and dispatches
		/// TabOpened. The customize and cosmetic tabs zoom the runway in; jacket and pants zoom it
		/// out.
		/// </summary>
		[Handler("./CustomizeTab")]
		private void Handler_CustomizeTab(InputAssistant.BoolValueChanged msg)
		{
			customizeContentRootTr.SetActive(msg.Value);
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}
			ZoomRunwayCanvas(true);
		}

		[Handler("./CosmeticTab")]
		private void CosmeticTab(InputAssistant.BoolValueChanged msg)
		{
			cosmeticContentRootTr.SetActive(msg.Value);
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}
			ZoomRunwayCanvas(true);
		}

		[Handler("./JacketTab")]
		private void Handler_JacketTab(InputAssistant.BoolValueChanged msg)
		{
			jacketContentRootTr.SetActive(msg.Value);
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}
			ZoomRunwayCanvas(false);
		}

		[Handler("./PantsTab")]
		private void Handler_PantsTab(InputAssistant.BoolValueChanged msg)
		{
			pantsContentRootTr.SetActive(msg.Value);
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}
			ZoomRunwayCanvas(false);
		}

		/// <summary>
		/// Ignored while the wardrobe is hidden. The -340 origin matches the RunwayPosition used in
		/// SetupCharacterWardrobe.
		/// </summary>
		private void ZoomRunwayCanvas(bool zoomIn)
		{
			if (!isVisible) return;
			
			runwayCanvas.ZoomCanvas(zoomIn: zoomIn, originYPos: -340);
		}

		/// <summary>
		/// Recounts only while the canvas object is active.
		/// </summary>
		[Handler]
		private void Handler(WardrobeModule.Collected msg)
		{
			if (!canvasTr.GetActiveSelf()) return;
			UpdateItemCount();
		}

		/// <summary>
		/// Toggles the picker list open or closed.
		/// </summary>
		[Handler("./CharacterSelectButton")]
		private void Handler_CharacterSelectButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			SetCharacterShortcutVisible(!shortcutList.GetActiveSelf());
		}

		/// <summary>
		/// Resolves the character from the clicked button's object name, which is its character id.
		/// Names with no match are ignored.
		/// </summary>
		[Handler("./CharacterShortcut", ChoreScheme.Single)]
		private IEnumerator Handler_CharacterShortcut(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");

			var target = characterViewModule.FindCharacter(msg.GameObject.name);
			if (target == null) yield break;

			yield return ChangeTargetCharacter(target);
		}

		[Handler]
		private void Handler(RefreshCall call)
		{
			if (targetCharacter == null) return;
			RefreshItemViews();
		}

		[Handler]
		private void Handler(UpdateCountCall call)
		{
			if (targetCharacter == null) return;
			UpdateItemCount();
		}

		/// <summary>
		/// Finds which list tab is on; the customize tab has no seen tracking, so it exits. It
		/// waits one frame before measuring item positions on the newly activated page.
		/// </summary>
		[Handler(ChoreScheme.SingleReboot)]
		private IEnumerator Handler(TabOpened msg)
		{
			CostumeItemType itemType;
			if (cosmeticTab.isOn) itemType = CostumeItemType.Cosmetic;
			else if (jacketTab.isOn) itemType = CostumeItemType.Jacket;
			else if (pantsTab.isOn) itemType = CostumeItemType.Pants;
			else yield break;

			yield return WaitFor.Update();
			ReserveExposedCostumeSeen(itemType);
		}

		/// <summary>
		/// Ends the SelectWardrobe step only when the cancelled dialog is this wardrobe's own
		/// tutorial text box and that step is current.
		/// </summary>
		[Handler]
		private void Handler(Dialog.Canceled msg)
		{
			if (!isVisible) return;
			if (tutorialDialog == null || msg.Dialog != tutorialDialog) return;
			if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectWardrobe)
				ClearTutorial(TownTutorial.Kind.SelectWardrobe);
		}

		[Handler]
		private void Handler(ShowCall msg)
		{
			Show(msg.Immediately);
		}

		[Handler]
		private void Handler(HideCall msg)
		{
			Hide(msg.Immediately);
		}

		/// <summary>
		/// Replies on both paths, so the requester's wait always ends.
		/// </summary>
		[RequestHandler(ChoreScheme.Single)]
		private IEnumerator Handler(ChangeTargetCharacterRequest req)
		{
			if (req.TargetCharacter == null)
			{
				req.Reply();
				yield break;
			}

			yield return ChangeTargetCharacter(req.TargetCharacter);
			req.Reply();
		}
		#endregion

		#region Custom logics
		/// <summary>
		/// Rebuilds every item view for targetCharacter without the WardrobeMenu update. For each
		/// type, the worn or default item is broadcast as Selected after its views are added. The
		/// first setup shows the runway snapped at -340; later setups only swap the runway
		/// character.
		/// </summary>
		private void SetupCharacterWardrobe(bool isFirstSetup)
		{
			ClearItemViews(updateWardrobeMenu: false);
			Smart.Cleanup(ref customizeTabItems);

			var validCostumes = wardrobeModule.GetAllValidCostumes(targetCharacter);
			AddCostumeItems(validCostumes[CostumeItemType.Jacket], wardrobeModule.GetOrDefault(CostumeItemType.Jacket, targetCharacter.CharacterId));
			AddCostumeItems(validCostumes[CostumeItemType.Pants], wardrobeModule.GetOrDefault(CostumeItemType.Pants, targetCharacter.CharacterId));
			AddCostumeItems(validCostumes[CostumeItemType.Cosmetic], wardrobeModule.GetOrDefault(CostumeItemType.Cosmetic, targetCharacter.CharacterId));

			RefreshItemViews();

			if (isFirstSetup)
			{
				new RunwayCanvasController.ShowCall { CharacterId = targetCharacter.CharacterId, RunwayPosition = -340, Immediately = true }.Dispatch();
				new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.EventTicket }.Dispatch();
			}
			else
			{
				new RunwayCanvasController.ChangeCharacterCall { CharacterId = targetCharacter.CharacterId }.Dispatch();
			}

			// Indexes IdMap directly, so the character must be in the character table.
			var characterRow = GameDB.CharacterTable.IdMap[targetCharacter.CharacterId];
			isCustomizable = EnumEx.HasFlag(characterRow.Specialty, CharacterSpecialty.Customizable);
			customizeTab.SetActive(isCustomizable);

			if (isCustomizable == true)
			{
				InitializeCustomizeTab();
			}
		}

		/// <summary>
		/// Sort comparer; a negative result puts a first. During the wardrobe tutorial, tutorial
		/// costumes come first, collected ones ahead. Then unlocked precede locked, and sale items
		/// precede non-sale ones. Two sale items order by lock-record rank and argument when both
		/// are locked, then price ascending, then untagged first, then tag text ignoring case. Two
		/// non-sale items put timeline items first, then lower chapter, lower episode, and the
		/// target character's own items.
		/// </summary>
		private int CompareCostumeOrder(CostumeItem a, CostumeItem b, bool onTutorial)
		{
			var aState = wardrobeModule.GetState(a, targetCharacter.CharacterId, allowTutorial: false);
			var bState = wardrobeModule.GetState(b, targetCharacter.CharacterId, allowTutorial: false);

			if (onTutorial)
			{
				var aTutorial = IsTutorialCostume(a);
				var bTutorial = IsTutorialCostume(b);
				// For example, a non-tutorial a against a tutorial b returns 1, so b is listed
				// first.
				if (!aTutorial && bTutorial) return 1;
				if (aTutorial && !bTutorial) return -1;
				if (aTutorial && bTutorial)
				{
					if (aState != CostumeState.Collected && bState == CostumeState.Collected) return 1;
					if (aState == CostumeState.Collected && bState != CostumeState.Collected) return -1;
					return 0;
				}
			}

			if (aState == CostumeState.Locked && bState != CostumeState.Locked) return 1;
			if (aState != CostumeState.Locked && bState == CostumeState.Locked) return -1;

			var aSale = CostumeSaleDB.Exist(a.GetUniqueKey(), logicalSearch: false);
			var bSale = CostumeSaleDB.Exist(b.GetUniqueKey(), logicalSearch: false);

			if (!aSale && bSale) return 1;
			if (aSale && !bSale) return -1;
			if (aSale && bSale)
			{
				var aSaleRow = CostumeSaleDB.GetRow(a.GetUniqueKey());
				var bSaleRow = CostumeSaleDB.GetRow(b.GetUniqueKey());

				if (aState == CostumeState.Locked && bState == CostumeState.Locked)
				{
					var aOrder = LOCKED_SALE_ITEM_SORT_ORDER.FindIndex(aSaleRow.UserRecordData.Type);
					var bOrder = LOCKED_SALE_ITEM_SORT_ORDER.FindIndex(bSaleRow.UserRecordData.Type);
					// For example, aOrder 4 (ClearLevel) against bOrder 0 (GetAttendanceReward)
					// returns 1, so the attendance item comes first.
					if (aOrder != bOrder) return bOrder < aOrder ? 1 : -1;

					// Same record type: episode clears order by the index parsed from the episode
					// name, and the listed count types by IntArg. Other types fall through to the
					// price comparison.
					switch (aSaleRow.UserRecordData.Type)
					{
						case UserRecordType.ClearEpisode:
							{
								var aIndex = UserRecordData.ConvertEpisodeNameToInt(aSaleRow.UserRecordData.EpisodeName);
								var bIndex = UserRecordData.ConvertEpisodeNameToInt(bSaleRow.UserRecordData.EpisodeName);
								return aIndex.CompareTo(bIndex);
							}
						case UserRecordType.ClearLevel:
						case UserRecordType.GetAttendanceReward:
						case UserRecordType.UseCoin:
						case UserRecordType.UseButterfly:
						case UserRecordType.SendHeart:
						case UserRecordType.WatchAdvertisement:
							{
								var aIndex = aSaleRow.UserRecordData.IntArg;
								var bIndex = bSaleRow.UserRecordData.IntArg;
								return aIndex.CompareTo(bIndex);
							}
					}
				}

				var aPrice = a.GetUniqueKey().GetPrice().GetAmount();
				var bPrice = b.GetUniqueKey().GetPrice().GetAmount();

				// Ascending price: an item costing 100 sorts before one costing 300.
				var result = aPrice.CompareTo(bPrice);
				if (result != 0) return result;

				// An item with no tag comes before a tagged one.
				if (!aSaleRow.Tag.IsNullOrEmpty() && bSaleRow.Tag.IsNullOrEmpty()) return 1;
				if (aSaleRow.Tag.IsNullOrEmpty() && !bSaleRow.Tag.IsNullOrEmpty()) return -1;
				if (!aSaleRow.Tag.IsNullOrEmpty() && !bSaleRow.Tag.IsNullOrEmpty())
				{
					var tagResult = string.Compare(aSaleRow.Tag, bSaleRow.Tag, StringComparison.OrdinalIgnoreCase);
					if (tagResult != 0) return tagResult;
				}

				return 0;
			}

			// Non-sale items: those with a timeline event come before those without one.
			var aEvent = CostumeTimeline.ItemMap.GetOrDefault(a);
			var bEvent = CostumeTimeline.ItemMap.GetOrDefault(b);

			if (aEvent == null && bEvent != null) return 1;
			if (aEvent != null && bEvent == null) return -1;

			if (aEvent != null && bEvent != null)
			{
				var aQuest = GameDB.QuestTable.IdMap[aEvent.QuestId];
				var bQuest = GameDB.QuestTable.IdMap[bEvent.QuestId];

				if (aQuest.ChapterNum != bQuest.ChapterNum)
					return bQuest.ChapterNum < aQuest.ChapterNum ? 1 : -1;

				if (aQuest.EpisodeNum != bQuest.EpisodeNum)
					return bQuest.EpisodeNum < aQuest.EpisodeNum ? 1 : -1;

				// With the same chapter and episode, the item that belongs to the character being
				// dressed comes first.
				var aMy = a.CharacterId == targetCharacter.CharacterId;
				var bMy = b.CharacterId == targetCharacter.CharacterId;

				if (aMy != bMy)
					return bMy ? 1 : -1;

				return 0;
			}

			// Two non-sale items without events compare equal, so List.Sort, which is not stable,
			// decides their order.
			return 0;
		}

		/// <summary>
		/// True while the tutorial module exists and its current step is one of the two wardrobe
		/// steps. It is false when no tutorial module is found.
		/// </summary>
		private bool OnWardrobeTutorial()
		{
			var tutorial = GameSystem.FindModule<TownTutorial>();
			if (tutorial == null) return false;

			return tutorial.CurrentKind == TownTutorial.Kind.SelectWardrobe ||
				   tutorial.CurrentKind == TownTutorial.Kind.SelectWardrobeConfirm;
		}

		/// <summary>
		/// Matches exactly two jacket ids of one fixed character id, and only while that same
		/// character is the one being dressed.
		/// </summary>
		private bool IsTutorialCostume(CostumeItem item)
		{
			return item.ItemType == CostumeItemType.Jacket &&
				   item.CharacterId == "jamie" &&
				   ((item.CostumeId == "434" || item.CostumeId == "436") && targetCharacter.CharacterId == "jamie");
		}

		/// <summary>
		/// Does nothing for an empty list. Otherwise it sorts the list in place, spawns a view per
		/// item in that order, and broadcasts the worn item unless its ItemType is None.
		/// </summary>
		private void AddCostumeItems(List<CostumeItem> items, CostumeItem selected)
		{
			if (items.Count == 0) return;

			var onTutorial = OnWardrobeTutorial();
            items.Sort((a, b) =>
			{
				return CompareCostumeOrder(a, b, onTutorial);
			});

			for (var i = 0; i < items.Count; ++i)
			{
				AddCostumeItem(items[i]);
			}

			if (selected.ItemType != CostumeItemType.None)
				DispatchSelected(selected);
		}

		/// <summary>
		/// force spawns the view as Default whatever its real state. Types with no content list,
		/// meaning anything other than the three garment types, are skipped.
		/// </summary>
		private void AddCostumeItem(CostumeItem costumeItem, bool force = false)
		{
			var contentTr = GetContentTr(costumeItem.ItemType);
			if (contentTr == null) return;

			var itemState = wardrobeModule.GetState(costumeItem, targetCharacter.CharacterId, allowTutorial: false);
			var itemView = EntityPool<CostumeItemView>.Spawn(contentTr, costumeItem, force ? CostumeState.Default : itemState);
			itemView.Receiver = this;
			itemView.TargetCharacter = targetCharacter;
			AddToItemViews(itemView);
		}

		/// <summary>
		/// Creates the list for a type the first time a view of that type is added.
		/// </summary>
		private void AddToItemViews(CostumeItemView itemView)
		{
			if (!itemViews.ContainsKey(itemView.Item.ItemType))
				itemViews.Add(itemView.Item.ItemType, new List<CostumeItemView>());

			itemViews[itemView.Item.ItemType].Add(itemView);
		}

		/// <summary>
		/// Cleans up every view list and empties the map. By default it also dispatches a
		/// WardrobeMenu update.
		/// </summary>
		private void ClearItemViews(bool updateWardrobeMenu = true)
		{
			foreach (var itemView in itemViews)
			{
				var views = itemView.Value;
				Smart.Cleanup(ref views);
			}
			itemViews.Clear();

			if (updateWardrobeMenu)
			{
				new WardrobeMenu.UpdateCall().Dispatch();
			}
		}

		/// <summary>
		/// Returns null for any type other than cosmetic, jacket and pants; callers treat null as
		/// no list.
		/// </summary>
		private RectTransform GetContentTr(CostumeItemType itemType)
		{
			if (itemType == CostumeItemType.Cosmetic) return cosmeticContentTr;
			if (itemType == CostumeItemType.Jacket) return jacketContentTr;
			if (itemType == CostumeItemType.Pants) return pantsContentTr;
			return null;
		}

		/// <summary>
		/// Does nothing if already visible. It switches the audio snapshot and cancels any running
		/// hide tweens, then snaps or slides in. It always resets to the jacket tab and dispatches
		/// TabOpened.
		/// </summary>
		private void Show(bool immediately)
		{
			if (isVisible) return;
			isVisible = true;

			SoundModule.SwitchAudioSnapshot("Snapshot_runway");
			SoundModule.PlaySound("RunwayOpen");

			hideFrameChore.Cancel();
			hideBottomButtonsChore.Cancel();
			hideLeftButtonsChore.Cancel();

			if (immediately == true)
			{
				canvasTr.SetActive(true);
				panelTr.anchoredPosition = panelTr.anchoredPosition.OverrideX(-30.0f);
				bottomButtonsTr.anchoredPosition = new Vector2(0.0f, 50.0f);
				leftButtonsTr.anchoredPosition = Vector2.zero;
			}
			else
			{
				showFrameChore.Execute();
				showBottomButtonsChore.Execute();
				showLeftButtonsChore.Execute();
			}

			// Sets the page roots directly as well as the toggles, so each page matches its tab.
			customizeTab.isOn = false;
			cosmeticTab.isOn = false;
			jacketTab.isOn = true;
			pantsTab.isOn = false;
			customizeContentRootTr.SetActive(false);
			cosmeticContentRootTr.SetActive(false);
			jacketContentRootTr.SetActive(true);
			pantsContentRootTr.SetActive(false);

			tabOpenedMsg.Dispatch();
		}

		/// <summary>
		/// Does nothing if already hidden. It closes the picker and cancels the show tweens. An
		/// immediate hide sets the same off-screen positions the hide tweens end at and deactivates
		/// the canvas.
		/// </summary>
		private void Hide(bool immediately)
		{
			if (!isVisible) return;
			isVisible = false;

			SoundModule.PlaySound("RunwayClose");
			SoundModule.SwitchAudioSnapshot("Snapshot");
			SetCharacterShortcutVisible(false);

			showFrameChore.Cancel();
			showBottomButtonsChore.Cancel();
			showLeftButtonsChore.Cancel();

			if (immediately == true)
			{
				panelTr.anchoredPosition = panelTr.anchoredPosition.OverrideX(10.0f + panelTr.rect.width);
				bottomButtonsTr.anchoredPosition = new Vector2(0.0f, -50.0f);
				leftButtonsTr.anchoredPosition = new Vector2(-400.0f, 0.0f);
				canvasTr.SetActive(false);
			}
			else
			{
				hideFrameChore.Execute();
				hideBottomButtonsChore.Execute();
				hideLeftButtonsChore.Execute();
			}
		}

		/// <summary>
		/// Cancel path with no purchase or apply: hides, clears, finishes the confirm step, ends
		/// the selection and waits for the attendance check. Unlike OK, it always lifts the
		/// transition, even during a forced tutorial.
		/// </summary>
		private IEnumerator Close()
		{
			yield return TransitionManager.TransitionOn(TransitionType.Focus);
			Hide(immediately: true);
			ClearItemViews();
			ClearTutorial(TownTutorial.Kind.SelectWardrobeConfirm);
			targetCharacter = null;

			DispatchCharacterSelectionEnded();
			TransitionManager.TransitionOff();

			var req = new AttendanceModule.CheckAttendanceRequest();
			yield return WaitFor.Reply(req);
		}

		/// <summary>
		/// Stamps the current targetCharacter onto the reused message before dispatching it.
		/// </summary>
		private void DispatchSelected(CostumeItem costumeItem)
		{
			selectedMsg.Item = costumeItem;
			selectedMsg.TargetCharacter = targetCharacter;
			selectedMsg.Dispatch();
		}

		/// <summary>
		/// Yields a bool through ChoreReturn. It sums the price of every view that is selected but
		/// not collected, shows one buy dialog for the total, then spends and collects on confirm.
		/// The result is false on decline or when either currency falls short.
		/// </summary>
		private IEnumerator<ChoreReturn<bool>> CheckCostume()
		{
			var buyItemViews = new List<CostumeItemView>();
			var buyItems = new List<CostumeItem>();
			var totalBuyPrice = default(CostumeSalePrice);

			foreach (var itemView in itemViews)
			{
				foreach (var item in itemView.Value)
				{
					if (item.IsSelected == true && item.IsCollected == false)
					{
						totalBuyPrice += item.Price;
						buyItemViews.Add(item);
						buyItems.Add(item.Item);
					}
				}
			}

			if (0 < buyItems.Count)
			{
				var dialog = CostumeBuyDialog.Show(buyItems, totalBuyPrice, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

				yield return ChoreReturn.Control(dialog.WaitForClose());
				if (dialog.IsConfirmed == true)
				{
					// Both currencies must cover the total. For example, 300 gold and 0 tickets
					// against 500 coins and 0 tickets passes.
					if ((totalBuyPrice.Gold <= SyncResources.Coin) && (totalBuyPrice.EventTicket <= SyncResources.EventTicket))
					{
						SoundModule.PlaySound("PayCoin");

						for (var i = 0; i < buyItems.Count; ++i)
						{
							var item = buyItems[i];
							// Each item is charged its own price. Free items skip the sync
							// purchase but are still collected and shown as Collected.
							var buyPrice = CostumePrice.GetPrice(item);

							if ((0 < buyPrice.Gold) || (0 < buyPrice.EventTicket))
								syncModule.BuyCostume(item.GetUniqueKey(), buyPrice);

							wardrobeModule.Collect(item);
							buyItemViews[i].SetState(CostumeState.Collected);
						}
					}
					else if (SyncResources.Coin < totalBuyPrice.Gold)
					{
						yield return ChoreReturn.Control(DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin")));
						yield return ChoreReturn.Return(false);
					}
					else
					{
						var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
						yield return ChoreReturn.Control(eventTicketStatus.ShowNoticeDialog());
						yield return ChoreReturn.Return(false);
					}
				}
				else
				{
					yield return ChoreReturn.Return(false);
				}
			}

			// True result for the no-purchase and successful-purchase paths.
			yield return ChoreReturn.Return(true);
		}

		/// <summary>
		/// For each garment type, counts the views, the collected ones, and the ones neither locked
		/// nor hidden that the character has not seen. For example, 12 jacket views with 5
		/// collected show 5/12. An empty type shows blank text, and a new mark shows the unseen
		/// count and hides at 0.
		/// </summary>
		private void UpdateItemCount()
		{
			var totalMap = new Dictionary<CostumeItemType, int>() {
				{ CostumeItemType.Jacket, 0 },
				{ CostumeItemType.Pants, 0 },
				{ CostumeItemType.Cosmetic, 0 }
			};

			var unseenMap = new Dictionary<CostumeItemType, int>() {
				{ CostumeItemType.Jacket, 0 },
				{ CostumeItemType.Pants, 0 },
				{ CostumeItemType.Cosmetic, 0 }
			};

			var collectedMap = new Dictionary<CostumeItemType, int>() {
				{ CostumeItemType.Jacket, 0 },
				{ CostumeItemType.Pants, 0 },
				{ CostumeItemType.Cosmetic, 0 }
			};

			foreach (var pair in itemViews)
			{
				var itemType = pair.Key;

				// Skips any type that is not one of the three garment types.
				if (!collectedMap.ContainsKey(itemType))
					continue;

				foreach (var itemView in pair.Value)
				{
					var state = wardrobeModule.GetState(itemView.Item, targetCharacter.CharacterId, allowTutorial: false);

					if (state == CostumeState.Collected)
						++collectedMap[itemType];

					if (state != CostumeState.Locked && state != CostumeState.Hidden && !WardrobeModule.HasSeenCostume(targetCharacter.CharacterId, itemView.Item))
						++unseenMap[itemType];

					++totalMap[itemType];
				}
			}

			foreach (var updateTarget in collectedMap)
			{
				Text countText;
				switch (updateTarget.Key)
				{
					case CostumeItemType.Jacket: countText = jacketCountText; break;
					case CostumeItemType.Pants: countText = pantsCountText; break;
					case CostumeItemType.Cosmetic: countText = cosmeticCountText; break;
					default: continue;
				}

				countText.SetText(totalMap[updateTarget.Key] == 0
					? string.Empty
					: string.Format("{0}/{1}", updateTarget.Value, totalMap[updateTarget.Key])
				);
			}

			foreach (var updateTarget in unseenMap)
			{
				RectTransform newMarkTr;
				switch (updateTarget.Key)
				{
					case CostumeItemType.Jacket: newMarkTr = jacketNewMark; break;
					case CostumeItemType.Pants: newMarkTr = pantsNewMark; break;
					case CostumeItemType.Cosmetic: newMarkTr = cosmeticNewMark; break;
					default: continue;
				}

				newMarkTr.SetActive(0 < updateTarget.Value);
				newMarkTr.FindChildByName<Text>("Text").SetText(updateTarget.Value.ToString());
			}
		}

		/// <summary>
		/// Updates each view's state, re-sorts each list with the same comparer as AddCostumeItems
		/// and reorders the siblings to match, then refreshes the counts. Empty lists are skipped.
		/// </summary>
		private void RefreshItemViews()
		{
			foreach (var typeItemViewPair in itemViews)
			{
				if (0 == typeItemViewPair.Value.Count) continue;

				foreach (var itemView in typeItemViewPair.Value)
				{
					var state = wardrobeModule.GetState(itemView.Item, targetCharacter.CharacterId, allowTutorial: false);
					itemView.SetState(state);
				}

				var onTutorial = OnWardrobeTutorial();
				typeItemViewPair.Value.Sort((a, b) =>
				{
					return CompareCostumeOrder(a.Item, b.Item, onTutorial);
				});

				for (var i = 0; i < typeItemViewPair.Value.Count; ++i)
				{
					// The sibling index sets the layout order, so the on-screen order follows the
					// sorted list.
					typeItemViewPair.Value[i].Tr.SetSiblingIndex(i);
				}
			}

			UpdateItemCount();
		}

		/// <summary>
		/// Builds one header and color group per color type from the runway spine. Eyelash and lip
		/// groups use female or male presets and are skipped for other body types. Last, each
		/// type's saved choice is broadcast as ColorSelected.
		/// </summary>
		private void InitializeCustomizeTab()
		{
			var baseSpineInfo = runwayCanvas.SpineCharacter.Info;
			var baseCosmeticInfo = runwayCanvas.SpineCharacter.Cosmetic;
			var overrideCosmetic = runwayCanvas.SpineCharacter.OverrideCosmetic;
			// When an override cosmetic is set, the default hair and face colors come from that
			// cosmetic's spine info instead.
			if (overrideCosmetic.ItemType == CostumeItemType.Cosmetic)
			{
				var characterRow = GameDB.CharacterTable[overrideCosmetic.CharacterId];
				var spineRow = SpineDB.GetRow(characterRow.Spine);
				baseCosmeticInfo = spineRow.GetCosmeticInfo(overrideCosmetic.CostumeId);
			}

			AddColorSet(
				"UI/Icons/category_body",
				"category_body",
				CostumeItemType.BodyColor,
				preset: MT.Model.ColorPresetDB.BodyPreset,
				defaultColor: new Color[] { baseSpineInfo.BaseColor, baseSpineInfo.GradientColor }
			);

			AddColorSet(
				"UI/Icons/category_hair",
				"category_hair",
				CostumeItemType.HairColor,
				preset: MT.Model.ColorPresetDB.HairPreset,
				defaultColor: (baseCosmeticInfo == null) ? null : new Color[] { baseCosmeticInfo.HairColor, baseCosmeticInfo.HairColor2 }
			);

			AddColorSet(
				"UI/Icons/category_eyebrow",
				"category_eyebrow",
				CostumeItemType.EyebrowColor,
				preset: MT.Model.ColorPresetDB.EyebrowPreset,
				defaultColor: (baseCosmeticInfo == null) ? null : new Color[] { baseCosmeticInfo.EyebrowColor }
			);

			if (baseSpineInfo.BodyType == BodyType.Female)
			{
				AddColorSet(
					"UI/Icons/category_eyelashes",
					"category_eyelashes",
					CostumeItemType.EyelashesColor,
					preset: MT.Model.ColorPresetDB.EyelashesPreset,
					defaultColor: (baseCosmeticInfo == null) ? null : new Color[] { baseCosmeticInfo.EyelashesColor }
				);

				AddColorSet(
					"UI/Icons/category_lips",
					"category_lips",
					CostumeItemType.LipsColor,
					preset: MT.Model.ColorPresetDB.LipsPreset,
					defaultColor: (baseCosmeticInfo == null) ? null : new Color[] { baseCosmeticInfo.LipsColor }
				);
			}
			else if (baseSpineInfo.BodyType == BodyType.Male)
			{
				AddColorSet(
					"UI/Icons/category_eyelashes",
					"category_eyelashes",
					CostumeItemType.EyelashesColor,
					preset: MT.Model.ColorPresetDB.EyelashesPresetForMale,
					defaultColor: (baseCosmeticInfo == null) ? null : new Color[] { baseCosmeticInfo.EyelashesColor }
				);

				AddColorSet(
					"UI/Icons/category_lips",
					"category_lips",
					CostumeItemType.LipsColor,
					preset: MT.Model.ColorPresetDB.LipsPresetForMale,
					defaultColor: (baseCosmeticInfo == null) ? null : new Color[] { baseCosmeticInfo.LipsColor }
				);
			}

			AddColorSet(
				"UI/Icons/category_pupil",
				"category_pupil",
				CostumeItemType.PupilColor,
				preset: MT.Model.ColorPresetDB.PupilPreset,
				defaultColor: new Color[] { baseSpineInfo.PupilColor, baseSpineInfo.PupilColor2 }
			);

			DispatchColorSelected(CostumeItemType.BodyColor, wardrobeModule.Get(CostumeItemType.BodyColor, targetCharacter.CharacterId, allowTutorial: true).GetValidCostumeId());
			DispatchColorSelected(CostumeItemType.HairColor, wardrobeModule.Get(CostumeItemType.HairColor, targetCharacter.CharacterId, allowTutorial: true).GetValidCostumeId());
			DispatchColorSelected(CostumeItemType.EyebrowColor, wardrobeModule.Get(CostumeItemType.EyebrowColor, targetCharacter.CharacterId, allowTutorial: true).GetValidCostumeId());
			DispatchColorSelected(CostumeItemType.EyelashesColor, wardrobeModule.Get(CostumeItemType.EyelashesColor, targetCharacter.CharacterId, allowTutorial: true).GetValidCostumeId());
			DispatchColorSelected(CostumeItemType.LipsColor, wardrobeModule.Get(CostumeItemType.LipsColor, targetCharacter.CharacterId, allowTutorial: true).GetValidCostumeId());
			DispatchColorSelected(CostumeItemType.PupilColor, wardrobeModule.Get(CostumeItemType.PupilColor, targetCharacter.CharacterId, allowTutorial: true).GetValidCostumeId());
		}

		/// <summary>
		/// Skipped when the preset has no items. The group is disabled while the runway spine
		/// overrides that color type.
		/// </summary>
		private void AddColorSet(string iconPath, string textId, CostumeItemType itemType, ColorPreset preset, Color[] defaultColor)
		{
			if (preset.Items.Count == 0) return;

			AddCustomizeCategory(iconPath, I18N.GetText(textId));
			AddCustomizeColorGroup(itemType, preset, defaultColor, groupDisabled: runwayCanvas.SpineCharacter.IsOverridden(itemType));
		}

		private CustomizeCategoryView AddCustomizeCategory(string iconPath, string categoryName)
		{
			var view = new CustomizeCategoryView();
			view.Setup(customizeContentTr, iconPath, categoryName);
			customizeTabItems.Add(view);
			return view;
		}

		/// <summary>
		/// Adds one view per preset color and skips names that start with '#'. The first preset
		/// equal to the defaults, with the same count and every color matching, becomes a single
		/// base entry with a null preset. Any later match is dropped. If no preset matched, the
		/// base entry is added at the end.
		/// </summary>
		private CustomizeColorGroupView AddCustomizeColorGroup(CostumeItemType itemType, ColorPreset preset, Color[] defaultColor, bool groupDisabled)
		{
			var view = new CustomizeColorGroupView();
			view.Setup(customizeContentTr, groupDisabled);
			customizeTabItems.Add(view);

			// A null default counts as already used, so no base entry is ever added for it.
			var baseColorUsed = (defaultColor == null);
			
			foreach (var colorSetItem in preset.Items)
			{
				if (colorSetItem.Name.StartsWith("#")) continue;
				if (defaultColor != null && colorSetItem.Length == defaultColor.Length)
				{
					var matchWithDefault = true;
					for (var i = 0; i < defaultColor.Length; ++i)
					{
						if (defaultColor[i] != colorSetItem.Get(i))
						{
							matchWithDefault = false;
							break;
						}
					}

					if (matchWithDefault == true)
					{
						if (baseColorUsed == false)
						{
							var baseColorItemView = view.AddColorItem(itemType, null);
							baseColorItemView.SetColor(defaultColor);
							baseColorUsed = true;
						}
						continue;
					}
				}

				var colorItemView = view.AddColorItem(itemType, colorSetItem);
				colorItemView.Receiver = this;
			}

			if (baseColorUsed == false)
			{
				var baseColorItemView = view.AddColorItem(itemType, null);
				baseColorItemView.SetColor(defaultColor);
			}

			return view;
		}

		/// <summary>
		/// Fills and dispatches the reused colorSelectedMsg instance.
		/// </summary>
		private void DispatchColorSelected(CostumeItemType itemType, string name)
		{
			colorSelectedMsg.ItemType = itemType;
			colorSelectedMsg.PresetName = name;
			colorSelectedMsg.Dispatch();
		}

		/// <summary>
		/// Closes the picker and rebuilds its buttons from scratch.
		/// </summary>
		private void SetupCharacterShortcut()
		{
			SetCharacterShortcutVisible(false);
			UpdateCharacterShortcut(recreate: true);
		}

		/// <summary>
		/// With recreate, destroys the old buttons and clones one per character in the character
		/// table, baking its icon. Without it, finds existing buttons by id and skips any that are
		/// missing. In both cases it marks the target's button as selected, copies its name and
		/// icon to the header, and sets each new mark.
		/// </summary>
		private void UpdateCharacterShortcut(bool recreate = false)
		{
			if (recreate)
			{
				shortcutList.DestroyAllChildren();
			}

			var characters = characterViewModule.GetCharacters();
			foreach (var character in characters)
			{
				if (!GameDB.CharacterTable.IdMap.ContainsKey(character.CharacterId)) continue;

				GameObject shortcutGameObject;
				if (recreate)
				{
					shortcutGameObject = GameObject.Instantiate(defaultCharacterButton, shortcutList);
					shortcutGameObject.name = character.CharacterId;
					shortcutGameObject.SetActive(true);
					var shortcutIcon = shortcutGameObject.transform.FindChildByPath<Image>("CharacterImage/Image");
					shortcutIcon.sprite = BakeCharacterShortcutIcon(character.CharacterId, character.GetSpineCharacter(), shortcutIcon);
				}
				else
				{
					var shortcutTransform = shortcutList.FindChildByName(character.CharacterId);
					if (shortcutTransform == null) continue;
					shortcutGameObject = shortcutTransform.gameObject;
				}

				if (character.CharacterId == targetCharacter.CharacterId)
				{
					selectedShortcutName.SetText(character.GetCharacterName());
					// Matches the image size to its frame before assigning the sprite.
					selectedShortcutImage.transform.RectTransform().sizeDelta = selectedShortcutImage.transform.parent.RectTransform().sizeDelta;
					selectedShortcutImage.sprite = shortcutGameObject.transform.FindChildByPath<Image>("CharacterImage/Image").sprite;
					shortcutGameObject.transform.FindChildByName("Selected").SetActive(true);
				}
				else
				{
					shortcutGameObject.transform.FindChildByName("Selected").SetActive(false);
				}

				var unseen = wardrobeModule.HasAnyUnseenCostume(character.CharacterId);
				shortcutGameObject.transform.FindChildByName("NewMark").SetActive(unseen);
			}
		}

		/// <summary>
		/// Does nothing when the list is already in that state. Opening the list refreshes the
		/// buttons first.
		/// </summary>
		private void SetCharacterShortcutVisible(bool status)
		{
			if (shortcutList.GetActiveSelf() == status) return;

			if (status == true)
			{
				UpdateCharacterShortcut();
				shortcutList.SetActive(true);
				shortcutArrow.localScale = shortcutArrow.localScale.OverrideX(-1.0f);
			}
			else
			{
				shortcutList.SetActive(false);
				shortcutArrow.localScale = shortcutArrow.localScale.OverrideX(1.0f);
			}
		}

		/// <summary>
		/// Picking the same character only closes the picker. Otherwise it rebuilds under a focus
		/// transition. If the customize tab was open but the new character is not customizable, it
		/// falls back to the jacket tab; otherwise it re-zooms for the tab that is open.
		/// </summary>
		private IEnumerator ChangeTargetCharacter(Character targetCharacter_)
		{
			if (targetCharacter == targetCharacter_)
			{
				SetCharacterShortcutVisible(false);
				yield break;
			}

			yield return TransitionManager.TransitionOn(TransitionType.Focus);
			targetCharacter = targetCharacter_;

			UpdateCharacterShortcut();
			SetCharacterShortcutVisible(false);
			SetupCharacterWardrobe(isFirstSetup: false);

			if (isCustomizable == false && customizeTab.isOn == true)
			{
				customizeTab.isOn = false;
				jacketTab.isOn = true;
			}
			else
			{
				ZoomRunwayCanvas(customizeTab.isOn || cosmeticTab.isOn);
			}

			tabOpenedMsg.Dispatch();

			// Dispatched only after the lists and tabs are rebuilt for the new character.
			new TargetCharacterChanged { TargetCharacter = targetCharacter }.Dispatch();
			TransitionManager.TransitionOff();
		}

		/// <summary>
		/// The body type picks the bone to center on, an offset and a bounds size. It resizes the
		/// target image to its parent, bakes through TownUtility, then caches the sprite by id and
		/// returns it. Any other body type logs an error and returns null without caching.
		/// </summary>
		private Sprite BakeCharacterShortcutIcon(string characterId, SpineCharacter spineCharacter, Image targetImage)
		{
			var catBone1Offset = new Vector3(0.01f, 0.0f, 0.0f);
			var catBone2Offset = new Vector3(0.02f, 0.07f, 0.0f);
			var catBone3Offset = new Vector3(-0.05f, 0.01f, 0.0f);

			string baseBoneName;
			Vector3 boundsCenterOffset;
			Vector3 boundsSize;
			switch (spineCharacter.BodyType)
			{
				case BodyType.Female:
				case BodyType.Male:
					baseBoneName = "pupil-front";
					boundsCenterOffset = catBone1Offset;
					boundsSize = new Vector3(0.55f, 0.55f, 0.0f);
					break;

				case BodyType.Dog01:
				case BodyType.Dog02:
					baseBoneName = "spine";
					boundsCenterOffset = catBone2Offset;
					boundsSize = new Vector3(0.525f, 0.525f, 0.0f);
					break;

				case BodyType.Cat01:
					baseBoneName = "head";
					boundsCenterOffset = catBone3Offset;
					boundsSize = new Vector3(0.525f, 0.525f, 0.0f);
					break;

				case BodyType.None:
				default:
					Debug.LogError($"{nameof(WardrobeCanvasController)}.{nameof(BakeCharacterShortcutIcon)}, 유효하지 않은 BodyType의 캐릭터입니다, characterId={characterId}, bodyType={spineCharacter.BodyType}");
					return null;
			};

			targetImage.transform.RectTransform().sizeDelta = targetImage.transform.parent.RectTransform().sizeDelta;
			var sprite = TownUtility.BakeCharacterImage(spineCharacter, targetImage,
				new TownUtility.BakeCharacterData
				{
					BaseBoneName = baseBoneName,
					BoundsCenterOffset = boundsCenterOffset,
					BoundsSize = boundsSize,
				});
			CharacterThumbnails.AddOrUpdate(characterId, sprite);

			return sprite;
		}

		/// <summary>
		/// For each Customizable row, builds a temporary composite spine under characterView and
		/// applies its row and saved parts. It bakes the icon into the cache, then cleans the spine
		/// up. selectedShortcutImage is passed as the target image.
		/// </summary>
		private void BakeAllCustomizableCharacterShorcutIcon()
		{
			foreach (var characterRow in GameDB.CharacterTable.Rows)
			{
				if (!EnumEx.HasFlag(characterRow.Specialty, CharacterSpecialty.Customizable)) continue;

				var spine = new CompositeSpineCharacter();
				spine.Setup(null, SpineSkeletonType.Animation);
				spine.Tr.SetParent(characterView.transform);
				spine.Tr.localScale = TownCharacter.DEFAULT_LOCAL_SCALE;
				spine.ApplyRow(SpineDB.GetRow(characterRow.Spine));
				wardrobeModule.UpdateCharacterParts(characterRow.Id, spine);

				BakeCharacterShortcutIcon(characterRow.Id, spine.GetSpineCharacter(), selectedShortcutImage);
				spine.Cleanup();
			}
		}

		/// <summary>
		/// Picks the dialog text by priority. A sale entry's locked text overrides everything. A
		/// timeline item gets quest or episode text with chapter and episode numbers; another
		/// character's item always gets the episode text. Anything else gets the generic locked
		/// text.
		/// </summary>
		private void ShowCostumeUnlockCondition(CostumeItem item)
		{
			var msg = I18N.GetText("desc_costumeLocked");
			var eventRow = CostumeTimeline.ItemMap.GetOrDefault(item);
			if (eventRow != null)
			{
				var questRow = GameDB.QuestTable.IdMap[eventRow.QuestId];
				if (item.CharacterId == targetCharacter.CharacterId)
				{
					switch (eventRow.OpenCondition)
					{
						case OpenCondition.ChapterUnlock:
						case OpenCondition.ChapterClear:
							msg = string.Format(I18N.GetText("desc_costumeUnlockQuest"), questRow.ChapterNum, questRow.EpisodeNum); 
							break;
						case OpenCondition.EpisodeClear:
							msg = string.Format(I18N.GetText("desc_costumeUnlockEpisode"), questRow.ChapterNum, questRow.EpisodeNum); 
							break;
					}									
				}
				else
				{
					msg = string.Format(I18N.GetText("desc_costumeUnlockEpisode"), questRow.ChapterNum, questRow.EpisodeNum); 
				}
			}

			var key = item.GetUniqueKey();
			if (CostumeSaleDB.Exist(key, logicalSearch: false))
			{
				msg = key.GetLockedText();
			}

			BasicDialog.Wait(
				title: I18N.GetText("dialog_costumeLocked"),
				text: msg,
				okText: I18N.GetText("btn_ok"),
				options: DialogOptions.AutoClose
			);
		}

		/// <summary>
		/// Flags views whose new mark is showing and whose mark has both its bottom-left and
		/// top-right corners inside the viewport in screen space. Marks that are only partly
		/// visible wait for a later scroll.
		/// </summary>
		private void ReserveExposedCostumeSeen(CostumeItemType itemType)
		{
			if (!itemViews.ContainsKey(itemType))
				return;

			ScrollRect scrollRect;
			switch (itemType)
			{
				case CostumeItemType.Cosmetic: scrollRect = cosmeticScrollRect; break;
				case CostumeItemType.Jacket: scrollRect = jacketScrollRect; break;
				case CostumeItemType.Pants: scrollRect = pantsScrollRect; break;
				default: return;
			}

			foreach (var itemView in itemViews[itemType])
			{
				if (!itemView.NewMarkTr.GetActiveSelf())
					continue;

				itemView.NewMarkTr.GetWorldCorners(cornerVectors);

				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices
				// 0 and 2 are opposite corners.
				Vector2 point1 = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[0]);
				Vector2 point2 = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[2]);

				if (RectTransformUtility.RectangleContainsScreenPoint(scrollRect.viewport, point1, camera) &&
					RectTransformUtility.RectangleContainsScreenPoint(scrollRect.viewport, point2, camera))
				{
					itemView.ReserveCostumeSeen = true;
				}
			}
		}

		/// <summary>
		/// Spawns the tutorial arrow for the current step, plus a text box for SelectWardrobe. It
		/// does nothing for other steps. SelectWardrobe points into the jacket list;
		/// SelectWardrobeConfirm turns the arrow -90 degrees above the OK button.
		/// </summary>
		private void SetupTutorial()
		{
			var tutorialKind = TownTutorial.GetCurrentKind();

			if (tutorialKind == TownTutorial.Kind.SelectWardrobe)
			{
				Funnel.Send("Tutorial_Collection_Start");

				tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/WardrobeCanvas/JacketContent", "Arrow");
				tutorialArrow.transform.rotation = Quaternion.identity;
                // The arrow sits 420 to the left, at half the panel height minus 130. A 1000-high
                // panel gives y 370.
                tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(-420.0f, panelTr.rect.height/2 - 130.0f);
                tutorialArrow.SetActive(true);
				tutorialDialog = TutorialTextBoxDialog.Show(
					I18N.GetText("tutorial_townEnterCollection4"),
					new Vector2(panelTr.rect.width+40.0f, 200.0f),
					panelTr.position,
					true, false, DialogOptions.AutoClose | DialogOptions.NoBackground
				);

				// Shifts the dialog by half the panel width and by half its height minus 120. A
				// 600 by 1000 panel shifts it by (300, 380).
				tutorialDialog.Tr.anchoredPosition -= new Vector2(panelTr.rect.width/2, panelTr.rect.height/2 - 120);
            }
			else if (tutorialKind == TownTutorial.Kind.SelectWardrobeConfirm)
			{
				tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/WardrobeCanvas/OkButton", "Arrow");
				tutorialArrow.transform.rotation = Quaternion.identity;
				tutorialArrow.transform.Rotate(Vector3.forward, -90.0f);
				tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0.0f, 110.0f);
				tutorialArrow.SetActive(true);
			}
		}

        /// <summary>
        /// Does nothing when no arrow is spawned.
        /// </summary>
        private void UpdateTutorial(bool visible)
		{
			if (tutorialArrow == null)
				return;

			tutorialArrow.SetActive(visible);
		}

		/// <summary>
		/// Finishes the given step, drops the arrow and the dialog reference, then sets up whatever
		/// the next current step needs.
		/// </summary>
		private void ClearTutorial(TownTutorial.Kind kind)
		{
			new TownTutorial.FinishCall { Kind = kind }.Dispatch();
			Smart.Cleanup(ref tutorialArrow);
			tutorialDialog = null;

			SetupTutorial();
		}

		/// <summary>
		/// Tells the town canvas the selection is over and hides the runway at once. It restores
		/// default status visibility unless a forced tutorial is running.
		/// </summary>
		private void DispatchCharacterSelectionEnded()
		{
			new TownCanvasController.CharacterSelectionEnded().Dispatch();
			new RunwayCanvasController.HideCall { Immediately = true }.Dispatch();
			if (TownTutorial.IsForcedTutorial() == false)
			{
				new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
			}
		}
		#endregion
	}
}
