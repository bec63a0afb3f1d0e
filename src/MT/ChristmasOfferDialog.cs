/*
 * A limited-time offer popup with two purchase buttons, a countdown, and two costumed characters
 * animated in. Show stores the SpecialOfferRow. OnSetup prices each button from billingModule,
 * disables buttons for products already bought, creates the character effect, and starts the timer
 * chore. A purchase button puts its product id in Params under "pid" and confirms. The close
 * button or a LimitedOfferEnd message cancels. InAnimation and OutAnimation start the character
 * show and hide chores alongside the base animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Common;
using Newtonsoft.Json;

namespace MT
{
    /// <summary>
    /// 크리스마스 한정판 광고 판매 팝업
    /// 해선교 애니
    /// </summary>
    public class ChristmasOfferDialog : Dialog
    {
        [Injection]
        private BillingModule billingModule;

        [Injection]
        private SpecialOfferModule specialOfferModule;

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        /// <summary>
        /// Seconds between the start of InAnimation and the characters appearing.
        /// </summary>
        private const float CHARACTER_ANIMATION_DELAY = 0.2f;
        private Button button1;
        private UIEffect button1Effect;
        private Text button1Text;
        private Button button2;
        private UIEffect button2Effect;
        private Text button2Text;
        [Managed]
        private Chore timerChore;
        private Text timerText;
        [Managed]
        private Chore characterChore;
        private UICharacterEffect uiCharacterEffect;

        #region Dialog 오버라이드 함수

        public override string PrefabName { get { return "UI/ChristmasOfferDialog"; } }
        public SpecialOfferRow Offer { get; protected set; }


        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            button1 = Tr.FindChildByPath<Button>("OkButton0");
            button1Effect = Tr.FindChildByPath<UIEffect>("OkButton0");
            button1Text = Tr.FindChildByPath<Text>("OkButton0/Text");
            button2 = Tr.FindChildByPath<Button>("OkButton1");
            button2Effect = Tr.FindChildByPath<UIEffect>("OkButton1");
            button2Text = Tr.FindChildByPath<Text>("OkButton1/Text");
            timerText = Tr.FindChildByPath<Text>("Timer/Time");
            // The pay item price is used only when the store product lookup returns null.
            var item1 = billingModule.FindPayItemById(Offer.ProductId1);
            var product1 = billingModule.FindProductById(Offer.ProductId1);
            var item2 = billingModule.FindPayItemById(Offer.ProductId2);
            var product2 = billingModule.FindProductById(Offer.ProductId2);
            // If product1 is null and item1.Price is 4.99, the button reads "$4.99"; otherwise it
            // shows the store's localized price.
            button1Text.SetText(product1 == null
                ? $"${item1.Price}"
                : product1.LocalizedPrice);
            button2Text.SetText(product2 == null
                ? $"${item2.Price}"
                : product2.LocalizedPrice);
            // A product id found in BoughtIds disables that button.
            var isButtonEnabled1 = !SyncResources.InAppPayInfo.BoughtIds.Contains(Offer.ProductId1);
            var isButtonEnabled2 = !SyncResources.InAppPayInfo.BoughtIds.Contains(Offer.ProductId2);

            button1.enabled = isButtonEnabled1;
            // The effect is set opposite to the button, so it is on only for an offer already
            // bought.
            button1Effect.enabled = !isButtonEnabled1;

            button2.enabled = isButtonEnabled2;
            button2Effect.enabled = !isButtonEnabled2;

            PopupOpenSound = "PopupShow04_Christmas";
            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();
            // Runs until UpdateTime returns false.
            timerChore = Chore.Execute(TimerChore);

            return true;
        }

        protected override void OnCleanup()
        {
            if (uiCharacterEffect != null)
            {
                uiCharacterEffect.Cleanup();
            }
            base.OnCleanup();
        }

        [Handler("./OkButton0")]
        private void Handler_OkButton0(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            // The "pid" entry tells whoever handles the confirm which of the two products was
            // picked.
            Params.Add("pid", Offer.ProductId1);
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./OkButton1")]
        private void Handler_OkButton1(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Params.Add("pid", Offer.ProductId2);
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// Closes the popup as a cancel when the limited offer ends.
        /// </summary>
        [Handler]
        private void Handler(SpecialOfferModule.LimitedOfferEnd msg)
        {
            Cancel(DialogCancelType.Cancel);
        }
        #endregion Dialog 오버라이드 함수

        public static ChristmasOfferDialog Show(SpecialOfferRow offer, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new ChristmasOfferDialog {Offer = offer, Options = options};
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            // Runs as its own chore, so the character delay runs alongside the base in animation
            // instead of before it.
            characterChore = Chore.Execute(ShowCharacter);
            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            characterChore = Chore.Execute(HideCharacter);
            yield return base.OutAnimation();
        }

        private IEnumerator TimerChore()
        {
            timerText.SetActive();
            // Updates once at once and then every game second; stops when the remaining-time text
            // is empty and leaves the label blank.
            while (UpdateTime())
            {
                //1초에 한 번씩끼우기
                yield return WaitFor.GameSeconds(1);
            }
        }

        private bool UpdateTime()
        {
            var remainTimeText = specialOfferModule.GetLimitedOfferRemainTimeText();
            if (remainTimeText.IsNullOrEmpty() == false)
            {
                timerText.SetText(remainTimeText);
            }
            else
            {
                timerText.SetText(string.Empty);
                return false;
            }
            return true;
        }

        private IEnumerator ShowCharacter()
        {
            // Returns at once if OnSetup did not create the effect.
            if (uiCharacterEffect == null)
            {
                yield break;
            }

            // 캐릭터 연출 0.2초 지연
            yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);
            // Example: a canvas sortingOrder of 10 gives 12. The two characters sit mirrored at x
            // +80 and -80, both at y -300.
            var show = new UICharacterEffect.Show
            {
                SortingOrder = canvas.sortingOrder + 2, // BackgroundCanvas + Wallpaper(1)
                CharacterScale = new Vector3(50, 50, 50),
                LeftCharacterPosition = new Vector3(80, -300),
                RightCharacterPosition = new Vector3(-80, -300),
            };

            // Each side gets three costume items: a cosmetic, a jacket and pants.
            show.LeftCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jamie/XmasEarmuffs"));
            show.LeftCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jamie/439"));
            show.LeftCostumes.Add(CostumeItem.FromUniqueKey("Pants/jamie/440"));

            show.RightCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jerome/SantaHat"));
            show.RightCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jerome/444"));
            show.RightCostumes.Add(CostumeItem.FromUniqueKey("Pants/jerome/445"));

            show.Dispatch();
            // Waits for Shown so the animation message reaches characters that are already on
            // screen.
            yield return WaitFor.Message<UICharacterEffect.Shown>();
            // Both characters play Change5, with Standing as the loop animation.
            var modeType = new UICharacterEffect.Animation
            {
                LeftCharacter = CharacterAnimation.AnimType.Change5,
                RightCharacter = CharacterAnimation.AnimType.Change5,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                RightAnimationLoop = CharacterAnimation.AnimType.Standing
            };
            modeType.Dispatch();
        }

        private IEnumerator HideCharacter()
        {
            if (uiCharacterEffect == null)
            {
                yield break;
            }

            // Sends the hide request without waiting for a reply.
            var hide = new UICharacterEffect.Hide();
            hide.Dispatch();
        }
    }
}
