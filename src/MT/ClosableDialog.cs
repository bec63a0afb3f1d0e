/*
 * A generic text dialog with an OK button and a close button. Every Show overload funnels into the
 * five-argument one. That overload stores the title, content, OK label and optional prefab
 * override, then hands the dialog to DialogModule. OK confirms with Ok and close cancels with
 * Close, each after a click sound.
 */
using Melvezo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// 닫기 버튼이 있는 다이얼로그
    /// </summary>
    public class ClosableDialog : TextDialogBase
    {
        protected RectTransform OkButtonTr;
        protected Text OkButtonText;
        protected RectTransform CloseButtonTr;
        /// <summary>
        /// When null, PrefabName falls back to "UI/CloseableDialog".
        /// </summary>
        protected string OverridePrefab;

        public override string PrefabName
        {
            get { return OverridePrefab != null ? OverridePrefab : "UI/CloseableDialog"; }
        }

        public string OkButton { get; protected set; }

        #region Dialog 클래스
        protected override bool OnSetup(RectTransform parentTr)
        {
            // The base setup runs first, so Tr is ready before the button lookups below.
            base.OnSetup(parentTr);

            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
            CloseButtonTr = Tr.FindChildByPath<RectTransform>("CloseButton");
            // The label comes from the ok argument passed to Show.
            OkButtonText.SetText(OkButton);
            return true;
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Cancel(DialogCancelType.Close);
        }

        /// <summary>
        /// Uses an empty title and the default prefab.
        /// </summary>
        public static ClosableDialog Show(string content, string ok, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(string.Empty, content, ok, null, options);
        }

        /// <summary>
        /// Passes a null prefab, so the default prefab is used.
        /// </summary>
        public static ClosableDialog Show(string title, string content, string ok, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(title, content, ok, null, options);
        }

        public static ClosableDialog Show(string title, string content, string ok, string prefabName, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new ClosableDialog {Title = title, Content = content, Options = options, OkButton = ok, OverridePrefab=prefabName};
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion Dialog 클래스
    }
}
