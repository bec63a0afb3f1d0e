/*
 * A dialog that fills its prefab with two goal slots and a hard-stage mark from values that Show
 * stores before handing the dialog to DialogModule.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Shows the stage's goals (icon and count; an empty goal is hidden) and whether it is a hard
    /// stage, while the stage starts; the caller closes it.
    /// </summary>
    public class StageSummaryDialog : Dialog
    {
        private ObjectiveInfo objective0;
        private ObjectiveInfo objective1;
        private bool isDifficult;

        public override string PrefabName { get { return "UI/StageSummaryDialog"; } }

        protected override bool OnSetup(RectTransform parentTr)
        {
            // Tr is read only after the base setup has succeeded.
            if (!base.OnSetup(parentTr))
                return false;
            SetObjective("Objectives/Objective0", objective0);
            SetObjective("Objectives/Objective1", objective1);
            Tr.FindChildByPath<RectTransform>("HardLevel").SetActive(isDifficult);
            return true;
        }

        private void SetObjective(string path, ObjectiveInfo info)
        {
            var tr = Tr.FindChildByPath<RectTransform>(path);
            // A goal whose ObjectiveValue is 0 or below hides its slot and leaves the sprite and
            // count unchanged.
            tr.SetActive(0 < info.ObjectiveValue);
            if (info.ObjectiveValue <= 0)
                return;
            tr.FindChildByPath<Image>("Image").sprite = Objective.GetSprite(info);
            tr.FindChildByPath<Text>("Count").SetText(info.ObjectiveValue.ToString());
        }

        public static StageSummaryDialog Show(ObjectiveInfo objective0, ObjectiveInfo objective1, bool isDifficult, DialogOptions options = DialogOptions.AutoClose)
        {
            // The fields are set before DialogModule.Show, so they are in place whenever OnSetup
            // runs, and options default to AutoClose.
            var dialog = new StageSummaryDialog { objective0 = objective0, objective1 = objective1, isDifficult = isDifficult, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
