/*
 * Runs a costume design event dialog. The dialog and a character animate in together, and then,
 * while the event module reports at least 15 remaining bombs, the dialog exchanges one design at a
 * time and animates the slot that advanced. Each of the three slots has three design animators and
 * a reward box. When a slot reaches step 3, its reward icon flies across the overlay canvas,
 * GainReward is called, and the box pulses with a fade effect. Coroutines wrapped in Chore objects
 * run the in and out animations, the character, the speech bubble and a once-per-second timer side
 * by side, and ResetAnimationChores is called before the reused chores are executed again.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    ///   <para>코스튬 디자인 이벤트 다이얼로그</para>
    /// </summary>
    public class CostumeDesignEventDialog : Dialog
    {
        /// <summary>
        /// Only dialogCanvas and overlayCanvas are read here: the character and bubble sort above
        /// dialogCanvas, and reward icons fly across overlayCanvas's transform.
        /// </summary>
        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas dialogCanvas = null;
        [SceneObject("UIRoot/UICharacterCanvas")]
        private Canvas overlayCanvas = null;
        [SceneObject("UIRoot/PlayerStatusCanvas")]
        private Canvas statusCanvas = null;

        [Injection]
        private CostumeDesignEventModule eventModule = null;
        [Injection]
        private PlayerStatus playerStatus = null;

        /// <summary>
        /// Length in seconds shared by the scale and alpha tweens in both ShowBubble and
        /// HideBubble.
        /// </summary>
        private const float BUBBLE_ANIMATION_DURATION = 0.2f;

        /// <summary>보상으로 획득한 코스튬 카운트</summary>
        protected Text GainRewardCountText = null;
        /// <summary>남은 워크본</summary>
        protected Text RemainBombText = null;
        /// <summary>남은 시간</summary>
        protected Text TimeText = null;

        /// <summary> 각 보상 트랜스폼 딕셔너리 </summary>
        protected Dictionary<int, RectTransform> RewardRootTransforms = new Dictionary<int, RectTransform>();

        /// <summary>소형 캐릭터 리소스</summary>
        private UICharacterEffect uiCharacterEffect = null;

        /// <summary> 스파인 캐릭터 포지션값 </summary>
        private static readonly Vector3 SPINE_CHARACTER_POSITION = new Vector3(-200, -320, 0);

        /// <summary>코스튬 슬롯1 디자인 애니메이터</summary>
        protected Animator[] Slot1DesignAnimators = new Animator[3];
        /// <summary>코스튬 슬롯2 디자인 애니메이터</summary>
        protected Animator[] Slot2DesignAnimators = new Animator[3];
        /// <summary>코스튬 슬롯3 디자인 애니메이터</summary>
        protected Animator[] Slot3DesignAnimators = new Animator[3];

        /// <summary>슬롯별 FX</summary>
        protected Dictionary<int, CanvasGroup> SlotFxDic = new Dictionary<int, CanvasGroup>();
        
        /// <summary>말풍선</summary>
        protected RectTransform BubbleTr = null;
        /// <summary>말풍선 캔버스</summary>
        protected Canvas BubbleCanvas = null;
        /// <summary>말풍선 텍스트</summary>
        protected Text BubbleText = null;
        /// <summary>말풍선 텍스트 캔버스 그룹</summary>
        protected CanvasGroup BubbleTextCanvasGroup = null;

        /// <summary>닫기 버튼</summary>
        protected RectTransform CloseButton = null;

        /// <summary>
        /// updateChore is started anew by each InAnimation, while the other six chores are created
        /// once in OnSetup and reused through Reset.
        /// </summary>
        [Managed]
        private Chore updateChore = null;
        [Managed]
        private Chore showCharacterChore = null;
        [Managed]
        private Chore hideCharacterChore = null;
        [Managed]
        private Chore dialogInAnimationChore = null;
        [Managed]
        private Chore dialogOutAnimationChore = null;
        [Managed]
        private Chore showBubbleChore = null;
        [Managed]
        private Chore hideBubbleChore = null;

        /// <summary>
        /// Seconds HideBubbleChore waits before hiding. ExchangeDesignAndGainReward sets it to 4 so
        /// the reward line stays readable, and ResetAnimationChores sets it back to 0 so a later
        /// hide starts at once.
        /// </summary>
        private float hideBubbleDelay = 0f;

        /// <summary>
        /// True from the start of InAnimation until OutAnimation has finished. The camera handler
        /// checks it before taking over the player status display again.
        /// </summary>
        private bool isShow = false;

        /// <summary> Prefab명 </summary>
        public override string PrefabName { get { return "UI/MakingCostumeDesignInfoDialog"; } }

        /// <summary> 다이얼로그 셋업 </summary>
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // 소형캐릭터 리소스 셋업
            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            // 노드 셋업
            GainRewardCountText = Tr.FindChildByPath<Text>("Text");
            RemainBombText = Tr.FindChildByPath<Text>("ValueText");
            TimeText = Tr.FindChildByPath<Text>("Timer/Time");

            // 보상 반복문용
            RewardRootTransforms.Add(1, Tr.FindChildByPath<RectTransform>("Reward/RewardBox_0/On/RewardItem"));
            RewardRootTransforms.Add(2, Tr.FindChildByPath<RectTransform>("Reward/RewardBox_1/On/RewardItem"));
            RewardRootTransforms.Add(3, Tr.FindChildByPath<RectTransform>("Reward/RewardBox_2/On/RewardItem"));

            // The nine design nodes are split three per slot in order: _1 to _3 for slot 1, _4 to
            // _6 for slot 2 and _7 to _9 for slot 3. Index i is the piece shown once the slot's
            // step passes i.
            Slot1DesignAnimators[0] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_1");
            Slot1DesignAnimators[1] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_2");
            Slot1DesignAnimators[2] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_3");

            Slot2DesignAnimators[0] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_4");
            Slot2DesignAnimators[1] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_5");
            Slot2DesignAnimators[2] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_6");

            Slot3DesignAnimators[0] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_7");
            Slot3DesignAnimators[1] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_8");
            Slot3DesignAnimators[2] = Tr.FindChildByPath<Animator>("CostumeDesign/CostumeDesign_9");

            SlotFxDic.Add(1, Tr.FindChildByPath<CanvasGroup>("Slot1Fx"));
            SlotFxDic.Add(2, Tr.FindChildByPath<CanvasGroup>("Slot2Fx"));
            SlotFxDic.Add(3, Tr.FindChildByPath<CanvasGroup>("Slot3Fx"));

            BubbleTr = Tr.FindChildByPath<RectTransform>("BubbleBox");
            BubbleCanvas = Tr.FindChildByPath<Canvas>("BubbleBox");
            BubbleText = Tr.FindChildByPath<Text>("BubbleBox/Description");
            BubbleTextCanvasGroup = Tr.FindChildByPath<CanvasGroup>("BubbleBox/Description");

            CloseButton = Tr.FindChildByPath<RectTransform>("CloseButton");

            // Every reward box starts at normal size and every slot effect starts invisible, the
            // resting values that the reward pulse in ExchangeDesignAndGainReward returns to.
            foreach (RectTransform rootTr in RewardRootTransforms.Values)
            {
                rootTr.localScale = Vector3.one;
            }

            foreach (CanvasGroup fx in SlotFxDic.Values)
            {
                fx.alpha = 0f;
            }

            // 청크 생성
            showCharacterChore = Chore.Create(ShowCharacter);
            hideCharacterChore = Chore.Create(HideCharacter);
            // base.InAnimation and base.OutAnimation are wrapped as chores so the overrides below
            // can run the dialog's own animation alongside the character and bubble chores.
            dialogInAnimationChore = Chore.Create(base.InAnimation);
            dialogOutAnimationChore = Chore.Create(base.OutAnimation);
            showBubbleChore = Chore.Create(ShowBubbleChore);
            hideBubbleChore = Chore.Create(HideBubbleChore);

            isShow = false;

            return true;
        }

        /// <summary> 다이얼로그 클린업 </summary>
        protected override void OnCleanup()
        {
            // The dictionaries are cleared because OnSetup fills them with Add on the fixed keys 1
            // to 3, and Add throws on a duplicate key if setup runs again on this instance.
            Smart.Cleanup(ref uiCharacterEffect);

            RewardRootTransforms.Clear();
            SlotFxDic.Clear();
            
            base.OnCleanup();
        }

        /// <summary> 버튼 핸들러 </summary>
        [Handler("./CloseButton")]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        /// <summary> 다이얼로그를 보여줍니다 </summary>
        public static CostumeDesignEventDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            // Each call builds a new dialog and hands it to DialogModule; the caller gets that
            // instance back.
            var dialog = new CostumeDesignEventDialog { Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary> IN 애니메이션 </summary>
        protected override IEnumerator InAnimation()
        {
            // 캐릭터 제어
            new PlayerStatus.SetEnableCall() { Enable = false }.Dispatch();
            new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.None }.Dispatch();
            new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = true }.Dispatch();

            isShow = true;

            // The timer runs as its own chore for as long as the dialog stays initialized,
            // independent of the animation chores.
            updateChore = Chore.Execute(UpdateChore);
            // The chores are reset before they are executed, and hideBubbleDelay returns to 0.
            ResetAnimationChores();
            dialogInAnimationChore.Execute();
            showCharacterChore.Execute();

            // The view is filled before waiting, so counts, rewards and design states are already
            // in place while the dialog animates in.
            RefreshView();

            // The method waits for both the dialog and the character because ShowBubble positions
            // the bubble on the character's head bone.
            yield return WaitFor.All(WaitFor.Chore(dialogInAnimationChore), WaitFor.Chore(showCharacterChore));

            SoundModule.PlaySound("QuestProgressEnd", 1f, 0f);

            // The bubble chore runs on its own and only speaks below 15 bombs, while the exchange
            // coroutine below only acts at 15 or more, so the two checks split on the same
            // threshold.
            showBubbleChore.Execute();
            yield return ExchangeDesignAndGainReward();
        }

        /// <summary> OUT 애니메이션 </summary>
        protected override IEnumerator OutAnimation()
        {
            // The reset sets hideBubbleDelay back to 0, so this hide does not wait the 4 seconds
            // the exchange sequence may have set.
            ResetAnimationChores();
            dialogOutAnimationChore.Execute();
            hideCharacterChore.Execute();
            hideBubbleChore.Execute();

            yield return WaitFor.All(WaitFor.Chore(dialogOutAnimationChore), WaitFor.Chore(hideCharacterChore), WaitFor.Chore(hideBubbleChore));

            // The player status display is restored only after all three out chores have finished.
            isShow = false;
            // 캐릭터 제어
            new PlayerStatus.SetEnableCall() { Enable = true }.Dispatch();
            new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.Default }.Dispatch();
            new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = false }.Dispatch();
        }

        /// <summary> 리바운드 되었을 때 </summary>
        [Handler]
        private IEnumerator Handler(TownCameraController.OpenningCompleted msg)
        {
            // 메뉴가 닫혔을 때, 본 다이얼로그가 보여지는 상태면, 다시 캐릭터 제어
            while (!TownCameraController.Instance.IsOpendMenu)
            {
                yield return WaitFor.Update();
            }

            if (isShow)
            {
                new PlayerStatus.SetEnableCall() { Enable = false }.Dispatch();
                new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.None }.Dispatch();
                new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = true }.Dispatch();
            }
        }

        /// <summary> 업데이트 </summary>
        private IEnumerator UpdateChore()
        {
            while (IsInitialized)
            {
                // RemainTime is read once per game second. Under one second left, the end-of-time
                // text replaces the countdown: 0.4 s shows the end text, while 1.2 s shows a time
                // span.
                var cost = eventModule.RemainTime;
                if (cost.TotalSeconds < 1)
                {
                    TextExForLocalize.SetLocalizedText(TimeText, "desc_timeEndTitle");
                }
                else
                {
                    TextExForLocalize.SetLocalizedTimeSpan(TimeText, cost);
                }

                yield return WaitFor.GameSeconds(1);
            }
        }

        /// <summary> 캐릭터 등장 </summary>
        private IEnumerator ShowCharacter()
        {
            SoundModule.PlaySound("ButtonClick");
            
            // The character appears only on the right, forced on, at the fixed spine position, one
            // sorting step above the dialog canvas. The bubble later uses two steps so it draws
            // over the character.
            new UICharacterEffect.Show()
            {
                ShowLeft = false,
                ShowRightForce = true,
                RightCharacterId = "olga",
                RightCharacterPosition = SPINE_CHARACTER_POSITION,
                SortingOrder = dialogCanvas.sortingOrder + 1
            }.Dispatch();

            // The half-second wait gives the chore a fixed length, which InAnimation waits out
            // before placing the bubble.
            yield return WaitFor.GameSeconds(0.5f);
        }

        /// <summary> 캐릭터 사라짐 </summary>
        private IEnumerator HideCharacter()
        {
            new UICharacterEffect.Hide().Dispatch();
            yield return WaitFor.GameSeconds(0.5f);
        }

        /// <summary> 말풍선 보여짐 </summary>
        private IEnumerator ShowBubble(string text)
        {
            // The bubble is activated first because HideBubble does nothing while the bubble is
            // inactive, so this flag is what lets a later hide run.
            BubbleTr.SetActive(true);

            // 본의 머리위에 나타남
            BubbleTr.position = uiCharacterEffect.GetRightChracterBonePosition("head") + new Vector3(-0.05f, 0.55f);
            TextExForLocalize.SetText(BubbleText, text);
            // Text alpha starts at 0 so the text fades in during the tween instead of showing
            // fully while the bubble is still small.
            BubbleTextCanvasGroup.alpha = 0;

            // Two steps above the dialog canvas is one above the character's order from
            // ShowCharacter, so the bubble draws over the character.
            BubbleCanvas.sortingOrder = dialogCanvas.sortingOrder + 2;

            // The upper bound is made inclusive with +1, so any talking animation from Talking1
            // through Talking6 can be picked, then it loops back to Standing.
            CharacterAnimation.AnimType speakType = (CharacterAnimation.AnimType)UnityEngine.Random.Range((int)CharacterAnimation.AnimType.Talking1, (int)CharacterAnimation.AnimType.Talking6 + 1);

            new UICharacterEffect.Animation()
            {
                RightCharacter = speakType,
                RightAnimationLoop = CharacterAnimation.AnimType.Standing
            }.Dispatch();

            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                // 스케일
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    RectTr = BubbleTr,
                    ScaleFrom = Vector3.one * 0.1f,
                    ScaleTo = Vector3.one,
                    Duration = BUBBLE_ANIMATION_DURATION
                },

                // 텍스트 나타남
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineIn,
                    CanvasGroup = BubbleTextCanvasGroup,
                    AlphaFrom = 0,
                    AlphaTo = 1,
                    Duration = BUBBLE_ANIMATION_DURATION
                }
            });
        }

        /// <summary> 말풍선 사라짐 </summary>
        private IEnumerator HideBubble(float delay = 0f)
        {
            // A hide request that arrives after the bubble is already inactive returns at once
            // without touching the character animation.
            if (BubbleTr.GetActiveSelf())
            {
                if (delay > 0)
                {
                    yield return WaitFor.Seconds(delay);
                }

                // The character is switched to Standing before the bubble shrinks, which ends the
                // talking animation started by ShowBubble.
                new UICharacterEffect.Animation()
                {
                    RightCharacter = CharacterAnimation.AnimType.Standing
                }.Dispatch();

                yield return TweenAnimation.Play(new List<TweenAnimation.Data>
                    {
                        // 텍스트 사라짐
                        new TweenAnimation.Data
                        {
                            AnimType = TweenAnimation.AnimationType.Alpha,
                            EasingFunc = Easing.SineOut,
                            CanvasGroup = BubbleTextCanvasGroup,
                            AlphaFrom = 1,
                            AlphaTo = 0,
                            Duration = BUBBLE_ANIMATION_DURATION
                        },
                        
                        // 스케일
                        new TweenAnimation.Data
                        {
                            AnimType = TweenAnimation.AnimationType.Scale,
                            EasingFunc = Easing.BackIn,
                            RectTr = BubbleTr,
                            ScaleFrom = Vector3.one,
                            ScaleTo = Vector3.one * 0.1f,
                            Duration = BUBBLE_ANIMATION_DURATION
                        }
                    });

                // The bubble is deactivated only after the tweens end, leaving it at scale 0.1
                // until ShowBubble scales it up again.
                BubbleTr.SetActive(false);
            }
        }

        /// <summary> 말풍선 보여짐 청크 </summary>
        private IEnumerator ShowBubbleChore()
        {
            // Below 15 bombs nothing can be exchanged, so the character speaks two lines in turn,
            // each held for 4 seconds and hidden before the next; the first line is formatted with
            // the same 15.
            if (eventModule.RemainUsedBombCount < 15)
            {
                // 폭탄을 보유하고 있지 않다
                yield return ShowBubble(I18N.GetFormatText("desc_makingCostumeDesign_2", 15));

                yield return WaitFor.Seconds(4);

                yield return HideBubble();

                yield return ShowBubble(I18N.GetText("desc_makingCostumeDesign_4"));

                yield return WaitFor.Seconds(4);

                yield return HideBubble();
            }
        }

        /// <summary> 말풍선 숨겨짐 청크 </summary>
        private IEnumerator HideBubbleChore()
        {
            // hideBubbleDelay is read when the chore runs, so it must be set before Execute, as
            // ExchangeDesignAndGainReward does.
            yield return HideBubble(hideBubbleDelay);
        }

        /// <summary> 코스튬 디자인을 교환하고 리워드를 획득합니다 </summary>
        private IEnumerator ExchangeDesignAndGainReward()
        {
            // This is read once before the loop so the close button is shown again at the end only
            // when this coroutine hid it.
            var existReward = eventModule.RemainUsedBombCount >= 15;

            if (existReward)
            {
                // The close button stays hidden for the whole exchange so the dialog cannot be
                // closed while designs are exchanged and rewards claimed.
                CloseButton.SetActive(false);

                yield return ShowBubble(I18N.GetText("desc_makingCostumeDesign_3"));

                yield return WaitFor.Seconds(0.5f);

                // 반드시 4초는 보이게 하도록 하기위해 딜레이를 추가한다
                hideBubbleDelay = 4f;
                // The hide runs as a separate chore, so the 4-second wait overlaps the exchange
                // loop below instead of delaying it.
                hideBubbleChore.Execute();
            }

            // The module is checked again on every pass. One pass exchanges one design and, after
            // the piece animates for 1 second, claims the slot's reward if that slot has reached
            // step 3.
            while (eventModule.RemainUsedBombCount >= 15)
            {
                // The returned slot chooses which animators and reward box to use. A value of 0 or
                // less skips the refresh and animation, and the loop just waits a frame before
                // checking again.
                int slot = eventModule.ExchangeDesign();
                if(slot > 0)
                {
                    // RefreshView first freezes the newly reached piece on its finished frame.
                    // PlayExchangeAnimation then restarts that piece from its first frame at speed
                    // 1, so only the new piece visibly animates.
                    RefreshView();
                    PlayExchangeAnimation(slot);

                    yield return WaitFor.Seconds(1);

                    // Step 3 means all three pieces of the slot are finished; for example, once
                    // slot 2 reaches step 3, pieces _4 to _6 are done and slot 2's reward sequence
                    // runs.
                    if (eventModule.GetSlotStep(slot) >= 3)
                    {
                        ServerItem reward = eventModule.GetSlotReward(slot);
                        // The fly starts from the reward box child named after the reward type,
                        // the same child that SetSlotReward made visible.
                        Transform rewardTr = RewardRootTransforms[slot].FindChildByName(reward.Type.ToString());

                        // The icon flies across the overlay canvas, and GainReward is called only
                        // after the flight chore has finished.
                        Chore itemFlyChore = Chore.Execute(TownUtility.ItemFlyChore(new TownUtility.ItemFlyData
                        {
                            Type = TownUtility.GetItemFlyTypeFromName(rewardTr.name),
                            Tr = rewardTr,
                            CanvasTr = overlayCanvas.transform,
                            SkipRestoreTrVisibleStatus = true
                        }));

                        SoundModule.PlaySound("QuestStarFlyEnd");

                        yield return WaitFor.Chore(itemFlyChore);

                        eventModule.GainReward(slot);

                        CanvasGroup canvasGroup = SlotFxDic[slot];
                        RectTransform rewardRoot = RewardRootTransforms[slot];

                        // fx 나타남
                        TimeTracker tracker = TimeTracker.Create(0.5f);
                        while (!tracker.IsIntervalOver)
                        {
                            canvasGroup.alpha = Easing.CubicOut(tracker.IntervalRate01);
                            yield return WaitFor.Update();
                        }

                        // The view is refreshed while the effect is fully visible, so the box
                        // contents change behind the flash.
                        RefreshView();

                        // Over the next 0.5 s the effect fades out with CubicIn while the reward
                        // box grows from 0 with BackOut, overshooting a little past 1 before
                        // settling.
                        TimeTracker tracker2 = TimeTracker.Create(0.5f);
                        while (!tracker2.IsIntervalOver)
                        {
                            canvasGroup.alpha = 1 - Easing.CubicIn(tracker2.IntervalRate01);
                            rewardRoot.localScale = Vector3.one * Easing.BackOut(tracker2.IntervalRate01);
                            yield return WaitFor.Update();
                        }
                        // Exact end values are set because the last tracked frame can stop short
                        // of rate 1.
                        canvasGroup.alpha = 0;
                        rewardRoot.localScale = Vector3.one;
                    }
                }
                yield return WaitFor.Update();
            }

            if (existReward)
            {
                CloseButton.SetActive(true);
            }
        }

        /// <summary> 슬롯의 교환 애니메이션을 실행합니다 </summary>
        private void PlayExchangeAnimation(int slot)
        {
            Animator[] animators = null;

            if ( slot == 1)
            {
                animators = Slot1DesignAnimators;
            }
            if(slot == 2)
            {
                animators = Slot2DesignAnimators;
            }
            if(slot == 3)
            {
                animators = Slot3DesignAnimators;
            }

            if (animators == null)
            {
                return;
            }

            // The animator is picked by the slot's step minus one, so this must run after
            // ExchangeDesign has advanced the step: step 1 plays the first piece and step 3 plays
            // the third.
            Animator animator = animators[eventModule.GetSlotStep(slot) - 1];
            if (animator == null)
            {
                return;
            }

            // Speed 1 undoes the speed 0 set by SetDesignStates, and time 0 plays the state from
            // its start.
            animator.speed = 1;
            animator.Play("CostumeDesign_4", -1, 0f);

            SoundModule.PlaySound("QuestStarFlyBegin");
        }

        /// <summary> 화면을 갱신합니다 </summary>
        private void RefreshView()
        {
            // 획득한 보상 갯수
            TextExForLocalize.SetLocalizedFormatText(GainRewardCountText, "desc_makingCostumeDesign_12", eventModule.GainRewardCount);

            // 남은 폭탄 갯수
            TextExForLocalize.SetText(RemainBombText, eventModule.RemainUsedBombCount.ToString());

            // 슬롯 보상 갱신
            SetSlotReward(1);
            // RefreshView holds no state of its own and redraws everything from the module, so it
            // can be called after any change.
            SetSlotReward(2);
            SetSlotReward(3);

            // 코스튬 디자인 갱신
            SetDesignStates(Slot1DesignAnimators, eventModule.Slot1Step);
            SetDesignStates(Slot2DesignAnimators, eventModule.Slot2Step);
            SetDesignStates(Slot3DesignAnimators, eventModule.Slot3Step);

        }

        /// <summary> 슬롯에 보상을 설정합니다 </summary>
        private void SetSlotReward(int slot)
        {
            RectTransform rewardRoot = RewardRootTransforms[slot];

            ServerItem reward = eventModule.GetSlotReward(slot);
            
            // Only the child whose name equals the reward type is shown and every other child is
            // hidden; a type with no matching child shows nothing.
            for (int i = 0; i < rewardRoot.childCount; i++)
            {
                Transform child = rewardRoot.GetChild(i);
                if(child.name == reward.Type.ToString())
                {
                    child.SetActive(true);

                    Text countText = child.FindChildByName<Text>("Num");

                    // Children named with the Infinite prefix show the count with an m suffix, and
                    // others get an x prefix, so a count of 30 reads 30m or x30.
                    if (child.name.StartsWith("Infinite"))
                    {
                        TextExForLocalize.SetText(countText, reward.Count + "m");
                    }
                    else
                    {
                        TextExForLocalize.SetText(countText, "x" + reward.Count);
                    }
                }
                else
                {
                    child.SetActive(false);
                }
            }
        }

        /// <summary> 청크 리셋 </summary>
        private void ResetAnimationChores()
        {
            // All six reused chores are reset here; updateChore is not included, since each
            // InAnimation starts a new one.
            showCharacterChore.Reset();
            hideCharacterChore.Reset();
            dialogInAnimationChore.Reset();
            dialogOutAnimationChore.Reset();
            showBubbleChore.Reset();
            hideBubbleChore.Reset();

            hideBubbleDelay = 0f;
        }

        /// <summary> 코스튬 디자인을 설정합니다 </summary>
        private void SetDesignStates(Animator[] animators, int step)
        {
            // Each piece is frozen at speed 0, on its finished frame when step exceeds its index
            // and on its first frame otherwise. Step 2 leaves pieces 0 and 1 finished and piece 2
            // at the start, and step 0 leaves all three at the start.
            for (int i = 0; i < animators.Length; i++)
            {
                Animator animator = animators[i];

                animator.speed = 0;

                if(step > i)
                {
                    // 끝까지 실행
                    animator.Play("CostumeDesign_4", -1, 1);
                }
                else
                {
                    // 초기화
                    animator.Play("CostumeDesign_4", -1, 0);
                }
            }
        }
    }
}
