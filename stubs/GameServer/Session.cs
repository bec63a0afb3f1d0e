// Stand-in for the game server's handling of one client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Melvezo;
using MT.Common;
using MT.Protocol;
using Newtonsoft.Json;
using SilvervineServerEngine;

namespace GameServer
{
    /// <summary>
    /// Reads each request (by its type signature), answers it from the player's record and writes
    /// the reply. Everything but a login needs a logged-in player. Reports already taken (by
    /// PostReportId) are answered without being applied again. Pay requests are refused: there is
    /// no store here to take a payment from.
    /// </summary>
    public class Session
    {
        static readonly MTProtocol protocol = new MTProtocol();
        static readonly Dictionary<int, Type> types = protocol.Entries.Values.ToDictionary(e => e.TypeSignature, e => e.Type);

        /// <summary>
        /// Coins of the ad units whose reward is coins (CoinShopAdUnit, TodoListAdUnit, MailBoxAdUnit).
        /// </summary>
        static readonly Dictionary<AdKind, int> AdCoins = new Dictionary<AdKind, int>()
        {
            { AdKind.CoinShop, 50 }, { AdKind.TodoList, 50 }, { AdKind.MailBox, 50 },
        };

        readonly PlayerBook book;
        Player player;

        public Session(PlayerBook book)
        {
            this.book = book;
        }

