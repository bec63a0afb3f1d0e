/*
 * Handles in-app purchases and purchase restores by coordinating the store wrapper in toyModule
 * with game-server requests sent through SyncReportModule. The shop list arrives through
 * ShopItemListUpdated and is cached along with each item's parsed client arguments. On the first
 * ServerModule.Opened after that, the module requests store product info for every pay item and
 * every PayItemIdTable row, and starts a 2-second timer that releases input if nothing arrives.
 * When product info arrives, the timer is cleaned up and a silent restore runs once, unless the
 * timer already expired. A purchase goes through a server prepare step, the store payment, and
 * then server verification, and InputBlockModule Block and Allow calls bracket the waits.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Melvezo;

using MT.Common;
using MT.Model;
using MT.Protocol;

using UnityEngine;

namespace MT
{
    public class BillingModule : Module
    {
        /// <summary>
        /// Request for a single purchase. PayItem is the input and needs a non-empty ProductId.
        /// ProcessBilling fills ResultType before the reply, and sets ServerResult only once the
        /// server verification step is reached. IntArg1 is copied into the prepare request.
        /// </summary>
        public class PurchaseReq : SuccessRequestBase
        {
            public PayItemRow PayItem;

            public ResultType ResultType;

            public PayReqResult ServerResult;

            public int IntArg1;
        }

        /// <summary>
        /// ProcessDialog becomes BillingRestore's showProcessDialog. It turns on the progress,
        /// failure and not-found dialogs, and raises the store wait from 2 to 5 seconds.
        /// </summary>
        public class RestoreReq : RequestBase
        {
            public bool ProcessDialog;
        }

        /// <summary>
        /// Outcome written into PurchaseReq. Only Success makes the request reply as successful.
        /// </summary>
        public enum ResultType
        {
            Success,

            ItemIdInvalid,

            NotConnectedToServers,

            RestoreItemExists,

            StoreProcessFailed,

            GameServerCheckFailed,
        }

        /// <summary>
        /// Client display settings parsed from a pay item's ArgsForClient key-value line. A missing
        /// key falls back to 0, false or an empty string.
        /// </summary>
        public class PayItemArgs
        {
            public int ShopItemFirst;

            public int ShopItem;

            public int ShopImage;

            public string ShopTag;

            public string Title;

            public bool SpecialBg;

            public int Discount;

            public string DescTextKey;

            public string ViewClone;

            public PayItemArgs(string args)
            {
                var argsLine = new KeyValueLine(args);
                this.ShopItemFirst = argsLine.GetInt("shopItemFirst", 0);
                this.ShopItem = argsLine.GetInt("shopItem", 0);
                this.ShopImage = argsLine.GetInt("shopImage", 0);
                this.ShopTag = argsLine.GetString("shopTag", string.Empty);
                this.Title = argsLine.GetString("title", string.Empty);
                this.SpecialBg = argsLine.GetBool("specialBg", false);
                this.Discount = argsLine.GetInt("discount", 0);
                this.DescTextKey = argsLine.GetString("descTextKey", string.Empty);
                this.ViewClone = argsLine.GetString("viewClone", string.Empty);
            }
        }

        /// <summary>
        /// Null until the first ShopItemListUpdated. Each update replaces it with
        /// msg.PayItems.Clone().
        /// </summary>
        public List<PayItemRow> PayItems;

        /// <summary>
        /// Store product info, appended on every ToyProductInfoUpdated and not cleared in this
        /// module. FindProductById therefore returns the earliest entry with a given id.
        /// </summary>
        public List<ToyProductInfo> ToyProductInfos = new List<ToyProductInfo>();

        /// <summary>
        /// Maps ProductId to parsed args and is rebuilt together with PayItems. Dictionary.Add
        /// throws if the shop list holds the same ProductId twice.
        /// </summary>
        public Dictionary<string, PayItemArgs> PayItemArgsDic = new Dictionary<string, PayItemArgs>();

        /// <summary>
        /// Buffer reused by FindPayItemsByType, so each call overwrites the list the previous call
        /// returned.
        /// </summary>
        private List<PayItemRow> tempPayItems = new List<PayItemRow>();

        [Injection]
        private SyncReportModule syncModule;

        [Injection]
        private ToyModule toyModule;

        [Injection]
        private ServerModule serverModule;

        /// <summary>
        /// Makes the product request and the timeout timer start only once, on the first Opened
        /// message that passes the checks.
        /// </summary>
        private bool isInitialServerOpened;

        /// <summary>
        /// Limits the automatic restore after product info arrives to at most one run.
        /// </summary>
        private bool isInitialRestoreRequested;

        /// <summary>
        /// Set by CheckTimeOut when its wait ran out before product info arrived. A late arrival
        /// then skips the automatic restore.
        /// </summary>
        private bool isTimeOut;

        /// <summary>
        /// Timer started on the first qualifying Opened message and cleaned up when product info
        /// arrives.
        /// </summary>
        [Managed]
        private Chore timeOutChore;

        /// <summary>
        /// Holds the restore coroutine started for a RestoreReq so the handler can yield on it.
        /// </summary>
        [Managed]
        private Chore billingRestoreChore;

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        /// <summary>
        /// Rejects an empty ProductId before any input block or server call. Otherwise it runs
        /// ProcessBilling and replies true only for ResultType.Success.
        /// </summary>
        [RequestHandler(ChoreScheme.Single)]
        private IEnumerator Hander(PurchaseReq req)
        {
            if (req.PayItem.ProductId.IsNullOrEmpty())
            {
                req.ResultType = ResultType.ItemIdInvalid;
                req.ReplyResult(false);
                yield break;
            }

            yield return this.ProcessBilling(req);

            req.ReplyResult(req.ResultType == ResultType.Success);
            Debug.Log(req.ResultType);

            yield break;
        }

        /// <summary>
        /// Runs BillingRestore in the requested dialog mode and replies after it finishes, whatever
        /// the restore outcome.
        /// </summary>
        [RequestHandler(ChoreScheme.Single)]
        private IEnumerator Handler(RestoreReq req)
        {
            this.billingRestoreChore = Chore.Create(this.BillingRestore, req.ProcessDialog);
            yield return this.billingRestoreChore;

            req.Reply();
        }

        /// <summary>
        /// Replaces the cached pay items and rebuilds PayItemArgsDic from each item's
        /// ArgsForClient.
        /// </summary>
        [Handler]
        private void Handler(SyncReportModule.ShopItemListUpdated msg)
        {
            if (this.PayItems != null)
            {
                this.PayItems.Clear();
                this.PayItems = null;
            }

            this.PayItems = msg.PayItems.Clone();

            this.PayItemArgsDic.Clear();
            foreach (var payItem in this.PayItems)
            {
                var payItemArgs = new PayItemArgs(payItem.ArgsForClient);
                this.PayItemArgsDic.Add(payItem.ProductId, payItemArgs);
            }
        }

        [Handler]
        private void Handler(ServerModule.Opened msg)
        {
            // Nothing is requested until the store is logged in, the server is open and a shop
            // list is cached. A later Opened message can therefore still start the request.
            if (this.IsEnabled() == false || this.PayItems == null)
            {
                return;
            }

            if (this.isInitialServerOpened == true)
            {
                return;
            }

            this.isInitialServerOpened = true;

            // Input is released later, either by the timeout callback or by BillingRestore, which
            // calls Allow on every exit.
            InputBlockModule.Block();

            // Shop ProductIds go first, then any PayItemIdTable id not already present. Each id is
            // requested only once.
            var productIds = new List<string>();
            foreach (var item in this.PayItems)
            {
                productIds.Add(item.ProductId);
            }

            // NOTE : 레코드가 PayItem에 없는 경우 처리 안된 상품이 있으면,
            // RequestProduct에 포함되지 않아 ToyProducts.json의 가격 정보를 가져올 수 없어 리스토어 처리 불가.
            foreach (var item in GameDB.PayItemIdTable.Rows)
            {
                if (productIds.Contains(item.ProductId) == false)
                {
                    productIds.Add(item.ProductId);
                }
            }

            this.toyModule.BillingRequestProducts(productIds);

            Action onTimeOut = () =>
            {
                InputBlockModule.Allow();
            };

            // CheckTimeOut counts down 2 seconds. If product info has not come by then, it sets
            // isTimeOut and runs onTimeOut to release input.
            this.timeOutChore = Chore.Execute(this.CheckTimeOut, 2.0f, onTimeOut);
        }

        /// <summary>
        /// Appends the converted store product info and stops the timer. On the first call only, it
        /// runs BillingRestore, but only if the timer had not expired.
        /// </summary>
        [Handler]
        private IEnumerator Handler(ToyModule.ToyProductInfoUpdated msg)
        {
            if (msg.ToyProducts != null)
            {
                foreach (var productInfo in msg.ToyProducts)
                {
                    this.ToyProductInfos.Add(ToToyProductInfo(productInfo));
                }
            }

            Smart.Cleanup(ref this.timeOutChore);

            if (this.isInitialRestoreRequested == false)
            {
                this.isInitialRestoreRequested = true;
                if (this.isTimeOut == false)
                {
                    yield return this.BillingRestore();
                }
            }

            yield break;
        }

        /// <summary>
        /// Static lookup of the registered instance through GameSystem.
        /// </summary>
        public static BillingModule GetModule()
        {
            return GameSystem.FindModule<BillingModule>();
        }

        /// <summary>
        /// True only when both the store login and the server connection are up. It logs which of
        /// the two checks failed.
        /// </summary>
        public bool IsEnabled()
        {
            if (this.toyModule.IsLogined == false)
            {
                Debug.LogFormat("Toy로그인 되어있지 않습니다.");
                return false;
            }

            if (this.serverModule.IsOpened == false)
            {
                Debug.LogFormat("서버에 연결되어있지 않습니다.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search by ProductId. Returns null before the first shop list arrives or when no
        /// item matches.
        /// </summary>
        public PayItemRow FindPayItemById(string id)
        {
            if (this.PayItems == null)
            {
                return null;
            }

            foreach (var item in this.PayItems)
            {
                if (item.ProductId == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public PayItemArgs FindPayItemArgsById(string id)
        {
            if (this.PayItemArgsDic == null)
            {
                return null;
            }

            if (this.PayItemArgsDic.ContainsKey(id))
            {
                return this.PayItemArgsDic[id];
            }

            return null;
        }

        /// <summary>
        /// Matches by substring, so a type of "gem" selects both "gem_10" and "big_gem_50". The
        /// returned list is the shared buffer.
        /// </summary>
        public List<PayItemRow> FindPayItemsByType(string type)
        {
            this.tempPayItems.Clear();

            foreach (var item in this.PayItems)
            {
                if (item.ProductId.Contains(type))
                {
                    this.tempPayItems.Add(item);
                }
            }

            return this.tempPayItems;
        }

        /// <summary>
        /// Linear search over ToyProductInfos. Returns the first entry with the id, or null.
        /// </summary>
        public ToyProductInfo FindProductById(string productId)
        {
            foreach (var item in this.ToyProductInfos)
            {
                if (item.ProductId == productId)
                {
                    return item;
                }
            }

            return null;
        }

        // ==================================================================

        // purchase
        private IEnumerator ProcessBilling(PurchaseReq req)
        {
            // Flow is server prepare, then the store payment on non-Dev player builds, then server
            // verification.
            InputBlockModule.Block();

            var prepareReq = new SyncReportModule.PreparePayReq();
            prepareReq.ProductId = req.PayItem.ProductId;
            prepareReq.IntArg1 = req.IntArg1;
            var sigReq1 = WaitFor.Reply(prepareReq, null);
            yield return sigReq1;
            if (!prepareReq.Success)
            {
                req.ResultType = ResultType.NotConnectedToServers;
                yield break;
            }

            ToyBillingInfo billingInfo = null;
            ToyProductInfo productInfo = null;
            // Editor and Dev-variant builds skip the store entirely and send the server null
            // billing and product info.
            if (UnityPlatform.IsPlayer && !GameSystem.IsConfigCase("Variant", "Dev"))
            {
                if (this.IsEnabled() == false)
                {
                    req.ResultType = ResultType.NotConnectedToServers;
                    yield break;
                }

                // The server UserId is passed to the store together with the ProductId. The
                // coroutine then waits for the next BillingResult message.
                this.toyModule.BillingPayment(this.serverModule.UserId.ToString(), req.PayItem.ProductId);
                var sigReciveResult = WaitFor.Message<ToyModule.BillingResult>(null);
                yield return sigReciveResult;

                // Null Information means the store did not complete the payment, and ErrorCode
                // then decides the result.
                if (sigReciveResult.Message.Information == null)
                {
                    InputBlockModule.Allow();

                    // NOTE : RestoreItemsExist는 StoreProcessFailed보다 구체화된 실패로 표시.
                    if (sigReciveResult.Message.ErrorCode == ToyBillingErrorCode.RestoreItemsExist)
                    {
                        req.ResultType = ResultType.RestoreItemExists;
                        yield break;
                    }
                    else if (sigReciveResult.Message.ErrorCode != ToyBillingErrorCode.UserCancelled)
                    {
                        // A user cancel is not reported. Other errors are reported along with the
                        // store name when product info is known, and all of them end as
                        // StoreProcessFailed.
                        var productInfoForLog = this.FindProductById(req.PayItem.ProductId);
                        if (productInfoForLog != null)
                        {
                            var platformId = UnityPlatform.IsForAndroid ? "PlayStore" : "AppStore";
                            this.syncModule.ReportPayFail(sigReciveResult.Message.ErrorCode.ToString(), productInfoForLog.ProductId, productInfoForLog.ProductId, productInfoForLog.LocalizedPrice, platformId);
                        }
                    }

                    req.ResultType = ResultType.StoreProcessFailed;
                    yield break;
                }

                billingInfo = ToToyBillingInfo(sigReciveResult.Message.Information);
                // The product is looked up by the id the store returned. An id with no product
                // info ends as StoreProcessFailed before the server is contacted.
                productInfo = this.FindProductById(billingInfo.ProductId);
                if (productInfo == null)
                {
                    InputBlockModule.Allow();
                    req.ResultType = ResultType.StoreProcessFailed;
                    yield break;
                }
            }

            var serverReq = new SyncReportModule.PayReq();
            serverReq.ItemId = req.PayItem.Id;
            serverReq.ToyBillingInfo = billingInfo;
            serverReq.ToyProductInfo = productInfo;
            var sigReq2 = WaitFor.Reply(serverReq, null);
            yield return sigReq2;
            InputBlockModule.Allow();

            if (serverReq.Success)
            {
                BasicStorage.LastBillingTime = TimeModule.Now();

                if (UnityPlatform.IsPlayer && !GameSystem.IsConfigCase("Variant", "Dev"))
                {
                    NxAdsModule.TrackingEvent("00_FIRST PURCHASE");
                    // Converts the price from micros. For example, 4990000 micros times 0.000001
                    // gives 4.99 in PriceCurrencyCode.
                    NxAdsModule.TrackingPurchase(productInfo.ProductId, (productInfo.PriceAmountMicros * 0.000001), productInfo.PriceCurrencyCode);
                }
            }

            // GameServerCheckFailed means the store step passed or was skipped, but the server
            // request did not succeed. ServerResult carries the server's result in both cases.
            req.ResultType = (serverReq.Success == true ? ResultType.Success : ResultType.GameServerCheckFailed);
            req.ServerResult = serverReq.Result;
            yield break;
        }

        // restore
        private IEnumerator BillingRestore(bool showProcessDialog = false)
        {
            // Restore flow: the server-side restore runs first, then any ids it restored are
            // shown, then pending store purchases are verified one by one. Every exit path calls
            // Allow.
            if (this.IsEnabled() == false)
            {
                InputBlockModule.Allow();
                yield break;
            }

            // "구매 복구" , "구매정보를 확인하는 중입니다."
            if (showProcessDialog == true)
            {
                // The progress dialog appears only in dialog mode, and before input is blocked.
                yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_processBillingRestore"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            }

            InputBlockModule.Block();

            // Asks the game server for purchases it can restore by itself. On failure, dialog mode
            // shows the server Result code.
            var serverReq = new SyncReportModule.RestoredPayReq();
            var sigReq = WaitFor.Reply(serverReq, null);
            yield return sigReq;
            if (serverReq.Success == false)
            {
                InputBlockModule.Allow();

                if (showProcessDialog == true)
                {
                    // "구매 복구" , "구매 복구에 실패하였습니다. 잠시 후 다시 시도해주세요"
                    yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreFailed") + "\nCODE : " + serverReq.Result.ToString(), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                }
                yield break;
            }

            // Builds one message from the restored ids. Each id adds its store description if
            // known, otherwise the pay item's TotalCoin, otherwise nothing.
            if (serverReq.RestoredProductIds != null && 0 < serverReq.RestoredProductIds.Count)
            {
                InputBlockModule.Allow();

                // "구매 복구" , "구매 복구에 성공하였습니다."
                var descStr = I18N.GetText("dialog_billingRestoreSuccess");

                foreach (var id in serverReq.RestoredProductIds)
                {
                    var productInfo = this.FindProductById(id);
                    if (productInfo != null)
                    {
                        descStr += "\n" + productInfo.LocalizedDescription;
                    }
                    else
                    {
                        var productData = this.FindPayItemById(id);
                        if (productData != null)
                        {
                            descStr += "\nCOIN : " + productData.TotalCoin;
                        }
                    }
                }

                // "구매 복구" , "팝업 메시지"
                yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), descStr, I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            }

            // The store restore runs even when the server restored nothing.
            InputBlockModule.Block();

            this.toyModule.BillingRestore();
            var sigReceive = Melvezo.WaitFor.Messages();
            sigReceive.Kind<ToyModule.BillingRestoreResult>(null);
            // Waits at most 5 seconds in dialog mode and 2 seconds otherwise. On expiry the
            // restore ends without any dialog.
            sigReceive.Expire((showProcessDialog == true ? 5.0f : 2.0f));

            yield return sigReceive;
            if (sigReceive.IsExpired == true)
            {
                InputBlockModule.Allow();
                yield break;
            }

            var msg = sigReceive.GetMessage<ToyModule.BillingRestoreResult>();
            // An empty list means there are no pending store purchases. A null list is handled as
            // a failure.
            if (msg.Informations != null)
            {
                if (0 == msg.Informations.Count)
                {
                    InputBlockModule.Allow();
                    if (showProcessDialog == true)
                    {
                        // "구매 복구" , "구매정보가 존재하지 않습니다."
                        yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreNotExists"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                    }
                    yield break;
                }

                // Each pending purchase is sent to the server in turn, and ids without product
                // info are skipped. Each one shows its own dialog before the next is processed.
                foreach (var info in msg.Informations)
                {
                    var billingInfo = ToToyBillingInfo(info);
                    var productInfo = this.FindProductById(info.ProductId);
                    if (productInfo == null)
                    {
                        continue;
                    }

                    var serverReq2 = new SyncReportModule.PayReq();
                    // ItemId here is the store ProductId, whereas ProcessBilling sends the shop
                    // row Id.
                    serverReq2.ItemId = info.ProductId;
                    serverReq2.ToyBillingInfo = billingInfo;
                    serverReq2.ToyProductInfo = productInfo;
                    var sigReq2 = WaitFor.Reply(serverReq2, null);
                    yield return sigReq2;

                    // Input is released only while the dialog is up and blocked again before the
                    // next purchase.
                    InputBlockModule.Allow();

                    // "구매 복구" , "구매가 복구되었습니다."
                    yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreSuccess") + "\n" + productInfo.LocalizedDescription, I18N.GetText("btn_ok"), DialogOptions.AutoClose);

                    InputBlockModule.Block();
                }

                InputBlockModule.Allow();
            }
            else
            {
                InputBlockModule.Allow();

                if (showProcessDialog == true)
                {
                    // "구매 복구" , "구매 복구에 실패하였습니다. 잠시 후 다시 시도해주세요"
                    yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreFailed"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                }
            }
        }

        /// <summary>
        /// Copies the three store receipt fields into the model type sent in PayReq.
        /// </summary>
        private static ToyBillingInfo ToToyBillingInfo(ToyModule.BillingInformation info)
        {
            var newInfo = new ToyBillingInfo
            {
                ProductId = info.ProductId,
                StampToken = info.StampToken,
                ServicePayload = info.ServicePayload
            };
            return newInfo;
        }

        /// <summary>
        /// Copies the store product fields into the model type kept in ToyProductInfos and sent
        /// with PayReq.
        /// </summary>
        private static ToyProductInfo ToToyProductInfo(ToyModule.ProductInfo info)
        {
            var newInfo = new ToyProductInfo();
            newInfo.ProductId = info.ProductId;
            newInfo.PriceAmountMicros = info.PriceAmountMicros;
            newInfo.LocalizedDescription = info.LocalizedDescription;
            newInfo.LocalizedPrice = info.LocalizedPrice;
            newInfo.LocalizedTitle = info.LocalizedTitle;
            newInfo.PriceCurrencyCode = info.PriceCurrencyCode;
            return newInfo;
        }

        /// <summary>
        /// Counts down using scaled frame delta time. At 60 fps, a 2-second wait takes about 120
        /// frames, and isTimeOut is reset to false at the start.
        /// </summary>
        private IEnumerator CheckTimeOut(float time, Action action)
        {
            this.isTimeOut = false;
            while (0.0f < time)
            {
                time -= Time.deltaTime;

                yield return WaitFor.Update();
            }

            this.isTimeOut = true;
            action();
        }
    }
}
