/*
 * Groups the seasonal offer and event slot menus under one expandable button that slides in
 * horizontally from the side of the town screen. Slots are registered at setup. Show and Hide set
 * the position instantly, while the animations move the group between the hidden x of 140 and
 * ShowX. The y coordinate is left as it is throughout.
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
    public class SeasonEventGroupMenu : ExpandableMenuEntity
    {
        #region Scene/Prefab References
        /// <summary>[UIRoot/TownMenuCanvas/SeasonEventGroup]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/SeasonEventGroup")]
        public override RectTransform RectTr { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton")]
        public override Button Button { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton/Expanded]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton/Expanded")]
        public override Transform ExpandedImage { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton/Folded]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton/Folded")]
        public override Transform FoldedImage { get; protected set; }
        #endregion

        #region ShowHideAnimation
        /// <summary>
        /// The shown x position, shared by Show and both animations. The hidden position is fixed
        /// at x = 140.
        /// </summary>
        protected override float ShowX => -60;
        #endregion

        #region Menu Implementations
        public override MenuType MenuType { get { return MenuType.SeasonEventGroup; } }
        #endregion

        #region Slot Implementations
        /// <summary>
        /// Adds the five seasonal slot menus in this order when the group is set up.
        /// </summary>
        protected override void AddSlotsOnSetup()
        {
            AddSlotEntities(new LimitedCostumeMenu());
            AddSlotEntities(new HappyEasterOfferMenu());
            AddSlotEntities(new ChristmasOfferMenu());
            AddSlotEntities(new MothersDayOfferMenu());
            AddSlotEntities(new SpecialCostumeEventMenu());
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
            // Starts at the hidden x no matter where the group is now. With LerpUnclamped, an
            // eased value above 1 can carry the group past -60 before it lands.
            var from = RectTr.anchoredPosition.OverrideX(140);
            var to = RectTr.anchoredPosition.OverrideX(ShowX);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Forces the exact end position, since the last loop frame may stop short of t = 1.
            RectTr.anchoredPosition = to;
        }

        protected override System.Collections.IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(ShowX);
            var to = RectTr.anchoredPosition.OverrideX(140);

            // A 0.15 second linear slide: at rate 0.5 the group sits at x = 40, halfway between
            // -60 and 140.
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
