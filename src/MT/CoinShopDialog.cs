/*
 * Builds and runs the coin shop popup. Setup reads the first-purchase product rows from the
 * billing module and groups them into rows of spawned items: each package fills its own row, and
 * plain coin items go two to a row. A special offer or piggy bank product can replace the item at
 * a fixed index. The extend button tweens those rows away and fills a list view with the full
 * catalogue instead. A repeating timer tracks when the next ad may be watched and switches the TV
 * icons. The dialog also draws tutorial arrows, a character and a speech bubble, and finishes the
 * town tutorial step when the player buys, closes or extends.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// 결제 팝업
    /// </summary>
    public class CoinShopDialog : Dialog
    {
        /// <summary>
        /// Injected modules that serve the product rows and their arguments, the special offer, the
        /// piggy bank, ad loading and showing, and the clock used to compare against the next ad
        /// watch time.
        /// </summary>
        [Injection]
        private BillingModule billingModule;

        [Injection]
        private SpecialOfferModule specialOfferModule;

        [Injection]
        private PiggyBankModule piggyBankModule;

        [Injection]
        private AdModule adModule;

        [Injection]
        private TimeModule timeModule;

        /// <summary>
        /// 튜토리얼 광고보기 영구체크용
        /// </summary>
        private const string COINSHOP_AD = "COINSHOP_AD";

        /// <summary>
        /// 첫구매특가 보기에서 보여줄 상품 리스트의 부모
        /// </summary>
        private Transform firstItemParent;

        /// <summary>
        /// 상품보기에서 보여줄 상품 리스트뷰
        /// </summary>
        private ListViewShopItem listViewShopItem;

        /// <summary>
        /// 인트로 광고보기 버튼
        /// </summary>
        private Button adWatchButton;

        /// <summary>
        /// 상품보기 버튼
        /// </summary>
        private Button extendButton;

        /// <summary>
        /// 광고 TV 꺼짐 아이콘
        /// </summary>
        private Image tvOff;

        /// <summary>
        /// 광고 TV 켜짐 아이콘
        /// </summary>
        private Image tvOn;

        /// <summary>
        /// 광고본 시간 배경
        /// </summary>
        private RectTransform timerBg;

        /// <summary>
        /// 광고본 시간 문자
        /// </summary>
        private Text timerText;

        /// <summary>
        /// 상품보기 상태인지
        /// </summary>
        private bool isExtended;

        /// <summary>
        /// 첫구매특가 상품 UI 오브젝트들
        /// </summary>
        private List<GameObject> firstItemList = new List<GameObject>();

        /// <summary>
        /// 튜토리얼 화살표
        /// </summary>
        private GameObject tutorialArrow;

        /// <summary>
        /// 튜토리얼 화살표 - 광고
        /// </summary>
        private GameObject tutorialArrow2;

        /// <summary>
        /// 튜토리얼 플레이어 대사
        /// </summary>
        private InfoBubble infoBubble;

        /// <summary>
        /// 튜토리얼 제이미 캐릭터
        /// </summary>
        private UICharacterEffect uiCharacterEffect;

        /// <summary>
        /// prefab 이름
        /// </summary>
        public override string PrefabName
        {
            get { return "Town/CoinShopDialog"; }
        }

        /// <summary>
        /// 타이머 코루틴
        /// </summary>
        [Managed]
        private Chore timerChore;

        /// <summary>
        /// 광고가 켜져있는지
        /// </summary>
        private bool adWatchAvailable;

        /// <summary>
        /// 광고를 준비해놓았는지
        /// </summary>
        private bool adWatchLoaded;

        /// <summary>
        /// 셋업했을 때 실행되는 함수.
        /// </summary>
        /// <param name="parentTr">부모 transform</param>
        /// <returns></returns>
        protected override bool OnSetup(RectTransform parentTr)
        {
            // Child lookups go by path in the prefab, so every lookup must run before Extend and
            // CheckAndRunTimer, which toggle these objects.
            base.OnSetup(parentTr);
            firstItemParent = Tr.FindChildByPath<Transform>("Products");
            listViewShopItem = Tr.FindChildByPath<ListViewShopItem>("ProductList");
            // The list view may carry data from an earlier use of the prefab, so its data source
            // is emptied before anything is added.
            listViewShopItem.DataSource.Clear();
            adWatchButton = Tr.FindChildByPath<Button>("AdWatchButton");
            extendButton = Tr.FindChildByPath<Button>("ExtendButton");
            tvOff = Tr.FindChildByPath<Image>("Icon_tv_off");
            tvOn = Tr.FindChildByPath<Image>("Icon_tv_on");
            timerBg = Tr.FindChildByPath<RectTransform>("Goldbg");
            timerText = Tr.FindChildByPath<Text>("Goldbg/Time");
            // force is needed because isExtended already starts false, so Extend(false) alone
            // would skip setting the button and panel visibility.
            Extend(false, true);
            CheckAndRunTimer();

            SetupDialog();
            PlayTutorial();

            return true;
        }

        /// <summary>
        /// 정리할 때 실행되는 함수.
        /// </summary>
        protected override void OnCleanup()
        {
            // Spawned first-item rows are cleared and returned to the pool one by one, then the
            // list is emptied so a later setup starts with no rows.
            base.OnCleanup();
            CleanupTutorial();

            foreach (var item in firstItemList)
            {
                ListViewShopItemComponent component = item.GetComponent<ListViewShopItemComponent>();
                component.Clear();
                PrefabPool.Despawn(item, true);
            }
            firstItemList.Clear();
            listViewShopItem.Clear();
            Melvezo.Smart.Cleanup(ref tutorialArrow);
            // CleanupTutorial only releases the first arrow, so the ad arrow is released here.
            Melvezo.Smart.Cleanup(ref tutorialArrow2);
        }

        /// <summary>
        /// OK 버튼 핸들러
        /// </summary>
        /// <param name="msg"></param>
        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            FinishTutorial();

            // The clicked button's parent carries the ShopItemComponent, so the slot data is read
            // from there.
            ShopItemComponent shopItem = msg.GameObject.transform.parent.GetComponent<ShopItemComponent>();

            // The product id and item type go into Params before Confirm, so whoever handles the
            // confirmed dialog can read which product was chosen.
            Params.Add("pid", shopItem.Row.ProductId);
            Params.Add("type", shopItem.ShopItemType.ToString());

            Confirm(DialogConfirmType.Ok);
        }

        /// <summary>
        /// X 버튼 핸들러
        /// </summary>
        /// <param name="msg"></param>
        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            FinishTutorial();

            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// AdWatch 버튼 핸들러
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>코루틴</returns>
        [Handler("./AdWatchButton", ChoreScheme.Single)]
        private IEnumerator Handler_AdWatchButton(InputAssistant.Clicked msg)
        {
            // A first press removes the ad tutorial arrow and records COINSHOP_AD as cleared, so
            // PlayTutorial won't show it again.
            if (tutorialArrow2)
            {
                PrefabPool.Despawn(tutorialArrow2, true);
                tutorialArrow2 = null;
                Tutorial.AddCleared(COINSHOP_AD);
            }
            // While the ad is on cooldown or unavailable, a notice is shown and the handler waits
            // for it to close without trying to play an ad.
            if (!adWatchAvailable)
            {
                BasicDialog d = BasicDialog.Show(I18N.GetText("desc_waitForAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
                yield return d.WaitForClose();
                yield break;
            }
            if (!adWatchLoaded)
            {
                // If the ad failed to preload earlier, one more load is tried here, and the
                // handler stops if that fails.
                if (adModule.Load(AdKind.CoinShop) == false)
                {
                    yield break;
                }
            }
            adModule.Show(AdKind.CoinShop);

            var wait = WaitFor.Message<AdModule.WatchFinished>(null);
            yield return wait;
            // After the WatchFinished message arrives, the next watch time is read again, which
            // restarts the countdown or re-enables the button.
            CheckAndRunTimer();
        }

        /// <summary>
        /// Extend 버튼 핸들러
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>코루틴</returns>
        [Handler("./ExtendButton")]
        private IEnumerator Handler_ExtendButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // Pressing extend counts as finishing the coin shop tutorial step, as OK and close do.
            FinishTutorial();

            yield return ExtendChore();
        }

        /// <summary>
        /// 한국용 이용약관
        /// </summary>
        /// <param name="msg"></param>
        [Handler("./NoticeKRButton")]
        private void Handler_NoticeKRButton(InputAssistant.Clicked msg)
        {
            Application.OpenURL("https://m.example/terms/60");
        }

        /// <summary>
        /// 튜토리얼 처리 - 제이미 등장
        /// </summary>
        /// <param name="msg"></param>
        [Handler]
        private void Handler(UICharacterEffect.Shown msg)
        {
            // The bubble only appears while the coin shop tutorial runs and the bubble still
            // exists, so the character shown after ClearBubble gets no text.
            if (IsCoinShopTutorial() && infoBubble != null)
            {
                UICharacterEffect uiCharacterEffect = EntitySystem.Get<UICharacterEffect>();
                // The bubble is placed at a fixed offset of 0.16 right and 0.38 up from the left
                // character's head bone.
                Vector3 bonePosition = uiCharacterEffect.GetLeftChracterBonePosition("head") + new Vector3(0.16f, 0.38f);
                infoBubble.Show(bonePosition, I18N.GetText("tutorial_coinShop1"));
            }
        }

        /// <summary>
        /// 튜토리얼에서 대사 끄기 처리
        /// </summary>
        /// <param name="msg"></param>
        [Handler("DialogCanvas/Frame")]
        private void Handler_Frame(InputAssistant.PointerDown msg)
        {
            // Any pointer down on the frame or on a spawned item row dismisses the tutorial
            // bubble.
            ClearBubble();
        }

        /// <summary>
        /// 튜토리얼에서 대사 끄기 처리
        /// </summary>
        /// <param name="msg"></param>
        [Handler("DialogCanvas/CoinShopItemParent(Clone)")]
        private void Handler_CoinShopItemParent(InputAssistant.PointerDown msg)
        {
            ClearBubble();
        }

        /// <summary>
        /// CoinShopDialog를 얻는 함수.
        /// </summary>
        /// <param name="options">Dialog의 옵션</param>
        /// <returns>CoinShopDialog 객체</returns>
        public static CoinShopDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            // Options are assigned before DialogModule.Show, so they are already set when the
            // dialog is shown.
            CoinShopDialog dialog = new CoinShopDialog();
            dialog.Options = options;
            DialogModule.Show(dialog);
            return dialog;
        }

        private void SetupDialog()
        {
            // Rows come from the shared tempList sorted by ShopItemFirst. Plain items pair up, and
            // a package always takes its own row. For example, [A, B, P, C] gives rows [A, B] and
            // [P], and C stays pending in slotList.
            List<PayItemRow> firstShopItems = GetFirstShopItems();
            slotList.Clear();
            bool needNewItem = false;

            for (int i = 0; i < firstShopItems.Count; i++)
            {
                bool isPackage = IsPackage(firstShopItems[i]);
                // A package that arrives while one plain item is waiting for a partner drops that
                // waiting slot, and the package then starts a fresh row.
                if (needNewItem && isPackage)
                {
                    slotList.Clear();
                    needNewItem = false;
                }

                bool isSpecialOfferOnSpecificPosition = false;
                // At index 1, if that item is a package and a special offer is on sale, the
                // offer's first product takes the slot marked as SpecialOffer. If that product id
                // isn't found, the normal item is used.
                if (i == 1 && isPackage && specialOfferModule.IsSpecialOfferOnSale)
                {
                    string specialOfferId = specialOfferModule.GetCurrentSpecialOfferId();
                    SpecialOfferRow specialOfferRow = specialOfferModule.FindSpecialOfferById(specialOfferId);
                    PayItemRow firstShopItemRow = billingModule.FindPayItemById(specialOfferRow.ProductId1);
                    if (firstShopItemRow != null)
                    {
                        isSpecialOfferOnSpecificPosition = true;
                        slotList.Add(new ShopItemSlot() { Row = firstShopItemRow, PayItemArgs = billingModule.PayItemArgsDic[firstShopItemRow.ProductId], Product = billingModule.FindProductById(firstShopItemRow.ProductId), ShopItemType = ShopItemType.SpecialOffer, SpecialOfferArgs = specialOfferModule.FindSpecialOfferArgsById(specialOfferId) });
                    }
                }
                // At index 3, when it would be the second item of a pair, a piggy bank product
                // replaces it only if the bank isn't expired, has a pid and its ArgMin is at most
                // the current coin count.
                if (i == 3 && !isSpecialOfferOnSpecificPosition && needNewItem && !piggyBankModule.IsExpired() && !piggyBankModule.GetPid().IsNullOrEmpty())
                {
                    string pid = piggyBankModule.GetPid();
                    PayItemRow firstShopItemRow = billingModule.FindPayItemById(pid);
                    if (firstShopItemRow != null && firstShopItemRow.ArgMin <= PiggyBankModule.CurrentCoin)
                    {
                        isSpecialOfferOnSpecificPosition = true;
                        slotList.Add(new ShopItemSlot() { Row = firstShopItemRow, PayItemArgs = billingModule.PayItemArgsDic[firstShopItemRow.ProductId], Product = billingModule.FindProductById(firstShopItemRow.ProductId), ShopItemType = ShopItemType.PiggyBank });
                    }
                }

                if (!isSpecialOfferOnSpecificPosition)
                {
                    // Only index 0 gets SpecialBg. A substituted offer or piggy bank slot replaces
                    // the sorted item rather than adding to it.
                    slotList.Add(new ShopItemSlot() { Row = firstShopItems[i], PayItemArgs = billingModule.PayItemArgsDic[firstShopItems[i].ProductId], Product = billingModule.FindProductById(firstShopItems[i].ProductId), SpecialBg = i == 0 });
                }

                // A package row or a completed pair is spawned at once. slotList then gets a new
                // list instead of Clear, because the spawned row keeps a reference to the old one.
                if (isPackage)
                {
                    AddFirstItem(slotList);
                    slotList = new List<ShopItemSlot>();
                }
                else if (needNewItem)
                {
                    AddFirstItem(slotList);
                    slotList = new List<ShopItemSlot>();
                    needNewItem = false;
                }
                else
                {
                    // The first plain item of a pair waits until a partner arrives.
                    needNewItem = true;
                }
            }
        }

        private void SetupExtendedDialog()
        {
            // Uses the same pairing rules as SetupDialog, but over items with nonzero ShopItem and
            // with no offer or piggy bank substitution. Rows go to the list view data source with
            // an enter tween.
            List<PayItemRow> extendedShopItems = GetExtendedShopItems();
            slotList.Clear();
            bool needNewItem = false;

            for (int i = 0; i < extendedShopItems.Count; i++)
            {
                bool isPackage = IsPackage(extendedShopItems[i]);
                if (needNewItem && isPackage)
                {
                    slotList.Clear();
                    needNewItem = false;
                }
                slotList.Add(new ShopItemSlot() { Row = extendedShopItems[i], PayItemArgs = billingModule.PayItemArgsDic[extendedShopItems[i].ProductId], Product = billingModule.FindProductById(extendedShopItems[i].ProductId), SpecialBg = false });

                if (isPackage)
                {
                    listViewShopItem.DataSource.Add(new ListViewShopItemDescription() { DoEnterTween = true, ShopItems = slotList });
                    slotList = new List<ShopItemSlot>();
                }
                else if (needNewItem)
                {
                    listViewShopItem.DataSource.Add(new ListViewShopItemDescription() { DoEnterTween = true, ShopItems = slotList });
                    slotList = new List<ShopItemSlot>();
                    needNewItem = false;
                }
                else
                {
                    needNewItem = true;
                }
            }
            // A single plain item left at the end is duplicated to fill its row. For example, [A,
            // B, C] gives [A, B] and [C, C].
            if (needNewItem && slotList.Count == 1)
            {
                slotList.Add(slotList[0]);
                listViewShopItem.DataSource.Add(new ListViewShopItemDescription() { DoEnterTween = true, ShopItems = slotList });
                slotList = new List<ShopItemSlot>();
            }
        }

        private bool IsPackage(PayItemRow row)
        {
            // An item counts as a package if any of its four bundled item counts is nonzero, and
            // coins alone don't count.
            if (row.RocketAndButterfly != 0 || row.Bomb != 0 || row.Cube != 0 || row.Eraser != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both item getters fill and return this same list, so a caller must finish using one
        /// result before calling the other getter. slotList is the working row shared by both setup
        /// methods.
        /// </summary>
        private List<PayItemRow> tempList = new List<PayItemRow>();
        private List<ShopItemSlot> slotList = new List<ShopItemSlot>();
        private List<PayItemRow> GetFirstShopItems()
        {
            tempList.Clear();
            foreach (PayItemRow row in billingModule.PayItems)
            {
                BillingModule.PayItemArgs args = billingModule.PayItemArgsDic[row.ProductId];
                if (args.ShopItemFirst != 0)
                {
                    tempList.Add(row);
                }
            }
            // Sorts ascending by the subtraction result. For example, ShopItemFirst values 3 and 1
            // give 2, which is positive, so the item with 1 comes first.
            tempList.Sort((a, b) => { return billingModule.PayItemArgsDic[a.ProductId].ShopItemFirst - billingModule.PayItemArgsDic[b.ProductId].ShopItemFirst; });
            return tempList;
        }

        private List<PayItemRow> GetExtendedShopItems()
        {
            tempList.Clear();
            foreach (PayItemRow row in billingModule.PayItems)
            {
                BillingModule.PayItemArgs args = billingModule.PayItemArgsDic[row.ProductId];
                if (args.ShopItem != 0)
                {
                    tempList.Add(row);
                }
            }
            // Sorts the same way as the first-purchase list, but by ShopItem.
            tempList.Sort((a, b) => { return billingModule.PayItemArgsDic[a.ProductId].ShopItem - billingModule.PayItemArgsDic[b.ProductId].ShopItem; });
            return tempList;
        }

        private void Extend(bool extend, bool force = false)
        {
            // Visibility is only touched when the state changes or force is set. The buttons and
            // first-item panel are shown only in the collapsed state, and the list view only when
            // extended.
            if (isExtended != extend || force)
            {
                isExtended = extend;
                adWatchButton.SetActive(!isExtended);
                extendButton.SetActive(!isExtended);
                firstItemParent.SetActive(!isExtended);
                listViewShopItem.SetActive(isExtended);
            }
        }

        private void AddFirstItem(List<ShopItemSlot> list)
        {
            GameObject currentItem = PrefabPool.Spawn("Town/CoinShopItemParent", firstItemParent, null, false);
            // The new row goes to sibling index childCount - 2, clamped at 0. With four children
            // it moves to index 2, ahead of the last child.
            currentItem.transform.SetSiblingIndex(Mathf.Max(0, firstItemParent.childCount - 2));
            currentItem.transform.SetLocalPositionXY(0, 0);
            // Pooled objects can come back faded from the removal tween, so alpha is reset to 1.
            currentItem.GetComponent<CanvasGroup>().alpha = 1;
            currentItem.SetActive(true);
            ListViewShopItemComponent component = currentItem.GetComponent<ListViewShopItemComponent>();
            component.SetData(new ListViewShopItemDescription() { ShopItems = list });
            firstItemList.Add(currentItem);
        }

        private void PlayTutorial()
        {
            // Arrows from an earlier run are released first, so repeated calls never stack arrows.
            if (tutorialArrow)
            {
                PrefabPool.Despawn(tutorialArrow, true);
                tutorialArrow = null;
            }
            if (tutorialArrow2)
            {
                PrefabPool.Despawn(tutorialArrow2, true);
                tutorialArrow2 = null;
            }

            if (!IsCoinShopTutorial())
            {
                // Outside the coin shop tutorial, an arrow beside the ad button appears only if
                // the ad hint isn't cleared and the coin shop ad is available. It sits 100 to the
                // right and is turned 180 degrees.
                if (Tutorial.IsCleared(COINSHOP_AD) == false && adModule.IsAvailable(AdKind.CoinShop) == true)
                {
                    tutorialArrow2 = PrefabPool.Spawn("UI/TutorialArrow", adWatchButton.transform, "Arrow", false);
                    tutorialArrow2.SetActive(true);
                    tutorialArrow2.transform.RectTransform().anchoredPosition = new Vector2(100, 0);
                    tutorialArrow2.transform.localRotation = Quaternion.identity;
                    tutorialArrow2.transform.Rotate(Vector3.forward, 180);
                }
                return;
            }

            // During the tutorial, the arrow sits 100 above the extend button and is turned -90
            // degrees. The character is then shown, and its Shown message fills the bubble.
            tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", extendButton.transform, "Arrow", false);
            tutorialArrow.SetActive(true);
            tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0, 100);
            tutorialArrow.transform.localRotation = Quaternion.identity;
            tutorialArrow.transform.Rotate(Vector3.forward, -90);

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();
            infoBubble = new InfoBubble();
            infoBubble.Setup();

            new UICharacterEffect.Show()
            {
                ShowLeftForce = true,
                ShowRight = false,
                LeftCharacterId = "jamie",
                LeftAnimation = CharacterAnimation.AnimType.Talking1,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
            }.Dispatch(null);
        }

        private void FinishTutorial()
        {
            // Only the coin shop tutorial step is cleaned up and reported as finished, so calls at
            // other times do nothing.
            if (IsCoinShopTutorial())
            {
                CleanupTutorial();
                new TownTutorial.FinishCall() { Kind = TownTutorial.Kind.CoinShopEnter }.Dispatch(null);
            }
        }
        private bool IsCoinShopTutorial()
        {
            return TownTutorial.GetCurrentKind() == TownTutorial.Kind.CoinShopEnter;
        }
        private void ClearBubble()
        {
            if (infoBubble != null)
            {
                infoBubble.Cleanup();
                infoBubble = null;
            }
        }
        /// <summary>
        /// Releases the extend arrow, bubble and character. The ad arrow is handled separately.
        /// </summary>
        private void CleanupTutorial()
        {
            Smart.Cleanup(ref tutorialArrow);
            ClearBubble();
            if (uiCharacterEffect != null)
            {
                uiCharacterEffect.Cleanup();
                uiCharacterEffect = null;
            }
        }

        private void EnableAdWatchButton(bool enable)
        {
            // The button counts as available only when enabled and the ad module reports
            // availability. adWatchLoaded is refreshed only in that case, so it may keep an older
            // value otherwise.
            adWatchAvailable = enable && adModule.IsAvailable(AdKind.CoinShop);
            if (adWatchAvailable)
            {
                adWatchLoaded = adModule.Load(AdKind.CoinShop);
            }
            // The on icon needs both availability and a loaded ad. The timer background shows only
            // while disabled.
            tvOff.SetActive(!adWatchAvailable || !adWatchLoaded);
            tvOn.SetActive(adWatchAvailable && adWatchLoaded);
            timerBg.SetActive(!enable);
        }

        private void CheckAndRunTimer()
        {
            // Any running countdown is stopped first, so two timer chores never update the text at
            // once.
            Smart.Cleanup(ref timerChore);

            DateTime watchTime = adModule.GetNextWatchTime(AdKind.CoinShop);
            if (timeModule.ClockTime < watchTime)
            {
                EnableAdWatchButton(false);
                timerChore = Chore.Execute(TimerChore);
            }
            else
            {
                EnableAdWatchButton(true);
            }
        }

        private bool UpdateTime()
        {
            DateTime watchTime = adModule.GetNextWatchTime(AdKind.CoinShop);
            if (timeModule.ClockTime < watchTime)
            {
                TimeSpan timeSpan = watchTime - timeModule.ClockTime;
                // A negative span or one over 30 days is shown as zero rather than as its real
                // length.
                if (timeSpan.Ticks < 0 || 30 < timeSpan.TotalDays)
                {
                    timeSpan = TimeSpan.Zero;
                }
                timerText.SetText(I18N.GetLocalizedTimeSpan(timeSpan));
                return true;
            }
            return false;
        }

        private IEnumerator TimerChore()
        {
            // Updates the text every game second, and once the watch time has passed, enables the
            // button and stops.
            while (true)
            {
                if (UpdateTime() == false)
                {
                    EnableAdWatchButton(true);
                    yield break;
                }
                yield return WaitFor.GameSeconds(1);
            }
        }

        private IEnumerator ExtendChore()
        {
            // The buttons are hidden before the tween so they can't be pressed during it. The
            // panels swap and the list fills only after every row has flown out.
            isExtended = true;
            extendButton.SetActive(!isExtended);
            adWatchButton.SetActive(!isExtended);

            yield return RemoveFirstShopItems();

            firstItemParent.SetActive(!isExtended);
            listViewShopItem.SetActive(isExtended);
            SetupExtendedDialog();
        }

        private IEnumerator RemoveFirstShopItems()
        {
            List<TweenAnimation.Data> animDataList = new List<TweenAnimation.Data>();
            for (int i = 0; i < firstItemList.Count; i++)
            {
                GameObject shopItem = firstItemList[i];
                GameObject go = shopItem;
                RectTransform tr = shopItem.transform.RectTransform();
                CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();

                TweenAnimation.Data animData = new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineIn,
                    RectTr = tr,
                    CanvasGroup = canvasGroup,
                    PositionFrom = tr.localPosition,
                    PositionTo = tr.localPosition - new Vector3(0, -1000, 0),
                    AlphaFrom = canvasGroup.alpha,
                    AlphaTo = 0,
                    Duration = 0.45f,
                    Delay = 0.04f * i
                };

                animDataList.Add(animData);
            }

            yield return TweenAnimation.Play(animDataList);
        }
    }
}
