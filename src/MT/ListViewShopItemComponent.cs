/*
 * Lays out one shop row that holds one or two item cards and plays an entrance tween for it.
 * SetData clears the row, fills it from the description's slots and starts EnterTween as a Chore.
 * Clear undoes all of that: it stops the tween, despawns the cards and hides the row.
 * ListViewShopItem clears each of its components before the base list clears, and the cache and
 * scroll callbacks also route into Clear.
 */
using MT.View.UI;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using MT.Model;
using MT.Common;
using Melvezo;

namespace MT
{
    public class ListViewShopItem : ListViewCustom<ListViewShopItemComponent, ListViewShopItemDescription>
    {
        bool isInited = false;
        public override void Init()
        {
            // Keeps base.Init from running more than once.
            if (isInited) return;
            isInited = true;

            base.Init();
        }
        public override void Clear()
        {
            // Each component despawns its pooled cards before the base list clears.
            foreach (ListViewShopItemComponent listViewShopItemComponent in components)
            {
                listViewShopItemComponent.Clear();
            }
            base.Clear();
        }
    }

    public class ListViewShopItemComponent : ListViewItem, IViewData<ListViewShopItemDescription>
    {
        [SerializeField] public RectTransform CenterSlot;

        [SerializeField] public List<RectTransform> DuelSlot = new List<RectTransform>();

        /// <summary>
        /// doEnterTween comes from the data; tweened records that the entrance has already played,
        /// and only MovedToCache resets it.
        /// </summary>
        bool doEnterTween;
        bool tweened;
        Chore enterTween;
        Vector3 originalPos;

        private List<ShopItemSlot> itemsData = new List<ShopItemSlot>();
        private List<ShopItemComponent> shopItems = new List<ShopItemComponent>();

        public void SetData(ListViewShopItemDescription item)
        {
            // A null item leaves the row unchanged.
            if (null != item)
            {
                Clear();
                itemsData.AddRange(item.ShopItems);

                // The row stays hidden until EnterTween activates it after waiting one update.
                transform.SetActive(false);
                doEnterTween = item.DoEnterTween;
                ApplyItemData();

                enterTween = Chore.Execute(EnterTween);
                // Clear restores this position if the tween is still running.
                originalPos = transform.localPosition; 
            }
        }
        public void Clear()
        {
            // When the tween is cut short, the row position and opacity are restored before the
            // chore is cleaned up.
            if (enterTween != null && enterTween.IsExecuting)
            {
                transform.localPosition = originalPos;
                GetComponent<CanvasGroup>().alpha = 1f;
            }
            Smart.Cleanup(ref enterTween);
            // Children are detached from the slots before the cards go back to the pool.
            CenterSlot.DetachChildren();
            foreach (var item in DuelSlot)
            {
                item.DetachChildren();
            }
            foreach (ShopItemComponent item in shopItems)
            {
                item.CleanUp();
                PrefabPool.Despawn(item.gameObject, true);
            }
            itemsData.Clear();
            shopItems.Clear();

            transform.SetActive(false);
        }

        bool IsPackage(PayItemRow row)
        {
            // A row counts as a package when any of its four item counts is nonzero.
            if (0 == row.RocketAndButterfly && 0 == row.Bomb && 0 == row.Cube &&
                0 == row.Eraser)
                return false;
            return true;
        }
        void AddShopItemComponent(ShopItemSlot item, Transform parent)
        {
            var itemObject = AddPrefab(item, parent);
            itemObject.SetActive(true);
            itemObject.transform.localScale = Vector3.one;
            ShopItemComponent itemComponent = itemObject.GetComponent<ShopItemComponent>();
            itemComponent.Setup(item);
            shopItems.Add(itemComponent);
        }

        void ApplyItemData()
        {
            // One slot goes to CenterSlot, and two go to DuelSlot 0 and 1; any other count adds no
            // cards. itemsData is emptied afterwards, so the cards are tracked only in shopItems.
            if (1 == itemsData.Count)
            {
                AddShopItemComponent(itemsData[0], CenterSlot);
            }
            else if (2 == itemsData.Count)
            {
                for (int i = 0; i < itemsData.Count; i++)
                {
                    AddShopItemComponent(itemsData[i], DuelSlot[i]);
                }
            }
            itemsData.Clear();
        }

        GameObject AddPrefab(ShopItemSlot item, Transform parent)
        {
            // A Normal slot resolves to Town/CoinShopPackage or Town/CoinShopItem depending on
            // IsPackage; every other type appends its enum name to Town/CoinShop.
            return PrefabPool.Spawn("Town/CoinShop" + 
                (ShopItemType.Normal == item.ShopItemType? (IsPackage(item.Row)? "Package" : "Item") : item.ShopItemType.ToString()), 
                parent.transform);
        }

        System.Collections.IEnumerator EnterTween()
        {
            // Waits one update, then shows the row.
            yield return WaitFor.Update();

            this.transform.SetActive(true);

            // Plays at most once per component, until MovedToCache resets tweened.
            if (doEnterTween && !tweened)
            {
                tweened = true;

                var targetCanvasGroup = GetComponent<CanvasGroup>();
                targetCanvasGroup.alpha = 0f;

                var dataList = new List<TweenAnimation.Data>();
                foreach (var shopItem in shopItems)
                {
                    var targetRectTr = shopItem.RectTransform();

                    // Subtracting (0, -1000, 0) starts each card 1000 units above its place, and
                    // it slides down while the shared row CanvasGroup fades in over 0.45 s. The
                    // delay grows with the row Index: Index 3 waits (3 - 1) * 0.03 = 0.06 s.
                    dataList.Add(
                        new TweenAnimation.Data { 
                            AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Alpha,
                            EasingFunc = Easing.SineOut,
                            RectTr = targetRectTr,
                            CanvasGroup = targetCanvasGroup,
                            PositionFrom = targetRectTr.localPosition - new Vector3(0, -1000f, 0),
                            PositionTo = targetRectTr.localPosition,
                            AlphaFrom = 0,
                            AlphaTo = 1,
                            Duration = 0.45f,
                            Delay = (this.Index - 1) * 0.03f
                        });
                }

                yield return TweenAnimation.Play(dataList);
            }
        }
        /// <summary>
        /// Resets tweened so a cached component plays its entrance again when it is reused;
        /// OnMovedByScroll only clears.
        /// </summary>
        public override void MovedToCache()
        {
            Clear();
            tweened = false;
        }

        public override void OnMovedByScroll()
        {
            Clear();
        }
    }

    public class ShopItemSlot
    {
        public PayItemRow Row;
        public BillingModule.PayItemArgs PayItemArgs;
        public ToyProductInfo Product;
        public bool SpecialBg;
        public ShopItemType ShopItemType;
        public SpecialOfferModule.SpecialOfferArgs SpecialOfferArgs;
    }
    public class ListViewShopItemDescription
    {
        public bool DoEnterTween;

        public List<ShopItemSlot> ShopItems = new List<ShopItemSlot>();

        public void Clear()
        {
            ShopItems.Clear();
        }
    }
}
