/*
 * Keeps two inventories: Client, changed at once by every gain or spend, and Server, changed only
 * from server replies. Post stamps each report with a rising id, appends it to
 * SyncStorage.Requests, saves, and calls Flush. SendChore sends the head of the queue first and
 * stops at the first failure, so later reports wait behind it. Each successful reply updates
 * Server through TakeTotals, and once the queue is empty Server is copied over Client. A sync
 * reply drops queued reports up to the server's last id, or all of them if the server name
 * changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// Reports what the player gains and spends. Each report changes the shown counts at once,
    /// waits in SyncStorage (saved) and goes to the server in order while it is open; the server's
    /// totals are taken once none is left. Reports the server already has (by PostReportId) are
    /// dropped at sync, and so are those kept for another server.
    /// </summary>
    public class SyncReportModule : Module
    {
        public class ServerSwapped : MessageBase
        {
        }

        public class ShopItemListUpdated : MessageBase
        {
            public List<PayItemRow> PayItems;
            public List<SpecialOfferRow> SpecialOffers;
        }

        public class PreparePayReq : SuccessRequestBase
        {
            public string ProductId;
            public int IntArg1;
        }

        public class PayReq : SuccessRequestBase
        {
            public string ItemId;
            public ToyBillingInfo ToyBillingInfo;
            public ToyProductInfo ToyProductInfo;
            public PayReqResult Result;
        }

        public class RestoredPayReq : SuccessRequestBase
        {
            public List<string> RestoredProductIds;
            public RestoredPayResult Result;
        }

        [Injection] ServerModule serverModule;

        long lastPostReportId;
        bool isSending;

        static Inventory Client => SyncResources.Inventory.Client;

        public void StartStage(StageData stageData, List<ServerItem> consume, List<ServerItem> booster, Heart.State heart)
        {
            var info = stageData.PlayInfo;
            // Items come off Client before the report is queued, so the shown count drops even
            // before the server replies.
            Client.Remove(consume);
            Post(new StageStartedReqV3()
            {
                Kind = info.Kind, StageNumber = info.StageNumber, Partner = info.Partner, UsedItems = consume, AppliedItems = booster,
                HeartCount = heart.Count, IsInfiniteHeart = heart.InfiniteStatus,
            });
        }

        /// <summary>
        /// Clearing the main stage to play moves it on and gives a star.
        /// </summary>
        public void FinishStage(StageData stageData, bool success, bool giveUp, float progress, int turn, int actionCount, int exchangeCount, int reward, Heart.State heart)
        {
            var info = stageData.PlayInfo;
            if (success)
            {
                Client.Coin += reward;
                // Only clearing the current main stage moves progress on: replaying stage 5 while
                // StageNumber is 8 gives coins but no star.
                if (info.Kind == StageKind.Main && info.StageNumber == Client.StageNumber)
                {
                    Client.StageNumber++;
                    Client.Star++;
                }
            }
            Post(new StagePlayResultReqV2()
            {
                Kind = info.Kind, StageNumber = info.StageNumber, IsHardStage = info.IsDifficultStage(), Partner = info.Partner,
                IsCleared = success, IsGiveUp = giveUp, TurnUsed = turn, TurnLeft = actionCount, RewardCoin = reward,
                ObjectiveProgress = progress, ContinueCount = exchangeCount, HeartCount = heart.Count, IsInfiniteHeart = heart.InfiniteStatus,
            });
        }

        public void GainEventReward(string rewardId, ServerItem item)
        {
            GainEventReward(rewardId, new List<ServerItem>() { item });
        }

        /// <summary>
        /// The reward's server items; its costumes are collected by the caller.
        /// </summary>
        public void GainEventReward(string rewardId, MT.Model.EventRewardDB.Item reward)
        {
            GainEventReward(rewardId, reward.ServerItems);
        }

        public void GainEventReward(string rewardId, List<ServerItem> items)
        {
            Client.Add(items);
            Post(new EventRewardedReq() { RewardId = rewardId, RewardedItems = items });
        }

        public void GainAdReward(string adType, List<ServerItem> items)
        {
            Client.Add(items);
            // ClockTime is the device's local time, unlike TimestampUtc, which Post sets.
            Post(new AdRewardedReq() { AdType = adType, ClockTime = DateTime.Now, RewardedItems = items });
        }

        public void GainStoryReward(string rewardId, List<ServerItem> items)
        {
            Client.Add(items);
            Post(new StoryRewardedReq() { RewardId = rewardId, RewardedItems = items });
        }

        /// <summary>
        /// False, and nothing bought, when the coins or tickets do not cover the price.
        /// </summary>
        public bool BuyCostume(string uniqueKey, CostumeSalePrice price)
        {
            // Both costs are checked before either is taken off, so coins are never spent without
            // the tickets.
            if (Client.Coin < price.Gold || Client.EventTicket < price.EventTicket)
                return false;
            Client.Coin -= price.Gold;
            Client.EventTicket -= price.EventTicket;
            Post(new CostumeBoughtReqV2() { CostumeKey = uniqueKey, CoinCost = price.Gold, EventTicketCost = price.EventTicket, IsRewardedByAd = price.Advertisement });
            return true;
        }

        public void UseItem(ServerItem item)
        {
            Client.Remove(item);
            Post(new ItemUsedReq() { UsedItems = new List<ServerItem>() { item } });
        }

        public void UseStar(int count)
        {
            Client.Star -= count;
            Post(new StarUsedReq() { UsedStarCount = count });
        }

        public void ReportAdWatching(int tier, AdKind kind)
        {
            // Nothing changes on Client here; the reply's coin total reaches Server through
            // TakeTotals.
            Post(new AdWatchedReqV2() { UserAdTier = tier, Kind = kind });
        }

        public void ReportPhotoStudioPlayed(int group, int prevPhase, int phase, int prevLevel, int level, bool isCleared)
        {
            Post(new PhotoStudioPlayedReq() { Group = group, PrevPhase = prevPhase, Phase = phase, PrevLevel = prevLevel, Level = level, IsCleared = isCleared });
        }

        public void ReportReviewAskEvent(ABTestType type, string reason, ReviewAskResult result)
        {
            // Args holds the three values joined by commas in this order.
            Post(new EventHappened() { EventName = "ReviewAsk", Args = type + "," + reason + "," + result });
        }

        /// <summary>
        /// Sent at once and not kept: a failure report is of no use later.
        /// </summary>
        public void ReportPayFail(string reason, string productId, string productName, string localizedPrice, string market)
        {
            // Request sends it directly, so it gets no PostReportId and is not resent.
            new ReportPayFailReq() { Reason = reason, ProductId = productId, ProductName = productName, LocalizedPrice = localizedPrice, Market = market }.Request();
        }

        void Post(PostReportReq req)
        {
            // Ticks keep ids rising across restarts, before the server's last id is known.
            lastPostReportId = Math.Max(lastPostReportId + 1, DateTime.UtcNow.Ticks);
            // If the last id was 100 and Ticks now reads 90, the next id is 101; if Ticks reads
            // 500, it is 500.
            req.PostReportId = lastPostReportId;
            req.TimestampUtc = DateTime.UtcNow;
            // The report is saved before any send, so it survives a restart and goes out on a
            // later Flush.
            SyncStorage.Requests.Add(req);
            StorageModule.Save<SyncStorage>();
            Flush();
        }

        void Flush()
        {
            // isSending keeps to one SendChore at a time; reports added meanwhile are picked up by
            // its loop.
            if (!isSending && serverModule.IsOpened && SyncStorage.Requests.Count > 0)
                Chore.Execute(SendChore());
        }

        IEnumerator SendChore()
        {
            isSending = true;
            // The loop ends when the queue empties, the server closes or a reply fails, and a
            // failed report stays at the head for the next Flush.
            while (serverModule.IsOpened && SyncStorage.Requests.Count > 0)
            {
                var req = SyncStorage.Requests[0];
                yield return WaitFor.Reply(req);
                if (!req.Success)
                    break;
                // Removal is by reference, so it does nothing if a sync reply already dropped this
                // report during the wait.
                SyncStorage.Requests.Remove(req);
                StorageModule.Save<SyncStorage>();
                TakeTotals(req);
            }
            isSending = false;
            // Server is copied to Client only when nothing is pending, so unsent gains and spends
            // stay in the shown counts.
            if (SyncStorage.Requests.Count == 0)
                SyncResources.Inventory.CopyServerToClient();
        }

        static void TakeTotals(PostReportReq req)
        {
            var server = SyncResources.Inventory.Server;
            List<ServerItem> items = null;
            // Each reply type carries the server's totals after that report, and only the fields
            // it carries are written to Server.
            switch (req)
            {
                case StageStartedReqV2 r: items = r.TotalItems; break;
                case StageStartedReqV3 r: items = r.TotalItems; break;
                case ItemUsedReq r: items = r.TotalItems; break;
                case StoryRewardedReq r: items = r.TotalItems; break;
                case EventRewardedReq r: items = r.TotalItems; break;
                case AdRewardedReq r: items = r.TotalItems; break;
                case StagePlayResultReqV2 r:
                    server.Coin = r.TotalCoinCount;
                    server.Star = r.TotalStarCount;
                    server.EventTicket = r.TotalEventTicketCount;
                    // This mirrors the client's advance in FinishStage, so the server copy reaches
                    // the same StageNumber.
                    if (r.IsCleared && r.Kind == StageKind.Main && r.StageNumber == server.StageNumber)
                        server.StageNumber++;
                    break;
                case StarUsedReq r: server.Star = r.TotalStarCount; break;
                case CostumeBoughtReq r: server.Coin = r.TotalCoinCount; server.EventTicket = r.TotalEventTicketCount; break;
                case CostumeBoughtReqV2 r: server.Coin = r.TotalCoinCount; server.EventTicket = r.TotalEventTicketCount; break;
                case AdWatchedReq r: server.Coin = r.TotalCoinCount; break;
                case AdWatchedReqV2 r: server.Coin = r.TotalCoinCount; break;
            }
            if (items != null)
                server.Set(items);
        }

        [ReplyHandler]
        void Handler(SyncReqV3 req)
        {
            if (!req.Success)
                return;
            // A stored name that differs from the current server drops the whole queue and sends
            // ServerSwapped, while an empty stored name counts as no server yet.
            if (!string.IsNullOrEmpty(SyncStorage.ServerName) && SyncStorage.ServerName != serverModule.ServerName)
            {
                SyncStorage.Requests.Clear();
                new ServerSwapped().Dispatch();
            }
            SyncStorage.ServerName = serverModule.ServerName;
            // Reports at or below the server's last id have been received already, and null
            // entries are removed too.
            SyncStorage.Requests.RemoveAll(r => r == null || r.PostReportId <= req.LastPostReportId);
            StorageModule.Save<SyncStorage>();
            // Raising the local id keeps new reports above the server's last one, even when the
            // device clock is behind.
            lastPostReportId = Math.Max(lastPostReportId, req.LastPostReportId);
            SyncResources.Apply(req);
            // Null lists from the server reach listeners as empty ones.
            new ShopItemListUpdated() { PayItems = req.PayItems ?? new List<PayItemRow>(), SpecialOffers = req.SpecialOffers ?? new List<SpecialOfferRow>() }.Dispatch();
        }

        [ReplyHandler]
        void Handler(FirstDailyRewardReq req)
        {
            if (req.Success)
                TakeGained(req.GainedItems);
        }

        [ReplyHandler]
        void Handler(BasicDailyRewardReq req)
        {
            if (req.Success)
                TakeGained(req.GainedItems);
        }

        /// <summary>
        /// Items the server gave: shown at once; timed items count on the client alone.
        /// </summary>
        static void TakeGained(List<ServerItem> items)
        {
            if (items == null)
                return;
            Client.Add(items);
            SyncResources.Inventory.Server.Add(items.FindAll(i => !ServerItemTypeUtil.IsTimeLimited(i.Type)));
        }

        [Handler]
        void Handler(ServerModule.Opened msg)
        {
            Flush();
        }

        [RequestHandler]
        IEnumerator Handler(PreparePayReq req)
        {
            var prepare = new Protocol.PreparePayReq() { ProductId = req.ProductId, IntArg1 = req.IntArg1 };
            yield return WaitFor.Reply(prepare);
            // The server's success is only passed through; nothing is stored.
            req.ReplyResult(prepare.Success);
        }

        [RequestHandler]
        IEnumerator Handler(PayReq req)
        {
            var pay = new Protocol.PayReq() { ItemId = req.ItemId, ToyBillingInfo = req.ToyBillingInfo, ToyProductInfo = req.ToyProductInfo };
            yield return WaitFor.Reply(pay);
            // Result is copied even on failure, so the caller can read why the payment failed.
            req.Result = pay.Result;
            if (pay.Success)
                TakePayment(pay.VariedItems, pay.InAppPayInfo);
            req.ReplyResult(pay.Success);
        }

        [RequestHandler]
        IEnumerator Handler(RestoredPayReq req)
        {
            var restore = new Protocol.RestoredPayReq();
            yield return WaitFor.Reply(restore);
            req.Result = restore.Result;
            req.RestoredProductIds = restore.RestoredProductIds;
            if (restore.Success)
                TakePayment(restore.VariedItems, restore.InAppPayInfo);
            req.ReplyResult(restore.Success);
        }

        /// <summary>
        /// VariedItems are the new totals of what the payment changed.
        /// </summary>
        void TakePayment(List<ServerItem> variedItems, InAppPayInfo payInfo)
        {
            if (variedItems != null)
                SyncResources.Inventory.Server.Set(variedItems);
            if (payInfo != null)
                SyncResources.InAppPayInfo = payInfo;
            // As in SendChore, Client takes Server's values only when no report is pending.
            if (SyncStorage.Requests.Count == 0)
                SyncResources.Inventory.CopyServerToClient();
        }
    }
}
