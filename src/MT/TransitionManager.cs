/*
 * Static coroutine helpers that cover the screen with a transition, run work while it is covered,
 * and uncover it again. Shared static state records whether a cover is active, which animation
 * closed it, when the screen became fully dark, and whether an input block must be released.
 * TransitionOn sets that state and waits for TransitionModule.Ended, while TransitionOff plays the
 * matching opening animation and resets the state at once. The Play helpers skip TransitionOn when
 * a cover is already active, and the notice and illustration helpers do nothing unless one is
 * active. Illustrations are shown one at a time, each advanced by a foreground click and hidden in
 * a separate chore.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using IEnumeratorCoroutine = System.Collections.IEnumerator;

namespace MT
{
	// Transition이 On/Off 중일 때, Transition 상태 관리하는 클래스 
	public class TransitionManager
	{
		/// <summary>
		/// Default game-time seconds to wait between running the action or notice and starting to
		/// uncover.
		/// </summary>
		private const float DEFAULT_WAIT_DURATION = 0.2f;

		/// <summary>
		/// True from the start of TransitionOn until TransitionOff; the Play helpers read it to
		/// avoid closing the cover a second time.
		/// </summary>
		public static bool OnTransition;
		/// <summary>
		/// Time.time recorded after the cover finished closing; 0 means not yet dark, which
		/// GetDarkElapsedTime relies on.
		/// </summary>
		public static float DarkStartTime;

		/// <summary>
		/// Set only by TransitionOnWithInputBlock, so TransitionOff releases the input block once.
		/// </summary>
		private static bool inputBlockActivated;
		public static TransitionType OnTransitionType = TransitionType.None;

		private static readonly Vector2 ILLUSTRATION_ANCHOR_MIN = Vector2.zero;
		private static readonly Vector2 ILLUSTRATION_ANCHOR_MAX = Vector2.one;
		/// <summary>
		/// With anchors stretched to the parent, these offsets inset the illustration 100 units on
		/// every side.
		/// </summary>
		private static readonly Vector2 ILLUSTRATION_OFFSET_MIN = new Vector2(100, 100);
		private static readonly Vector2 ILLUSTRATION_OFFSET_MAX = new Vector2(-100, -100);
		private static readonly Vector2 ILLUSTRATION_PIVOT = new Vector2(0.5f, 0.5f);
		private const float ILLUSTRATION_SHOW_DURATION = 0.5f;
		private const float ILLUSTRATION_HIDE_DURATION = 0.4f;
		private const float ILLUSTRATION_START_ROTATION_Z = -50f;
		private const float ILLUSTRATION_END_ROTATION_Z = 50f;

		/// <summary>
		/// Tolerance used to treat DarkStartTime as zero.
		/// </summary>
		private const float FLOAT_TOLELANCE = 0.00001f;

		#region Play

		public static IEnumeratorCoroutine PlayTransition(
			TransitionType transitType = TransitionType.Focus, 
			System.Action action = null,
			bool waitTransitionOff = false,
			float waitDuration = DEFAULT_WAIT_DURATION)
		{
			// If a cover is already active, the action runs at once under it, but this call still
			// uncovers at the end.
			if (!OnTransition) {
				yield return TransitionOn(transitType);
			}

			action?.Invoke();
			yield return WaitFor.GameSeconds(waitDuration);

			if (waitTransitionOff) {
				// The waiting variant yields until the opening animation sends Ended; otherwise
				// the coroutine finishes while the screen is still opening.
				yield return TransitionOffWithWaiting();
			}
			else {
				TransitionOff();
			}
		}

		public static IEnumeratorCoroutine PlayTransition<T>(
			TransitionType transitType = TransitionType.Focus, 
			System.Action action = null,
			bool waitTransitionOff = false) where T : MessageBase
		{
			if (!OnTransition) {
				yield return TransitionOn(transitType);
			}

			action?.Invoke();
			// The delay is until a message of type T arrives instead of a timer.
			yield return WaitFor.Message<T>();

			if (waitTransitionOff) {
				yield return TransitionOffWithWaiting();
			}
			else {
				TransitionOff();
			}
		}

		public static IEnumeratorCoroutine PlayTransitionWithNotice(string noticeText,
			TransitionType transitType = TransitionType.Focus,
			bool waitTransitionOff = false,
			float waitDuration = DEFAULT_WAIT_DURATION)
		{
			if (!OnTransition) {
				yield return TransitionOn(transitType);
			}

			// The notice stays up for waitDuration seconds and is then hidden.
			yield return PlayNotice(noticeText, waitDuration);

			if (waitTransitionOff) {
				yield return TransitionOffWithWaiting();
			}
			else {
				TransitionOff();
			}
		}

		public static IEnumeratorCoroutine PlayNotice(string noticeText, float waitDuration)
		{
			// Does nothing when no cover is active.
			if (!OnTransition) {
				yield break;
			}

			TransitionModule.ShowNotice(noticeText);
			yield return WaitFor.GameSeconds(waitDuration);
			TransitionModule.HideNotice();
		}

		public static IEnumeratorCoroutine PlayIllustration(List<string> fileNames)
		{
			if (!OnTransition) {
				yield break;
			}

			// No illustration board means nothing is shown.
			var board = TransitionModule.GetIllustrationBoard();
			if (board == null) {
				yield break;
			}

			board.SetActive(true);
			Chore hideChore = null;

			// With an empty list the board is only switched on and off.
			foreach (var fileName in fileNames) {
				var tr = MakeIllustration(fileName, board);

				yield return ShowIllustration(tr);
				yield return WaitFor.Message<TransitionModule.ForegroundClicked>();

				// Hiding runs as a separate chore, so the next illustration's show can overlap the
				// previous hide; only the last chore is kept.
				hideChore = Chore.Execute(HideAndDestroyIllustration(tr));
			}

			// Only the final hide chore is awaited before the board is switched off.
			if (hideChore != null && hideChore.IsExecuting) {
				yield return WaitFor.Chore(hideChore);
			}

			board.SetActive(false);
		}

		#endregion
		#region Transition On/Off Logic

		/// <summary>
		/// 게임에서 사용하는 Transition을 실행한다.
		/// </summary>
		/// <param name="transitType"></param>
		/// <param name="fadeBGM"></param>
		/// <returns></returns>
		public static IEnumeratorCoroutine TransitionOn(
			TransitionType transitType = TransitionType.Focus, 
			bool fadeBGM = false)
		{
			// State is set before the animation, so OnTransition is already true while closing,
			// and DarkStartTime stays unchanged until the cover is closed.
			OnTransition = true;
			OnTransitionType = transitType;

			var fadeTime = 0f;
			// Types not listed start no animation and leave fadeTime at 0.
			switch(transitType) {
				case TransitionType.Fade:
					TransitionModule.Fade(TransitionDirection.Out, 
						TransitionOptions.FocusCurtainTime,
						Color.black);
					fadeTime = TransitionOptions.FocusCurtainTime;
					break;

				case TransitionType.Focus:
					TransitionModule.Focus(TransitionDirection.Out, 
						TransitionOptions.FocusCurtainTime, 
						Vector2.zero);
					fadeTime = TransitionOptions.FocusCurtainTime;
					break;

				case TransitionType.Point:
					TransitionModule.Point(TransitionDirection.Out, 
						TransitionOptions.FocusCurtainTime, 
						Vector2.zero);
					fadeTime = TransitionOptions.FocusCurtainTime;
					break;

				case TransitionType.PatternSwipe:
					TransitionModule.PatternSwipe(TransitionDirection.Out, TransitionOptions.PatternSwipeTime);
					fadeTime = TransitionOptions.PatternSwipeTime;
					break;
			}

			if (fadeBGM) {
				// The BGM fades over the same duration as the curtain animation.
				SoundModule.StopBGM(fadeTime);
			}
			
			// Transition 셔터가 닫힐 때까지 기다림
			yield return WaitFor.Message<TransitionModule.Ended>();

			// One extra frame passes after Ended before the dark start time is recorded.
			yield return WaitFor.Update();

			DarkStartTime = Time.time;
		}

		/// <summary>
		/// 게임에서 수시로 사용하는 Transition을 실행하고 준비 문구를 출력한다.
		/// </summary>
		/// <param name="noticeText"></param>
		/// <param name="transitType"></param>
		/// <param name="fadeBGM"></param>
		/// <returns></returns>
		public static IEnumeratorCoroutine TransitionOnWithNotice(
			string noticeText, 
			TransitionType transitType = TransitionType.Focus, 
			bool fadeBGM = false)
		{
			yield return TransitionOn(transitType, fadeBGM);
			// The notice appears only after the screen is fully covered.
			TransitionModule.ShowNotice(noticeText);
			yield return WaitFor.Update();
		}

		public static IEnumeratorCoroutine TransitionOnWithInputBlock(
			string message = null,
			TransitionType transitType = TransitionType.Focus, 
			bool fadeBGM = false)
		{
			yield return TransitionOn(transitType, fadeBGM);
			// Input is blocked only after the cover has closed, and the flag makes TransitionOff
			// release it.
			InputBlockModule.Block(
				message, 
				InputBlockModule.Style.Waiting);
			inputBlockActivated = true;

			yield return WaitFor.Seconds(0.1f);
		}

		/// <summary>
		/// 게임에서 수시로 사용하는 Transition을 종료한다.
		/// </summary>
		public static void TransitionOff()
		{
			// The input block is released before the opening animation starts.
			if (inputBlockActivated) {
				InputBlockModule.Allow();
				inputBlockActivated = false;
			}

			// The opening animation mirrors the stored type; None and Focus both fall through to
			// Focus.
			switch(OnTransitionType) {
				case TransitionType.Fade:
					TransitionModule.Fade(TransitionDirection.In,
						TransitionOptions.FocusCurtainTime,
						Color.black);
					break;

				case TransitionType.Point:
					TransitionModule.Point(TransitionDirection.In, 
						TransitionOptions.FocusCurtainTime, 
						Vector2.zero);
					break;

				case TransitionType.PatternSwipe:
					TransitionModule.PatternSwipe(TransitionDirection.In, TransitionOptions.PatternSwipeTime);
					break;

				default:
					TransitionModule.Focus(TransitionDirection.In, 
						TransitionOptions.FocusCurtainTime, 
						Vector2.zero);
					break;
			}

			// State is reset immediately rather than when opening ends, so OnTransition is already
			// false during the opening animation.
			OnTransition = false;
			OnTransitionType = TransitionType.None;
			DarkStartTime = 0;
		}

		/// <summary>
		/// 게임에 수시로 사용하는 Transition을 기다렸다 종료한다. (Transition End 이벤트를 수신하면 종료)
		/// </summary>
		/// <returns></returns>
		public static IEnumeratorCoroutine TransitionOffWithWaiting()
		{
			TransitionOff();

			// Ended here comes from the opening animation started by TransitionOff.
			yield return WaitFor.Message<TransitionModule.Ended>();
		}

		// 화면 어두워진지 얼마나 지났는지 측정
		public static float GetDarkElapsedTime()
		{
			// Returns 0 when no cover is active or while it is still closing. Example:
			// DarkStartTime = 10 and Time.time = 12.5 give 2.5.
			if (!OnTransition || 
				System.Math.Abs(DarkStartTime) < FLOAT_TOLELANCE) {
				return 0;
			}
			return Time.time - DarkStartTime;
		}
		#endregion
		#region illustration Controle

		private static RectTransform MakeIllustration(string fileName, RectTransform parent)
		{
			// Each call adds a new child; Resources.Load returns null if no sprite matches
			// fileName.
			var child = parent.AddChild("illustration");
			var tr = child.GetOrAddComponent<RectTransform>();
			tr.anchorMin = ILLUSTRATION_ANCHOR_MIN;
			tr.anchorMax = ILLUSTRATION_ANCHOR_MAX;
			tr.offsetMin = ILLUSTRATION_OFFSET_MIN;
			tr.offsetMax = ILLUSTRATION_OFFSET_MAX;
			tr.pivot = ILLUSTRATION_PIVOT;

			var image = tr.GetOrAddComponent<Image>();
			image.sprite = Resources.Load<Sprite>(fileName);
			image.preserveAspect = true;

			return tr;
		}

		private static IEnumeratorCoroutine ShowIllustration(RectTransform tr)
		{
			// Starts off to the right by half the screen width plus the rect width, and up by half
			// the rect height. Example: screen width 1080, rect 880 by 600 gives an offset of
			// (1420, 300).
			var anchoredPositionFrom = tr.anchoredPosition + new Vector2(Screen.width / 2f + tr.rect.width, tr.rect.height / 2f);
			var anchoredPositionTo = tr.anchoredPosition;
			var rotationFrom = Quaternion.Euler(new Vector3(0, 0, ILLUSTRATION_START_ROTATION_Z));
			// The resting tilt is random between -10 and 10 degrees.
			var rotationTo = Quaternion.Euler(new Vector3(0, 0, Random.Range(-10f, 10f)));
			yield return TweenAnimation.Play(
				new List<TweenAnimation.Data> {
					new TweenAnimation.Data {
						AnimType = TweenAnimation.AnimationType.AnchoredPosition,
						EasingFunc = Easing.CircOut,
						RectTr = tr,
						AnchoredPositionFrom = anchoredPositionFrom,
						AnchoredPositionTo = anchoredPositionTo,
						Duration = ILLUSTRATION_SHOW_DURATION,
					},
					new TweenAnimation.Data {
						AnimType = TweenAnimation.AnimationType.Rotation,
						EasingFunc = Easing.CircOut,
						RectTr = tr,
						RotationFrom = rotationFrom,
						RotationTo = rotationTo,
						Duration = ILLUSTRATION_SHOW_DURATION,
					}
				});
			// The illustration notice appears only after the entry tween completes.
			TransitionModule.ShowIllustrationNotice();
		}

		private static IEnumeratorCoroutine HideAndDestroyIllustration(RectTransform tr)
		{
			// Hides the notice first, then slides left by the mirrored entry offset while rotating
			// to 50 degrees.
			TransitionModule.HideIllustrationNotice();
			var anchoredPositionFrom = tr.anchoredPosition;
			var anchoredPositionTo = tr.anchoredPosition + new Vector2(-(Screen.width / 2f + tr.rect.width), tr.rect.height / 2f);
			var rotationFrom = tr.localRotation;
			var rotationTo = Quaternion.Euler(new Vector3(0, 0, ILLUSTRATION_END_ROTATION_Z));
			yield return TweenAnimation.Play(
				new List<TweenAnimation.Data> {
					new TweenAnimation.Data {
						AnimType = TweenAnimation.AnimationType.AnchoredPosition,
						EasingFunc = Easing.CircIn,
						RectTr = tr,
						AnchoredPositionFrom = anchoredPositionFrom,
						AnchoredPositionTo = anchoredPositionTo,
						Duration = ILLUSTRATION_HIDE_DURATION,
					},
					new TweenAnimation.Data {
						AnimType = TweenAnimation.AnimationType.Rotation,
						EasingFunc = Easing.CircIn,
						RectTr = tr,
						RotationFrom = rotationFrom,
						RotationTo = rotationTo,
						Duration = ILLUSTRATION_HIDE_DURATION,
					}
				});

			// The object is destroyed once the tween finishes, so illustrations are never reused.
			Object.Destroy(tr.gameObject);
		}
		#endregion
	}
}
