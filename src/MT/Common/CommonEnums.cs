/*
 * Shared enums and string-constant tables for the MT.Common, MT.Model and MT.Protocol namespaces,
 * plus a haptic enum under MoreMountains.NiceVibrations and an algorithm preference under Murmur.
 * None of it has behavior: meaning lives in each member's number or each constant's text. Enum
 * members without an explicit value count up from the previous one, so inserting a member shifts
 * every later number, while explicitly numbered enums such as the protocol results keep their
 * values when members are added. Consts are compiled into the code that reads them, so a changed
 * string only reaches callers when they are rebuilt.
 */
namespace MT.Common
{
    /// <summary>
    /// Members take 0, 1 and 2 in declaration order; default(ABTestType) is A.
    /// </summary>
    public enum ABTestType
    {
        A,
        B,
        C
    }
    /// <summary>
    /// Unknown is -1, so the zero value is MailBox: a field of this type that is never assigned
    /// reads as MailBox, not Unknown, and a check for Unknown will not catch it.
    /// </summary>
    public enum AdKind
    {
        Unknown = -1,
        /// <summary>
        /// Counting resumes after -1, giving MailBox 0 through DailyReward 10, eleven kinds besides
        /// Unknown.
        /// </summary>
        MailBox,
        TodoList,
        BonusHeart,
        BonusMove,
        DoubleBonusReward,
        BonusBatteryPack,
        LevelContinue,
        CoinShop,
        BonusCostume,
        BonusTicket,
        DailyReward
    }
    /// <summary>
    /// Values 0 to 2 in order; the trailing comma after C adds no member.
    /// </summary>
    public enum BasicDailyRewardTable
    {
        A,
        B,
        C,
    }
    /// <summary>
    /// None is declared equal to Unknown, so both are 0 and both are default(CostumeItemType);
    /// comparisons against either name behave the same, but ToString on 0 may return either name,
    /// so do not branch on that text.
    /// </summary>
    public enum CostumeItemType
    {
        Unknown = 0,
        None = Unknown,

        /// <summary>
        /// Numbering restarts explicitly at 1 and then counts on: Pants 2, Cosmetic 3, BodyColor 4,
        /// up to PupilColor 9.
        /// </summary>
        Jacket = 1,
        Pants,
        Cosmetic,
        BodyColor,
        HairColor,
        EyebrowColor,
        EyelashesColor,
        LipsColor,
        PupilColor,
    };
    /// <summary>
    /// Seven codes numbered 0 to 6 in the order written, so KO is 0 and the default.
    /// </summary>
    public enum LangCode
    {
        KO, EN, ZH_CN, ZH_TW, DE, FR, ES
    }
    /// <summary>
    /// Mail content codes are strings, not enum values, and match only by exact text: "1" and "11"
    /// are different codes. The numbers jump from 5 to 11, so they cannot serve as a contiguous
    /// index.
    /// </summary>
    public static class MailContent
    {
        public const string PresentFromGM = "1";            // 운영 선물
        public const string EventReward = "2";              // 이벤트 재화 선물 (User GUID)
        public const string CommunityEventReward = "3";     // 커뮤니티 이벤트 재화 선물 (채널명 SOCIAL_EVENT)

        public const string MaintenanceReward = "4";        // 점검 보상
        public const string Compensation = "5";             // 보상 누락 시

