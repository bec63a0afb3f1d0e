/*
 * The hammer item button. Setup reads the count, infinite flag and lock state from ItemModule and
 * the stage play info, and sets the hammer buy request. Item state updates then refresh only the
 * count. A focusing step that asks to hide the hammer masks it, and FocusingCall focuses it only
 * when unlocked and unmasked.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Hammer item button, as the eraser and scissors buttons.
    /// </summary>
    public class HammerButton : ItemButton
    {
        public class FocusingCall : MessageBase {}

        [Injection] StageData stageData;
        [Injection] ItemModule itemModule;

        /// <summary>
        /// The locked-tutorial text key is chosen by which partner character plays the stage.
        /// </summary>
        protected override string LockedTutorial => Model.I18N.GetText(stageData.PlayInfo.Partner == Common.PartnerCharacter.Jamie ? "tutorial_booster6Locked" : "tutorial_jerome_booster6Locked");

        protected override bool OnSetup(RectTransform rootTr)
        {
            // If base setup fails, none of the hammer state is set.
            if (!base.OnSetup(rootTr))
                return false;

            Count = itemModule.HammerCount;
            IsInfinity = itemModule.IsInfinity(ItemType.Hammer);
            IsLocked = !ItemModule.IsUnlocked(stageData.PlayInfo, ItemType.Hammer);
            IsMasked = false;
            BuyRequest = new ItemModule.HammerBuyRequest();
            return true;
        }

        protected override bool IsCancelable()
        {
            return true;
        }

        protected override bool IsUsable()
        {
            return true;
        }

        [Handler]
        void Handler(Focusing.FocusingBegin msg)
        {
            // The mask is only ever set here, never cleared.
            if (msg.IsHideHammerButton && !IsMasked)
                IsMasked = true;
        }

        [Handler]
        void Handler(ItemModule.StateUpdated msg)
        {
            // Only the count refreshes; the infinite and locked flags keep their setup values.
            Count = itemModule.HammerCount;
        }

        [Handler]
        void Handler(FocusingCall msg)
        {
            if (!IsLocked && !IsMasked)
                IsFocusing = true;
        }
    }
}
