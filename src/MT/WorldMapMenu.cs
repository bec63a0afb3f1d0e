/*
 * Controls the world map button, which appears only once the story reaches the unlock point and
 * opens the world map module when clicked. Every visibility request passes through
 * CheckVisibleCondition, which also requires IsWorldMapUnlocked. Show and hide move the button
 * between Y 20 and Y -140. It slides in over 0.3 s with an overshoot and slides out over 0.15 s in
 * a straight line.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	public class WorldMapMenu : MenuEntity
	{
		[SceneObject("UIRoot/TownMenuCanvas/WorldMap")]
		public override RectTransform RectTr { get; protected set; }

		[SceneObject("UIRoot/TownMenuCanvas/WorldMap")]
		public override Button Button { get; protected set; }

		[Injection]
		private WorldMapModule worldMapModule;

		public override MenuType MenuType => MenuType.WorldMap;
		private const int WORLD_MAP_UNLOCK_CHAPTER = 2;
		private const int WORLD_MAP_UNLOCK_EPISODE = 1;

		protected override bool OnSetup() {
			CheckVisibleCondition = value => (value && IsWorldMapUnlocked());
			return base.OnSetup();
		}

		protected override void OnCleanup() {
			base.OnCleanup();
		}

		[Handler("TownMenuCanvas/WorldMap", ChoreScheme.Single)]
		private IEnumerator Handler(InputAssistant.Clicked msg) {
			// Clicks on a hidden button are ignored.
			if (!IsVisible) yield break;

			SoundModule.PlaySound("ButtonClick");
			SelectedMsg.Dispatch();
			// The world map's show routine runs as a separate chore, and this handler returns
			// without waiting for it.
			Chore.Execute(worldMapModule.Show());
		}

		/// <summary>
		/// Unlocked when past area 2, or in area 2 past day 1, or on area 2 day 1 once at least one
		/// day quest is completed. For example, area 2 day 1 with no completed quests stays locked,
		/// and area 1 is always locked.
		/// </summary>
		public static bool IsWorldMapUnlocked() {
			if (WORLD_MAP_UNLOCK_CHAPTER < Model.StoryStorage.CurrentAreaNumber) return true;
			if (Model.StoryStorage.CurrentAreaNumber == WORLD_MAP_UNLOCK_CHAPTER) {
				if (WORLD_MAP_UNLOCK_EPISODE < Model.StoryStorage.CurrentDayNumber) return true;
				if (Model.StoryStorage.CurrentDayNumber == WORLD_MAP_UNLOCK_EPISODE) return (0 < Model.StoryStorage.CompletedDayQuests.Count);
			}
			return false;
		}

		protected override void Show() {
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20.0f);
		}

		protected override void Hide() {
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140.0f);
		}

		protected override IEnumerator ShowAnimation() {
			Vector2 from = RectTr.anchoredPosition.OverrideY(-140.0f);
			Vector2 to = RectTr.anchoredPosition.OverrideY(20.0f);

			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver) {
				// BackOut can push t past 1, and LerpUnclamped keeps that overshoot above Y 20 for
				// a moment.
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
				float t = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}
			// Snaps to the exact target, since the last frame's t may not reach 1.
			RectTr.anchoredPosition = to;
		}
	}
}
