/*
 * Shows a short chapter-start banner through the shared Dialog system. Show sets the chapter name
 * and number, sets AutoClose to 4.5 s, and hands the dialog to DialogModule. OnSetup writes both
 * texts. The in and out animations only toggle the transform and IsOpened, and the jingle plays on
 * entry.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Model;
using MT.Common;

namespace MT
{
    /// <summary>
    /// 챕터 시작 알림 다이얼로그
    /// </summary>
    public class ChapterStartDialog : Dialog
    {
        /// <summary>
        /// Seconds the banner stays up; Show passes this as AutoClose.
        /// </summary>
        private const float DIALOG_SURVIVAL_DURATION = 4.5f;

        public override string PrefabName
        {
            get { return "UI/ChapterStartDialog"; }
        }

        public string ChapterName { get; protected set; }

        public int ChapterNum { get; protected set; }

        #region Dialog 클래스
        protected override bool OnSetup(RectTransform parentTr)
        {
            // The base setup runs first, so Tr is available before SetupDialog searches it for the
            // text children.
            base.OnSetup(parentTr);
            SetupDialog();
            return true;
        }

        public static ChapterStartDialog Show(string chapterName, int chapterNum, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new ChapterStartDialog
            {
                ChapterName = chapterName,
                ChapterNum = chapterNum,
                Options = options,
                AutoClose = DIALOG_SURVIVAL_DURATION
            };
            DialogModule.Show(dialog);

            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            // IsOpened is set by hand in both animations because neither override calls the base
            // animation.
            SoundModule.PlaySound("DayStart_jingle", 1, 0);
            Tr.SetActive();
            IsOpened = true;
            yield return null;
        }

        protected override IEnumerator OutAnimation()
        {
            Tr.SetActive(false);
            IsOpened = false;
            yield return null;
        }

        #endregion Dialog 클래스
        private void SetupDialog()
        {
            // The selector picks the title object for the current language. If it returns null,
            // the number is skipped but the chapter title below is still set.
            var title = Tr.FindChildByPath<UILocalizeSelector>("chapter_start/TitleText").GetSelectedGameObject();
            if (title != null)
            {
                title.FindChildByName<Text>("Num").SetText(ChapterNum.ToString());
            }
            // A chapter name "Forest" shows as "[Forest]".
            Tr.FindChildByPath<Text>("chapter_start/ChapterTitle").SetText($"[{ChapterName}]");
        }
    }
}
