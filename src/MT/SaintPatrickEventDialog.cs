/*
 * Shows a limited-time event shop that offers three costume bundles at fixed prices, using the
 * static EVENT_ITMES list by index for every slot. OnSetup caches each slot's UIEffect group and
 * buy button in slot order 0 to 2, writes the price labels and starts a loop. Once per game
 * second, that loop refreshes the remaining-time text and each slot's owned and on-sale state.
 * Each buy button hands its bundle to limitedCostumeModule.TryBuyItem with a callback that
 * confirms the dialog. The in and out animations start coroutines that show or hide two dressed
 * characters through dispatched UICharacterEffect messages.
 */
using System;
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
    public class SaintPatrickEventDialog : Dialog
    {
        [Injection] private LimitedCostumeMenu limitedCostumeMenu;
        [Injection] private LimitedCostumeModule limitedCostumeModule;
        /// <summary>
        /// Index i here is UI slot "Goods/i": OnSetup reads indices 0 to 2, and UpdateItemStatus
        /// loops over Count into the two cached per-slot lists. The list and the three prefab slots
        /// must therefore keep the same length and order.
        /// </summary>
        public static readonly List<LimitedCostumeModule.ItemInfo> EVENT_ITMES =
            new List<LimitedCostumeModule.ItemInfo>
            {
                new LimitedCostumeModule.ItemInfo
                {
                    // A bundle counts as owned only when every item in Items is in
                    // CostumeStorage.CollectCostumes. For this first bundle, that means both round
                    // hats.
                    Items = new List<CostumeItem>
                    {
                        CostumeItem.FromUniqueKey("Cosmetic/jamie/StPatrickRoundHat"),
                        CostumeItem.FromUniqueKey("Cosmetic/jerome/StPatrickRoundHat"),
                    },
                    Price = 900,
                },
                new LimitedCostumeModule.ItemInfo
                {
                    Items = new List<CostumeItem>
                    {
                        CostumeItem.FromUniqueKey("Cosmetic/jerome/StPatrickHat"),
                        CostumeItem.FromUniqueKey("Jacket/jerome/680"),
                        CostumeItem.FromUniqueKey("Pants/jerome/681"),
                    },
                    Price = 5500,
                },
                new LimitedCostumeModule.ItemInfo
                {
                    Items = new List<CostumeItem>
                    {
                        CostumeItem.FromUniqueKey("Cosmetic/jamie/StPatrickHat"),
                        CostumeItem.FromUniqueKey("Jacket/jamie/677"),
                        CostumeItem.FromUniqueKey("Pants/jamie/678"),
                    },
                    Price = 12000,
                },
            };

        private const float CHARACTER_ANIMATION_DELAY = 0.2f; // 캐릭터 애니메이션은 다이얼로그 등장 애니메이션과 겹치면 보이지 않아 조금 딜레이

        [SceneObject("UIRoot/DialogCanvas")] private Canvas canvas;

        private Text timeText;

        private UICharacterEffect uiCharacterEffect;

        /// <summary>
        /// Holds the UpdateChore loop, started as the last step of OnSetup.
        /// </summary>
        [Managed] private Chore upateChore;
        /// <summary>
        /// Reassigned by both InAnimation and OutAnimation, so it holds whichever character
        /// coroutine was started last.
        /// </summary>
        [Managed] private Chore characterChore;

        /// <summary>
        /// Groups the four UIEffect components of one shop slot so they are switched together. They
        /// are enabled when that slot's bundle is fully owned.
        /// </summary>
        private struct ItemEffect
        {
            public UIEffect ImageEffect;
            public UIEffect ButtonEffect;
            public UIEffect IconEffect;
            public UIEffect TextEffect;

            /// <summary>
            /// Assigns the same flag to all four effects, so a slot never shows a partial effect
            /// state.
            /// </summary>
            public void SetEnabled(bool status)
            {
                ImageEffect.enabled = status;
                ButtonEffect.enabled = status;
                IconEffect.enabled = status;
                TextEffect.enabled = status;
            }
        }

        /// <summary>
        /// Both lists run parallel to EVENT_ITMES by index. They are filled in OnSetup and emptied
        /// in OnCleanup.
        /// </summary>
        private List<ItemEffect> eventItemEffects = new List<ItemEffect>();
        private List<Button> eventItemButtons = new List<Button>();

        public SaintPatrickEventDialog()
        {
        }

        public override string PrefabName
        {
            get { return "UI/SaintPatrickEventDialog"; }
        }

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // 만우절-주인공 버전 과 같은 컨셉이라 SE 는 그대로 사용
            PopupOpenSound = "PopUpShow02";

            // ShowCharacter and HideCharacter do nothing while this is null, and OnCleanup calls
            // Cleanup on it only if it was created.
            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            // Slot 0 must be added first so that eventItemEffects[0] lines up with EVENT_ITMES[0].
            // The same holds for slots 1 and 2 below.
            eventItemEffects.Add(
                new ItemEffect
                {
                    ImageEffect = Tr.FindChildByPath<UIEffect>("Goods/0/ItemImage"),
                    ButtonEffect = Tr.FindChildByPath<UIEffect>("Goods/0/OkButton0"),
                    IconEffect = Tr.FindChildByPath<UIEffect>("Goods/0/OkButton0/Icon"),
                    TextEffect = Tr.FindChildByPath<UIEffect>("Goods/0/OkButton0/Text"),
                });
            eventItemEffects.Add(
                new ItemEffect
                {
                    ImageEffect = Tr.FindChildByPath<UIEffect>("Goods/1/ItemImage"),
                    ButtonEffect = Tr.FindChildByPath<UIEffect>("Goods/1/OkButton1"),
                    IconEffect = Tr.FindChildByPath<UIEffect>("Goods/1/OkButton1/Icon"),
                    TextEffect = Tr.FindChildByPath<UIEffect>("Goods/1/OkButton1/Text"),
                });
            eventItemEffects.Add(
                new ItemEffect
                {
                    ImageEffect = Tr.FindChildByPath<UIEffect>("Goods/2/ItemImage"),
                    ButtonEffect = Tr.FindChildByPath<UIEffect>("Goods/2/OkButton2"),
                    IconEffect = Tr.FindChildByPath<UIEffect>("Goods/2/OkButton2/Icon"),
                    TextEffect = Tr.FindChildByPath<UIEffect>("Goods/2/OkButton2/Text"),
                });
            // The buttons are added in slot order because UpdateItemStatus enables
            // eventItemButtons[i] from EVENT_ITMES[i].
            eventItemButtons.Add(Tr.FindChildByPath<Button>("Goods/0/OkButton0"));
            eventItemButtons.Add(Tr.FindChildByPath<Button>("Goods/1/OkButton1"));
            eventItemButtons.Add(Tr.FindChildByPath<Button>("Goods/2/OkButton2"));

            // UI 셋업
            timeText = Tr.FindChildByPath<Text>("Time/Text");
            // Each label shows its bundle's Price, for example "900", "5500" and "12000" for slots
            // 0, 1 and 2.
            Tr.FindChildByPath<Text>("Goods/0/OkButton0/Text").SetText(EVENT_ITMES[0].Price.ToString());
            Tr.FindChildByPath<Text>("Goods/1/OkButton1/Text").SetText(EVENT_ITMES[1].Price.ToString());
            Tr.FindChildByPath<Text>("Goods/2/OkButton2/Text").SetText(EVENT_ITMES[2].Price.ToString());

            // Started after timeText and both lists are filled, because every pass of the loop
            // reads them.
            upateChore = Chore.Execute(UpdateChore);
            return true;
        }

        protected override void OnCleanup()
        {
            // Emptying the lists and releasing timeText drops the references to the prefab's
            // components.
            eventItemEffects.Clear();
            eventItemButtons.Clear();
            timeText = null;

            if (uiCharacterEffect != null)
            {
                uiCharacterEffect.Cleanup();
            }

            base.OnCleanup();
        }

        /// <summary>
        /// Plays the click sound, then waits on the purchase of bundle 0. The dialog is confirmed
        /// with Ok only if TryBuyItem invokes the callback it receives.
        /// </summary>
        [Handler("./OkButton0", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton0(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[0], () => { Confirm(DialogConfirmType.Ok); });
        }

        [Handler("./OkButton1", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton1(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[1], () => { Confirm(DialogConfirmType.Ok); });
        }

        [Handler("./OkButton2", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton2(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[2], () => { Confirm(DialogConfirmType.Ok); });
        }

        /// <summary>
        /// Closing goes through Cancel with DialogCancelType.Cancel, whereas a purchase leaves
        /// through Confirm.
        /// </summary>
        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// Creates the dialog, applies the options (AutoClose unless others are given), passes it
        /// to DialogModule and returns the same instance.
        /// </summary>
        public static SaintPatrickEventDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new SaintPatrickEventDialog();
            dialog.Options = options;

            DialogModule.Show(dialog);

            return dialog;
        }

        /// <summary>
        /// The character coroutine is started before the base entrance animation is awaited, so the
        /// two run side by side. ShowCharacter's delay keeps the characters from appearing during
        /// the dialog's own entrance.
        /// </summary>
        protected override IEnumerator InAnimation()
        {
            characterChore = Chore.Execute(ShowCharacter);

            yield return base.InAnimation();
        }

        /// <summary>
        /// Hiding is started alongside the base exit animation rather than after it.
        /// </summary>
        protected override IEnumerator OutAnimation()
        {
            characterChore = Chore.Execute(HideCharacter);

            yield return base.OutAnimation();
        }

        /// <summary>
        /// Has no exit condition of its own. Each pass refreshes the timer and every slot, then
        /// waits one game second.
        /// </summary>
        private IEnumerator UpdateChore()
        {
            while (true)
            {
                UpdateRemainTime();

                UpdateItemStatus();

                yield return WaitFor.GameSeconds(1f);
            }
        }

        private void UpdateRemainTime()
        {
            var time = limitedCostumeMenu.GetRemainTimeSpan();
            timeText.SetLocalizedTimeSpan(time);
        }

        /// <summary>
        /// Example: if the hat and jacket of bundle 1 are owned but not the pants, the inner loop
        /// breaks at the pants and isAlreadyOwn is false. The effects turn off and the button is
        /// enabled only while IsOnSale() is true. If all three items are owned, the effects turn on
        /// and the button is disabled whether or not the sale is on.
        /// </summary>
        private void UpdateItemStatus()
        {
            for (int i = 0; i < EVENT_ITMES.Count ; i++)
            {
                bool isAlreadyOwn = true;

                foreach (var item in EVENT_ITMES[i].Items)
                {
                    if (!CostumeStorage.CollectCostumes.Contains(item))
                    {
                        isAlreadyOwn = false;
                        break;
                    }
                }

                eventItemEffects[i].SetEnabled(isAlreadyOwn);
                eventItemButtons[i].enabled = limitedCostumeMenu.IsOnSale() && !isAlreadyOwn;
            }
        }

        private IEnumerator ShowCharacter()
        {
            if (uiCharacterEffect == null)
            {
                yield break;
            }

            // Waits CHARACTER_ANIMATION_DELAY game seconds before anything is dispatched.
            yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);

            // Sorting two above the dialog canvas draws the characters over it.
            var info = new UICharacterEffect.Show()
            {
                SortingOrder = canvas.sortingOrder + 2,
            };
            // The left character wears the same three keys as EVENT_ITMES[2], and the right
            // character the keys of EVENT_ITMES[1].
            info.LeftCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jamie/StPatrickHat"));
            info.LeftCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jamie/677"));
            info.LeftCostumes.Add(CostumeItem.FromUniqueKey("Pants/jamie/678"));
            info.RightCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jerome/StPatrickHat"));
            info.RightCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jerome/680"));
            info.RightCostumes.Add(CostumeItem.FromUniqueKey("Pants/jerome/681"));
            info.Dispatch();

            // The animation message is dispatched only after the Shown message arrives, so it
            // targets characters that are already displayed.
            yield return WaitFor.Message<UICharacterEffect.Shown>();

            new UICharacterEffect.Animation
            {
                LeftCharacter = CharacterAnimation.AnimType.Change5,
                RightCharacter = CharacterAnimation.AnimType.Change5,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                RightAnimationLoop = CharacterAnimation.AnimType.Standing
            }.Dispatch();
        }

        private IEnumerator HideCharacter()
        {
            if (uiCharacterEffect == null)
            {
                yield break;
            }

            // Dispatches Hide without waiting for any reply.
            new UICharacterEffect.Hide().Dispatch();
        }
    }
}
