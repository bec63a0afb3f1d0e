/*
 * Base for grouped town menu buttons that hold several slot entries. The highest-priority
 * displayable entry sits in the main slot, and the rest can be revealed by expanding the group
 * into numbered slots. Subclasses supply the entries, the images and the resting x position, and
 * setup finds the slot transforms, adds the entries, then folds the group instantly. While the
 * group is shown and folded with two or more displayable entries, Update counts time and
 * periodically plays a swap animation that rotates the next entry into the main slot. Expand and
 * Contract cancel any running expand or swap chore, then either snap to the final layout or
 * animate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Melvezo;

namespace MT
{
	public abstract class ExpandableMenuEntity : MenuEntity
	{
		/// <summary>
		/// Kept ordered by SortSlotEntities: displayable entries first, by descending priority and
		/// rotated by swapIndex, then the rest.
		/// </summary>
		protected List<MenuSlotEntity> SlotEntities = new List<MenuSlotEntity>();
		/// <summary>
		/// Holds at most five transforms, from "Slots/1" to "Slots/5"; missing ones are skipped, so
		/// a list index need not match the child's name.
		/// </summary>
		protected List<RectTransform> Slots = new List<RectTransform>();

		protected RectTransform MainSlot;
		/// <summary>
		/// Passed to every entry; during a swap the outgoing main entry is parked here.
		/// </summary>
		protected RectTransform HideSlot;

		[Managed]
		private Chore expandingChore;
		
		[Managed]
		private Chore swapChore;
		/// <summary>
		/// Seconds counted toward the next automatic swap; expanding, contracting and relayout all
		/// reset it to zero.
		/// </summary>
		private float swapTime;
		/// <summary>
		/// Number of rotations applied after sorting; it returns to 0 once it reaches the
		/// displayable count.
		/// </summary>
		private int swapIndex;

		public abstract Transform ExpandedImage { get; protected set; }
		public abstract Transform FoldedImage { get; protected set; }
		/// <summary>
		/// Anchored x of the group when folded; expanded and swap positions are offsets from it.
		/// </summary>
		protected abstract float ShowX { get; }

		protected abstract void AddSlotsOnSetup();

		public bool IsExpanded { get; protected set; }

		protected override bool OnSetup()
		{
			FindSlots();
			AddSlotsOnSetup();

			// force makes this run even though IsExpanded already starts false, so images and
			// entry placement are set up.
			Contract(true, true);

			CheckVisibleCondition = value =>
			{
				// The group is visible only when the base condition holds and at least one entry
				// is displayable.
				return value && 0 < GetDisplayableCount();
			};
			
			return base.OnSetup();
		}

		public override void Update()
		{
			base.Update();
			// Slot entries are updated through the group here.
			foreach (var slotEntity in SlotEntities)
			{
				slotEntity.Update();
			}

			// Swapping needs the Show state and at least two displayable entries.
			if (Fsm.CurrentState != State.Show || GetDisplayableCount() <= 1)
				return;
			
			// The swap timer pauses while expanded or while any animation runs, so a swap never
			// overlaps an expand or contract.
			if (IsExpanded || (swapChore != null && swapChore.IsExecuting) || (expandingChore != null && expandingChore.IsExecuting))
				return;

			swapTime += UnityEngine.Time.deltaTime;
			
			// For example, with GroupMenuSwapTime at 5, the swap starts on the first frame where
			// the counted time passes 5 seconds.
			if (Model.TownOptions.GroupMenuSwapTime < swapTime)
			{
				swapTime = 0;
				
				Smart.Cleanup(ref swapChore);
				swapChore = Chore.Execute(SwapChore);
			}
		}

		protected override void OnCleanup()
		{
			CheckVisibleCondition = null;
			MainSlot = null;
			
			foreach (var slotEntity in SlotEntities)
			{
				slotEntity.Cleanup();
			}
			SlotEntities.Clear();
			Slots.Clear();
			tempList.Clear();
			
			base.OnCleanup();
		}
		
		[FSM]
		private void Hiding(BeginState e)
		{
			Contract(true);
		}

		[Handler("TownMenuCanvas/ExpandButton")]
		private void Handler(InputAssistant.PointerDown msg)
		{
			// Only an expand button whose grandparent is this group's RectTr counts, so each group
			// instance reacts only to its own button.
			if (Fsm.CurrentState == State.Show && msg.GameObject.transform.parent.parent.RectTransform() == RectTr)
			{
				// Toggling is ignored while a swap is moving the group.
				if (swapChore != null && swapChore.IsExecuting)
					return;
				
				if (IsExpanded)
					Contract();
				else
					Expand();
			}
		}

		[Handler]
		private void Handler(Hidden msg)
		{
			// Hidden messages for another MenuType are ignored; a matching one folds the group at
			// once.
			if (MenuType == msg.Filter as MenuType?)
				Contract(true);
		}

		[Handler]
		private void Handler(MenuSlotEntity.RefreshVisibleCall msg)
		{
			if (SlotEntities.Contains(msg.Menu))
			{
				// When RefreshVisible(false) returns false and the group is still visible, the
				// slot layout is rebuilt and the group folds instantly.
				if (!RefreshVisible(false))
				{
					if (IsVisible)
					{
						RefreshSlotVisible();
						Contract(true, true);
					}
				}
			}
		}

		[Handler("TownCanvas/TownPanel")]
		private void Handler_PointerDown(InputAssistant.PointerDown msg)
		{
			// Any pointer down on the town panel folds the group; Contract returns early if it is
			// already folded.
			Contract();
		}
		
		public void AddSlotEntity(MenuSlotEntity e)
		{
			// Null entries are skipped, which lets AddSlotEntities take optional arguments.
			if (e == null)
				return;
			
			e.Setup();
			// HideSlot must already be found, which OnSetup ensures by calling FindSlots before
			// AddSlotsOnSetup; each entry starts hidden but enabled.
			e.HideSlot = HideSlot;

			SlotEntities.Add(e);

			e.SetVisible(false);
			e.SetEnable(true);
		}

		public void AddSlotEntities(MenuSlotEntity e1, MenuSlotEntity e2 = null, MenuSlotEntity e3 = null, MenuSlotEntity e4 = null, MenuSlotEntity e5 = null)
		{
			AddSlotEntity(e1);
			AddSlotEntity(e2);
			AddSlotEntity(e3);
			AddSlotEntity(e4);
			AddSlotEntity(e5);
		}

		
		protected void Expand(bool instant = false, bool force = false)
		{
			// force reruns the layout even when the state already matches.
			if (IsExpanded && !force)
				return;
			
			IsExpanded = true;
			swapTime = 0;

			// Both chores are cancelled before a new layout starts, so only one routine moves
			// RectTr at a time.
			if (expandingChore != null && expandingChore.IsExecuting)
			{
				expandingChore.Cancel();
				expandingChore = null;
			}

			if (swapChore != null && swapChore.IsExecuting)
			{
				swapChore.Cancel();
				swapChore = null;
			}
			
			if (instant)
			{
				// The instant path lays out slots and jumps straight to the expanded x.
				Expanded(true);
			}
			else
			{
				expandingChore = Chore.Execute(Expanding);
			}
		}
		
		protected void Contract(bool instant = false, bool force = false)
		{
			if (!IsExpanded && !force)
				return;

			IsExpanded = false;
			swapTime = 0;

			if (expandingChore != null && expandingChore.IsExecuting)
			{
				expandingChore.Cancel();
				expandingChore = null;
			}

			if (swapChore != null && swapChore.IsExecuting)
			{
				swapChore.Cancel();
				swapChore = null;
			}
			
			if (instant)
			{
				Contracted();
			}
			else
			{
				expandingChore = Chore.Execute(Contracting);
			}
		}
		
		protected void Expanded(bool refresh = false)
		{
			if (refresh)
				RefreshSlotVisible();
			
			// The expanded x depends on which slots currently hold an entry.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(GetExpendedX());
			ExpandedImage.SetActive(true);
			FoldedImage.SetActive(false);
		}

		protected void Contracted()
		{
			ExpandedImage.SetActive(false);
			FoldedImage.SetActive(true);

			// With IsExpanded false, RefreshSlotVisible keeps only the main entry visible.
			RefreshSlotVisible();
			
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
			swapTime = 0;
		}

		private List<RectTransform> tempList = new List<RectTransform>();

		protected IEnumerator Expanding()
		{
			// IsExpanded is already true here, so entries are parented into Slots before the loop
			// below measures which slots are filled.
			RefreshSlotVisible();
			RefreshEnable();
			
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);

			tempList.Clear();
			var tweenList = new List<TweenAnimation.Data>();

			var finX = 0f;
			var count = 0;
			// finX ends as the x of the last slot holding a child, and count is the number of
			// filled slots.
			foreach (var slot in Slots)
			{
				var slotlist = slot.FindChilds<RectTransform>();
				if (0 < slotlist.Count)
				{
					count++;
					finX = slot.anchoredPosition.x;
					tempList.Add(slotlist[0]);
				}
			}

			// With 3 filled slots, the slide lasts 0.2 + 0.15 = 0.35 seconds and moves the group
			// from ShowX to ShowX - finX.
			var totalTweenTime = 0.2f + 0.05f * count;
			tweenList.Add(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.QuartOut,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX - finX),
				Duration = totalTweenTime,
			});

			for (var i = 0; i < tempList.Count; i++)
			{
				var transform = tempList[i];
				// Each slot's first found RectTransform starts at zero scale and pops in 0.05
				// seconds after the previous one, so the third starts at 0.1 seconds.
				transform.SetLocalScaleXY(Vector3.zero);

				tweenList.Add(new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					Tr = transform,
					EasingFunc = Easing.QuadIn,
					ScaleFrom = Vector3.zero,
					ScaleTo = Vector3.one,
					Delay = i * 0.05f,
					Duration = 0.15f,
				});
			}
			
			yield return TweenAnimation.Play(tweenList);
			
			Expanded();

			yield return Exitable.Action(() =>
			{
				RefreshVisible(false);
			});
		}

		protected IEnumerator Contracting()
		{
			// Contracting starts from the expanded x, and the folded image shows at once.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(GetExpendedX());
			ExpandedImage.SetActive(false);
			FoldedImage.SetActive(true);
			RefreshEnable();

			tempList.Clear();
			var tweenList = new List<TweenAnimation.Data>();
			
			var finX = 0f;
			var count = 0;
			foreach (var slot in Slots)
			{
				var slotlist = slot.FindChilds<RectTransform>();
				if (0 < slotlist.Count)
				{
					count++;
					finX = slot.anchoredPosition.x;
					tempList.Add(slotlist[0]);
				}
			}

			// Contracting is quicker per slot: 3 filled slots take 0.2 + 0.075 = 0.275 seconds.
			var totalTweenTime = 0.2f + 0.025f * count;
			tweenList.Add(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.QuadIn,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX - finX),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX),
				Duration = totalTweenTime,
			});

			for (var i = 0; i < tempList.Count; i++)
			{
				var transform = tempList[i];
				transform.SetLocalScaleXY(Vector3.one);

				tweenList.Add(new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					Tr = transform,
					EasingFunc = Easing.QuadOut,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.zero,
					Delay = (tempList.Count - 1 - i) * 0.05f,
					Duration = 0.15f,
				});
			}
			
			yield return TweenAnimation.Play(tweenList);
			
			// Contracted then hides the extra entries and snaps the group to ShowX.
			Contracted();

			yield return Exitable.Action(() =>
			{
				RefreshVisible(false);
			});
		}

		protected override void OnRefreshVisible()
		{
			RefreshSlotVisible();
		}
		
		protected override void OnRefreshEnable()
		{
			// While an expand or contract runs, the group button is disabled, and every entry
			// mirrors Button.enabled.
			if (expandingChore != null && expandingChore.IsExecuting)
			{
				Button.enabled = false;
			}

			foreach (var entity in SlotEntities)
			{
				entity.SetEnable(Button.enabled);
			}
		}

		/// <summary>
		/// Uses IsDisplayable rather than CheckVisibleCondition; in the entries shown here,
		/// counting therefore does not start or cancel their timer chores.
		/// </summary>
		private int GetDisplayableCount()
		{
			var count = 0;
			// A copy, since a slot's check may end its event, whose End re-sorts SlotEntities.
			foreach (var entity in SlotEntities.ToArray())
			{
				if (entity.IsDisplayable())
					count++;
			}

			return count;
		}

		private void FindSlots()
		{
			MainSlot = RectTr.FindChildByPath<RectTransform>("MainSlot");
			HideSlot = RectTr.FindChildByPath<RectTransform>("Hide");
			
			for (var i = 1; i <= 5; i++)
			{
				var obj = RectTr.FindChildByPath<RectTransform>($"Slots/{i}");
				if (obj)
					Slots.Add(obj);
			}
		}

		private void RefreshSlotVisible()
		{
			// Cancels a running swap, whose field stays set, so a swap does not move entries while
			// they are being re-parented.
			swapTime = 0;
			if (swapChore != null && swapChore.IsExecuting)
				swapChore.Cancel();
			
			SortSlotEntities();
			
			RefreshVisible(false);
			
			if (IsVisible)
			{
				var slotIdx = -1;
				// The first entry that passes goes to MainSlot. When expanded, later ones go to
				// Slots[0], Slots[1] and so on while slotIdx is below Slots.Count. When folded,
				// they are hidden.
				foreach (var entity in SlotEntities)
				{
					// In the entries shown here, this call also restarts each passing entry's
					// timer chore.
					if (entity.CheckVisibleCondition(true))
					{
						if (slotIdx == -1)
						{
							entity.SetVisible(true);
							entity.SetParent(MainSlot);
						}
						else
						{
							if (IsExpanded)
							{
								if (slotIdx < Slots.Count)
								{
									entity.SetVisible(true);
									entity.SetParent(Slots[slotIdx]);
								}
							}
							else
							{
								entity.SetVisible(false);
							}
						}
						slotIdx++;
					}
					else
					{
						entity.SetVisible(false);
					}
				}
			}
			else
			{
				foreach (var entity in SlotEntities)
				{
					entity.SetVisible(false);
				}
			}
			
			RefreshExpandButtonVisible();
		}

		private void RefreshExpandButtonVisible()
		{
			// The expand button shows as soon as a second passing entry is found, and is hidden
			// otherwise.
			var displayCount = 0;
			foreach (var entity in SlotEntities)
			{
				if (entity.CheckVisibleCondition(true))
				{
					if (1 <= displayCount)
					{
						Button.transform.SetActive(true);
						return;
					}
					displayCount++;
				}
			}
			
			Button.transform.SetActive(false);
		}

		private void SortSlotEntities()
		{
			if (SlotEntities.Count == 0)
				return;
			
			// Sorts by descending priority; since entries score higher as their time runs out, the
			// soonest-ending one comes first.
			SlotEntities.Sort((e1, e2) =>
			{
				return -e1.GetPriority().CompareTo(e2.GetPriority());
			});

			var displayCount = 0;
			// Walking backward, each non-displayable entry moves to the end, leaving the
			// displayable ones at the front in sorted order.
			for (var i = SlotEntities.Count - 1; 0 <= i; i--)
			{
				var entity = SlotEntities[i];
				if (!entity.IsDisplayable())
				{
					SlotEntities.RemoveAt(i);
					SlotEntities.Add(entity);
				}
				else
				{
					displayCount++;
				}
			}

			// With 3 displayable entries and swapIndex 3, the rotation resets to 0.
			if (displayCount <= swapIndex)
				swapIndex = 0;
			
			// Rotates only the displayable front block: with A, B, C and swapIndex 1, A is
			// reinserted at index 2, giving B, C, A.
			for (var i = 0; i < swapIndex; i++)
			{
				var entity = SlotEntities[0];
				SlotEntities.RemoveAt(0);
				SlotEntities.Insert(displayCount - 1, entity);
			}
		}

		private float GetExpendedX()
		{
			// Uses the x of the last slot holding a child; with ShowX 100 and that slot at 300,
			// the expanded x is -200.
			var slotX = 0f;
			foreach (var slot in Slots)
			{
				var slotlist = slot.FindChilds<RectTransform>();
				if (0 < slotlist.Count)
					slotX = slot.anchoredPosition.x;
			}
			return ShowX - slotX;
		}

		private IEnumerator SwapChore()
		{
			// The group slides 210 to the right over 0.2 seconds. The current main entry is parked
			// in HideSlot, the rotation advances and the list is re-sorted. The next entry then
			// moves into MainSlot and the group slides back.
			ExpandedImage.SetActive(true);
			FoldedImage.SetActive(false);
			
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
			
			yield return TweenAnimation.Play(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.Linear,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX + 210),
				Duration = 0.2f,
			});

			var main = SlotEntities[0];
			main.SetParent(HideSlot);
			
			// Read before re-sorting; Update starts a swap only with at least two displayable
			// entries, so index 1 exists.
			var newMain = SlotEntities[1];
			swapIndex++;
			
			SortSlotEntities();

			ExpandedImage.SetActive(false);
			FoldedImage.SetActive(true);
			
			newMain.SetVisible(false);
			newMain.SetParent(MainSlot);
			newMain.SetVisible(true);
			
			yield return TweenAnimation.Play(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.Linear,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX + 210),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX),
				Duration = 0.2f,
			});
		}
	}
}
