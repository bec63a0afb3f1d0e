/*
 * Controls the wardrobe button, sliding it vertically between Y 20 when shown and Y -140 when
 * hidden. A new mark shows whenever the wardrobe module reports an unseen costume. The mark is
 * refreshed on UpdateCall and again at the start of each show animation. A click on the visible
 * button finishes the forced wardrobe tutorial step. If a character named jamie exists, the click
 * then starts character selection on that character.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	public class WardrobeMenu : MenuEntity
	{
		public class UpdateCall : MessageBase {}

		[SceneObject("UIRoot/TownMenuCanvas/Wardrobe")]
		public override RectTransform RectTr { get; protected set; }

		[SceneObject("UIRoot/TownMenuCanvas/Wardrobe")]
		public override Button Button { get; protected set; }

		[SceneObject("UIRoot/TownMenuCanvas/Wardrobe/NewMark")]
		private RectTransform newMark;

		[Injection] CharacterViewModule characterViewModule;
		[Injection] WardrobeModule wardrobeModule;

		public const string CHECK_SHORTCUT_FILTER = nameof(WardrobeMenu);

		public override MenuType MenuType => MenuType.Wardrobe;

		[Handler("TownMenuCanvas/Wardrobe", ChoreScheme.Single)]
		private IEnumerator Handler(InputAssistant.Clicked msg) {
			if (IsVisible) {
				SoundModule.PlaySound("ButtonClick");
				SelectedMsg.Dispatch();

				// Dispatched on every visible click, whether or not that tutorial step is current.
				new TownTutorial.FinishCall { Kind = TownTutorial.Kind.WardrobeMenuFocusStartForced }.Dispatch();

				var jamieCharacter = characterViewModule.FindCharacter("jamie");
				if (jamieCharacter != null)
					new TownCanvasController.CharacterSelectionStarted { TargetCharacter = jamieCharacter }.Dispatch(newMark.GetActiveSelf() ? CHECK_SHORTCUT_FILTER: null);

				// The handler stays running for 0.5 s after each visible click.
				yield return WaitFor.GameSeconds(0.5f);
			}
		}

		[Handler]
		private void Handler(UpdateCall call) {
			UpdateVisual();
		}

		protected override void Show() {
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20.0f);
		}

		protected override void Hide() {
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140.0f);
		}

		protected override IEnumerator ShowAnimation() {
			// Refreshes the mark before the slide, so it is already correct as the button comes
			// in.
			UpdateVisual();

			Vector2 from = RectTr.anchoredPosition.OverrideY(-140.0f);
			Vector2 to = RectTr.anchoredPosition.OverrideY(20.0f);

			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver) {
				// BackOut overshoots past Y 20 and LerpUnclamped lets that overshoot reach the
				// position, after which the final line snaps to the exact target.
				float t = Easing.BackOut(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}
			RectTr.anchoredPosition = to;
		}

		protected override IEnumerator HideAnimation() {
			Vector2 from = RectTr.anchoredPosition.OverrideY(20.0f);
			Vector2 to = RectTr.anchoredPosition.OverrideY(-140.0f);

			var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver) {
				// Hiding uses a linear 0.15 s slide with no overshoot.
				float t = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}
			RectTr.anchoredPosition = to;
		}

		private void UpdateVisual() {
			newMark.SetActive(wardrobeModule.HasAnyUnseenCostume());
		}
	}
}
