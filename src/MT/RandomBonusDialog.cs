/*
 * Shows a dialog whose Bonus panel displays only the child named after the chosen bonus type. Show
 * stores the type and options, then hands the dialog to DialogModule. The OK button plays a click
 * and confirms with Ok.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Shows the random bonus the next stage starts with; OK answers, and the caller closes it.
    /// </summary>
    public class RandomBonusDialog : Dialog
    {
        private BonusType bonusType;

        public override string PrefabName { get { return "UI/RandomBonusDialog"; } }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            // Child names must match BonusType names exactly; a type with no matching child leaves
            // every child hidden.
            foreach (var child in Tr.FindChildByPath<RectTransform>("Bonus").FindChilds<RectTransform>())
                child.SetActive(child.name == bonusType.ToString());
            return true;
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        public static RandomBonusDialog Show(BonusType bonusType, DialogOptions options = DialogOptions.None)
        {
            // The type is set in the initializer, before DialogModule gets the dialog, because
            // OnSetup reads it.
            var dialog = new RandomBonusDialog { bonusType = bonusType, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