        public const string ClientUpdateReward = "11";      // 클라이언트 업데이트 보상
        public const string FriendSyncReward = "12";        // 페이스북 친구 동기화 보상
    }
    /// <summary>
    /// Members are 0 to 4 in order; Normal is the default.
    /// </summary>
    public enum MailType
    {
        Normal,
        HeartAsking,
        Heart,
        SystemMail, // 서버에서 발송했기 때문에 데이터 내용에 저하를 가하기 힘들기에 2차 보상같은 추가적인 데이터가 필요한 경우에 사용하는 taker 타입
        GMMail,
    }
    /// <summary>
    /// None is 0 and the default; the rest count from Color 1 to Balloon 18 in declaration order,
    /// so inserting a member renumbers every one after it.
    /// </summary>
    public enum ObjectiveType
    {
        None = 0,
        Color,
        Group,
        Cherry,
        Box,
        Dye,
        Icecream,
        Pudding,
        FlowerPot,
        Gemstone,
        Button,
        Coffee,
        BombBalloon,
        Bulb,
        Ice,
        Pin,
        Bomb,
        Muffler,
        Balloon,
    }
    /// <summary>
    /// None is -1, which makes Jamie 0 and Jerome 1; an unassigned value therefore reads as Jamie
    /// rather than None.
    /// </summary>
    public enum PartnerCharacter
    {
        None = -1,
        Jamie,
        Jerome,
    }
    /// <summary>
    /// Yes is 0, so default(ReviewAskResult) is Yes.
    /// </summary>
    public enum ReviewAskResult
    {
        Yes, No
    }
    /// <summary>
    /// Every member has an explicit number from 0 to 18 with no gaps, so members can be reordered
    /// or added without changing existing values. None is 13, not 0, so default(ServerItemType) is
    /// Coin.
    /// </summary>
    public enum ServerItemType
    {
        Coin = 0,
        Heart = 1,
        InfiniteHeart = 2,
        BoosterRocketAndButterfly = 3,
        BoosterBomb = 4,
        BoosterCube = 5,
        Eraser = 6, // 지우개
        NoMeaningYet = 7,
        EventTicket = 8,    // 테일러 클래스 응모권
        Star = 9,
        Costume = 10,
        CashCoin = 11,      // 유료재화
        FreeCoin = 12,      // 무료재화
        None = 13,      // 없는 아이템
        Scissors = 14,      // 가위
        Hammer = 15,      // 망치
        InfiniteBoosterRnB = 16,        // R&B 1시간 제공
        InfiniteBoosterBomb = 17,       // 폭탄 1시간 제공
        InfiniteBoosterCube = 18,       // 큐브 1시간 제공
    }
    public enum TownViewType
    {
        Floor,
        Prop,
        UnderProp,
        Character,
    }
}
namespace MT.Model
{
    /// <summary>
    /// Callers get the text on the right, not the constant's name, and that text is what must match
    /// when these names are compared. The prefixes 00 to 09 on the first ten make an ordinal text
    /// sort list them in that numeric order.
    /// </summary>
    public static class NxAdsEvent
    {
        public const string FIRST_PURCHASE = "00_FIRST PURCHASE";
        public const string NPSN_LOGIN = "01_NPSN LOGIN";
        public const string DL_START = "02_DL START";
        public const string DL_COMPLETE = "03_DL COMPLETE";
        public const string STAGE_01_COMPLETE = "04_STAGE01 COMPLETE";
        public const string TUTORIAL_COMPLETE = "05_TUTORIAL COMPLETE";
        public const string STAGE_09_COMPLETE = "06_STAGE09 COMPLETE";
        public const string STAGE_23_ACHIEVED = "07_STAGE23 ACHIEVED";
        public const string STAGE_72_ACHIEVED = "08_STAGE72 ACHIEVED";
        public const string STAGE_210_ACHIEVED = "09_STAGE210 ACHIEVED";
        /// <summary>
        /// Several values here contain a space where the constant name has an underscore, for
        /// example AD_MAIL_COIN holds "AD_MAIL COIN"; copy the value, not the name, when matching
        /// it elsewhere.
        /// </summary>
        public const string AD_MAIL_COIN = "AD_MAIL COIN";
        public const string AD_TODO_COIN = "AD_TODO COIN";
        public const string AD_HEART = "AD_HEART";
        public const string AD_DAILY_USERS = "AD_DAILY USERS";
        public const string AD_DAILY_COMPLETION = "AD_DAILY COMPLETION";
        public const string AD_USERS_UNIQ = "AD_USERS_UNIQ";
        public const string AD_MOVE_BONUS = "AD_MOVEBONUS";
        public const string AD_INTERSTITIAL = "AD_INTERSTITIAL";
        public const string AD_BATTERY = "AD_BATTERY";
        public const string AD_DOUBLE = "AD_DOUBLE";
        public const string AD_CONTINUE = "AD_CONTINUE";
        public const string AD_SHOP_COIN = "AD_SHOP COIN";
        public const string AD_CLOTH = "AD_CLOTH";
        public const string AD_TICKET = "AD_TICKET";

