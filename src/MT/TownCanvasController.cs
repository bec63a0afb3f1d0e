/*
 * Routes pointer events from the town panel into camera zoom and panning and into selection of
 * portals, characters and interactive props, and shows its canvas only while the module is
 * registered. A click is dropped if it moved too far, then checked against the camera's Trace
 * state, then against the block flags, and then either restores zoom on a double tap or tries
 * portal, character and prop hits in that order. Control is blocked by the static flag set through
 * SetBlockStatus, by the camera controller's own block, and for camera input also by fixed-camera
 * regions.
 */
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using InputAssistant = Melvezo.InputAssistant;

namespace MT
{
	// TownPanel에서 발생하는 PointerClick 이벤트로 공용 도트UI를 조작
	public class TownCanvasController : Module
	{
		#region nested classes

		/// <summary>
		/// Dispatched when a click lands on a character; carries the character that
		/// characterViewModule found under the touch point.
		/// </summary>
		public class CharacterSelectionStarted : MessageBase
		{
			public Character TargetCharacter;
		}

		/// <summary>
		/// Dispatched when a click in Trace camera state hits no character, right after tracing
		/// stops.
		/// </summary>
		public class CharacterSelectionEnded : MessageBase
		{
		}

		#endregion

		[Requirement] private TownMenu                townMenuModule;
		[Requirement] private WardrobeCanvasController wardrobeCanvasController;
		[Requirement] private TownStoryDialogV2        townStoryDialogV2;
		[Requirement] private MailBoxDialog            mailBoxDialog;
		[Requirement] private GameSettingDialog        gameSettingDialog;
		[Requirement] private ChapterClearDialog       chapterClearDialog;
		[Requirement] private BGMPlayerCanvasController bgmPlayerCanvasController;

		[Injection] private TownCameraController cameraController;
		[Injection] private TownModule           townModule;
		[Injection] private TownPortalModule     townPortalModule;
		[Injection] private CharacterViewModule  characterViewModule;
		[Injection] private TownInteraction townInteraction;

		[SceneObject("UIRoot/TownCanvas")]
		private RectTransform canvasTr;

		[SceneObject("2DRoot/Camera")]
		private Camera camera2D;

		[SceneObject("UIRoot/Camera")]
		private Camera cameraUI;

		/// <summary>
		/// Maximum distance in screen pixels between press and release for a click to count.
		/// Example: press (0,0), release (20,25) gives magnitude about 32, above 30, so the click
		/// is ignored as a drag.
		/// </summary>
		private const float DRAG_DETECTION_FACTOR = 30f;
		/// <summary>
		/// Multiplier applied to the wheel or pinch delta. Example: scrollDelta.y = 1 gives diff =
		/// -0.03 passed to ChangeCameraSize.
		/// </summary>
		private const float WHEEL_SCROLL_SPEED    = 0.03f;

		/// <summary>
		/// Written only through SetBlockStatus; it is read by IsControlBlocked, which the
		/// Trace-state click branch and PointerUp never consult.
		/// </summary>
		private bool blockCanvasControl;

		#region override methods

		public override void OnRegistered()
		{
			canvasTr.SetActive(true);
		}

		public override void OnUnregistering()
		{
			canvasTr.SetActive(false);
		}

		#endregion

		#region events

		// 입력 이벤트는 Town 모드에서만 감지되도록 TownPanel을 타겟으로 받는다.

		/// <summary>
		/// 줌 인/아웃 입력
		/// (Editor) 마우스 휠
		/// (Mobile) 두 손가락 이용 벌리기/모으기
		/// </summary>
		[Handler("TownCanvas/TownPanel")]
		private void Handler_Scroll(InputAssistant.Scrolled msg)
		{
			if (this.IsCameraControlBlocked()) {
				return;
			}
			// The sign is negated, so a positive scroll delta becomes a negative size change.
			var diff = -(msg.Data.scrollDelta.y * WHEEL_SCROLL_SPEED);
			cameraController.ChangeCameraSize(diff);
		}

