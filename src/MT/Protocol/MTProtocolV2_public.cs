/*
 * Defines the message set of a client-server protocol. The MTProtocol constructor registers each
 * concrete message type with a direction and two integer values, and the classes below declare
 * each message's fields, with Reply-marked fields kept apart from unmarked ones. Most requests
 * derive from SuccessRequestBase. Requests that report a client action go through PostReportReq,
 * which adds an id and a UTC timestamp, and solid transfers go through the generic
 * DownloadSolidReq and UploadSolidReq bases. Those three bases are never registered themselves,
 * and Echo is the one message registered for both directions.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using SSE;
using MT.Common;

namespace MT.Protocol
{
	public class MTProtocol : SSEProtocol
	{
		/// <summary>
		/// A class declared below but left out of this list is not registered by this constructor.
		/// Each direction passed here matches the class attribute: ToServer classes use
		/// MessageDirection.ToServer, and the BiDir Echo uses Both.
		/// </summary>
		public MTProtocol()
		{
			Add(typeof(LoginReq), MessageDirection.ToServer, -428710538, 483547199);
			Add(typeof(CancelMembershipReq), MessageDirection.ToServer, 1689688812, -702254431);
			Add(typeof(SyncReqV3), MessageDirection.ToServer, -805202861, 1854204389);
			Add(typeof(ProbeSolidTimestampsReq), MessageDirection.ToServer, -1753578918, -270142486);
			// Each Download and Upload request for the same solid type passes the same second
			// value, for example -185157538 for both DownloadStorySolidReq and
			// UploadStorySolidReq, so the second value is not unique per type.
			Add(typeof(DownloadStorySolidReq), MessageDirection.ToServer, 1854035645, -185157538);
			Add(typeof(DownloadStoryCharacterSolidReq), MessageDirection.ToServer, -2113358948, 653860666);
			Add(typeof(DownloadStoryPropSolidReq), MessageDirection.ToServer, -1862540138, -2019900019);
			Add(typeof(DownloadCostumeSolidReq), MessageDirection.ToServer, -1584602797, -1297238811);
			Add(typeof(DownloadStashSolidReq), MessageDirection.ToServer, 547091184, 703385837);
			Add(typeof(UploadStorySolidReq), MessageDirection.ToServer, 1258718643, -185157538);
			Add(typeof(UploadStoryCharacterSolidReq), MessageDirection.ToServer, 266262627, 653860666);
			Add(typeof(UploadStoryPropSolidReq), MessageDirection.ToServer, 2032715708, -2019900019);
			Add(typeof(UploadCostumeSolidReq), MessageDirection.ToServer, -1619288110, -1297238811);
			Add(typeof(UploadStashSolidReq), MessageDirection.ToServer, -2133421933, 703385837);
			// StageStartedReqV2 and StageStartedReqV3 declare identical fields and share their
			// second value, and both are registered side by side.
			Add(typeof(StageStartedReqV2), MessageDirection.ToServer, 931646762, -1097324656);
			Add(typeof(StageStartedReqV3), MessageDirection.ToServer, 947498337, -1097324656);
			Add(typeof(ItemUsedReq), MessageDirection.ToServer, 1402974131, -1654833901);
			Add(typeof(StagePlayResultReqV2), MessageDirection.ToServer, 1243646220, 272805232);
			Add(typeof(StarUsedReq), MessageDirection.ToServer, -247213719, -1528282716);
			Add(typeof(CostumeBoughtReq), MessageDirection.ToServer, 951749789, 1366341385);
			Add(typeof(CostumeBoughtReqV2), MessageDirection.ToServer, 546327468, -1587056834);
			Add(typeof(StoryRewardedReq), MessageDirection.ToServer, -1296901719, -1671949861);
			Add(typeof(EventRewardedReq), MessageDirection.ToServer, -1669755090, -1404189877);
			Add(typeof(AdRewardedReq), MessageDirection.ToServer, 1903215358, -1359459554);
			Add(typeof(PhotoStudioPlayedReq), MessageDirection.ToServer, -75421793, 818971643);
			Add(typeof(AdWatchedReq), MessageDirection.ToServer, -763829854, -307379904);
			Add(typeof(AdWatchedReqV2), MessageDirection.ToServer, 1774724120, -1650099045);
			Add(typeof(EventHappened), MessageDirection.ToServer, 1164309919, -925393861);
			Add(typeof(RegisterFriendsReq), MessageDirection.ToServer, -224816070, 452726559);
			Add(typeof(FetchMailsReq), MessageDirection.ToServer, -361675101, 129712113);
			Add(typeof(TakeMailsReq), MessageDirection.ToServer, 1776010759, 473333922);
			// SendHeartAskingMailsReq and SendHeartMailsReq each carry only ReceiverIds and share
			// their second value.
			Add(typeof(SendHeartAskingMailsReq), MessageDirection.ToServer, 1225736140, 2099595411);
			Add(typeof(SendHeartMailsReq), MessageDirection.ToServer, 591747549, 2099595411);
			Add(typeof(PreparePayReq), MessageDirection.ToServer, -982718763, -1774573790);
			Add(typeof(PayReq), MessageDirection.ToServer, 2072852185, 796509642);
			Add(typeof(RestoredPayReq), MessageDirection.ToServer, -1030093737, 119739336);
			Add(typeof(ReportPayFailReq), MessageDirection.ToServer, 1830850863, 384370650);
			Add(typeof(PurchaseReq), MessageDirection.ToServer, -233969991, 1383860939);
			Add(typeof(PurchaseCostumeReq), MessageDirection.ToServer, 2106981069, 976157991);
			Add(typeof(FirstDailyRewardReq), MessageDirection.ToServer, -454240511, -896834291);
			Add(typeof(BasicDailyRewardReq), MessageDirection.ToServer, -2025028931, -766770071);
			// CheckOfferwallReq and DevResetPlayRecordReq declare no fields of their own, and they
			// are the only registrations with 0 as the second value.
			Add(typeof(CheckOfferwallReq), MessageDirection.ToServer, -325751893, 0);
			Add(typeof(ConsoleCommandReq), MessageDirection.ToServer, -1853719040, -1022640251);
			// DevAddItemReq and DevSetItemReq have the same shape, one ServerItem in and
			// TotalItems in reply, and share their second value.
			Add(typeof(DevAddItemReq), MessageDirection.ToServer, 1705323959, -1393250699);
			Add(typeof(DevSetItemReq), MessageDirection.ToServer, 1433314339, -1393250699);
			Add(typeof(DevSetStageReq), MessageDirection.ToServer, 804502661, -1878057900);
			Add(typeof(DevResetPlayRecordReq), MessageDirection.ToServer, -436052157, 0);
			Add(typeof(DevSetAttendanceTimeReq), MessageDirection.ToServer, 818956824, -362722246);
			Add(typeof(Echo), MessageDirection.Both, -1356588425, 1435477335);
		}

		public override string GameName => "MT";
		/// <summary>
		/// Version is a fixed string returned through the SSEProtocol override, separate from the
		/// ClientVersion and ProtocolVersion strings that LoginReq carries.
		/// </summary>
		public override string Version => "0.082.01";
	}

	/// <summary>
	/// The request side carries account keys and tokens, an AccountLink, market, locale and device
	/// details, the client's ClockTime and HeartCount. The reply side returns a LoginResult, the
	/// server name and time, flags for a new user and a recommended update, and the user id.
	/// </summary>
	[ToServer]
	public class LoginReq : SuccessRequestBase
	{
		public string ClientVersion;

		public string ProtocolVersion;

		public string LoginKey;

		public string UserName;

		public string Secret;

		public string NpToken;

		public string NpaCode;

		public AccountLink AccountLink;

		public string Market;

		public string Country;

		public string CountryCode;

		public string Locale;

		public LangCode LangCode;

		public string OS;

		public string Device;

		public string Ip;

		public string AdId;

		public DateTime ClockTime;

		public int HeartCount;

		public string ProtocolFieldSignature;

		[Reply]
		public LoginResult Result;

		[Reply]
		public string ServerName;

		[Reply]
		public DateTime ServerTime;

		[Reply]
		public bool IsNewUser;

		[Reply]
		public bool IsUpdatedRecommended;

		[Reply]
		public long UserId;

		[Reply]
		public string SnsId;

		[Reply]
		public string Message;
	}

	/// <summary>
	/// Carries no request fields of its own, and the only reply is the resulting AccountState.
	/// </summary>
	[ToServer]
	public class CancelMembershipReq : SuccessRequestBase
	{
		[Reply]
		public AccountState AccountState;
	}

	/// <summary>
	/// Declares no request fields; every field is a reply, giving a full snapshot of stage tables,
	/// events, offers, items, friends, mails, in-app payment state and daily rewards. EventInfos
	/// uses EventInfoRowV2, whose UtcBegin and ClockBegin convert Begin and End differently
	/// depending on IsClockTime.
	/// </summary>
	[ToServer]
	public class SyncReqV3 : SuccessRequestBase
	{
		[Reply]
		public long LastPostReportId;

		[Reply]
		public List<PayItemRow> PayItems;

		[Reply]
		public List<StageAdjustRow> StageAdjustRows;

		[Reply]
		public List<StageFixRow> StageFixRows;

		[Reply]
		public List<EventInfoRowV2> EventInfos;

		[Reply]
		public List<SpecialOfferRow> SpecialOffers;

		[Reply]
		public int MainStageNumber;

		[Reply]
		public int MainStageLimit;

		// it can be null or one of 'Hard', 'Free', 'Stamina'
		[Reply]
		public string RepeatStageGroup;

		[Reply]
		public List<ServerItem> TotalItems;

		[Reply]
		public string SnsId;

		[Reply]
		public List<Friend> Friends;

		[Reply]
		public List<Mail> Mails;

		[Reply]
		public InAppPayInfo InAppPayInfo;

		[Reply]
		public DailyRewardSolid DailyRewardSolid;
	}

	/// <summary>
	/// The client sends counts of its local story and costume state. The reply gives, for each of
	/// the five solid types that the Download and Upload requests transfer, a timestamp, and for
	/// four of them also an Obsoleted flag.
	/// </summary>
	[ToServer]
	public class ProbeSolidTimestampsReq : SuccessRequestBase
	{
		public int StoryCurrentAreaNumber;

		public int StoryCurrentDayNumber;

		public int StoryCompletedDayQuestCount;

		public int StoryQuestGroupCount;

		public int StoryCharacterUnlockInfoCount;

		public int StoryPropChangeHistoryCount;

		public int CostumeWearCount;

		public int CostumeCollectCount;

		public int SeenCostumeCount;

		[Reply]
		public bool StorySolidObsoleted;

		[Reply]
		public DateTime StoryTimestamp;

		[Reply]
		public bool StoryCharacterSolidObsoleted;

		[Reply]
		public DateTime StoryCharacterTimestamp;

		[Reply]
		public bool StoryPropSolidObsoleted;

		[Reply]
		public DateTime StoryPropTimestamp;

		[Reply]
		public bool CostumeSolidObsoleted;

		[Reply]
		public DateTime CostumeTimestamp;

		/// <summary>
		/// Unlike the four solids above, the stash has only a timestamp and no Obsoleted flag.
		/// </summary>
		[Reply]
		public DateTime StashTimestamp;
	}

	/// <summary>
	/// Solid is a Reply field here, while UploadSolidReq marks it as a plain request field. The
	/// five Download and five Upload subclasses each close T over the same five solid types and add
	/// no fields.
	/// </summary>
	public class DownloadSolidReq<T> : SuccessRequestBase
	{
		[Reply]
		public T Solid;
	}

	public class UploadSolidReq<T> : SuccessRequestBase
	{
		public T Solid;
	}

	[ToServer]
	public class DownloadStorySolidReq : DownloadSolidReq<StorySolid>
	{
	}

	[ToServer]
	public class DownloadStoryCharacterSolidReq : DownloadSolidReq<StoryCharacterSolid>
	{
	}

	[ToServer]
	public class DownloadStoryPropSolidReq : DownloadSolidReq<StoryPropSolid>
	{
	}

	[ToServer]
	public class DownloadCostumeSolidReq : DownloadSolidReq<CostumeSolid>
	{
	}

	[ToServer]
	public class DownloadStashSolidReq : DownloadSolidReq<StashSolid>
	{
	}

	[ToServer]
	public class UploadStorySolidReq : UploadSolidReq<StorySolid>
	{
	}

	[ToServer]
	public class UploadStoryCharacterSolidReq : UploadSolidReq<StoryCharacterSolid>
	{
	}

	[ToServer]
	public class UploadStoryPropSolidReq : UploadSolidReq<StoryPropSolid>
	{
	}

	[ToServer]
	public class UploadCostumeSolidReq : UploadSolidReq<CostumeSolid>
	{
	}

	[ToServer]
	public class UploadStashSolidReq : UploadSolidReq<StashSolid>
	{
	}

	/// <summary>
	/// Base class for the fourteen registered report requests. It adds PostReportId and
	/// TimestampUtc to SuccessRequestBase and carries no ToServer attribute, so it is used only
	/// through its subclasses.
	/// </summary>
	public class PostReportReq : SuccessRequestBase
	{
		// common
		public long PostReportId;

		/// <summary>
		/// Nothing here checks the DateTime.Kind, unlike EventInfoRowV2's clock methods, which
		/// throw on a wrong kind.
		/// </summary>
		public DateTime TimestampUtc;
	}

	[ToServer]
	public class StageStartedReqV2 : PostReportReq
	{
		// common between request and result

		// spc, tmg
		public StageKind Kind;

		public int StageNumber;

		// because there are hard stages
		public PartnerCharacter Partner;

		/// <summary>
		/// UsedItems and AppliedItems are sent as two separate lists, and the reply comes back as a
		/// single TotalItems list.
		/// </summary>
		public List<ServerItem> UsedItems;

		public List<ServerItem> AppliedItems;

		public int HeartCount;

		public bool IsInfiniteHeart;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// Field for field the same as StageStartedReqV2, and it differs only in the values it is
	/// registered with.
	/// </summary>
	[ToServer]
	public class StageStartedReqV3 : PostReportReq
	{
		// common between request and result

		// spc, tmg
		public StageKind Kind;

		public int StageNumber;

		// because there are hard stages
		public PartnerCharacter Partner;

		public List<ServerItem> UsedItems;

		public List<ServerItem> AppliedItems;

		public int HeartCount;

		public bool IsInfiniteHeart;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	[ToServer]
	public class ItemUsedReq : PostReportReq
	{
		public List<ServerItem> UsedItems;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// The reply returns three separate integer totals for coins, stars and event tickets, rather
	/// than a TotalItems list like the stage-start requests.
	/// </summary>
	[ToServer]
	public class StagePlayResultReqV2 : PostReportReq
	{
		// common between request and result

		// spc, tmg
		public StageKind Kind;

		public int StageNumber;

		public bool IsHardStage;

		// because there are hard stages
		public PartnerCharacter Partner;

		public bool IsCleared;

		public bool IsGiveUp;

		public int TurnUsed;

		public int TurnLeft;

		public int RewardCoin;

		public float ObjectiveProgress;

		public int ContinueCount;

		public int HeartCount;

		public bool IsInfiniteHeart;

		[Reply]
		public int TotalCoinCount;

		[Reply]
		public int TotalStarCount;

		[Reply]
		public int TotalEventTicketCount;
	}

	[ToServer]
	public class StarUsedReq : PostReportReq
	{
		public int UsedStarCount;

		[Reply]
		public int TotalStarCount;
	}

	/// <summary>
	/// Both a coin cost and an event-ticket cost are sent, and the reply returns both totals.
	/// </summary>
	[ToServer]
	public class CostumeBoughtReq : PostReportReq
	{
		// key of table Costume
		public string CostumeKey;

		public int CoinCost;

		public int EventTicketCost;

		[Reply]
		public int TotalCoinCount;

		[Reply]
		public int TotalEventTicketCount;
	}

	/// <summary>
	/// Identical to CostumeBoughtReq apart from the added IsRewardedByAd flag.
	/// </summary>
	[ToServer]
	public class CostumeBoughtReqV2 : PostReportReq
	{
		public string CostumeKey;

		public int CoinCost;

		public int EventTicketCost;

		public bool IsRewardedByAd;

		[Reply]
		public int TotalCoinCount;

		[Reply]
		public int TotalEventTicketCount;
	}

	[ToServer]
	public class StoryRewardedReq : PostReportReq
	{
		public string RewardId;

		public List<ServerItem> RewardedItems;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// Identical in shape to StoryRewardedReq apart from the added RewardBundleId.
	/// </summary>
	[ToServer]
	public class EventRewardedReq : PostReportReq
	{
		public string RewardId;

		public string RewardBundleId;

		public List<ServerItem> RewardedItems;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// Carries a ClockTime, as LoginReq does, next to the TimestampUtc inherited from
	/// PostReportReq.
	/// </summary>
	[ToServer]
	public class AdRewardedReq : PostReportReq
	{
		public string AdType;

		public DateTime ClockTime;

		public List<ServerItem> RewardedItems;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends each previous phase and level together with the new phase and level, and declares no
	/// reply fields.
	/// </summary>
	[ToServer]
	public class PhotoStudioPlayedReq : PostReportReq
	{
		public int Group;

		public int PrevPhase;

		public int PrevLevel;

		public int Phase;

		public int Level;

		public bool IsCleared;
	}

	[ToServer]
	public class AdWatchedReq : PostReportReq
	{
		public AdKind Kind;

		[Reply]
		public int TotalCoinCount;
	}

	/// <summary>
	/// Identical to AdWatchedReq apart from the added integer UserAdTier.
	/// </summary>
	[ToServer]
	public class AdWatchedReqV2 : PostReportReq
	{
		public int UserAdTier;

		public AdKind Kind;

		[Reply]
		public int TotalCoinCount;
	}

	/// <summary>
	/// Sends an event name and free-form argument string and declares no reply fields.
	/// </summary>
	[ToServer]
	public class EventHappened : PostReportReq
	{
		public string EventName;

		public string Args;
	}

	/// <summary>
	/// Sends the SNS id and the friends' Npsn strings, and the reply returns Friend records, which
	/// carry both an Npsn and a numeric UserId.
	/// </summary>
	[ToServer]
	public class RegisterFriendsReq : SuccessRequestBase
	{
		public string SnsId;

		public List<string> FriendNpsns;

		[Reply]
		public List<Friend> Friends;
	}

	[ToServer]
	public class FetchMailsReq : SuccessRequestBase
	{
		[Reply]
		public List<Mail> Mails;
	}

	/// <summary>
	/// MailIds are longs like Mail.Id. TakenResults is keyed by a long, matching MailIds, while
	/// GainedItems is one combined list.
	/// </summary>
	[ToServer]
	public class TakeMailsReq : SuccessRequestBase
	{
		public List<long> MailIds;

		[Reply]
		public List<ServerItem> GainedItems;

		[Reply]
		public Dictionary<long, MailTakenResult> TakenResults;
	}

	/// <summary>
	/// ReceiverIds are longs, the same type as Friend.UserId, and there are no reply fields.
	/// </summary>
	[ToServer]
	public class SendHeartAskingMailsReq : SuccessRequestBase
	{
		public List<long> ReceiverIds;
	}

	[ToServer]
	public class SendHeartMailsReq : SuccessRequestBase
	{
		public List<long> ReceiverIds;
	}

	/// <summary>
	/// Sends a product id and one integer argument, with no reply fields.
	/// </summary>
	[ToServer]
	public class PreparePayReq : SuccessRequestBase
	{
		public string ProductId;

		public int IntArg1;
	}

	/// <summary>
	/// The reply returns a result code, the changed items and the full InAppPayInfo, whose
	/// BoughtIds set holds product ids.
	/// </summary>
	[ToServer]
	public class PayReq : SuccessRequestBase
	{
		// PayItem.ItemId
		public string ItemId;

		public ToyBillingInfo ToyBillingInfo;

		public ToyProductInfo ToyProductInfo;

		[Reply]
		public PayReqResult Result;

		[Reply]
		public List<ServerItem> VariedItems;

		[Reply]
		public InAppPayInfo InAppPayInfo;
	}

	/// <summary>
	/// Declares no request fields, and its reply holds the restored product ids with the same
	/// VariedItems and InAppPayInfo pair as PayReq.
	/// </summary>
	[ToServer]
	public class RestoredPayReq : SuccessRequestBase
	{
		[Reply]
		public RestoredPayResult Result;

		[Reply]
		public List<string> RestoredProductIds;

		[Reply]
		public List<ServerItem> VariedItems;

		[Reply]
		public InAppPayInfo InAppPayInfo;
	}

	/// <summary>
	/// Sends only descriptive strings and declares no reply fields.
	/// </summary>
	[ToServer]
	public class ReportPayFailReq : SuccessRequestBase
	{
		public string Reason;

		public string ProductId;

		public string ProductName;

		public string LocalizedPrice;

		public string Market;
	}

	[ToServer]
	public class PurchaseReq : SuccessRequestBase
	{
		// Kind of the PurchaseRow
		public PurchaseKind Kind;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// For two costumes priced 100 and 250, TotalPrice should be 350.
	/// </summary>
	[ToServer]
	public class PurchaseCostumeReq : SuccessRequestBase
	{
		public List<CostumeItem> Costumes;

		// should match with the sum of Costumes' Prices. for validity check.
		public int TotalPrice;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends the client's LocalTime, and the reply returns a result, the day number, the gained
	/// items and the updated DailyRewardSolid.
	/// </summary>
	[ToServer]
	public class FirstDailyRewardReq : SuccessRequestBase
	{
		public DateTime LocalTime;

		[Reply]
		public DailyRewardReqResult Result;

		[Reply]
		public int DayNumber;

		[Reply]
		public List<ServerItem> GainedItems;

		[Reply]
		public DailyRewardSolid Solid;
	}

	/// <summary>
	/// Same as FirstDailyRewardReq, except the reply also includes a BasicDailyRewardTable.
	/// </summary>
	[ToServer]
	public class BasicDailyRewardReq : SuccessRequestBase
	{
		public DateTime LocalTime;

		[Reply]
		public DailyRewardReqResult Result;

		[Reply]
		public BasicDailyRewardTable Table;

		[Reply]
		public int DayNumber;

		[Reply]
		public List<ServerItem> GainedItems;

		[Reply]
		public DailyRewardSolid Solid;
	}

	/// <summary>
	/// Declares no fields of its own and carries only what SuccessRequestBase provides.
	/// </summary>
	[ToServer]
	public class CheckOfferwallReq : SuccessRequestBase
	{
	}

	/// <summary>
	/// Sends a single command-line string, and the reply returns an integer code with the output
	/// text.
	/// </summary>
	[ToServer]
	public class ConsoleCommandReq : SuccessRequestBase
	{
		public string CommandLine;

		[Reply]
		public int Code;

		[Reply]
		public string Output;
	}

	[ToServer]
	public class DevAddItemReq : SuccessRequestBase
	{
		public ServerItem Item;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	[ToServer]
	public class DevSetItemReq : SuccessRequestBase
	{
		public ServerItem Item;

		[Reply]
		public List<ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends only a stage number and declares no reply fields.
	/// </summary>
	[ToServer]
	public class DevSetStageReq : SuccessRequestBase
	{
		public int StageNumber;
	}

	[ToServer]
	public class DevResetPlayRecordReq : SuccessRequestBase
	{
	}

	/// <summary>
	/// Carries an IsFirstDailyReward flag and a BasicDailyRewardTable, the same split as
	/// FirstDailyRewardReq and BasicDailyRewardReq, plus the time to set.
	/// </summary>
	[ToServer]
	public class DevSetAttendanceTimeReq : SuccessRequestBase
	{
		public bool IsFirstDailyReward;

		public DateTime Time;

		public BasicDailyRewardTable Table;
	}

	/// <summary>
	/// Derives directly from MessageBase rather than SuccessRequestBase, and its BiDir attribute
	/// matches the MessageDirection.Both registration.
	/// </summary>
	[BiDir]
	public class Echo : MessageBase
	{
		public string Text;
	}
}
