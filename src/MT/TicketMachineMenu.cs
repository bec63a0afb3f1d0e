/*
 * Drives the ticket-machine button in the town menu, which slides in from the left when shown and
 * back out when hidden. While it is visible, a loop runs once per second and switches between the
 * ready icons and a cooldown countdown. Every visibility check goes through CheckVisibleCondition.
 * That check stops the current loop and starts a new one only when the module allows access to the
 * machine. A click on the visible button plays a sound, reports the selection, closes the
 * ticket-menu tutorial step if that step is current, and opens the module's dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT {
	public class TicketMachineMenu : MenuEntity {
		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine")]
		public override RectTransform RectTr { get; protected set; }

		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine")]
		public override Button Button { get; protected set; }

		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine/TicketMachine_On")]
		public RectTransform IconOn { get; protected set; }

		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine/TicketMachine_Off")]
		public RectTransform IconOff { get; protected set; }

		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine/Timer")]
		public RectTransform TimerTr { get; protected set; }

		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine/Timer/Text")]
		public Text TimeText { get; protected set; }

		[Melvezo.SceneObject("UIRoot/TownMenuCanvas/TicketMachine/NewMark")]
		public RectTransform NewMarkTr { get; protected set; }

		[Melvezo.Injection]
		private TicketMachineModule module;

		[Melvezo.Managed]
		private Melvezo.Chore updateChore;

		public override MenuType MenuType => MenuType.TicketMachine;

		protected override bool OnSetup() {
			CheckVisibleCondition = (value) => {
				// The previous loop is cleaned up before deciding, so a repeated check does not
				// stack a second loop, and a false result leaves none running.
				Melvezo.Smart.Cleanup(ref updateChore);
				if (value && module.CanAccessMachine()) {
					updateChore = Melvezo.Chore.Execute(UpdateChore);
					return true;
				}
				return false;
			};
			return base.OnSetup();
		}

		[Melvezo.Handler("TownMenuCanvas/TicketMachine", Melvezo.ChoreScheme.Single)]
		private System.Collections.IEnumerator Handler(Melvezo.InputAssistant.Clicked msg) {
			// Clicks while the button is hidden do nothing.
			if (IsVisible) {
				SoundModule.PlaySound("ButtonClick");
				SelectedMsg.Dispatch();

				if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.TicketMenuFocusStart)
					new TownTutorial.FinishCall { Kind = TownTutorial.Kind.TicketMenuFocusStart }.Dispatch();

				module.ShowDialog();
			}
			yield break;
		}

		protected override void Show() {
			// Shown X is 75 and hidden X is -125, and Y is kept as it is.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(75.0f);
		}

		protected override void Hide() {
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-125.0f);
		}

		protected override System.Collections.IEnumerator ShowAnimation() {
			Vector2 from = RectTr.anchoredPosition.OverrideX(-125.0f);
			Vector2 to = RectTr.anchoredPosition.OverrideX(75.0f);

			// BackOut easing overshoots past 75 before settling. LerpUnclamped lets t go above 1,
			// so that overshoot actually reaches the position.
			var tracker = Melvezo.TimeTracker.Create(0.3f, Melvezo.ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver) {
				float t = Melvezo.Easing.BackOut(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return Melvezo.WaitFor.Update();
			}
			// Snaps to the exact end point, because the last frame's t may stop short of 1.
			RectTr.anchoredPosition = to;
		}

		protected override System.Collections.IEnumerator HideAnimation() {
			Vector2 from = RectTr.anchoredPosition.OverrideX(75.0f);
			Vector2 to = RectTr.anchoredPosition.OverrideX(-125.0f);

			// Hiding is faster, taking 0.15 s on a linear path with no overshoot.
			var tracker = Melvezo.TimeTracker.Create(0.15f, Melvezo.ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver) {
				float t = Melvezo.Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return Melvezo.WaitFor.Update();
			}
			RectTr.anchoredPosition = to;
		}

		/// <summary>
		/// Has no exit of its own and ends only through the cleanup in CheckVisibleCondition.
		/// </summary>
		private System.Collections.IEnumerator UpdateChore() {
			while (true) {
				if (module.CanReceiveTicket()) {
					IconOn.SetActive(true);
					NewMarkTr.SetActive(true);
					IconOff.SetActive(false);
					TimerTr.SetActive(false);
				}
				else {
					IconOn.SetActive(false);
					NewMarkTr.SetActive(false);
					IconOff.SetActive(true);
					TimerTr.SetActive(true);

					// The remaining cooldown is reformatted through the localisation helper on
					// every tick.
					var time = module.GetRemainCooldownTime();
					TimeText.SetText(Model.I18N.GetLocalizedTimeSpan(time));
				}

				yield return Melvezo.WaitFor.GameSeconds(1.0f);
			}
		}
	}
}
