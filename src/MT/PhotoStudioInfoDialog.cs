using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Notices of the nonstop (photo studio) event: its begin, end, rules and completion, one page
    /// of the prefab each. Confirming the begin notice moves the player to the studio.
    /// </summary>
    public class PhotoStudioInfoDialog : Dialog
    {
        public enum DialogType
        {
            Begin,
            End,
            Info,
            Complete,
        }

        public override string PrefabName { get { return "UI/PhotoStudioInfoDialog"; } }

        DialogType type;

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;

            foreach (DialogType each in System.Enum.GetValues(typeof(DialogType)))
                Tr.FindChildByPath<RectTransform>(each.ToString()).SetActive(each == type);
            return true;
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        /// <summary>
        /// A confirmed begin notice moves the player to the studio once it has closed, after
        /// NonstopEventModule.NoticeEventBegin has marked the event begun and waits for the move.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();
            if (type == DialogType.Begin && IsConfirmed)
                new NonstopEventModule.MoveToEventRegionCall().Dispatch();
        }

        [Handler("./CloseButton")]
        void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        public static PhotoStudioInfoDialog Show(DialogType type, string id, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new PhotoStudioInfoDialog { type = type, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
