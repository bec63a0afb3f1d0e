/*
 * Item button for the scissors booster that reads count, infinite flag, lock state and purchase
 * request from the injected ItemModule and stage data during setup, then keeps them current
 * through message handlers. Usability and cancelability come from running StageTutorial queries,
 * and tutorial and focusing messages drive masking, the guide arrow and focusing.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    public class ScissorsButton : ItemButton
    {
        [Injection]
        private StageData stageData;

        [Injection]
        private ItemModule itemModule;

        /// <summary>
        /// The locked-tutorial text key depends on the stage's partner: one key for Jamie, the
        /// other for any other partner.
        /// </summary>
        protected override string LockedTutorial => Model.I18N.GetText(stageData.PlayInfo.Partner == Common.PartnerCharacter.Jamie ? "tutorial_booster5Locked" : "tutorial_jerome_booster5Locked");

        private StageTutorial.ScissorsUsableQuery scissorsUsableQry = new StageTutorial.ScissorsUsableQuery();
        private StageTutorial.ScissorsCancelableQuery scissorsCancelableQry = new StageTutorial.ScissorsCancelableQuery();

        protected override bool OnSetup(RectTransform rootTr)
        {
            // When the base setup fails nothing below is assigned and the failure is passed on.
            if (base.OnSetup(rootTr) == false)
            {
                return false;
            }

            this.Count = this.itemModule.ScissorsCount;
            this.IsInfinity = this.itemModule.IsInfinity(ItemType.Scissors);
            // Lock state comes from the stage's play info rather than from the count, so the
            // button can be locked while items are held.
            this.IsLocked = !ItemModule.IsUnlocked(stageData.PlayInfo, ItemType.Scissors);
            this.IsMasked = false;
            this.BuyRequest = new ItemModule.ScissorsBuyRequest();

            return true;
        }

        protected override bool IsCancelable()
        {
            // Both parts must hold: the query must succeed and the flag it fills must be true, so
            // a failed query counts as not cancelable.
            return this.scissorsCancelableQry.Query() && this.scissorsCancelableQry.IsCancelable;
        }

        protected override bool IsUsable()
        {
            return this.scissorsUsableQry.Query() && this.scissorsUsableQry.IsUsable;
        }

        [Handler]
        private void Handler(Focusing.FocusingBegin msg)
        {
            // Masking is one-way here; no handler in this class clears it, and once masked the
            // button ignores FocusingCall.
            if (msg.IsHideScissorsButton && this.IsMasked == false)
            {
                this.IsMasked = true;
            }
        }

        [Handler]
        private void Handler(ItemModule.StateUpdated msg)
        {
            // Only the count is refreshed on state updates; the infinite and lock flags keep their
            // setup values.
            Count = this.itemModule.ScissorsCount;
        }

        [Handler]
        private void Handler(StageTutorial.DrawArrowBegin msg)
        {
            if (msg.ScissorsButton == true)
            {
                this.ShowArrow = true;
            }
        }

        [Handler]
        private void Handler(StageTutorial.DrawArrowEnd msg)
        {
            if (this.ShowArrow)
            {
                this.ShowArrow = false;
            }
        }

        [Handler]
        private void Handler(FocusingCall msg)
        {
            // Focusing is requested only for a button that is both unlocked and unmasked.
            if (this.IsLocked == false && this.IsMasked == false)
            {
                this.IsFocusing = true;
            }
        }

        /// <summary>
        /// Message without data; the FocusingCall handler above reacts to it by setting focusing on
        /// this button.
        /// </summary>
        public class FocusingCall : MessageBase { }
    }
}
