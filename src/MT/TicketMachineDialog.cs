/*
 * Runs the ticket machine dialog: the player takes a ticket when the cooldown allows, or watches
 * an ad for one, and sees a machine animation, a character with a speech bubble and tickets flying
 * to the status canvas. Setup finds the child widgets, creates one chore per show and hide
 * animation, and starts a once-per-second refresh loop for the buttons and timers. Tapping OK or a
 * successful ad calls ProcessReceiveTicket, which hides the menu, plays the machine, waits for a
 * Foreground tap, flies the tickets and restores the menu. The onWaitingContinue flag is shared by
 * the handlers, so only the Foreground tap acts while the sequence waits.
 */
using Melvezo;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TicketMachineDialog : Dialog
    {
        public override string PrefabName { get { return "UI/TicketMachineDialog"; } }
        public string OkButtonStr { get; protected set; }

        /// <summary>
        /// Show and hide anchored positions for the menu tweens. The OK, timer and back buttons
        /// move 250 units down to hide (96 to -154, 150 to -100, 20 to -230); the ad button moves
        /// 290 units left (80 to -210).
        /// </summary>
        private static readonly Vector3 OK_BUTTON_SHOW_POSITION = new Vector3(0.0f, 96.0f, 0.0f);
        private static readonly Vector3 OK_BUTTON_HIDE_POSITION = new Vector3(0.0f, -154.0f, 0.0f);
        private static readonly Vector3 TIMER_BUTTON_SHOW_POSITION = new Vector3(0.0f, 150.0f, 0.0f);
        private static readonly Vector3 TIMER_BUTTON_HIDE_POSITION = new Vector3(0.0f, -100.0f, 0.0f);
        private static readonly Vector3 BACK_BUTTON_SHOW_POSITION = new Vector3(25.0f, 20.0f, 0.0f);
        private static readonly Vector3 BACK_BUTTON_HIDE_POSITION = new Vector3(25.0f, -230.0f, 0.0f);
        private static readonly Vector3 AD_BUTTON_SHOW_POSITION = new Vector3(80.0f, 400.0f, 0.0f);
        private static readonly Vector3 AD_BUTTON_HIDE_POSITION = new Vector3(-210.0f, 400.0f, 0.0f);
        /// <summary>
        /// Anchored position sent to the character effect for the right-hand character in
        /// ShowCharacter.
        /// </summary>
        private static readonly Vector3 SPINE_CHARACTER_POSITION = new Vector3(-240.0f, -160.0f, 0.0f);

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        [SceneObject("UIRoot/DialogCanvas/Background")]
        private CanvasGroup backgroundCg;

        /// <summary>
        /// The status canvas receives the flying tickets; its sorting order also sets this dialog's
        /// canvas order during the in animation.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas")]
        private Canvas statusCanvas;

        [Injection]
        private TicketMachineModule module;

        private const float BUBBLE_ANIMATION_DURATION = 0.2f;
        private const float UI_ANIMATION_DURATION = 0.5f;

        private const float REWARD_TICKET_FLY_ANIMATION_DELAY = 0.2f;
        /// <summary>
        /// Number of reward tickets flown after the continue tap; it matches the three Ticket_out
        /// children stored in TicketTrs.
        /// </summary>
        private const int REWARD_TICKET_COUNT = 3;

        /// <summary>
        /// Haptic timeline used by PlayHaptic: 0.85 s wait, 8 pulses 0.1 s apart, a 0.8 s pause,
        /// then 3 pulses 0.4 s apart. The first wait is also passed as the start effect delay so
        /// the two begin together.
        /// </summary>
        private const float HAPTIC_FIRST_WAIT_DURATION = 0.85f;
        private const float HAPTIC_SHAKE_WAIT_TERM = 0.1f;
        private const float HAPTIC_SECOND_WAIT_DURATION = 0.8f;
        private const float HAPTIC_TICKET_WAIT_TERM = 0.4f;
        private const int HAPTIC_SHAKE_COUNT = 8;
        private const int HAPTIC_TICKET_COUNT = 3;

        protected Button OkButton;
        protected Text OkButtonText;
        protected RectTransform TimerTr;
        protected RectTransform TimerIcon;
        protected Text TimeText;
        protected RectTransform OkActiveImageTr;
        protected RectTransform OkArrowAnchorTr;
        protected RectTransform OkInactiveImageTr;

        protected RectTransform BubbleTr;
        protected Canvas BubbleCanvas;
        protected Text BubbleText;
        protected CanvasGroup BubbleTextCanvasGroup;

        protected CanvasGroup TapTextCanvasGroup;

        protected RectTransform BackButtonTr;

        protected RectTransform AdButtonTr;
        protected RectTransform AdArrowAnchorTr;
        protected RectTransform AdOnIconTr;
        protected RectTransform AdOffIconTr;
        protected RectTransform AdTimerTr;
        protected Text AdTimeText;

        protected Animator Animator;

        protected RectTransform FrameTr;

        protected RectTransform Foreground;

        protected RectTransform TicketParentTr;
        /// <summary>
        /// Filled in OnSetup in order Ticket_out1..3 and cleared in OnCleanup; ProcessReceiveTicket
        /// indexes it from 2 down to 0.
        /// </summary>
        protected List<RectTransform> TicketTrs = new List<RectTransform>();
        /// <summary>
        /// True only between the end of the machine animation and the Foreground tap; the OK, ad
        /// and back handlers ignore input while it is set, and the Foreground handler acts only
        /// while it is set.
        /// </summary>
        private bool onWaitingContinue;
        /// <summary>
        /// Dialog canvas order saved in InAnimation and restored at the end of OutAnimation.
        /// </summary>
        private int originalSortingOrder;

        /// <summary>
        /// One arrow instance shared by the OK tutorial and the ad hint; the null checks in
        /// UpdateChore keep a second one from spawning while one exists.
        /// </summary>
        private GameObject tutorialArrow;
        private const string TICKET_AD = "TICKET_AD";

        private UICharacterEffect uiCharacterEffect;

        [Managed]
        private Chore updateChore;
        [Managed]
        private Chore showCharacterChore;
        [Managed]
        private Chore hideCharacterChore;
        [Managed]
        private Chore dialogInAnimationChore;
        [Managed]
        private Chore dialogOutAnimationChore;
        [Managed]
        private Chore showMenuChore;
        [Managed]
        private Chore hideMenuChore;
        [Managed]
        private Chore showTapTextChore;
        [Managed]
        private Chore hideTapTextChore;
        [Managed]
        private Chore showBubbleChore;
        [Managed]
        private Chore hideBubbleChore;

        /// <summary>
        /// Message posted by the Foreground tap; ProcessReceiveTicket and the result effect both
        /// wait on it.
        /// </summary>
        public class ForegroundClicked : MessageBase { }

        /// <summary>
        /// Looks up the widgets by child path, so a renamed prefab child breaks here; OkButtonStr
        /// must already be set, which Show does before calling DialogModule.Show.
        /// </summary>
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            onWaitingContinue = false;

            module.SetupAd();

            OkButton = Tr.FindChildByPath<Button>("OkButton");
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
            OkActiveImageTr = Tr.FindChildByPath<RectTransform>("OkButton/ItemButton");
            OkArrowAnchorTr = Tr.FindChildByPath<RectTransform>("OkButton/ItemButton/ArrowAnchor");
            OkInactiveImageTr = Tr.FindChildByPath<RectTransform>("OkButton/ItemButtonLock");
            TimerTr = Tr.FindChildByPath<RectTransform>("Timer");
            TimerIcon = Tr.FindChildByPath<RectTransform>("Timer/Icon");
            TimeText = Tr.FindChildByPath<Text>("Timer/TimeText");
            BubbleTr = Tr.FindChildByPath<RectTransform>("BubbleBox");
            BubbleCanvas = Tr.FindChildByPath<Canvas>("BubbleBox");
            BubbleText = Tr.FindChildByPath<Text>("BubbleBox/Description");
            BubbleTextCanvasGroup = Tr.FindChildByPath<CanvasGroup>("BubbleBox/Description");
            TapTextCanvasGroup = Tr.FindChildByPath<CanvasGroup>("Text_Tap");
            BackButtonTr = Tr.FindChildByPath<RectTransform>("ScreenArea/Back");
            AdButtonTr = Tr.FindChildByPath<RectTransform>("ScreenArea/AdWatchButton");
            AdArrowAnchorTr = Tr.FindChildByPath<RectTransform>("ScreenArea/AdWatchButton/ArrowAnchor");
            AdOnIconTr = Tr.FindChildByPath<RectTransform>("ScreenArea/AdWatchButton/Coin/Icon_tv_on");
            AdOffIconTr = Tr.FindChildByPath<RectTransform>("ScreenArea/AdWatchButton/Coin/Icon_tv_off");
            AdTimerTr = Tr.FindChildByPath<RectTransform>("ScreenArea/AdWatchButton/Goldbg");
            AdTimeText = Tr.FindChildByPath<Text>("ScreenArea/AdWatchButton/Goldbg/Time");
            Animator = Tr.FindChildByPath<Animator>("Frame_TicketMachine");
            FrameTr = Tr.FindChildByPath<RectTransform>("Frame_TicketMachine");
            Foreground = Tr.FindChildByPath<RectTransform>("Foreground");
            TicketParentTr = Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out");
            TicketTrs.Add(Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out1"));
            TicketTrs.Add(Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out2"));
            TicketTrs.Add(Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out3"));

            TextExForLocalize.SetText(OkButtonText, OkButtonStr);

            // The tap hint, bubble and Foreground start hidden and the Animator disabled, so the
            // machine does not play until a ticket is received.
            TapTextCanvasGroup.alpha = 0.0f;
            BubbleTr.SetActive(false);

            Foreground.SetActive(false);
            Animator.enabled = false;

            // NOTE: 체인 등록
            showCharacterChore = Chore.Create(ShowCharacter);
            // Each chore wraps an animation coroutine; InAnimation, OutAnimation and
            // ProcessReceiveTicket execute them and wait on them by these references.
            hideCharacterChore = Chore.Create(HideCharacter);
            dialogInAnimationChore = Chore.Create(DialogInAnimation);
            dialogOutAnimationChore = Chore.Create(DialogOutAnimation);
            showMenuChore = Chore.Create(ShowMenu);
            hideMenuChore = Chore.Create(HideMenu);
            showTapTextChore = Chore.Create(ShowTapText);
            hideTapTextChore = Chore.Create(HideTapText);
            showBubbleChore = Chore.Create(ShowBubble);
            hideBubbleChore = Chore.Create(HideBubble);

            // NOTE: 체인 실행
            updateChore = Chore.Execute(UpdateChore);

            return true;
        }

        /// <summary>
        /// Cleans up the character effect and any tutorial arrow still shown.
        /// </summary>
        protected override void OnCleanup()
        {
            Smart.Cleanup(ref uiCharacterEffect);
            Smart.Cleanup(ref tutorialArrow);
            // Closed while a reward waited for the continue tap, the counter still holds its old count.
            EntitySystem.Get<EventTicketStatus>()?.SetTrackMode(true, 0);

            TicketTrs.Clear();

            base.OnCleanup();
        }

        /// <summary>
        /// Checks run in order: dialog interactable, no pending continue tap, ticket off cooldown;
        /// only then the click sound plays and the reward starts.
        /// </summary>
        [Handler("./OkButton", ChoreScheme.SingleManaged)]
        private IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
        {
            if (IsInteractable == false)
                yield break;

            if (onWaitingContinue)
                yield break;

            if (module.CanReceiveTicket() == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            // During the receive-ticket tutorial the arrow is removed and the tutorial is told
            // this step finished before the reward sequence runs.
            if (IsTicketMachineTutorial())
            {
                Smart.Cleanup(ref tutorialArrow);
                new TownTutorial.FinishCall()
                {
                    Kind = TownTutorial.Kind.ReceiveTicket
                }.Dispatch();
            }

            yield return ProcessReceiveTicket();
        }

        /// <summary>
        /// Unlike OK, this is not blocked in the tutorial because UpdateChore hides the ad button
        /// while that tutorial is active.
        /// </summary>
        [Handler("./AdWatchButton", ChoreScheme.SingleManaged)]
        private IEnumerator Handler_AdWatchButton(InputAssistant.Clicked msg)
        {
            if (IsInteractable == false)
                yield break;

            if (onWaitingContinue)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            // Any arrow present at this point is removed and the ad hint is recorded as cleared,
            // so UpdateChore will not spawn it again.
            if (tutorialArrow)
            {
                Smart.Cleanup(ref tutorialArrow);
                Tutorial.AddCleared(TICKET_AD);
            }

            if (module.CanWatchAd())
            {
                // TryWatchAd runs as a chore returning a bool; the ticket is granted with adReward
                // set only when it yields true.
                var tryWatchAd = ChoreReturn.Call<bool>(module.TryWatchAd());
                yield return tryWatchAd;

                if (tryWatchAd.Value)
                {
                    yield return ProcessReceiveTicket(true);
                }
            }
            else                     
            {
                // When the ad is still on cooldown, a notice dialog is shown and the handler waits
                // for it to close.
                var dialog = BasicDialog.Show(Model.I18N.GetText("desc_waitForAd"), Model.I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
                yield return dialog.WaitForClose();
            }
        }

        [Handler("./Back")]
        private void Handler_Back(InputAssistant.Clicked msg)
        {
            if (IsInteractable == false)
                return;

            if (onWaitingContinue)
                return;

            // Closing is not allowed while the receive-ticket tutorial is active; UpdateChore also
            // hides the back button in that case.
            if (IsTicketMachineTutorial())
                return;


            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        [Handler("./Foreground")]
        private void Handler_Foreground(InputAssistant.PointerClicked msg)
        {
            if (IsInteractable == false)
                return;

            // Taps on Foreground outside the continue wait are ignored.
            if (onWaitingContinue == false)
                return;

            HapticModule.TriggerHaptic(HapticType.UI);
            new ForegroundClicked().Dispatch();
            // Cleared after dispatch so a second tap before the sequence hides Foreground posts
            // nothing.
            onWaitingContinue = false;
        }

        /// <summary>
        /// Creates the dialog, stores the OK label and options, and hands it to DialogModule; by
        /// default it closes on its own and cancels on a tap outside.
        /// </summary>
        public static TicketMachineDialog Show(string ok, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            var dialog = new TicketMachineDialog
            {
                OkButtonStr = ok,
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            // Places the dialog canvas one order below the status canvas, so the status canvas
            // that the tickets fly to draws above it; the old order is restored after the out
            // animation.
            originalSortingOrder = canvas.sortingOrder;
            canvas.sortingOrder = statusCanvas.sortingOrder - 1;

            ResetAnimationChores();

            dialogInAnimationChore.Execute();
            showCharacterChore.Execute();
            // The bubble starts 0.3 s after the character so it can be placed at the character's
            // head bone.
            DPC.Reserve(0.3f, () => showBubbleChore.Execute());

            yield return WaitFor.All(WaitFor.Chore(dialogInAnimationChore),
                WaitFor.Chore(showCharacterChore),
                WaitFor.Chore(showBubbleChore));
        }

        /// <summary>
        /// Plays the zoom out, character hide and bubble hide together and restores the canvas
        /// order once all three finish.
        /// </summary>
        protected override IEnumerator OutAnimation()
        {
            ResetAnimationChores();
            
            dialogOutAnimationChore.Execute();
            hideCharacterChore.Execute();
            hideBubbleChore.Execute();

            yield return WaitFor.All(WaitFor.Chore(dialogOutAnimationChore),
                WaitFor.Chore(hideCharacterChore),
                WaitFor.Chore(hideBubbleChore));

            canvas.sortingOrder = originalSortingOrder;
        }

        /// <summary>
        /// Refreshes the button and timer state once per game second for the life of the dialog.
        /// When the ticket is ready the timer shows a ready text and OK is enabled; otherwise it
        /// shows the remaining cooldown and OK is locked.
        /// </summary>
        private IEnumerator UpdateChore()
        {
            while (true)
            {
                if (module.CanReceiveTicket())
                {
                    TextExForLocalize.SetText(TimeText, Model.I18N.GetText("desc_ticketMachine04"));
                    TimerIcon.SetActive(false);

                    OkButton.interactable = true;
                    OkActiveImageTr.SetActive(true);
                    OkInactiveImageTr.SetActive(false);

                    // The OK arrow spawns only in the ticket tutorial and only if no arrow exists
                    // yet; rotating by 180 degrees flips its facing.
                    if (IsTicketMachineTutorial() && tutorialArrow == null)
                    {
                        tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", OkArrowAnchorTr);
                        tutorialArrow.SetActive(true);
                        tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0f, 0f);
                        tutorialArrow.transform.localRotation = Quaternion.identity;
                        tutorialArrow.transform.Rotate(Vector3.forward, 180);
                    }
                }
                else
                {
                    var remain = module.GetRemainCooldownTime();
                    TextExForLocalize.SetText(TimeText, Model.I18N.GetLocalizedTimeSpan(remain));
                    TimerIcon.SetActive(true);

                    OkButton.interactable = false;
                    OkActiveImageTr.SetActive(false);
                    OkInactiveImageTr.SetActive(true);
                }

                // In the ticket tutorial both the back and ad buttons are hidden, which is why the
                // back and ad handlers need no separate tutorial check for the ad.
                BackButtonTr.SetActive(IsTicketMachineTutorial() == false);
                if (IsTicketMachineTutorial())
                {
                    AdButtonTr.SetActive(false);
                }
                else
                {
                    if (module.CanWatchAd())
                    {
                        AdButtonTr.SetActive(true);
                        AdOnIconTr.SetActive(true);
                        AdOffIconTr.SetActive(false);

                        AdTimerTr.SetActive(false);

                        // The ad hint arrow appears only while an ad can be watched and the hint
                        // has not been cleared; it is rotated -180 degrees under the ad button's
                        // anchor.
                        if (Tutorial.IsCleared(TICKET_AD) == false && tutorialArrow == null)
                        {
                            tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", AdArrowAnchorTr);
                            tutorialArrow.SetActive(true);
                            tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0f, 0f);
                            tutorialArrow.transform.localRotation = Quaternion.identity;
                            tutorialArrow.transform.Rotate(Vector3.forward, -180);
                        }
                    }
                    else
                    {
                        AdButtonTr.SetActive(true);
                        AdOnIconTr.SetActive(false);
                        AdOffIconTr.SetActive(true);

                        var remain = module.GetRemainAdCooldownTime();

                        AdTimerTr.SetActive(true);
                        TextExForLocalize.SetText(AdTimeText, Model.I18N.GetLocalizedTimeSpan(remain));

                        // An ad on cooldown removes the shared arrow, so the hint reappears on a
                        // later tick once an ad is available again.
                        Smart.Cleanup(ref tutorialArrow);
                    }
                }

                yield return WaitFor.GameSeconds(1f);
            }
        }

        /// <summary>
        /// Called at the start of InAnimation, OutAnimation and ProcessReceiveTicket, just before
        /// those sequences execute chores.
        /// </summary>
        private void ResetAnimationChores()
        {
            showCharacterChore.Reset();
            hideCharacterChore.Reset();
            dialogInAnimationChore.Reset();
            dialogOutAnimationChore.Reset();
            showMenuChore.Reset();
            hideMenuChore.Reset();
            showTapTextChore.Reset();
            hideTapTextChore.Reset();
            showBubbleChore.Reset();
            hideBubbleChore.Reset();
        }

        private IEnumerator DialogInAnimation()
        {
            SoundModule.PlaySound(PopupOpenSound);
            Tr.SetActive(true);
            yield return DialogAnimation.ZoomIn(Tr, backgroundCg);
        }

        private IEnumerator DialogOutAnimation()
        {
            SoundModule.PlaySound(PopupCloseSound, 1.0f, 0.2f);
            yield return DialogAnimation.ZoomOut(Tr, backgroundCg);
            Tr.SetActive(false);
            // Waits one more frame after the dialog is deactivated before the out animation counts
            // as done.
            yield return WaitFor.Update();
        }

        /// <summary>
        /// Reward sequence shared by the OK button and a successful ad. The menu slides out, the
        /// ticket is requested from the module, the machine animation plays, and after the continue
        /// tap three tickets fly to the status canvas before the menu and bubble return. Foreground
        /// stays active from start to end as the tap surface.
        /// </summary>
        private IEnumerator ProcessReceiveTicket(bool adReward = false)
        {
            ResetAnimationChores();

            Foreground.SetActive(true);

            hideMenuChore.Execute();

            EventTicketStatus eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
            // Tracking is turned off with the current ticket value before the module grants the
            // ticket, so the counter can be stepped up as each flying ticket lands.
            eventTicketStatus.SetTrackMode(false, eventTicketStatus.EventTicketValue);

            module.TryReceiveTicket(adReward);

            // The character's success pose is dispatched with a delay of 2 rather than at once.
            new UICharacterEffect.Animation
            {
                RightCharacter = CharacterAnimation.AnimType.Success
            }.DelayedDispatch(2); // NOTE: 지연 예약.

            hideBubbleChore.Execute();

            // The start effect and haptics both begin after 0.85 s and run on their own chores
            // without being awaited.
            Chore.Execute(PlayStartEffect(HAPTIC_FIRST_WAIT_DURATION));
            Chore.Execute(PlayHaptic);

            SoundModule.PlaySound("TicketMachine");

            var playAnimationTime = TownUtility.GetAnimationClipLength(Animator, "Frame_TicketMachine");
            Animator.enabled = true;
            // The result effect starts 0.35 s before the clip ends, e.g. at 2.65 s for a 3 s clip,
            // and runs until the continue tap; a clip shorter than 0.35 s gives a negative delay
            // and the effect starts at once.
            Chore.Execute(PlayResultEffectUntilMessageReceived<ForegroundClicked>(playAnimationTime - 0.35f));

            yield return WaitFor.GameSeconds(playAnimationTime);
            showTapTextChore.Execute();

            // The flag is set only after the tap hint starts, so a tap during the machine
            // animation does nothing.
            onWaitingContinue = true;
            yield return WaitFor.Message<ForegroundClicked>();

            hideTapTextChore.Execute();

            var ticketFlyList = new List<TownUtility.ItemFlyData>();
            // Tickets are queued from the third down to the first with Delay = (3 - i) * 0.2,
            // giving 0.2 s for Ticket_out3, 0.4 s for Ticket_out2 and 0.6 s for Ticket_out1. The
            // scale factors shrink each ticket to 0.7, 0.45 and then 0 of its size.
            for (int i = REWARD_TICKET_COUNT - 1; 0 <= i; i--)
            {
                ticketFlyList.Add(
                    new TownUtility.ItemFlyData
                    {
                        Type = TownUtility.ItemFlyType.EventTicket,
                        Tr = TicketTrs[i],
                        CanvasTr = statusCanvas.transform,
                        SkipRestoreTrVisibleStatus = true,
                        ScaleFactors = new float[] { 0.7f, 0.45f, 0f },
                        Delay = (3 - i) * REWARD_TICKET_FLY_ANIMATION_DELAY,
                        FuncOnEnd = () =>
                        {
                            // Each landing ticket calls SetTrackMode with the ticket value plus
                            // one, so the counter steps up as the tickets arrive.
                            eventTicketStatus.SetTrackMode(false, eventTicketStatus.EventTicketValue + 1);
                        }
                    });
            }

            Chore ticketFlyChore = Chore.Execute(TownUtility.ItemFlyChore(ticketFlyList));
            yield return WaitFor.Chore(ticketFlyChore);

            // Tracking is turned back on once every ticket has landed.
            eventTicketStatus.SetTrackMode(true, 0);

            // The clip is rewound to time 0 and the tickets, left hidden by
            // SkipRestoreTrVisibleStatus, are shown again. One frame passes before the Animator is
            // disabled so the machine rests on the clip's first frame.
            Animator.Play("Frame_TicketMachine", -1, 0);

            foreach (var ticketTr in TicketTrs)
            {
                ticketTr.SetActive(true);
            }

            yield return WaitFor.Update();

            Animator.enabled = false;

            new UICharacterEffect.Animation
            {
                RightCharacter = CharacterAnimation.AnimType.Standing
            }.Dispatch();

            // The menu and then the bubble return one after the other; Foreground is hidden only
            // after both finish.
            showMenuChore.Execute();
            yield return WaitFor.Chore(showMenuChore);

            showBubbleChore.Execute();
            yield return WaitFor.Chore(showBubbleChore);

            Foreground.SetActive(false);
        }

        /// <summary>
        /// One-shot effect placed on the machine frame and drawn one order above the dialog canvas;
        /// a delay of zero or less skips the wait.
        /// </summary>
        private IEnumerator PlayStartEffect(float delay = 0.0f)
        {
            if (0.0f < delay)
                yield return WaitFor.GameSeconds(delay);

            var fx = FXPlayer.PlayOneShot("FX/Prefab/FX_ticketmachine_start", Vector3.zero);
            fx.Fx.transform.position = FrameTr.position;
            fx.SetSortingOrder(canvas.sortingOrder + 1);
        }

        /// <summary>
        /// Spawns the looping result effect at the ticket exit, one order above the dialog canvas,
        /// and stops and despawns it when a message of type T arrives.
        /// </summary>
        private IEnumerator PlayResultEffectUntilMessageReceived<T>(float delay = 0.0f) where T : MessageBase
        {
            if (0.0f < delay)
                yield return WaitFor.GameSeconds(delay);

            var fx = FXPlayer.Spawn("FX/Prefab/FX_ticketmachine_result", Vector3.zero);
            fx.Fx.transform.position = TicketParentTr.position;
            fx.SetSortingOrder(canvas.sortingOrder + 1);
            fx.Run();
            yield return WaitFor.Message<T>();
            fx.Stop();
            fx.Despawn();
        }

        private IEnumerator PlayHaptic()
        {
            yield return WaitFor.GameSeconds(HAPTIC_FIRST_WAIT_DURATION);

            for (int i = 0; i < HAPTIC_SHAKE_COUNT; i++)
            {
                // Of the 8 shake pulses, the first 7 are heavy impacts and the last is a success
                // pulse.
                HapticModule.TriggerHaptic(i < HAPTIC_SHAKE_COUNT - 1 ? HapticType.HeavyImpact : HapticType.Success);
                yield return WaitFor.GameSeconds(HAPTIC_SHAKE_WAIT_TERM);
            }

            yield return WaitFor.GameSeconds(HAPTIC_SECOND_WAIT_DURATION);

            for (int i = 0; i < HAPTIC_TICKET_COUNT; i++)
            {
                HapticModule.TriggerHaptic(HapticType.UI);
                yield return WaitFor.GameSeconds(HAPTIC_TICKET_WAIT_TERM);
            }
        }

        /// <summary>
        /// Sends the show request for the right-hand character only, one order above the dialog
        /// canvas, then waits 0.5 s so the in animation lasts at least that long.
        /// </summary>
        private IEnumerator ShowCharacter()
        {
            new UICharacterEffect.Show
            {
                ShowLeft = false,
                ShowRightForce = true,
                RightCharacterId = "diana",
                RightCharacterPosition = SPINE_CHARACTER_POSITION,
                SortingOrder = canvas.sortingOrder + 1
            }.Dispatch();

            yield return WaitFor.GameSeconds(0.5f);
        }

        private IEnumerator HideCharacter()
        {
            new UICharacterEffect.Hide().Dispatch();
            yield return WaitFor.GameSeconds(0.5f);
        }

        private IEnumerator ShowBubble()
        {
            BubbleTr.SetActive(true);
            // The bubble follows the character's head bone with a fixed world offset of (-0.15,
            // 0.45), so the character must already be shown; InAnimation delays it by 0.3 s for
            // this.
            BubbleTr.position = uiCharacterEffect.GetRightChracterBonePosition("head") + new Vector3(-0.15f, 0.45f);

            TextExForLocalize.SetText(BubbleText, Model.I18N.GetText("desc_ticketMachine05"));

            BubbleTextCanvasGroup.alpha = 0.0f;
            // Two orders above the dialog canvas, so the bubble draws over the character at one
            // order above.
            BubbleCanvas.sortingOrder = canvas.sortingOrder + 2;

            // Scale and text fade run together for 0.2 s: the box grows from one tenth size with
            // an overshoot while the text fades in from 0.
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    RectTr = BubbleTr,
                    ScaleFrom = Vector3.one * HAPTIC_SHAKE_WAIT_TERM,
                    ScaleTo = Vector3.one,
                    Duration = BUBBLE_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineIn,
                    CanvasGroup = BubbleTextCanvasGroup,
                    AlphaFrom = 0.0f,
                    AlphaTo = 1.0f,
                    Duration = BUBBLE_ANIMATION_DURATION
                }
            });
        }

        private IEnumerator HideBubble()
        {
            // Mirror of ShowBubble: the text fades and the box shrinks to one tenth size over 0.2
            // s, and only then is the bubble deactivated.
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineOut,
                    CanvasGroup = BubbleTextCanvasGroup,
                    AlphaFrom = 1.0f,
                    AlphaTo = 0.0f,
                    Duration = BUBBLE_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackIn,
                    RectTr = BubbleTr,
                    ScaleFrom = Vector3.one,
                    ScaleTo = Vector3.one * HAPTIC_SHAKE_WAIT_TERM,
                    Duration = BUBBLE_ANIMATION_DURATION
                }
            });

            BubbleTr.SetActive(false);
        }

        private IEnumerator ShowMenu()
        {
            // All four menu items slide from their hide to their show positions over 0.5 s with an
            // overshoot ease; HideMenu runs the same pairs in reverse with a linear ease.
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.BackOut,
                    RectTr = OkButton.RectTransform(),
                    AnchoredPositionFrom = OK_BUTTON_HIDE_POSITION,
                    AnchoredPositionTo = OK_BUTTON_SHOW_POSITION,
                    Duration = UI_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.BackOut,
                    RectTr = TimerTr,
                    AnchoredPositionFrom = TIMER_BUTTON_HIDE_POSITION,
                    AnchoredPositionTo = TIMER_BUTTON_SHOW_POSITION,
                    Duration = UI_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.BackOut,
                    RectTr = BackButtonTr,
                    AnchoredPositionFrom = BACK_BUTTON_HIDE_POSITION,
                    AnchoredPositionTo = BACK_BUTTON_SHOW_POSITION,
                    Duration = UI_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.BackOut,
                    RectTr = AdButtonTr,
                    AnchoredPositionFrom = AD_BUTTON_HIDE_POSITION,
                    AnchoredPositionTo = AD_BUTTON_SHOW_POSITION,
                    Duration = UI_ANIMATION_DURATION
                }
            });
        }

        private IEnumerator HideMenu()
        {
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.Linear,
                    RectTr = OkButton.RectTransform(),
                    AnchoredPositionFrom = OK_BUTTON_SHOW_POSITION,
                    AnchoredPositionTo = OK_BUTTON_HIDE_POSITION,
                    Duration = UI_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.Linear,
                    RectTr = TimerTr,
                    AnchoredPositionFrom = TIMER_BUTTON_SHOW_POSITION,
                    AnchoredPositionTo = TIMER_BUTTON_HIDE_POSITION,
                    Duration = UI_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.Linear,
                    RectTr = BackButtonTr,
                    AnchoredPositionFrom = BACK_BUTTON_SHOW_POSITION,
                    AnchoredPositionTo = BACK_BUTTON_HIDE_POSITION,
                    Duration = UI_ANIMATION_DURATION
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.Linear,
                    RectTr = AdButtonTr,
                    AnchoredPositionFrom = AD_BUTTON_SHOW_POSITION,
                    AnchoredPositionTo = AD_BUTTON_HIDE_POSITION,
                    Duration = UI_ANIMATION_DURATION
                }
            });
        }

        /// <summary>
        /// Fades the tap hint in over 0.5 s once the machine animation ends; HideTapText fades it
        /// out after the continue tap.
        /// </summary>
        private IEnumerator ShowTapText()
        {
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.Linear,
                CanvasGroup = TapTextCanvasGroup,
                AlphaFrom = 0.0f,
                AlphaTo = 1.0f,
                Duration = UI_ANIMATION_DURATION
            });
        }

        private IEnumerator HideTapText()
        {
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.BackOut,
                CanvasGroup = TapTextCanvasGroup,
                AlphaFrom = 1.0f,
                AlphaTo = 0.0f,
                Duration = UI_ANIMATION_DURATION
            });
        }

        /// <summary>
        /// True while the current town tutorial step is receiving a ticket; it gates the OK arrow,
        /// the back button and the ad button.
        /// </summary>
        private bool IsTicketMachineTutorial()
        {
            return TownTutorial.GetCurrentKind() == TownTutorial.Kind.ReceiveTicket;
        }
    }
}
