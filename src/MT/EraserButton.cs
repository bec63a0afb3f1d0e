/*
 * Drives the eraser item button: on setup it copies the count, the infinite flag and the lock
 * state from the item module and the stage's play info, and afterwards keeps the count current
 * through messages. Usability and cancelability are delegated to two tutorial query objects, each
 * of which must answer its query before its flag is read. The focus, arrow and mask flags change
 * only in response to incoming messages, and a focusing call is ignored while the button is locked
 * or masked.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using MT.Model;

namespace MT
{
    public class EraserButton : ItemButton
    {
        #region Inner Classes
        public class FocusingCall : MessageBase {}
        #endregion

        [Injection] StageData stageData;
        [Injection] ItemModule itemModule;

        StageTutorial.EraserUsableQuery eraserUsableQry = new StageTutorial.EraserUsableQuery();
        StageTutorial.EraserCancelableQuery eraserCancelableQry = new StageTutorial.EraserCancelableQuery();

        public EraserButton() {}

        protected override string LockedTutorial {
            // Jamie gets the first key; every other partner value falls through to the jerome key.
            get { return I18N.GetText((stageData.PlayInfo.Partner == Common.PartnerCharacter.Jamie) ? "tutorial_booster1Locked" : "tutorial_jerome_booster1Locked"); }
        }

        protected override bool OnSetup(RectTransform rootTr) {
            // A failed base setup returns before any button state is assigned.
            if(false == base.OnSetup(rootTr))
                return false;

            Count = itemModule.EraserCount;
            IsInfinity = itemModule.IsInfinity(ItemType.Eraser);
            IsLocked = !ItemModule.IsUnlocked(stageData.PlayInfo, ItemType.Eraser);
            IsMasked = false;
            BuyRequest = new ItemModule.EraserBuyRequest();

            return true;
        }

        protected override bool IsCancelable() {
            // Short-circuit: IsCancelable is read only when Query succeeds.
            return eraserCancelableQry.Query() && eraserCancelableQry.IsCancelable;
        }

        protected override bool IsUsable() {
            return eraserUsableQry.Query() && eraserUsableQry.IsUsable;
        }

        [Handler]
        void Handler(Focusing.FocusingBegin msg) {
            // No handler here clears the mask, so it stays set until OnSetup assigns false again.
            if(msg.IsHideEraserButton && !IsMasked)
                IsMasked = true;
        }

        [Handler]
        void Handler(ItemModule.StateUpdated msg) {
            Count = itemModule.EraserCount;
        }

        [Handler]
        void Handler(StageTutorial.DrawArrowBegin msg) {
            if(msg.EraserButton)
                ShowArrow = true;
        }

        [Handler]
        void Handler(StageTutorial.DrawArrowEnd msg) {
            if(ShowArrow)
                ShowArrow = false;
        }

        [Handler]
        void Handler(FocusingCall msg) {
            if(!IsLocked && !IsMasked)
                IsFocusing = true;
        }
    }
}
