/*
 * Groups the regular event slot menus under one expandable button that slides in horizontally from
 * the side of the town screen. Setup registers the slot entities. Show and Hide place the group
 * instantly, and the two animations move it between the hidden x of 140 and ShowX over a fixed
 * time. Only x changes; the current y is kept in every transition.
 */
using Melvezo;
using Melvezo.Core;
using MT.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class RegularEventGroupMenu : ExpandableMenuEntity
    {
        #region Scene/Prefab References
        /// <summary>[UIRoot/TownMenuCanvas/RegularEventGroup]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/RegularEventGroup")]
        public override RectTransform RectTr { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/RegularEventGroup/ButtonParent/ExpandButton]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/RegularEventGroup/ButtonParent/ExpandButton")]
        public override Button Button { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/RegularEventGroup/ButtonParent/ExpandButton/Expanded]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/RegularEventGroup/ButtonParent/ExpandButton/Expanded")]
        public override Transform ExpandedImage { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/RegularEventGroup/ButtonParent/ExpandButton/Folded]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/RegularEventGroup/ButtonParent/ExpandButton/Folded")]
        public override Transform FoldedImage { get; protected set; }
        #endregion

        #region ShowHideAnimation
        /// <summary>
        /// The x the group rests at while shown, used by Show and by both animations. The hidden x
        /// is fixed at 140.
        /// </summary>
        protected override float ShowX => -60;
        #endregion

        #region Menu Implementations
        public override MenuType MenuType { get { return MenuType.RegularEventGroup; } }
        #endregion

        #region Slot Implementations
        /// <summary>
        /// Adds the four regular event slot menus in this order when the group is set up.
        /// </summary>
        protected override void AddSlotsOnSetup()
        {
            AddSlotEntities(new NonstopEventMenu());
            AddSlotEntities(new ButterflyCollectingEventMenu());
            AddSlotEntities(new TailorClassEventMenu());
            AddSlotEntities(new CostumeDesignEventMenu());
        }
        #endregion

        #region ShowHideAnimation
        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(140);
        }

        protected override System.Collections.IEnumerator ShowAnimation()
        {
            // Always starts from the hidden x, whatever the current position. LerpUnclamped lets
            // the eased value carry the group past -60 before it settles.
            var from = RectTr.anchoredPosition.OverrideX(140);
            var to = RectTr.anchoredPosition.OverrideX(ShowX);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Snaps to the exact target because the loop can end before any frame lands on t = 1.
            RectTr.anchoredPosition = to;
        }

        protected override System.Collections.IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(ShowX);
            var to = RectTr.anchoredPosition.OverrideX(140);

            // Linear and half as long as showing: at rate 0.5 the x is -60 * 0.5 + 140 * 0.5 = 40.
            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
        #endregion
    }
}