        /// <summary>
        /// Across this block and the two below, each stem appears exactly twice, once ending in
        /// _IMP and once in _USER, eleven pairs in all, and each value equals its constant's name.
        /// </summary>
        public const string AD_TODO_T1_IMP = "AD_TODO_T1_IMP";
        public const string AD_HEART_T1_IMP = "AD_HEART_T1_IMP";
        public const string AD_DOUBLE_T1_IMP = "AD_DOUBLE_T1_IMP";
        public const string AD_MOVE_T1_IMP = "AD_MOVE_T1_IMP";
        public const string AD_MAIL_T1_IMP = "AD_MAIL_T1_IMP";
        public const string AD_TODO_T1_USER = "AD_TODO_T1_USER";
        public const string AD_HEART_T1_USER = "AD_HEART_T1_USER";
        public const string AD_DOUBLE_T1_USER = "AD_DOUBLE_T1_USER";
        public const string AD_MOVE_T1_USER = "AD_MOVE_T1_USER";
        public const string AD_MAIL_T1_USER = "AD_MAIL_T1_USER";

        public const string AD_BATTERY_T1_IMP = "AD_BATTERY_T1_IMP";
        public const string AD_BATTERY_T1_USER = "AD_BATTERY_T1_USER";
        public const string AD_CONTINUE_T1_IMP = "AD_CONTINUE_T1_IMP";
        public const string AD_CONTINUE_T1_USER = "AD_CONTINUE_T1_USER";
        public const string AD_COINSHOP_T1_IMP = "AD_COINSHOP_T1_IMP";
        public const string AD_COINSHOP_T1_USER = "AD_COINSHOP_T1_USER";
        public const string AD_CLOTH_T1_IMP = "AD_CLOTH_T1_IMP";
        public const string AD_CLOTH_T1_USER = "AD_CLOTH_T1_USER";
        public const string AD_TICKET_T1_IMP = "AD_TICKET_T1_IMP";
        public const string AD_TICKET_T1_USER = "AD_TICKET_T1_USER";

