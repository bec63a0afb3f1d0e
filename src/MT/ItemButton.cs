/*
 * Base class for one item button in the stage UI, bound to a prefab root whose child objects are
 * found by name and path in OnSetup. Count, IsInfinity, IsLocked and IsMasked switch the icon,
 * count, lock and mask visuals. IsActive and IsFocusing start or reset two looping tween chores.
 * The click handler goes through masked, paused, cancel, locked, usable and empty-stock checks
 * before it activates the item. Turning activation on or off sends the shared Activated or
 * Deactivaed message. Stage, input and item-module messages force the button back to inactive.
 * Subclasses decide cancel and use rules and may supply a buy request and a locked tutorial key.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public abstract class ItemButton : ResettableEntity<RectTransform>
    {
        /// <summary>
        /// Read only in the click handler, to ignore clicks while the stage is paused.
        /// </summary>
        [Injection] private Stage stage = null;

        private int count = 0;
        private bool isInfinity = false;
        private bool isLocked = false;
        private bool isMasked = false;
        private bool isActive = false;
        private bool isFocusing = false;

        private CanvasGroup rootGroup = null;
        private Button button = null;
        private Image buttonImage = null;
        private UIEffect buttonEffect = null;
        private Image iconImage = null;
        private RectTransform countPanel = null;
        private Text countText = null;
        private Image infinityImage = null;
        private Image plusImage = null;
        private Image lockedImage = null;
        private Transform fxTr = null;
        private Image buttonBright = null;
        private Image countBright = null;
        private Image buttonMask = null;
        private Image countMask = null;
        private Image arrowImage = null;

        /// <summary>
        /// Set in OnSetup and cleared in OnCleanup. The focusing tween scales this transform.
        /// </summary>
        public RectTransform RootTr { get; private set; } = null;

        /// <summary>
        /// Negative values clamp to 0. The number shows only for a finite, positive count, and the
        /// plus icon shows only for a finite zero count. Example: setting -3 stores 0, hides the
        /// text and shows the plus.
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                count = Mathf.Max(value, 0);
                countText.SetText(count.ToString());
                countText.SetActive(isInfinity == false && count > 0);
                plusImage.SetActive(isInfinity == false && count == 0);
            }
        }
        /// <summary>
        /// Uses the same visibility rule as Count, so an infinite item hides both the number and
        /// the plus and shows only the infinity icon.
        /// </summary>
        public bool IsInfinity
        {
            get { return isInfinity; }
            set
            {
                isInfinity = value;
                infinityImage.SetActive(isInfinity);
                countText.SetText(count.ToString());
                countText.SetActive(isInfinity == false && count > 0);
                plusImage.SetActive(isInfinity == false && count == 0);
            }
        }
        /// <summary>
        /// A locked item hides its whole count panel.
        /// </summary>
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                lockedImage.SetActive(isLocked);
                countPanel.SetActive(isLocked == false);

                // While masked, IsMasked and the focusing update handler own the lock and tint
                // colours, so they are not overwritten here.
                if(IsMasked)
                {
                    return;
                }

                if (isLocked)
                {
                    lockedImage.color = lockedImage.color.OverrideAlpha(1f);
                }

                buttonImage.color = isLocked ? Color.gray : Color.white;
                iconImage.color = isLocked ? Color.gray : Color.white;
            }
        }
        /// <summary>
        /// Masking disables the Button and the CanvasGroup raycasts, so clicks cannot reach the
        /// item.
        /// </summary>
        public bool IsMasked
        {
            get { return isMasked; }
            set
            {
                isMasked = value;
                button.enabled = isMasked == false;
                buttonMask.SetActive(isMasked);
                countMask.SetActive(isMasked);
                rootGroup.blocksRaycasts = isMasked == false;

                // A locked item is drawn full colour with the lock icon transparent while masked,
                // and goes back to grey with an opaque lock when unmasked.
                if (IsLocked)
                {
                    lockedImage.color = lockedImage.color.OverrideAlpha(isMasked ? 0f : 1f);
                    buttonImage.color = isMasked ? Color.white : Color.gray;
                    iconImage.color = isMasked ? Color.white : Color.gray;
                }
            }
        }
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                // Repeated assignments are ignored, so the tween does not restart and no duplicate
                // message is sent.
                if (isActive == value)
                {
                    return;
                }
                isActive = value;

                if (isActive)
                {
                    countPanel.SetActive(false);
                    activeTweenChore.Execute();
                    activatedMsg.ItemButton = this;
                    // activatedMsg is a static instance shared by every button, so its ItemButton
                    // field is overwritten before each dispatch.
                    activatedMsg.Dispatch();
                }
                else
                {
                    countPanel.SetActive(true);
                    activeTweenChore.Reset();
                    // The active tween tints the button red, so reset it to white here.
                    buttonImage.color = Color.white;
                    deactivaedMsg.ItemButton = this;
                    deactivaedMsg.Dispatch();
                }
            }
        }
        public bool IsFocusing
        {
            get { return isFocusing; }
            set
            {
                if (isFocusing == value)
                {
                    return;
                }
                isFocusing = value;

                if (isFocusing)
                {
                    focusingTweenChore.Execute();
                }
                else
                {
                    focusingTweenChore.Reset();
                    // The focusing tween scales the root and turns on the fx and bright overlays.
                    // Restore all of these here when focus ends.
                    RootTr.SetLocalScaleXY(1f, 1f);
                    fxTr.SetActive(false);
                    buttonBright.SetActive(false);
                    countBright.SetActive(false);
                }
            }
        }

        public bool ShowArrow
        {
            // Has no backing field: the arrow image's active state is the value.
            get { return arrowImage.GetActiveSelf(); }
            set { arrowImage.SetActive(value); }
        }

        /// <summary>
        /// When set, clicking a finite item with zero stock waits for a reply to this request
        /// instead of activating.
        /// </summary>
        protected RequestBase BuyRequest { get; set; } = null;
        /// <summary>
        /// Passed to I18N.GetText for the dialog shown when a locked item is clicked.
        /// </summary>
        protected virtual string LockedTutorial { get { return "Locked"; } }

        protected abstract bool IsCancelable();
        protected abstract bool IsUsable();

        /// <summary>
        /// Every child path must exist under rootTr. The Button, its Image and its UIEffect all sit
        /// on the same "ItemButton" child. Registering with the dispatcher lets the handlers below
        /// receive messages. The chores are created here but start only from IsActive and
        /// IsFocusing.
        /// </summary>
        protected override bool OnSetup(RectTransform rootTr)
        {
            RootTr = rootTr;
            DispatcherNodeComponent.Register(rootTr, this);
            rootGroup = rootTr.GetComponent<CanvasGroup>();
            button = rootTr.FindChildByName<Button>("ItemButton");
            buttonImage = rootTr.FindChildByName<Image>("ItemButton");
            buttonEffect = rootTr.FindChildByName<UIEffect>("ItemButton");
            iconImage = rootTr.FindChildByPath<Image>("ItemButton/Icon");
            countPanel = rootTr.FindChildByPath<RectTransform>("ItemButton/CountPanel");
            countText = countPanel.FindChildByName<Text>("Count");
            infinityImage = countPanel.FindChildByName<Image>("Infinity");
            plusImage = countPanel.FindChildByName<Image>("Plus");
            lockedImage = rootTr.FindChildByPath<Image>("ItemButton/Locked");
            fxTr = rootTr.FindChildByPath<Transform>("ItemButton/Fx");
            buttonBright = rootTr.FindChildByPath<Image>("ItemButton/Bright");
            countBright = rootTr.FindChildByPath<Image>("ItemButton/CountPanel/BrightCount");
            buttonMask = rootTr.FindChildByPath<Image>("ItemButton/ItemButtonMask");
            countMask = rootTr.FindChildByPath<Image>("ItemButton/CountPanel/CountPanelMask");
            arrowImage = rootTr.FindChildByPath<Image>("ItemButton/Arrow");
            activeTweenChore = Chore.Create(ActiveTweenChore);
            focusingTweenChore = Chore.Create(FocusingTweenChore);
            return true;
        }

        /// <summary>
        /// Unregisters first so no handler runs while references are being dropped. The scale,
        /// raycast blocking, fx and arrow are restored before their references are cleared, so the
        /// reused root starts in a neutral state.
        /// </summary>
        protected override void OnCleanup()
        {
            DispatcherNodeComponent.Unregister(RootTr, this);
            count = 0;
            isLocked = false;
            isMasked = false;
            isActive = false;
            isFocusing = false;

            RootTr.SetLocalScaleXY(1f, 1f);
            RootTr = null;

            rootGroup.blocksRaycasts = true;
            rootGroup = null;
            button = null;
            buttonImage = null;
            buttonEffect = null;
            iconImage = null;
            countPanel = null;
            countText = null;
            infinityImage = null;
            plusImage = null;
            lockedImage = null;
            fxTr.SetActive(false);
            fxTr = null;
            buttonBright = null;
            countBright = null;
            buttonMask = null;
            countMask = null;
            arrowImage.SetActive(false);
            arrowImage = null;

            BuyRequest = null;
        }

        /// <summary>
        /// Order matters here. Masked and paused states swallow the click, although the click sound
        /// has already played. An active item can only be cancelled. A locked item first shows its
        /// tutorial dialog and yields on its closing. An unusable item does nothing. A finite item
        /// with zero stock goes to the buy request. Only after all of these does the item become
        /// active.
        /// </summary>
        [Handler("./ItemButton")]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1.0f);

            if (IsMasked)
            {
                yield break;
            }

            if (stage.IsPaused || StageInputModule.IsEnabled == false)
            {
                yield break;
            }

            if (IsActive)
            {
                if (IsCancelable() == false)
                {
                    yield break;
                }
                IsActive = false;
                yield break;
            }

            if (IsLocked)
            {
                var tutorialDialog = TutorialTextBoxDialog.Show(I18N.GetText(LockedTutorial), new Vector2(900f, 270f), new Vector2(0f, -0.2f), true, false, DialogOptions.AutoClose);
                yield return Exit.AndContinue(tutorialDialog.WaitForClose());
            }

            if (IsUsable() == false)
            {
                yield break;
            }
            if (isInfinity == false && Count == 0)
            {
                if (BuyRequest != null)
                {
                    yield return WaitFor.Reply(BuyRequest);
                }
                yield break;
            }

            IsActive = true;
        }

        /// <summary>
        /// A separate local handler for the same click message, so haptics fire even when the main
        /// handler ignores the click.
        /// </summary>
        [Handler(Local = true)]
        private void Handler_Clicked(InputAssistant.Clicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI);
        }

        /// <summary>
        /// msg.Alpha drives the fade: at 0 a locked button stays grey, and at 1 it is fully white.
        /// </summary>
        [Handler]
        private void Handler(Focusing.FocusingUpdate msg)
        {
            if (IsMasked)
            {
                buttonMask.color = buttonMask.color.OverrideAlpha(msg.Alpha);
                countMask.color = buttonMask.color.OverrideAlpha(msg.Alpha);
            }
            if (IsLocked)
            {
                float alpha = 1f - Number.Proportion(0f, msg.Alpha, 0.8f);
                lockedImage.color = lockedImage.color.OverrideAlpha(alpha);

                buttonImage.color = Color.Lerp(Color.gray, Color.white, msg.Alpha);
                iconImage.color = Color.Lerp(Color.gray, Color.white, msg.Alpha);
            }
        }

        /// <summary>
        /// Focusing ending always unmasks, which also restores the locked tint through IsMasked.
        /// </summary>
        [Handler]
        private void Handler(Focusing.FocusingEnd msg)
        {
            if (IsMasked)
            {
                IsMasked = false;
            }
        }

        /// <summary>
        /// Honours the subclass cancel rule, like a click on an active button does.
        /// </summary>
        [Handler]
        private void Handler(ItemModule.Cancel msg)
        {
            if (IsCancelable() == false)
            {
                return;
            }

            IsActive = false;
        }

        /// <summary>
        /// Finishing a use always deactivates, whatever IsCancelable returns.
        /// </summary>
        [Handler]
        private void Handler(ItemModule.UseFinished msg)
        {
            IsActive = false;
        }

        [Handler]
        private void Handler(StageInputModule.StateChanged msg)
        {
            if (StageInputModule.IsEnabled == false)
            {
                IsActive = false;

            }
        }

        /// <summary>
        /// Once the action count reaches its maximum, neither focus nor activation is kept.
        /// </summary>
        [Handler]
        private void Handler(Stage.ActionCountChanged msg)
        {
            if (msg.ActionCount >= msg.MaxActionCount)
            {
                IsFocusing = false;
                IsActive = false;
            }
        }

        [Handler]
        private void Handler(StageFinishDirect.StageClearProcessing msg)
        {
            IsFocusing = false;
            IsActive = false;

        }

        [Handler]
        private void Handler(Stage.Finished msg)
        {
            IsFocusing = false;
            IsActive = false;
        }

        [Managed]
        private Chore activeTweenChore = null;
        [Managed]
        private Chore focusingTweenChore = null;

        /// <summary>
        /// Shared by all ItemButton instances and reused on every dispatch.
        /// </summary>
        private static readonly Activated activatedMsg = new Activated();
        private static readonly Deactivaed deactivaedMsg = new Deactivaed();

        public class Activated : MessageBase { public ItemButton ItemButton; }
        public class Deactivaed : MessageBase { public ItemButton ItemButton; }

        /// <summary>
        /// PingPong(elapsed, 0.5) * 2 rises from 0 to 1 over 0.5 s and falls back, a 1 s cycle.
        /// Only the red channel is set, so the button pulses between black and red. Example:
        /// elapsed 0.25 gives PingPong 0.25, so t is 0.5 before CubicOut. The loop runs while the
        /// entity stays initialized.
        /// </summary>
        private IEnumerator ActiveTweenChore()
        {
            float startTime = Time.time;
            while (IsInitialized)
            {
                float elapsedTime = Time.time - startTime;
                float t = Mathf.PingPong(elapsedTime, 0.5f) * 2;
                t = Easing.CubicOut(t);
                buttonImage.color = new Color(t, 0f, 0f, 1f);
                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Each 1 s cycle scales the root up and back, with t capped at 0.25. Example:
        /// IntervalRate01 0.5 gives PingPong 0.5, times 2 gives 1, CubicOut(1) gives 1, times 0.25
        /// gives 0.25, so the scale peaks at 1.125. While the item is active, the bright overlays
        /// stay transparent and the fx is kept off. The fx toggles only when its state differs from
        /// !IsActive.
        /// </summary>
        private IEnumerator FocusingTweenChore()
        {
            bool isFxActive = true;
            fxTr.SetActive(isFxActive);
            buttonBright.SetActive(true);
            countBright.SetActive(true);

            while (IsInitialized)
            {
                var tracker = TimeTracker.Create(1f, ClockType.UnityFrameTime);

                while (tracker.IsIntervalOver == false)
                {
                    float t = Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2;
                    t = Easing.CubicOut(t) * 0.25f;

                    if(IsActive == true)
                    {
                        buttonBright.color = new Color(1f, 1f, 1f, 0);
                        countBright.color = new Color(1f, 1f, 1f, 0);
                    }
                    else
                    {
                        buttonBright.color = new Color(1f, 1f, 1f, t);
                        countBright.color = new Color(1f, 1f, 1f, t);
                    }
                    if(isFxActive != !IsActive)
                    {
                        isFxActive = !isFxActive;
                        fxTr.SetActive(isFxActive);
                    }
                    RootTr.SetLocalScaleXY(1f + t * 0.5f, 1f + t * 0.5f);
                    yield return WaitFor.Update();
                }

                // Each cycle ends at exact rest values, so eased rounding does not accumulate.
                buttonBright.color = new Color(1f, 1f, 1f, 0);
                countBright.color = new Color(1f, 1f, 1f, 0);
                RootTr.SetLocalScaleXY(1.0f, 1.0f);
            }

            fxTr.SetActive(false);
            buttonBright.SetActive(false);
            countBright.SetActive(false);
        }
    }
}