		/// <summary>
		/// 클릭(Tap) 입력
		/// 클릭 음영 표시
		/// 마우스 버튼과 XY좌표는 에디터에서만 유효(모바일 환경에서는 첫 손가락 기준)
		/// </summary>
		[Handler("TownCanvas/TownPanel")]
		private void Handler_Click(InputAssistant.PointerClicked msg)
		{
			// Rejects drags first, so panning never also selects anything.
			if (DRAG_DETECTION_FACTOR < (msg.Data.pressPosition - msg.Data.position).magnitude) {
				return;
			}

			// Trace state is handled before any block check, so while tracing, a click either
			// re-selects a character or ends the trace.
			if (cameraController.CurrentState == TownCameraController.State.Trace) {
				// A hit on another character dispatches CharacterSelectionStarted and keeps
				// tracing; a miss stops the trace and announces the end.
				if (!this.CheckAndProcessCharacterClicked(msg.Data.position)) {
					cameraController.StopTraceTargetObject();
					new CharacterSelectionEnded().Dispatch();
				}
				return;
			}

			if (this.IsControlBlocked()) {
				return;
			}

			// 더블클릭/탭(Tap) 입력
			if (2 <= msg.Data.clickCount || (Input.touchCount == 1 && 2 <= Input.touches[0].tapCount)) {
				// A double tap only resets zoom when camera control is allowed, and it never falls
				// through to the hit tests.
				if (this.IsCameraControlBlocked()) {
					return;
				}
				// 기본 카메라 Zoom으로 리턴
				cameraController.RestoreInitialZoom();
			}
			else {
				// Hit tests run in priority order of portal, character, prop, and the first one
				// that handles the click ends the search.
				if (this.CheckAndProcessPortalClicked(msg.Data.position)) {
					return;
				}
				if (this.CheckAndProcessCharacterClicked(msg.Data.position)) {
					return;
				}
				if (this.CheckAndProcessPropClicked(msg.Data.position)) {
				}
			}
		}

		/// <summary>
		/// 손가락 입력의 시작
		/// 화면 스크롤
		/// </summary>
		[Handler("TownCanvas/TownPanel")]
		private void Handler_PointerDown(InputAssistant.PointerDown msg)
		{
			if (this.IsCameraControlBlocked()) {
				return;
			}

			// In the editor only the left button pans, from the mouse position converted to world
			// space through the 2D camera.
			if (Application.isEditor) {
				if (msg.Data.button != PointerEventData.InputButton.Left) {
					return;
				}
				Vector3 screenPoint = camera2D.ScreenToWorldPoint(Input.mousePosition);
				cameraController.StartPanCamera(screenPoint);
			}
			else {
				// On device, panning starts without a point, and pinch zoom starts only if two or
				// more touches are down when this event fires.
				cameraController.StartPanCamera();
				if (2 <= Input.touchCount) {
					cameraController.StartPinchZoom();
				}
			}
		}

		/// <summary>
		/// 손가락 입력의 종료
		/// 화면 스크롤
		/// </summary>
		[Handler("TownCanvas/TownPanel")]
		private void Handler_PointerUp(InputAssistant.PointerUp msg)
		{
			// Ends panning only from UserControl state, without checking block flags, so a pan
			// that was started can always finish.
			if (cameraController.CurrentState != TownCameraController.State.UserControl) {
				return;
			}

			if (Application.isEditor && msg.Data.button != PointerEventData.InputButton.Left) {
				return;
			}

			// Snapping after a pan is applied on device only.
			cameraController.EndPanCamera(needSnap: !Application.isEditor);
		}
		#endregion


		#region DevCommand

		[DevCommand("MT TOWN", "타이틀 화면으로 이동")]
		private void GoToTitle()
		{
			// Closes the debug menu before asking the app state to exit.
			new DebugMenuCanvasController.CloseCall().Dispatch();
			new AppStateModule.ExitCall().Dispatch();
		}

		[DevCommand("MT Progress", "프랍 변경 초기화")]
		private void InitPropChangeHistory()
		{
			// Clears the recorded prop changes, saves the storage, and then reloads the current
			// region's scene.
			StoryStorage.PropChangeHistory.Clear();
			StorageModule.Save<StoryStorage>();

			townModule.LoadScene(townModule.GetCurrentRegionId(), null);
		}

		#endregion

		/// <summary>
		/// CanvasController를 잠그는 메서드
		/// </summary>
		/// <param name="status"></param>
		public static void SetBlockStatus(bool status)
		{
			// Finds the registered instance, so callers can block or unblock the canvas without
			// holding a reference.
			var controller = GameSystem.FindModule<TownCanvasController>();
			controller.blockCanvasControl = status;
		}