        public const string AD_DAILYREWARD_T1_IMP = "AD_DAILYREWARD_T1_IMP";
        public const string AD_DAILYREWARD_T1_USER = "AD_DAILYREWARD_T1_USER";
    }
    /// <summary>
    /// Cloth is 0 and the default, Cosmetic 1.
    /// </summary>
    public enum RewardType
    {
        Cloth,      // 의상 (종이인형)
        Cosmetic,   // 화장품
    };
    /// <summary>
    /// Lookups use the string value, so changing a value leaves anything already written under the
    /// old text unreachable through this constant, even though callers still compile.
    /// </summary>
    static public class StorageKey
    {
        public const string TODO_LIST_AD_WATCH_COUNT = "TodoListAdWatchCuont";
        public const string MAIL_BOX_AD_WATCH_COUNT = "MailBoxAdWatchCount";
        public const string BONUS_MOVE_AD_WATCH_COUNT = "BonusMoveAdWatchCount";
        public const string BONUS_HEART_AD_WATCH_COUNT = "BonusHeartAdWatchCount";
        public const string DOUBLE_BONUS_REWARD_AD_WATCH_COUNT = "DoubleBonusRewardAdWatchCount";
        public const string INTERSTITIAL_AD_WATCH_COUNT = "InterstitialAdWatchCount";
        public const string BONUS_BATTERY_PACK_AD_WATCH_COUNT = "BonusBatteryPackAdWatchCount";
        public const string LEVEL_CONTINUE_AD_WATCH_COUNT = "LevelContinueAdWatchCount";
        public const string COIN_SHOP_AD_WATCH_COUNT = "CoinShopAdWatchCount";
        public const string BONUS_COSTUME_AD_WATCH_COUNT = "BonusCostumeAdWatchCount";
        public const string BONUS_TICKET_AD_WATCH_COUNT = "BonusTicketAdWatchCount";
        public const string DAILY_REWARD_AD_WATCH_COUNT = "DailyRewardAdWatchCount";
        public const string SELECTED_CHARACTER = "SelectedCharacter";
        /// <summary>
        /// The event keys share the stem "ButterflyCollectingEvent_" while the ranking and cache
        /// keys below use "ButterflyCollectingEventRanking_"; these are distinct prefixes, so a
        /// prefix search for one does not return the other.
        /// </summary>
        public const string BUTTERFLY_COLLECTING_EVENT_ID = "ButterflyCollectingEvent_EventId";
        public const string BUTTERFLY_COLLECTING_EVENT_BEGIN_DATE = "ButterflyCollectingEvent_BeginDate";
        public const string BUTTERFLY_COLLECTING_EVENT_END_DATE = "ButterflyCollectingEvent_EndDate";
        public const string BUTTERFLY_COLLECTING_EVENT_COLLECTED_COUNT = "ButterflyCollectingEvent_CollectedCount";
        public const string BUTTERFLY_COLLECTING_EVENT_LAST_CHECKED_COUNT = "ButterflyCollectingEvent_LastCheckedCount";
        public const string BUTTERFLY_COLLECTING_EVENT_RANKING_SEED = "ButterflyCollectingEventRanking_Seed";
        public const string BUTTERFLY_COLLECTING_EVENT_RANKING_TOP_SCORE = "ButterflyCollectingEventRanking_TopScore";
        public const string BUTTERFLY_COLLECTING_EVENT_RANKING_PROCEED_COUNT = "ButterflyCollectingEventRanking_ProceedCount";
        public const string BUTTERFLY_COLLECTING_EVENT_FRIEND_RANKING_CACHE = "ButterflyCollectingEventRanking_FriendRankingCache";
        public const string COSTUME_DESIGN_EVNET_ID = "CostumeDesignEventId";
        public const string COSTUME_DESIGN_EVNET_REMAIN_USED_BOMB_COUNT = "CostumeDesignEventRemainUsedBombCount";
        public const string COSTUME_DESIGN_EVNET_GAIN_REWARD_COUNT = "CostumeDesignEventGainRewardCount";
        /// <summary>
        /// Three slots, each with one Step key and one Reward key, numbered 1 to 3 in the text.
        /// </summary>
        public const string COSTUME_DESIGN_EVNET_SLOT_1_STEP = "CostumeDesignEventSlot1Step";
        public const string COSTUME_DESIGN_EVNET_SLOT_2_STEP = "CostumeDesignEventSlot2Step";
        public const string COSTUME_DESIGN_EVNET_SLOT_3_STEP = "CostumeDesignEventSlot3Step";
        public const string COSTUME_DESIGN_EVNET_SLOT_1_REWARD = "CostumeDesignEventSlot1Reward";
        public const string COSTUME_DESIGN_EVNET_SLOT_2_REWARD = "CostumeDesignEventSlot2Reward";
        public const string COSTUME_DESIGN_EVNET_SLOT_3_REWARD = "CostumeDesignEventSlot3Reward";
        public const string COSTUME_DESIGN_EVNET_DIALOG_AUTO_DISPLAY_TIME = "CostumeDesignEventDialogAutoDisplayTime";
        /// <summary>
        /// These values are upper case with underscores, unlike the mixed-case values above; an
        /// ordinal string comparison treats them as different from any mixed-case spelling.
        /// </summary>
        public const string TAILOR_CLASS_EVENT_ID = "TAILOR_CLASS_EVENT_ID";
        public const string TAILOR_CLASS_EVENT_SEQUENCE = "TAILOR_CLASS_EVENT_SEQUENCE";
        public const string TAILOR_CLASS_WIN_COUNT = "TAILOR_CLASS_WIN_COUNT";
        public const string PIGGY_BANK = "PIGGY_BANK";
        /// <summary>
        /// Ends with an underscore and is named as a prefix, so it is a stem that callers extend
        /// rather than a full key on its own.
        /// </summary>
        public const string USER_RECORD_PREFIX = "USER_RECORD_";
        /// <summary>
        /// Ticket machine keys come as a date, a plain pair and an Ad pair, each pair holding a
        /// count and a ticket amount.
        /// </summary>
        public const string TICKET_MACHINE_LAST_RECEIPT_DATE = "TicketMachineLastReceiptDate";
        public const string TICKET_MACHINE_ACCUMULATED_RECEIPT_COUNT = "TicketMachineAccumulateReceiptCount";
        public const string TICKET_MACHINE_ACCUMULATED_RECEIPT_TICKET_AMOUNT = "TicketMachineAccumulateReceiptTicketAmount";
        public const string TICKET_MACHINE_AD_ACCUMULATED_RECEIPT_COUNT = "TicketMachineAdAccumulateReceiptCount";
        public const string TICKET_MACHINE_AD_ACCUMULATED_RECEIPT_TICKET_AMOUNT = "TicketMachineAdAccumulateReceiptTicketAmount";
        public const string COMEBACK_REWARD_LAST_DATE = "ComebackRewardLastDate";
        public const string COMEBACK_REWARD_COUNT = "ComebackRewardCount";
        public const string SHOWN_SPECIAL_OFFERS = "SHOWN_SPECIAL_OFFERS";
        /// <summary>
        /// Nine keys share the SPECIAL_COSTUME_EVENT_ stem and, like the tailor keys, repeat their
        /// constant names as values.
        /// </summary>
        public const string SPECIAL_COSTUME_EVENT_ID = "SPECIAL_COSTUME_EVENT_ID";
        public const string SPECIAL_COSTUME_EVENT_RECEIVED_IDS = "SPECIAL_COSTUME_EVENT_RECEIVED_IDS";
        public const string SPECIAL_COSTUME_EVENT_PROGRESS = "SPECIAL_COSTUME_EVENT_PROGRESS";
        public const string SPECIAL_COSTUME_EVENT_REWARDED = "SPECIAL_COSTUME_EVENT_REWARDED";
        public const string SPECIAL_COSTUME_EVENT_REWARD_ID = "SPECIAL_COSTUME_EVENT_REWARD_ID";
        public const string SPECIAL_COSTUME_EVENT_COUNT = "SPECIAL_COSTUME_EVENT_COUNT";
        public const string SPECIAL_COSTUME_EVENT_LAST_COUNT = "SPECIAL_COSTUME_EVENT_LAST_COUNT";
        public const string SPECIAL_COSTUME_EVENT_MAX_COUNT = "SPECIAL_COSTUME_EVENT_MAX_COUNT";
        public const string SPECIAL_COSTUME_EVENT_END_DATE = "SPECIAL_COSTUME_EVENT_END_DATE";
    }
}
namespace MT.Protocol
{
    /// <summary>
    /// None is 0 and the default, so an unassigned value reads as None.
    /// </summary>
    public enum AccountLink
    {
        None,
        Google,
        Facebook,
        Guest
    }
    /// <summary>
    /// Exist is declared equal to Active, so both are 0 and the default; a switch cannot list both
    /// as case labels, and ToString on 0 may give either name.
    /// </summary>
    public enum AccountState
    {
        Active,
        Suspended,
        Deleted,
        Exist = Active,
    }
    /// <summary>
    /// Numbers are explicit. None is 0 and OK is 6, so default(DailyRewardReqResult) never reads as
    /// success; a success test must compare with OK rather than test for non-zero.
    /// </summary>
    public enum DailyRewardReqResult
    {
        None = 0,
        AlreadyRewarded = 1,        // 이미 데일리 보상을 받았습니다
        Finished = 2,               // 원하는 데일리 보상
        FutureDate = 3,             // 클라이언트 날짜 오류(미래)
        PastDate = 4,               // 클라이언트 날짜 오류(과거)
        Unknown = 5,                // DB에러등
        OK = 6,                     // 유효한 호출
    }
    /// <summary>
    /// OK is 2, not 0, so an unassigned LoginResult is None; numbers are explicit, so each number
    /// keeps its meaning if members are added.
    /// </summary>
    public enum LoginResult
    {
        None = 0,                             // 전달인자가 없음
        Unknown = 1,                          // 알 수 없는 이유
        OK = 2,                               // 정상 처리
        GameTypeInvalid = 3,                  // private 버전의 서버가 public 트래픽을 받았을 때
        ParameterInvalid = 4,                 // protocol 파싱 실패
        UpdateRequired = 5,                   // 버전업이 필요
        ProtocolFieldSignatureInvalid = 6,    // Transaction item signature 검증 실패
        NpTokenInvalid = 7,                   // PSN Token이 유효하지 않음
        LoginFailed = 8,                      // 로그인 실패
        Maintenance = 9,                    // 서버에서 점검중일때 받게되는 코드
        Blocked = 10,                         // 블럭된 IP로 부터 로그인 요청
        AccountSuspended = 11,                // 악용 신고 등으로 로그인 허용하지 않는 계정
    };
    /// <summary>
    /// Success is spelled Ok here, while the other result enums spell it OK; use the name as
    /// declared in each.
    /// </summary>
    public enum MailTakenResult
    {
        None = 0,
        Ok = 1,         // 정상 처리됨
        NotExist = 2,   // 이미 받았거나 존재하지 않는 우편물
        Expired = 3,    // 우편물 유효기간이 지났음
    }

