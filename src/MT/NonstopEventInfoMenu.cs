/*
 * Shows a town menu panel with the nonstop event's progress: a row of film icons for the current
 * phase's levels and a gift box for the phase reward. SetProgressUI rebuilds the row from the data
 * manager's phase and level on setup, on data updates and on a SetEventProgressCall message. An
 * UpdateProgressCall forces the panel shown and waits for its slide-in. It then plays the clear,
 * fail or gift box animation, may let the panel slide back, and replies with
 * UpdateProgressCompleted. Clicks on the info button and the gift box show event notices or a
 * reward bubble. Visibility is restored after the town popup sequence or event entry ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using DG.Tweening;
using MT.Model;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The panel sits at y 20 when shown and y -140 when hidden, and can only become visible while
    /// the event is playable.
    /// </summary>
    public class NonstopEventInfoMenu : MenuEntity
    {
        /** 이벤트 단계에 따른 UI 크기 */
        private static readonly float[] MENU_WIDTH = {400, 530, 530};

        /** 이벤트 단계에 따른 간격 */
        private static readonly float[] ICON_GAP = {70, 70, 70};

        /** 이벤트 단계에 따른 아이콘 크기 */
        private static readonly float[] ICON_SCALE = {1, 1, 1};

        public override MenuType MenuType
        {
            get { return MenuType.NonstopEventInfo; }
        }

        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo")]
        public override Button Button { get; protected set; }

        /// <summary>
        /// Parent of the film icons and the gift box; its children are matched by name in
        /// SetProgressUI and in the animations below.
        /// </summary>
        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo/ProgressBar")]
        private RectTransform progressBar;

        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo/ProgressBar/Giftbox")]
        private RectTransform giftbox;

        [SceneObject("UIRoot/Camera")]
        private Camera camera;

        [Injection]
        private NonstopEventModule module;

        [Injection]
        private NonstopEventDataManager dataManager;

        [Injection]
        private CharacterViewModule characterViewModule;

        [Injection]
        private TownPopupSequenceModule townPopupSequenceModule;

        protected override bool OnSetup()
        {
            // Wraps the base visibility flag so the panel can only be shown while the event is
            // playable.
            CheckVisibleCondition = value => value && module.IsEventPlayable();

            SetProgressUI();

            return base.OnSetup();
        }

        /// <summary>
        /// Lays out the progress row. The phase picks an entry from each of the three-entry width,
        /// gap and scale arrays, so it must stay within their range.
        /// </summary>
        private void SetProgressUI()
        {
            if (!module.IsEventPlayable())
            {
                return;
            }

            var phase = dataManager.CurrentProgress.Phase;
            var level = dataManager.CurrentProgress.Level;

            // Menu UI 사이즈 조정
            RectTr.sizeDelta = RectTr.sizeDelta.OverrideX(MENU_WIDTH[phase]);

            // Progress UI 세팅
            foreach (RectTransform child in progressBar.transform)
            {
                // Resetting the gift box to its closed image here also undoes a previous
                // ShowPhaseClearAnimation.
                if (child.name == "Giftbox")
                {
                    child.FindChildByName<RectTransform>("normal").SetActive(true);
                    child.FindChildByName<RectTransform>("open").SetActive(false);
                    continue;
                }

                // Icon 세팅
                var names = child.name.Split('_');
                // Only children whose names have an underscore and a numeric suffix, such as
                // Film_3, are treated as level icons; any other child is skipped.
                if (names.IsNullOrEmpty() || 2 > names.Length)
                {
                    continue;
                }

                var index = names[1].ToInt(-1);
                if (-1 == index)
                {
                    continue;
                }

                // Icon 세팅
                child.SetActive(index < NonstopEventDataManager.EVENT_PHASE_LEVEL_COUNT[phase]);
                // Example with level 2: Film_0 and Film_1 show the rolled film, and Film_2 onward
                // show the empty case. Icons at or past the phase's level count are hidden, and
                // each remaining icon is placed at x = 70 × index.
                child.FindChildByName("Roll").SetActive(index < level);
                child.FindChildByName("Case").SetActive(level <= index);
                child.anchoredPosition = child.anchoredPosition.OverrideX(ICON_GAP[phase] * index);
                child.localScale = Vector3.one * ICON_SCALE[phase];
            }
        }

        #region Message

        public class SetEventProgressCall : MessageBase
        {
        }

        public enum ProgressUIType
        {
            Film = 0,
            Giftbox = 1,
        }

        public class UpdateProgressCall : MessageBase
        {
            public ProgressUIType ProgressUIType;
            public bool KeepMenuShown;
        }

        public class UpdateProgressCompleted : MessageBase
        {
        }

        #endregion

        [Handler("TownMenuCanvas/InfoBtn", ChoreScheme.Single)]
        private IEnumerator Handler_InfoBtn(InputAssistant.Clicked msg)
        {
            // Ignored while hidden. Otherwise it plays the click sound, then shows the end notice
            // if the event is no longer available, or the info notice while the event is still
            // playable.
            if (!IsVisible)
            {
                yield break;
            }

            SoundModule.PlaySound("ButtonClick");

            if (!module.IsEventAvailable())
            {
                yield return module.NoticeEventEnd(module.CurrentEventId);
                yield break;
            }

            if (module.IsEventPlayable())
            {
                yield return module.NoticeEventInfo(module.CurrentEventId);
            }
        }

        [Handler("TownMenuCanvas/Giftbox", ChoreScheme.Single)]
        private IEnumerator Handler_Giftbox(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
            {
                yield break;
            }

            // 이벤트 입장 처리 중인 경우 Giftbox 클릭을 막는다, 타운 진입 시 보관함 수령으로 강제 이동 되는 문제
            if (module.IsEnterProcessRunning())
            {
                yield break;
            }

            SoundModule.PlaySound("ButtonClick");

            if (!module.IsEventAvailable())
            {
                yield return module.NoticeEventEnd(module.CurrentEventId);
                yield break;
            }

            if (module.IsEventPlayable())
            {
                // The reward shown is for the next phase number, Phase + 1, which also fills the
                // bubble text; an entry with no id or no server items shows nothing.
                var item = EventRewardDB.Get(dataManager.EventInfo.Id, dataManager.EventInfo.Type,
                    dataManager.CurrentProgress.Phase + 1);

                if (item.Id.IsNullOrEmpty() || item.ServerItems == null || item.ServerItems.Count == 0)
                {
                    yield break;
                }

                // The bubble opens above the gift box with its tip on the left, nudged by a small
                // world-space offset from the gift box position.
                RewardBubble.Show(new RewardBubble.Option()
                {
                    RewardItems = item.ServerItems,

                    Style = RewardBubble.Style.Upper,
                    TipDir = RewardBubble.TipDir.Left,

                    Position = giftbox.position + new Vector3(0.015f, 0.1f),
                    Scale = 1f,

                    Text = string.Format(I18N.GetText("desc_studioReward_3"), dataManager.CurrentProgress.Phase + 1),
                });
            }
        }

        [Handler]
        private void Handler(NonstopEventDataManager.EventDataUpdated msg)
        {
            SetProgressUI();
        }

        [Handler]
        private void Handler(TownPopupSequenceModule.Finished msg)
        {
            // Once the town popup sequence finishes, the panel is asked to show again.
            SetVisible(MenuType.ToString(), true, false);
        }

        [Handler]
        private void Handler(NonstopEventModule.EnterProcessCompleted msg)
        {
            // After event entry completes, the panel is shown only if the popup sequence has
            // reached End; otherwise the Finished handler above shows it later.
            if (townPopupSequenceModule.Current == TownPopupSequenceModule.Sequence.End)
            {
                SetVisible(MenuType.ToString(), true, false);
            }
        }

        [Handler]
        private void Handler(SetEventProgressCall call)
        {
            SetProgressUI();
        }

        [Handler(ChoreScheme.SingleManaged)]
        private IEnumerator Handler(UpdateProgressCall call)
        {
            // UpdateProgressCompleted is dispatched only after UpdateProgressUI, including any
            // wait for the hide, has finished, so listeners can wait on it.
            yield return UpdateProgressUI(call.ProgressUIType, call.KeepMenuShown);

            new UpdateProgressCompleted().Dispatch();
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
        }

        /// <summary>
        /// Slides from the hidden y -140 to the shown y 20 over 0.3 seconds with a back-out curve
        /// that can overshoot. The final assignment snaps the panel to the exact end point.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(-140f);
            var to = RectTr.anchoredPosition.OverrideY(20f);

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
        /// Slides back down linearly in half the time, 0.15 seconds.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(20f);
            var to = RectTr.anchoredPosition.OverrideY(-140f);

            var tracker = TimeTracker.Create(0.15f);

            while (!tracker.IsIntervalOver)
            {
                var curveRate = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, curveRate);

                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        private IEnumerator UpdateProgressUI(ProgressUIType progressUIType, bool keepMenuShown)
        {
            // 연출중에 사라지거나 나타나는 것을 방지 하기 위해 강제로 Show
            SetVisible(MenuType.ToString(), true, true);

            // 호출했을 당시에 이미 Show 상태이거나, 애니졔이션이 끝나넛다면 그대로 진행
            if (CurrentState == State.Showing)
            {
                // Waiting for Showed stops the animations from starting while the panel is still
                // sliding in.
                yield return WaitFor.Message<Showed>();
            }

            switch (progressUIType)
            {
                // Film: a cleared stage rolls the current level's icon, and a failed stage turns
                // all earlier icons back into cases.
                case ProgressUIType.Film:
                {
                    if (dataManager.CurrentProgress.IsStageCleared)
                    {
                        yield return ShowLevelClearAnimation();
                    }
                    else
                    {
                        yield return ShowLevelFailAnimation();
                    }
                }
                    break;
                // Giftbox: the gift opens only when the data manager reports the last level;
                // otherwise nothing plays.
                case ProgressUIType.Giftbox:
                {
                    if (dataManager.IsLastLevel())
                    {
                        yield return ShowPhaseClearAnimation();
                    }
                }
                    break;
            }

            // When the caller does not keep the menu shown, the forced show is released and the
            // coroutine waits out the hide, so the completion message follows the slide-out.
            if (!keepMenuShown)
            {
                SetVisible(MenuType.ToString(), true, false);

                // Hide 중인 상태면 기다림
                if (CurrentState == State.Hiding)
                {
                    yield return WaitFor.Message<Hidden>();
                }
            }
        }

        private IEnumerator ShowLevelClearAnimation()
        {
            // The icon is looked up as Film_<Level>. The film image flies into it before its
            // animator switches from case to roll, and the wait matches the Film_Ani clip length.
            var film = progressBar.FindChildByName<RectTransform>("Film_" + dataManager.CurrentProgress.Level);

            // 필름 날리기
            yield return FlyFilmToTarget(film.FindChildByPath<RectTransform>("Roll/Image"), film);

            var animator = film.GetComponent<Animator>();
            animator.Play("CaseToRoll");
            yield return WaitFor.GameSeconds(TownUtility.GetAnimationClipLength(animator, "Film_Ani"));
        }

        /// <summary>
        /// Rolls icons back from the highest earlier level down to Film_0, each starting timeGap
        /// after the previous one through DPC.Reserve. Example with Level 3 and the default 0.2:
        /// Film_2, Film_1 and Film_0 start at 0, 0.2 and 0.4 seconds. The wait is then Film_2's
        /// Film_Aniback clip length plus 0.4.
        /// </summary>
        private IEnumerator ShowLevelFailAnimation(float timeGap = 0.2f)
        {
            var animationLength = 0f;

            for (var i = dataManager.CurrentProgress.Level - 1; 0 <= i; i--)
            {
                var icon = progressBar.FindChildByName<Animator>("Film_" + i);

                DPC.Reserve((dataManager.CurrentProgress.Level - 1 - i) * timeGap, () =>
                {
                    icon.Play("RollToCase");
                });

                // Only the first icon's clip length is added, because the later icons end later
                // only by the stagger that is added after the loop.
                if (i == dataManager.CurrentProgress.Level - 1)
                {
                    animationLength += TownUtility.GetAnimationClipLength(icon, "Film_Aniback");
                }
            }

            animationLength += (dataManager.CurrentProgress.Level - 1) * timeGap;

            yield return WaitFor.GameSeconds(animationLength);
        }

        private IEnumerator ShowPhaseClearAnimation()
        {
            // Swaps the closed gift image for the open one and waits for the NonstopEvent_Giftbox
            // clip length; SetProgressUI restores the closed image later.
            var normalGift = progressBar.FindChildByPath<RectTransform>("Giftbox/normal");
            var openGiftAnimator = progressBar.FindChildByPath<Animator>("Giftbox/open");

            normalGift.SetActive(false);
            openGiftAnimator.gameObject.SetActive(true);

            yield return WaitFor.GameSeconds(
                TownUtility.GetAnimationClipLength(openGiftAnimator,
                    "NonstopEvent_Giftbox"));
        }

        /// <summary>
        /// Flies a temporary copy of targetTr from a character's arm into the target over 0.5
        /// seconds, then destroys the copy and plays a sound. The start point is the bone's screen
        /// point converted to world space through the UI camera, shifted slightly right and down.
        /// </summary>
        private IEnumerator FlyFilmToTarget(RectTransform targetTr, RectTransform parentTr)
        {
            var cloned = UnityEngine.Object.Instantiate(targetTr, parentTr);
            var canvasGroup = cloned.GetOrAddComponent<CanvasGroup>();

            var character = characterViewModule.FindCharacter("justin");
            var characterPosition = camera.ScreenToWorldPoint(character.CalcScreenPoint("arm-lower-rear"));

            var positionFrom = characterPosition + new Vector3(0.01f, -0.1f, 0);
            var scaleFrom = new Vector3(0.65f, 0.65f, 1f);
            var alphaFrom = 0.7f;

            // The flight distance scales the arc's sideways and upward bulge, so long and short
            // flights curve in proportion.
            var diffMagnitude = (targetTr.position - positionFrom).magnitude;

            var tracker = TimeTracker.Create(0.5f);

            while (tracker.IsIntervalOver == false)
            {
                var curveRate = Easing.Linear(tracker.IntervalRate01);
                cloned.position = Vector3.LerpUnclamped(positionFrom, targetTr.position, curveRate);

                // PingPong(rate, 0.5) rises from 0 to 0.5 at the midpoint and falls back to 0.
                // After BackOut, the copy therefore bends left and up most in mid-flight and lands
                // exactly on the target. The left shift is 0.4 of the distance and the rise a
                // quarter of it, both times that curve.
                var yOffsetRate = Easing.BackOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f));
                cloned.position += new Vector3
                {
                    x = yOffsetRate * -(diffMagnitude * 0.4f),
                    y = yOffsetRate * (diffMagnitude / 4),
                    z = 0
                };

                // Scale grows from 0.65 to full size, and opacity from 0.7 to 1, along the same
                // linear progress.
                var rateRateForScale = Easing.Linear(tracker.IntervalRate01);
                cloned.localScale = Vector2.LerpUnclamped(scaleFrom, Vector3.one, rateRateForScale);
                canvasGroup.alpha = Mathf.Lerp(alphaFrom, 1f, rateRateForScale);

                yield return WaitFor.Update();
            }

            UnityEngine.Object.Destroy(cloned.gameObject);

            SoundModule.PlaySound("QuestStarFlyEnd");
        }
    }
}
