using Melvezo;
using MT.Common;
using MT.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace MT
{
    /// <summary>
    /// 의상구매 다이얼로그
    /// </summary>
    public class CostumeBuyDialog : Dialog
    {
        /// <summary>
        /// 구매동의 메시지
        /// </summary>
        protected Text DescText;

        /// <summary>
        /// 리스트 Content 부모
        /// </summary>
        protected RectTransform ContentTr;

        /// <summary>
        /// 코인 마크 이미지
        /// </summary>
        protected RectTransform GoldIcon;

        /// <summary>
        /// 입장권 마크 이미지
        /// </summary>
        protected RectTransform EventTicketIcon;

        /// <summary>
        /// 코인 개수 텍스트
        /// </summary>
        protected Text OkButtonGoldValueText;

        /// <summary>
        /// 입장권 개수 텍스트
        /// </summary>
        protected Text OkButtonEventTicketValueText;

        /// <summary>
        /// 의상 구매 확인창 아이템 뷰
        /// </summary>
        private List<CostumeItemView> itemViews = new List<CostumeItemView>();

        /// <summary>
        /// prefab 이름
        /// </summary>
        public override string PrefabName
        {
            get { return "UI/CostumeBuyDialog"; }
        }
        /// <summary>
        /// 구매시킬 의상 정보
        /// </summary>
        public List<CostumeItem> CostumeItems { get; protected set; }

        /// <summary>
        /// 구매 가격 정보
        /// </summary>
        public CostumeSalePrice TotalPrice { get; protected set; }

        /// <summary>
        /// 셋업했을 때 실행되는 함수.
        /// </summary>
        /// <param name="parentTr">부모 transform</param>
        /// <returns></returns>
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            DescText = Tr.FindChildByPath<Text>("DescText");
            ContentTr = Tr.FindChildByPath<RectTransform>("Scroll View/Content");
            // These references must be found before SetDescText and SetPurchaseButton run, since
            // both write to them.
            GoldIcon = Tr.FindChildByPath<RectTransform>("OkButton/GoldIcon");
            EventTicketIcon = Tr.FindChildByPath<RectTransform>("OkButton/EventTicketIcon");
            OkButtonGoldValueText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            OkButtonEventTicketValueText = Tr.FindChildByPath<Text>("OkButton/EventTicketValueText");
            SetDescText();
            SetPurchaseButton();

            foreach (CostumeItem costumeItme in CostumeItems)
            {
                // Every item is shown in the Collected state. The dialog registers itself as the
                // receiver of each view.
                CostumeItemView costumeItemView = EntityPool<CostumeItemView>.Spawn(ContentTr, costumeItme, CostumeState.Collected);
                costumeItemView.Receiver = this;
                itemViews.Add(costumeItemView);
            }

            return true;
        }

        /// <summary>
        /// 정리할 때 실행되는 함수.
        /// </summary>
        protected override void OnCleanup()
        {
            // The pooled item views are released before the base cleanup.
            Smart.Cleanup(ref itemViews);
            base.OnCleanup();
        }

        /// <summary>
        /// OK 버튼 핸들러
        /// </summary>
        /// <param name="msg"></param>
        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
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
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// 의상 구매 다이얼로그 얻는 함수.
        /// </summary>
        /// <param name="costumeItmes">구매할 의상 목록</param>
        /// <param name="totalPrice">구매 금액 정보</param>
        /// <param name="options">Dialog의 옵션</param>
        /// <returns>CostumeBuyDialog 객체</returns>
        public static CostumeBuyDialog Show(List<CostumeItem> costumeItmes, CostumeSalePrice totalPrice, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            // CostumeItems and TotalPrice must be set before DialogModule.Show, because OnSetup
            // reads both of them.
            CostumeBuyDialog dialog = new CostumeBuyDialog();
            dialog.CostumeItems = costumeItmes;
            dialog.TotalPrice = totalPrice;
            dialog.Options = options;
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary>
        /// 의상 구매 다이얼로그(1개) 얻는 함수.
        /// </summary>
        /// <param name="costumeItme">구매할 의상</param>
        /// <param name="totalPrice">구매 금액 정보</param>
        /// <param name="options">Dialog의 옵션</param>
        /// <returns>CostumeBuyDialog 객체</returns>
        public static CostumeBuyDialog Show(CostumeItem costumeItme, CostumeSalePrice totalPrice, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            CostumeBuyDialog dialog = new CostumeBuyDialog();
            // A single item is wrapped in a new list, so OnSetup and SetDescText treat it the same
            // way as the list overload and select the one-item text.
            dialog.CostumeItems = new List<CostumeItem>();
            dialog.CostumeItems.Add(costumeItme);
            dialog.TotalPrice = totalPrice;
            dialog.Options = options;
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary>
        /// 구매 가능 문구 설정
        /// </summary>
        private void SetDescText()
        {
            // Which price parts are shown depends on which amounts are positive. When there is no
            // gold, the ticket branch is used, even if the ticket amount is also zero.
            if (0 < TotalPrice.Gold && 0 < TotalPrice.EventTicket)
            {
                DescText.SetText(string.Format(I18N.GetText("desc_buyCostumesCoinTicket"), TotalPrice.Gold, TotalPrice.EventTicket));
            }
            else if (0 < TotalPrice.Gold)
            {
                // The single-item and multi-item texts differ only in wording. Both take the gold
                // amount as argument 0.
                DescText.SetText(string.Format(CostumeItems.Count == 1 ? I18N.GetText("desc_buyCostumeOne") : I18N.GetText("desc_buyCostumes") , TotalPrice.Gold));
            }
            else
            {
                DescText.SetText(string.Format(CostumeItems.Count == 1 ? I18N.GetText("desc_buyCostumeOneTicket") : I18N.GetText("desc_buyCostumesTicket") , TotalPrice.EventTicket));
            }
        }

        /// <summary>
        /// 구매 버튼 설정
        /// </summary>
        private void SetPurchaseButton()
        {
            // The icon and value visibility here mirrors the branches in SetDescText, so the
            // button and the message always show the same currencies.
            if (0 < TotalPrice.Gold && 0 < TotalPrice.EventTicket)
            {
                GoldIcon.SetActive(true);
                OkButtonGoldValueText.SetActive(true);
                OkButtonGoldValueText.SetText(TotalPrice.Gold.ToString());

                EventTicketIcon.SetActive(true);
                OkButtonEventTicketValueText.SetActive(true);
                OkButtonEventTicketValueText.SetText(TotalPrice.EventTicket.ToString());
            }
            else if (0 < TotalPrice.Gold)
            {
                GoldIcon.SetActive(true);
                OkButtonGoldValueText.SetActive(true);
                OkButtonGoldValueText.SetText(TotalPrice.Gold.ToString());

                EventTicketIcon.SetActive(false);
                OkButtonEventTicketValueText.SetActive(false);
            }
            else
            {
                // This is the ticket-only case, which is also reached when both amounts are zero.
                // The gold parts are hidden in this case.
                EventTicketIcon.SetActive(true);
                OkButtonEventTicketValueText.SetActive(true);
                OkButtonEventTicketValueText.SetText(TotalPrice.EventTicket.ToString());

                GoldIcon.SetActive(false);
                OkButtonGoldValueText.SetActive(false);
            }
        }
    }
}