    /// <summary>
    /// OK is 7, the last value, and None 0 is the default; a test for OK alone sends Duplicated (5)
    /// down the same branch as the other non-OK results.
    /// </summary>
    public enum PayReqResult
    {
        None = 0,
        NoPrivilege = 1,            // 게스트 계정은 상점 사용불가
        NoSuchItem = 2,             // 존재하지 않는 상점아이템 ID
        InvalidParameter = 3,       // 상점아이템 구매 가능 제한에 걸림
        StampInvalid = 4,           // HMAC stamp 검증에 실패함
        Duplicated = 5,             // 이미 구매요청한 주문번호가 DB에 존재함
        Unknown = 6,                // 기타
        OK = 7,                     // 첫 구매 성공
    }
    /// <summary>
    /// Explicit values 0 to 12 with no gaps; the five MoreTurn levels are consecutive, so
    /// MoreTurnLv1 (7) plus 2 gives 9, MoreTurnLv3.
    /// </summary>
    public enum PurchaseKind
    {
        HeartFull = 0,
        BoosterRocketAndButterfly = 1,
        BoosterBomb = 2,
        BoosterCube = 3,
        Eraser = 4,
        Scissor = 5,
        Hammer = 6,
        MoreTurnLv1 = 7,
        MoreTurnLv2 = 8,
        MoreTurnLv3 = 9,
        MoreTurnLv4 = 10,
        MoreTurnLv5 = 11,
        BatteryFull = 12,
    }
    /// <summary>
    /// Three members report some success: OK 4, OKWithNoService 5 and PartialOK 6; a check for OK
    /// alone does not match the other two.
    /// </summary>
    public enum RestoredPayResult
    {
        None = 0,
        StampServerCommFailed = 1,              // 통계서버와 연동 안됨
        Duplicated = 2,                         // channel_id 또는 이전에 구매완료 처리가 됨
        Unknown = 3,                            // 기타 인터페이스 서버 문제
        OK = 4,                                 // 정상처리
        OKWithNoService = 5,                    // 잘못된 상품ID or 현재 버전에서는 지원되지 않는 상품 ID : 정상처리 되었으나 아이템 지급 자체는 불가능. 구버전 클라는 요청조차 하지 않게 되므로 실구매쪽에서는 오지 않을 것으로는 생각되나 혹시 몰라서 추가.
        PartialOK = 6,                          // 일부 아이템은 구매관련 처리가 정상완료되었으나 기타 아이템이 존재하여 아이템 지급 정상처리가 불가능.
    };
    /// <summary>
    /// Main is 0 and the default; the names Main, Repeat, NonstopA, NonstopB and NonstopC match the
    /// text of the StageGroup constants, so ToString on these five yields that text.
    /// </summary>
    public enum StageKind
    {
        Main,
        Repeat,
        NonstopA,
        NonstopB,
        NonstopC,
        Etc
    }
}

namespace MoreMountains.NiceVibrations
{
    /// <summary>
    /// Same names as MT.HapticType but a different order and no None, so the numbers do not line
    /// up: Success is 1 here while 1 is Selection in MT.HapticType; convert by name or an explicit
    /// mapping, not by casting the number.
    /// </summary>
    public enum HapticTypes
    {
        Selection,
        Success,
        Warning,
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact
    }
}

namespace Murmur
{
    /// <summary>
    /// Silvervine이 사용할 Murmur 버전을 선택할 때 활용할 설정 열거체
    /// </summary>
    public enum AlgorithmPreference
    {
        /// <summary>
        /// 현재 기기에 있는 라이브러리 중 최대 성능을 활용
        /// </summary>
        Auto = default(int),

        /// <summary>
        /// Murmur64 구현을 사용하도록 강제
        /// </summary>
        X64 = default(int) + 1,

        /// <summary>
        /// Murmur86 구현을 사용하도록 강제
        /// </summary>
        X86 = default(int) + 2
    }
}
