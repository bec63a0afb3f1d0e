/*
 * Places a foldable group of offer buttons on the town menu canvas, holding a special offer slot
 * and a piggy bank slot that are added at setup. The group slides horizontally between its shown x
 * of -60 and a hidden x of 140.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;
using UnityEngine;

namespace MT
{
    public class OfferGroupMenu : ExpandableMenuEntity
    {
        public override MenuType MenuType
        {
            get { return MenuType.OfferGroup; }
        }

        protected override float ShowX
        {
            get { return -60f; }
        }

        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton")]
        public override UnityEngine.UI.Button Button { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton/Expanded")]
        public override Transform ExpandedImage { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton/Folded")]
        public override Transform FoldedImage { get; protected set; }

        /// <summary>
        /// Slots are added in this order: the special offer first, then the piggy bank.
        /// </summary>
        protected override void AddSlotsOnSetup()
        {
            AddSlotEntities(
                new SpecialOfferMenu()
            );
            AddSlotEntities(
                new PiggyBankMenu()
            );
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(140f);
        }

        /// <summary>
        /// Moves from the hidden x 140 to ShowX over 0.3 seconds with a back-out curve that can
        /// overshoot. It then snaps to the end point, so frame timing cannot leave it short.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(140f);
            var to = RectTr.anchoredPosition.OverrideX(ShowX);

            var tracker = TimeTracker.Create(0.3f);

            while (!tracker.IsIntervalOver)
            {
                var curveRate = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, curveRate);

                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Hiding reverses the path linearly in 0.15 seconds. Both animations and Show read ShowX,
        /// so overriding it moves the shown position everywhere.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(ShowX);
            var to = RectTr.anchoredPosition.OverrideX(140f);

            var tracker = TimeTracker.Create(0.15f);

            while (!tracker.IsIntervalOver)
            {
                var curveRate = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, curveRate);

                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
    }
}