		/// <summary>
		///  포탈 인디케이터가 클릭됐을 때, 해당 포탈로 이동시키는 로직
		/// </summary>
		/// <param name="screenPoint"></param>
		/// <returns></returns>
		private bool CheckAndProcessPortalClicked(Vector2 screenPoint)
		{
			var list = townPortalModule.GetIndicatorList();
			// Hit-tests each indicator's child named Arrow with the UI camera; the first indicator
			// containing the point wins.
			foreach (var tr in list) {
				var arrowTr = tr.FindChildByName<RectTransform>("Arrow");
				if (!RectTransformUtility.RectangleContainsScreenPoint(arrowTr, 
					screenPoint, 
					cameraUI)) {
					continue;
				}

				SoundModule.PlaySound("ButtonClick");
				HapticModule.TriggerHaptic(HapticType.UI);
				new TownPortalModule.PortalIndicatorClicked {
					Tr = tr
				}.Dispatch();
				return true;
			}

			return false;
		}

		/// <summary>
		/// 캐릭터 관계 확인 UI를 여는 로직에 해당 됨
		/// </summary>
		/// <param name="screenPoint"></param>
		/// <returns></returns>
		private bool CheckAndProcessCharacterClicked(Vector2 screenPoint)
		{
			// Converts the screen point to world space through the 2D camera so the character
			// lookup works in scene coordinates.
			Vector3 worldTouchPoint = camera2D.ScreenToWorldPoint(screenPoint);
			var characterUi = characterViewModule.FindCharacterByContainedPoint(worldTouchPoint);
			if (characterUi == null) {
				return false;
			}
			
			HapticModule.TriggerHaptic(HapticType.UI);
			new CharacterSelectionStarted {
				TargetCharacter = characterUi,
			}.Dispatch();

			return true;
		}

		/// <summary>
		/// 프랍들을 클릭했을 때 연계된 타운 인터렉션이 있으면 클릭 처리를 하는 로직
		/// </summary>
		/// <param name="screenPoint"></param>
		/// <returns></returns>
		private bool CheckAndProcessPropClicked(Vector2 screenPoint)
		{
			Vector3 worldTouchPoint = camera2D.ScreenToWorldPoint(screenPoint);
			// For each raycast hit, the first collider with a Prop component and a non-empty
			// active interaction ID for the current region and map decides the result.
			var hits = Physics2D.RaycastAll(worldTouchPoint, Vector3.back);
			foreach (var hit in hits) {
				var prop = hit.collider.GetComponent<Prop>();
				if (prop == null) {
					continue;
				}

				string townInteractionId = prop.FindActivePropInteractionId(
					townModule.GetCurrentRegionId(), 
					townModule.GetCurrentMap());
				if (townInteractionId.IsNullOrEmpty()) {
					continue;
				}

				// Returns here even when the interaction fails to start, so later hits are not
				// tried.
				return this.ProcessInteractionPropClicked(prop, townInteractionId);
			}

			return false;
		}

		/// <summary>
		/// Prop와 Interaction 클릭 처리하는 부분
		/// </summary>
		/// <param name="prop"></param>
		/// <param name="townInteractionId"></param>
		/// <returns></returns>
		private bool ProcessInteractionPropClicked(Prop prop, string townInteractionId)
		{
			// Sound, haptic feedback and the bounce animation play only when the interaction
			// actually started.
			bool result = this.StartTownInteraction(townInteractionId);
			if (result) {
				SoundModule.PlaySound("ButtonClick");
				HapticModule.TriggerHaptic(HapticType.UI);
				prop.PlayBounceAnimation();
			}
			return result;
		}
		
		/// <summary>
		/// TownInteraction Module에 해당 TownInteractionId 실행 요구하는 메서드
		/// </summary>
		/// <param name="townInteractionId"></param>
		/// <returns></returns>
		private bool StartTownInteraction(string townInteractionId)
		{
			// An ID missing from the interaction table logs a warning and returns false, with no
			// feedback.
			if (!GameDB.TownInteractionTable.IdMap.ContainsKey(townInteractionId)) {
				Debug.LogWarning($"존재하지 않는 프랍 인터렉션입니다. ID: {townInteractionId}");
				return false;
			}

			return townInteraction.PlayRandom(townInteractionId);
		}

		/// <summary>
		/// UserControl이 불가능한 상황 판단
		/// </summary>
		/// <returns></returns>
		private bool IsControlBlocked()
		{
			// Blocked if either the static flag is set or the camera controller reports a block.
			return this.blockCanvasControl || cameraController.IsControlBlocked();
		}

		/// <summary>
		/// 카메라 컨트롤이 불가능한 상황 판단
		/// </summary>
		/// <returns></returns>
		private bool IsCameraControlBlocked()
		{
			// Camera input is also blocked in fixed-camera regions, in addition to the general
			// control block.
			return this.IsControlBlocked() || townModule.IsFixedCameraRegion();
		}
	}
}
