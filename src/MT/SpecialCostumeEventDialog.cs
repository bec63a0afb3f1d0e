/*
 * Shows the progress of a special costume event: a curved gauge with a moving marker, a
 * percentage, a "count/max" label, a countdown timer and, optionally, a character. Show stores
 * lastCount, clearCount, maxCount and charInfo before DialogModule.Show, so OnSetup can draw the
 * gauge at lastCount. When clearCount differs from lastCount, OnSetup also starts AddCount, which
 * animates the gauge toward clearCount over one second. If clearCount equals maxCount, AddCount
 * then closes the dialog itself, and the close button is ignored while that animation runs.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// 2018 10월 특집 의상 이벤트.
    /// </summary>
    public class SpecialCostumeEventDialog : Dialog
    {
        public SpecialCostumeEventDialog()
        {
        }

        public override string PrefabName
        {
            get { return "UI/SpecialCostumeEventDialog"; }
        }

        [SceneObject("UIRoot/DialogCanvas")] private Canvas dialogCanvas;
        [Injection] private SpecialCostumeEventModule specialCostumeEventModule;

        /// <summary>
        /// Set only through Show, before OnSetup reads them.
        /// </summary>
        private int maxCount;
        private int clearCount;
        private int lastCount;

        /// <summary>
        /// The marker's anchored y range, interpolated by the eased progress in UpdateProgressBar.
        /// </summary>
        private const float MARKER_BOTTOM = -241f;
        private const float MARKER_TOP = 220f;

        private Image fill;
        private RectTransform marker; // 좌, 우 프로그레스 바 사이에서 이동하는 마커 이미지
        private Text percentageText; // 현재 진행 상황 %
        private Text clearCountTextUp; // 현재 진행 상황 ex> 7/10, 프로그레스바 상단에 표시되는 텍스트
        private Text clearCountTextDown; // 현재 진행 상황 ex> 7/10
        private Text timerText;

        private RectTransform characterCenter;

        private UICharacterInfo charInfo;

        private CompositeSpineCharacter character;
        private CharacterAnimation charAnim;

        [Managed] private Chore animChore;
        [Managed] private Chore timerChore;
        [Managed] private Chore gaugeChore;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            characterCenter = Tr.FindChildByPath<RectTransform>("CharacterCenter");

            fill = Tr.FindChildByPath<Image>("Fill");
            marker = Tr.FindChildByPath<RectTransform>("Marker");
            percentageText = Tr.FindChildByPath<Text>("Percentage");
            clearCountTextUp = Tr.FindChildByPath<Text>("ClearCountUp");
            clearCountTextDown = Tr.FindChildByPath<Text>("ClearCountDown");

            timerText = Tr.FindChildByPath<Text>("Frame/Timer/Time");

            // 초기 진행 상황 셋업
            float progress = Mathf.Clamp((float) lastCount / maxCount, 0f, 1f);
            float percentage = Mathf.Clamp(Mathf.Ceil(progress * 100), 0f, 100f);
            percentageText.text = percentage + "%";

            UpdateProgressBar(progress);
            string clearCountText = string.Format("{0}/{1}", lastCount, maxCount);
            UpdateClearCountText(progress, clearCountText);

            SetupPrefab();

            timerChore = Chore.Execute(TimerChore);

            // Only a change in count triggers the animated gauge; otherwise the gauge stays at its
            // initial state.
            if (lastCount != clearCount)
            {
                gaugeChore = Chore.Execute(AddCount);
            }

            return true;
        }

        protected override void OnCleanup()
        {
            if (charAnim != null)
            {
                charAnim.Cleanup();
                charAnim = null;
            }

            charInfo = null;

            // Releases the character before the dialog's GameObject is destroyed and Tr is
            // cleared, and both happen before base.OnCleanup runs.
            CleanupPrefab();

            base.OnCleanup();
        }

        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // AddCount may close the dialog itself when it reaches maxCount, and the user cannot
            // close it before the gauge animation ends.
            if (gaugeChore != null && gaugeChore.IsExecuting)
            {
                // gauge 증감량 애니메이션이 실행중일 때 동작하지 않도록 예외 처리.
                return;
            }

            Cancel(DialogCancelType.Close);
        }

        public static SpecialCostumeEventDialog Show(int lastCount_, int clearCount_, int maxCount_,
            UICharacterInfo charInfo, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new SpecialCostumeEventDialog()
            {
                lastCount = lastCount_,
                clearCount = clearCount_,
                maxCount = maxCount_,
                charInfo = charInfo,
                Options = options
            };

            DialogModule.Show(dialog);
            return dialog;
        }

        private void SetupPrefab()
        {
            dialogCanvas.SetActive(true);
            // The character's order is one above the dialog canvas plus its sibling index. For
            // example, canvas order 10 and sibling index 3 give 14.
            int baseSortingOrder = dialogCanvas.sortingOrder + 1;

            // The center is hidden first, and AddCharacter shows it again only when charInfo was
            // given.
            characterCenter.SetActive(false);

            if (charInfo != null)
            {
                AddCharacter(baseSortingOrder, characterCenter, charInfo);
            }
        }

        private void AddCharacter(int baseSortingOrder, RectTransform tr, UICharacterInfo info)
        {
            tr.SetActive(true);

            int sortingOrder = baseSortingOrder + tr.GetSiblingIndex();
            character = UICharacterManager.CharacterReplace(tr, info, dialogCanvas, sortingOrder);
            charAnim = new CharacterAnimation();
            charAnim.Initialize(character);
            // Loops animations on the new character for as long as animChore runs.
            animChore = Chore.Execute(PlayRandomAnimation, charAnim);
        }

        private void CleanupPrefab()
        {
            if (character != null)
            {
                UICharacterManager.Cleanup(character);
                character = null;
            }

            Tr.gameObject.Destroy();
            Tr = null;
        }

        private bool UpdateTime()
        {
            var remain = specialCostumeEventModule.GetCurrentEventRemainTime();
            // A null or empty remaining time shows "00:00" and returns false, which ends
            // TimerChore.
            if (!remain.IsNullOrEmpty())
            {
                timerText.SetText(remain);
                return true;
            }

            timerText.SetText("00:00");
            return false;
        }

        private void UpdateProgressBar(float progress)
        {
            // Reshapes linear progress p into (2.5p − SineIn(p))·2/3 before filling the curved
            // bar. For example, a SineIn(1) of 1 gives (2.5 − 1)·2/3 = 1 at full progress. At full
            // progress the fill is 0.98 and the marker is at MARKER_TOP.
            float realProgress = (progress * 2.5f - Easing.SineIn(progress)) * 2f / 3f;
            fill.fillAmount = realProgress * 0.98f;
            marker.anchoredPosition = new Vector2(0, Mathf.Lerp(MARKER_BOTTOM, MARKER_TOP, realProgress));
        }

        private void UpdateClearCountText(float progress, string text)
        {
            // Exactly one label is visible: the upper one below progress 0.7, and the lower one
            // from 0.7 up.
            clearCountTextUp.SetActive(progress < 0.7f);
            clearCountTextDown.SetActive(0.7f <= progress);
            clearCountTextUp.text = text;
            clearCountTextDown.text = text;
        }

        private IEnumerator TimerChore()
        {
            timerText.SetActive(true);

            while (true)
            {
                if (!UpdateTime())
                {
                    yield break;
                }

                yield return WaitFor.GameSeconds(1f);
            }
        }

        /// <summary>
        /// Alternates a random DressRoom animation with Standing, waiting for this animation's
        /// AnimationCompleted message after each one.
        /// </summary>
        private IEnumerator PlayRandomAnimation(CharacterAnimation animation)
        {
            while (true)
            {
                animation.PlayRandom(CharacterAnimation.AnimGroup.DressRoom);
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
                animation.Play(CharacterAnimation.AnimType.Standing);
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
            }
        }

        public IEnumerator AddCount()
        {
            // Options are forced to AutoClose while the gauge animates. The saved value is
            // restored in both outcomes below.
            DialogOptions tempOption = this.Options;
            this.Options = DialogOptions.AutoClose;

            // The animation lasts one second, measured on Unity frame time.
            var tracker = TimeTracker.Create(1.0f, ClockType.UnityFrameTime);
            int raiseAmount = clearCount - lastCount;
            while (!tracker.IsIntervalOver)
            {
                // Restarts the sound whenever it stops, so it keeps sounding for the whole
                // animation.
                if (!SoundModule.IsPlaying("QuestProgress"))
                {
                    SoundModule.PlaySound("QuestProgress");
                }

                var t = Easing.QuadOut(tracker.IntervalRate01);

                // 곡선 슬라이더에 사용할 값을 계산한다.
                // 목표 카운트 / 최대 카운트로 계산한다.
                float progress = Mathf.Clamp(((float) lastCount + (t * raiseAmount)) / maxCount, 0f, 1f);

                // UI 에 표시할 % 를 계산한다.
                float percentage = Mathf.Clamp(Mathf.Ceil(progress * 100), 0f, 100f);
                percentageText.text = percentage + "%";

                // 프로그레스 바 업데이트
                UpdateProgressBar(progress);

                // UI 에 표시할 ex) 7 / 10 을 계산한다.
                var currentCount =
                    Mathf.Clamp(Mathf.RoundToInt((float) lastCount + (t * raiseAmount)), lastCount, clearCount);
                string clearCountText = string.Format("{0}/{1}", currentCount, maxCount);
                UpdateClearCountText(progress, clearCountText);

                yield return WaitFor.Update();
            }

            SoundModule.PlaySound("QuestProgressEnd");

            // When the event is completed, the dialog closes after a 0.5 second pause.
            if (clearCount == maxCount)
            {
                // 달성하면 조금 대기후 종료
                yield return WaitFor.GameSeconds(0.5f);
                this.Options = tempOption;
                Cancel(DialogCancelType.Cancel);
            }
            else
            {
                this.Options = tempOption;
                yield break;
            }
        }
    }
}