        public void Run(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        int signature;
                        var body = SSEClient.ReadFrame(stream, out signature);
                        Type type;
                        if (body == null || !types.TryGetValue(signature, out type))
                            return;
                        var req = MTSerializeRoutine.DeserializeReq(new BinaryReader(new MemoryStream(body)), (RequestBase)Activator.CreateInstance(type));
                        lock (book)
                        {
                            ((SuccessRequestBase)req).Success = req is LoginReq login ? Login(login) : player != null && Answer(req);
                            if (player != null)
                                book.Save();
                        }
                        var reply = new MemoryStream();
                        MTSerializeRoutine.SerializeRep(new BinaryWriter(reply), req);
                        SSEClient.WriteFrame(stream, signature, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        bool Login(LoginReq req)
        {
            req.ServerName = "local";
            req.ServerTime = DateTime.UtcNow;
            int versionOrder = VersionString.NumberCompare(new VersionString(req.ProtocolVersion ?? "0"), new VersionString(protocol.Version));
            string signature = protocol.Entries.Values.Aggregate(0, (sum, e) => unchecked(sum + e.FieldSignature)).ToString();
            if (versionOrder < 0)
                req.Result = LoginResult.UpdateRequired;
            else if (versionOrder > 0 || book.Maintenance)
                req.Result = LoginResult.Maintenance;
            else if (req.ProtocolFieldSignature != signature)
                req.Result = LoginResult.ProtocolFieldSignatureInvalid;
            else if (string.IsNullOrEmpty(req.LoginKey))
                req.Result = LoginResult.ParameterInvalid;
            if (req.Result != LoginResult.None)
                return true;

            Player found;
            req.IsNewUser = !book.Players.TryGetValue(req.LoginKey, out found);
            if (req.IsNewUser)
            {
                found = new Player() { UserId = ++book.LastUserId, LoginKey = req.LoginKey };
                book.Players.Add(req.LoginKey, found);
            }
            if (DateTime.UtcNow < found.BlockedUntilUtc)
            {
                req.Result = LoginResult.Blocked;
                req.Message = found.BlockedUntilUtc.ToString("o") + "|" + found.BlockReason;
                return true;
            }
            player = found;
            req.Result = LoginResult.OK;
            req.UserId = player.UserId;
            req.SnsId = player.SnsId;
            return true;
        }

        bool Answer(RequestBase req)
        {
            var report = req as PostReportReq;
            bool isNew = report != null && player.LastPostReportId < report.PostReportId;
            if (isNew)
                player.LastPostReportId = report.PostReportId;

            switch (req)
            {
                case SyncReqV3 r:
                    r.LastPostReportId = player.LastPostReportId;
                    r.PayItems = book.PayItems.Concat(EventSchedule.PayItems()).ToList();
                    r.StageAdjustRows = new List<StageAdjustRow>();
                    r.StageFixRows = new List<StageFixRow>();
                    r.EventInfos = EventSchedule.Events(DateTime.UtcNow, book.Events);
                    r.SpecialOffers = EventSchedule.SpecialOffers(DateTime.UtcNow);
                    r.MainStageNumber = player.MainStageNumber;
                    r.MainStageLimit = book.MainStageLimit;
                    r.RepeatStageGroup = player.MainStageNumber > book.MainStageLimit ? book.RepeatStageGroup : null;
                    r.TotalItems = TotalItems();
                    r.SnsId = player.SnsId;
                    r.Friends = Mailbox.Friends(book, player);
                    r.Mails = Mailbox.Mails(player);
                    r.InAppPayInfo = new InAppPayInfo() { BoughtIds = player.BoughtIds };
                    r.DailyRewardSolid = player.DailyReward;
                    return true;
                case StageStartedReqV2 r:
                    if (isNew) Remove(r.UsedItems);
                    r.TotalItems = TotalItems();
                    return true;
                case StageStartedReqV3 r:
                    if (isNew) Remove(r.UsedItems);
                    r.TotalItems = TotalItems();
                    return true;
                case ItemUsedReq r:
                    if (isNew) Remove(r.UsedItems);
                    r.TotalItems = TotalItems();
                    return true;
                case StagePlayResultReqV2 r:
                    if (isNew && r.IsCleared)
                    {
                        Add(ServerItemType.Coin, r.RewardCoin);
                        if (r.Kind == StageKind.Main && r.StageNumber == player.MainStageNumber)
                        {
                            player.MainStageNumber++;
                            Add(ServerItemType.Star, 1);
                        }
                    }
                    r.TotalCoinCount = Count(ServerItemType.Coin);
                    r.TotalStarCount = Count(ServerItemType.Star);
                    r.TotalEventTicketCount = Count(ServerItemType.EventTicket);
                    return true;
                case StarUsedReq r:
                    if (isNew) Add(ServerItemType.Star, -r.UsedStarCount);
                    r.TotalStarCount = Count(ServerItemType.Star);
                    return true;
                case CostumeBoughtReq r:
                    if (isNew) PayCostume(r.CoinCost, r.EventTicketCost);
                    r.TotalCoinCount = Count(ServerItemType.Coin);
                    r.TotalEventTicketCount = Count(ServerItemType.EventTicket);
                    return true;
                case CostumeBoughtReqV2 r:
                    if (isNew) PayCostume(r.CoinCost, r.EventTicketCost);
                    r.TotalCoinCount = Count(ServerItemType.Coin);
                    r.TotalEventTicketCount = Count(ServerItemType.EventTicket);
                    return true;
                case StoryRewardedReq r:
                    if (isNew) Add(r.RewardedItems);
                    r.TotalItems = TotalItems();
                    return true;
                case EventRewardedReq r:
                    if (isNew) Add(r.RewardedItems);
                    r.TotalItems = TotalItems();
                    return true;
                case AdRewardedReq r:
                    if (isNew) Add(r.RewardedItems);
                    r.TotalItems = TotalItems();
                    return true;
                case AdWatchedReq r:
                    r.TotalCoinCount = Count(ServerItemType.Coin);
                    return true;
                case AdWatchedReqV2 r:
                    int adCoin;
                    if (isNew && AdCoins.TryGetValue(r.Kind, out adCoin))
                        Add(ServerItemType.Coin, adCoin);
                    r.TotalCoinCount = Count(ServerItemType.Coin);
                    return true;
                case PhotoStudioPlayedReq _:
                case EventHappened _:
                case ReportPayFailReq _:
                case CheckOfferwallReq _:
                    return true;
                case SendHeartAskingMailsReq r:
                    Mailbox.Send(book, player, r.ReceiverIds, MailType.HeartAsking);
                    return true;
                case SendHeartMailsReq r:
                    Mailbox.Send(book, player, r.ReceiverIds, MailType.Heart);
                    return true;
                case ProbeSolidTimestampsReq r:
                    r.StoryTimestamp = SolidTimestamp<StorySolid>();
                    r.StoryCharacterTimestamp = SolidTimestamp<StoryCharacterSolid>();
                    r.StoryPropTimestamp = SolidTimestamp<StoryPropSolid>();
                    r.CostumeTimestamp = SolidTimestamp<CostumeSolid>();
                    r.StashTimestamp = SolidTimestamp<StashSolid>();
                    return true;
                case PurchaseReq r:
                    return Purchase(r);
                case FirstDailyRewardReq r:
                    r.Result = DailyReward(r.LocalTime, true, out r.DayNumber, out r.GainedItems);
                    r.Solid = player.DailyReward;
                    return r.Result == DailyRewardReqResult.OK;
                case BasicDailyRewardReq r:
                    r.Result = DailyReward(r.LocalTime, false, out r.DayNumber, out r.GainedItems);
                    r.Table = player.DailyReward.BasicRewardTable;
                    r.Solid = player.DailyReward;
                    return r.Result == DailyRewardReqResult.OK;
                case PreparePayReq r:
                    return book.PayItems.Concat(EventSchedule.PayItems()).Any(i => i.ProductId == r.ProductId);
                case PayReq r:
                    r.Result = r.ToyBillingInfo == null ? PayReqResult.InvalidParameter : PayReqResult.StampInvalid;
                    return false;
                case RestoredPayReq r:
                    r.Result = RestoredPayResult.OK;
                    r.RestoredProductIds = new List<string>();
                    r.VariedItems = new List<ServerItem>();
                    r.InAppPayInfo = new InAppPayInfo() { BoughtIds = player.BoughtIds };
                    return true;
                case CancelMembershipReq r:
                    book.Players.Remove(player.LoginKey);
                    r.AccountState = AccountState.Deleted;
                    return true;
                case RegisterFriendsReq r:
                    player.SnsId = r.SnsId ?? player.SnsId;
                    r.Friends = Mailbox.Friends(book, player);
                    return true;
                case FetchMailsReq r:
                    r.Mails = Mailbox.Mails(player);
                    return true;
                case TakeMailsReq r:
                    r.GainedItems = new List<ServerItem>();
                    r.TakenResults = Mailbox.Take(player, r.MailIds, r.GainedItems);
                    Add(r.GainedItems);
                    return true;
                case ConsoleCommandReq r:
                    r.Code = r.CommandLine == "usercount" ? 0 : -1;
                    r.Output = r.Code == 0 ? book.Players.Count.ToString() : "unknown command: " + r.CommandLine;
                    return true;
                case DevAddItemReq r:
                    Add(new List<ServerItem>() { r.Item });
                    r.TotalItems = TotalItems();
                    return true;
                case DevSetItemReq r:
                    Add(r.Item.Type, r.Item.Count - Count(r.Item.Type));
                    r.TotalItems = TotalItems();
                    return true;
                case DevSetStageReq r:
                    player.MainStageNumber = r.StageNumber;
                    return true;
                case DevSetAttendanceTimeReq r:
                    if (r.IsFirstDailyReward)
                        player.DailyReward.LastFirstRewardTimestamp = r.Time;
                    else
                    {
                        player.DailyReward.LastBasicRewardTimestamp = r.Time;
                        player.DailyReward.BasicRewardTable = r.Table;
                    }
                    player.DailyReward.Timestamp = DateTime.UtcNow;
                    return true;
                case DevResetPlayRecordReq _:
                    player.Items.Clear();
                    player.MainStageNumber = 1;
                    player.DailyReward = new DailyRewardSolid();
                    return true;
            }
            return AnswerSolid(req);
        }

        /// <summary>
        /// Download and upload of the storage backups, whose Solid field is of the solid's type.
        /// </summary>
        bool AnswerSolid(RequestBase req)
        {
            var field = req.GetType().GetField("Solid");
            if (field == null)
                return false;
            var key = field.FieldType.Name;
            if (req.GetType().BaseType.GetGenericTypeDefinition() == typeof(UploadSolidReq<>))
            {
                player.Solids[key] = JsonConvert.SerializeObject(field.GetValue(req));
                return true;
            }
            string json;
            field.SetValue(req, player.Solids.TryGetValue(key, out json) ? JsonConvert.DeserializeObject(json, field.FieldType) : Activator.CreateInstance(field.FieldType));
            return true;
        }

        DateTime SolidTimestamp<T>()
        {
            string json;
            return player.Solids.TryGetValue(typeof(T).Name, out json) ? (DateTime)typeof(T).GetField("Timestamp").GetValue(JsonConvert.DeserializeObject<T>(json)) : DateTime.MinValue;
        }

        List<ServerItem> TotalItems()
        {
            return player.Items.Select(pair => ServerItem.NewStackable(pair.Key, pair.Value)).ToList();
        }

        int Count(ServerItemType type)
        {
            int count;
            return player.Items.TryGetValue(type, out count) ? count : 0;
        }

        /// <summary>
        /// Paid and free coins count as coins; hearts, costumes and timed items are the client's.
        /// </summary>
        void Add(ServerItemType type, int count)
        {
            if (type == ServerItemType.FreeCoin || type == ServerItemType.CashCoin)
                type = ServerItemType.Coin;
            if (type == ServerItemType.Heart || type == ServerItemType.Costume || type == ServerItemType.None || ServerItemTypeUtil.IsTimeLimited(type))
                return;
            player.Items[type] = Count(type) + count;
        }

        void Add(List<ServerItem> items)
        {
            foreach (var item in items ?? new List<ServerItem>())
                Add(item.Type, item.Count);
        }

        void Remove(List<ServerItem> items)
        {
            foreach (var item in items ?? new List<ServerItem>())
                Add(item.Type, -item.Count);
        }

        /// <summary>
        /// Takes the price in coins; a booster or item kind also gives one of it. Hearts, battery
        /// and moves are the client's to add.
        /// </summary>
        bool Purchase(PurchaseReq req)
        {
            int price;
            if (!book.Prices.TryGetValue(req.Kind, out price) || Count(ServerItemType.Coin) < price)
                return false;
            Add(ServerItemType.Coin, -price);
            ServerItemType item;
            if (Enum.TryParse(req.Kind == PurchaseKind.Scissor ? "Scissors" : req.Kind.ToString(), out item))
                Add(item, 1);
            req.TotalItems = TotalItems();
            return true;
        }

        /// <summary>
        /// One reward a calendar day (the player's local date, which may not stray a day from the
        /// server's): the first-week table runs to its end once, the basic table goes round.
        /// </summary>
        DailyRewardReqResult DailyReward(DateTime localTime, bool isFirst, out int day, out List<ServerItem> gained)
        {
            var solid = player.DailyReward;
            day = 0;
            gained = new List<ServerItem>();
            if (DateTime.UtcNow.AddDays(1) < localTime)
                return DailyRewardReqResult.FutureDate;
            if (localTime < DateTime.UtcNow.AddDays(-1))
                return DailyRewardReqResult.PastDate;
            var last = isFirst ? solid.LastFirstRewardTimestamp : solid.LastBasicRewardTimestamp;
            if (localTime.Date <= last.Date)
                return DailyRewardReqResult.AlreadyRewarded;
            day = (isFirst ? solid.LastFirstRewardDayNumber : solid.LastBasicRewardDayNumber) + 1;
            var items = DailyRewardTable.Find(isFirst ? "New" : solid.BasicRewardTable.ToString(), day);
            if (items == null && !isFirst)
                items = DailyRewardTable.Find(solid.BasicRewardTable.ToString(), day = 1);
            if (items == null)
                return DailyRewardReqResult.Finished;
            if (isFirst)
            {
                solid.LastFirstRewardDayNumber = day;
                solid.MaxFirstRewardDayNumberInPast = Math.Max(solid.MaxFirstRewardDayNumberInPast, day);
                solid.LastFirstRewardTimestamp = localTime;
            }
            else
            {
                solid.LastBasicRewardDayNumber = day;
                solid.LastBasicRewardTimestamp = localTime;
            }
            solid.Timestamp = DateTime.UtcNow;
            Add(items);
            gained = items;
            return DailyRewardReqResult.OK;
        }

        void PayCostume(int coin, int eventTicket)
        {
            Add(ServerItemType.Coin, -coin);
            Add(ServerItemType.EventTicket, -eventTicket);
        }
    }
}
