/*
 * Keeps the game's basic save data in static fields and converts it to and from the Storage.json
 * file through the LocalJsonStorage overrides. MakeDefault fills in fresh values. Serialize writes
 * the saved fields as one JSON object, and Deserialize reads the same keys back in the same order.
 * On load, keys that no longer have a field are dropped, and keys missing from older files get
 * fallback values. A stored format version that differs from SaveFormatVersion makes Deserialize
 * ignore the file and reset to defaults. The Update helpers call
 * StorageModule.Save<BasicStorage>() right after changing a value.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;

namespace MT.Model
{
    /// <summary>
    /// All saved data lives in static fields, so every instance reads and writes the same state. An
    /// instance exists only to supply the storage overrides below.
    /// </summary>
    public class BasicStorage : LocalJsonStorage
    {
        #region 저장 데이터

        /// <summary>
        /// Holds the string form of a MT.Common.LangCode value. GetLangCode parses it, and
        /// GetDefaultLangCode produces it with ToString so the two formats match.
        /// </summary>
        public static string LangCode;                         
        /// <summary>
        /// Not written by Serialize, read by Deserialize or reset by MakeDefault. In this class it
        /// is set only through UpdateNpsnAndResetProgress.
        /// </summary>
        public static string Npsn;

        /// <summary>
        /// Reset to 5 by MakeDefault, and 5 is also the load fallback when the key is absent.
        /// </summary>
        public static int HeartCount;
        /// <summary>
        /// Raw DateTime.UtcNow.Ticks, a UTC count of 100-nanosecond units. It is saved as a plain
        /// long, unlike most times here, which go through ToBinary.
        /// </summary>
        public static long LastHeartChargeTick;
        /// <summary>
        /// Read with Property rather than TryProperty, so Deserialize passes no fallback value for
        /// it.
        /// </summary>
        public static bool ReserveHeartUse;

        /// <summary>
        /// SoundMute and BGMMute are saved and loaded with a false fallback, but MakeDefault does
        /// not assign them, so a reset keeps their current values.
        /// </summary>
        public static bool SoundMute;
        public static bool BGMMute;

        public static string ContinuousPlayedStageId;           // 연속해서 플레이 중일 수 있는(남은 횟수에 의해) 스테이지 아이디.
        /// <summary>
        /// Read with Property rather than TryProperty. MakeDefault sets it to 0.
        /// </summary>
        public static int ContinuousStageFailed;
        public static int AccumulatedStageFailed;            // 스테이지 튕김에 의한 강제 실패한 스테이지 숫자.

        /// <summary>
        /// Saved as the long from ToBinary. When the key is absent it loads as default(DateTime).
        /// </summary>
        public static DateTime LastPlayTime;
        public static DateTime LastStageStartTime;

        /// <summary>
        /// MakeDefault sets DifficultyOptions.DefaultLevel, but a file without this key loads 0
        /// instead.
        /// </summary>
        public static int DifficultyLevel;
        public static DateTime DifficultyUpdateTime;

        public static int LevelTryCount;                   // 레벨 시작 횟수. 실패 혹은 중도 포기해도 쌓이는 값.

        /// <summary>
        /// A reset sets "JamieHouse", while a file without the key loads null. GetLastVisitRegionId
        /// treats null and empty as having no region.
        /// </summary>
        public static string LastVisitStoryId;

        /// <summary>
        /// Each ad watch time below is reset to DateTime.MinValue and loads as default(DateTime),
        /// which is the same value, when its key is missing.
        /// </summary>
        public static DateTime LastWatchTimeForMailBoxAd;
        public static DateTime LastWatchTimeForTodoListAd;
        public static DateTime LastWatchTimeForBonusHeartAd;
        public static DateTime LastWatchTimeForInterstitialAd;
        public static DateTime LastWatchTimeForStageStartBonusAd;
        /// <summary>
        /// Saved and loaded under the JSON key "LastWatchTimeForStageResultBonusAd", not the field
        /// name. Changing that key would stop existing files from loading this value.
        /// </summary>
        public static DateTime LastWatchTimeForStageDoubleRewardAd;
        public static DateTime LastWatchTimeForDailyRewardAd;
        
        /// <summary>
        /// Ad watch counters. All are reset to 0 and load 0 when their key is absent.
        /// </summary>
        public static int MailBoxAdWatchCount;
        public static int TodoListAdWatchCount;
        public static int DoubleBonusRewardAdWatchCount;

        public static DateTime LastHeartUseTime;

        /// <summary>
        /// These three times are reset to one year before now rather than to DateTime.MinValue.
        /// </summary>
        public static DateTime LastSpecialOfferTime;
        public static DateTime NextSpecialOfferTime;
        public static DateTime LastBillingTime;

        public static string LastSpecialOfferId;
        /// <summary>
        /// Saved as its Ticks count and read back with TryPropertyFromLong. A reset sets
        /// TimeSpan.Zero.
        /// </summary>
        public static TimeSpan LastSpecialOfferDuration;
        public static DateTime LastAutoPopSpecialOfferDate;

        public static string RepeatStageGroup;                     // 반복 스테이지를 며칠 동안 노출하기 위한 장치
        public static int RepeatStageUnlockedMainStageNumber;      // 이 상품을 구입한 시점에서 해금되어 있는 메인 스테이지 넘버
        public static bool RepeatStageCountDownStarted; // 날짜 카운트 시작 여부
        public static DateTime RepeatStageEndTime; // 진행 종료 시점
        /// <summary>
        /// MakeDefault sets 1, but a file without this key loads 0.
        /// </summary>
        public static int RepeatStageCurrent;     // 1주차 / 2주차 / 3주차 표시하기 위한 용도로만 쓰입니다
        public static int RepeatStageLast;       // 최대 몇주 차까지 나왔는지 표시하는데 쓰입니다
        public static bool IsOnCutsceneAutoPlay; // 스테이지 종료 후에 자동재생 상태를 유지하기 위해서 임시 보관하는 용도

        /// <summary>
        /// Keyed by an int. On load, the same int is also copied into each LocalPush.Key, so the
        /// dictionary key and the object's own key agree.
        /// </summary>
        public static Dictionary<int, LocalPush> LocalPushes = new Dictionary<int, LocalPush>();

        /// <summary>
        /// Neither saved, loaded nor reset by this class, so it holds its value only for the
        /// running session.
        /// </summary>
        public static bool UseStageBonus;
        /// <summary>
        /// Saved as the enum's integer value through PropertyEnumInt. It is None after a reset and
        /// when the key is missing.
        /// </summary>
        public static BonusType StageBonusType;

        public static DateTime LastFacebookSuggestTime;                     // 페이스북 제안..
        public static int FacebookSuggestCount;

        // 이벤트 관련 (추가)
        public static string LastPlayedNonstopEventSeason;
        public static DateTime LastUpdateRecommendedTime;                   // 두번 이상 접속 안하면 메일 아이콘 주변을 움직이기 위한 용도.
        public static Dictionary<string, NonstopEventDataManager.EventProgressData> NonstopEventProgress = new Dictionary<string, NonstopEventDataManager.EventProgressData>(); // 이벤트의 진척 정보.
        public static HashSet<string> ReceivedNonstopEventRewards = new HashSet<string>();  // 받아간 이벤트 보상.
        public static DateTime InfiniteHeartEndTime = DateTime.MinValue;                    // 무한 하트 시간. (이벤트에 따라서 일시 무한하트 됨)
        public static DateTime LastAutoPopNonstopEventDate = DateTime.MinValue;             // 마지막으로 팝업 뛰운 날짜.

        public static string PiggyBankProductId = string.Empty;         // 장바구니용 ID
        public static DateTime PiggyBankExpireTime = DateTime.MinValue;  // 판매 종료 시간
        public static DateTime NextPiggyBankTime = DateTime.MinValue;    // 다음 판매 시작 시간
        public static DateTime LastPiggyBankAutoPopupTime = DateTime.MinValue; // 마지막으로 팝업 뛰운 시간
        public static int PiggyBankExpiredCount;  // 누적판매횟수

        public static bool IsPiggyBankASoldOut;             // 일일 판매가 끝났는지 여부
        public static bool IsPiggyBankATimerInitialized;    // 일일 판매횟수 초기화 시간 확인
        public static bool IsPiggyBankBTimerInitialized;    // 누적 판매횟수 초기화 시간 확인
        public static bool IsFullPiggyBankPopupped;
        
        // Dev
        public static TimeSpan TimeAdjustForDev;

        public static bool IsEvaluated;

        /// <summary>
        /// The battery pack fields mirror the heart fields: a count of 5, a UtcNow tick stored as a
        /// raw long, and a use-time reset to now.
        /// </summary>
        public static int BatteryPackCount;
        public static long LastBatteryPackChargeTick;
        public static bool ReserveBatteryPackUse;
        public static DateTime LastBatteryPackUseTime;
        public static DateTime LastWatchTimeForBonusBatteryPackAd;
        public static DateTime LastButterflyCollectingEventDialogDisplayedTime;

        public static bool TailorClassPopupShown;
        public static bool BoosterUpdateNotice;
        public static bool HapticMute;
        
        /// <summary>
        /// Written and read as one collection. MakeDefault clears it in place instead of replacing
        /// the set.
        /// </summary>
        public static HashSet<long> ShownMailIds = new HashSet<long>();
        
        /// <summary>
        /// True after a reset and also true when the key is absent on load, unlike most flags here,
        /// which fall back to false.
        /// </summary>
        public static bool IsLocalPushEnabled;
        
        /// <summary>
        /// The three infinite-booster end times are reset to DateTime.MinValue and load
        /// default(DateTime) when absent.
        /// </summary>
        public static DateTime InfiniteBoosterRocketAndButterflyEndTime = DateTime.MinValue;
        public static DateTime InfiniteBoosterBombEndTime = DateTime.MinValue;
        public static DateTime InfiniteBoosterCubeEndTime = DateTime.MinValue;

        public static bool IsEvalutionReserved;
        
        public static int LocalPushVersion;

        /// <summary>
        /// Saved to the file like the other flags. A reset sets it back to false.
        /// </summary>
        public static bool IsLoadingFinished;

        public static string LastLimitedOfferId;
        public static TimeSpan LastLimitedOfferDuration;
        public static DateTime LastAutoPopLimitedOfferDate;
        public static DateTime LastLimitedOfferTime;
        public static DateTime NextLimitedOfferTime;
        
        /// <summary>
        /// -1 is both the reset value and the load fallback, so a fresh store and an older file
        /// agree on it.
        /// </summary>
        public static int LastPlayedNonstopEventGroup;
        public static bool IsNonstopEventBegin;

        public static DateTime LastWatchTimeForLevelContinueAd;
        public static DateTime LastWatchTimeForCoinShopAd;
        public static int LevelContinueAdWatchCount;
        /// <summary>
        /// The two cool-time spans are saved as ticks and fall back to TimeSpan.Zero.
        /// </summary>
        public static TimeSpan CoinShopAdCoolTime;
        public static DateTime LastWatchTimeForBonusTicketAd;
        public static TimeSpan BonusTicketAdCoolTime;
        /// <summary>
        /// MakeDefault clears this list in place. Deserialize reads it with Property, which
        /// supplies no fallback.
        /// </summary>
        public static List<string> Tutorial = new List<string>();

        /// <summary>
        /// A two-key map from a first string key and a character id (the parameter names used by
        /// UpdateCharacterArrangementInfo) to an ArrangementInfo. Serialize flattens it into an
        /// array of Key1/Key2/Value objects.
        /// </summary>
        public static Melvezo.Dictionary<string, string, Character.ArrangementInfo> CharacterArrangementInfo // 캐릭터 배치 정보
            = new Melvezo.Dictionary<string, string, Character.ArrangementInfo>(null, null);

        #endregion

        /// <summary>
        /// Makes the base class write Storage.json with indentation instead of on a single line.
        /// </summary>
        public BasicStorage()
        {
            UseIndentedFormat = true;
        }

        #region IStorage 구현

        /// <summary>
        /// Name of the JSON file this store is saved as.
        /// </summary>
        public override string SavePath => "Storage.json";

        /// <summary>
        /// Any saved file whose version differs from this value is discarded by Deserialize.
        /// Raising it therefore resets every stored field to MakeDefault values on the next load.
        /// </summary>
        public override int SaveFormatVersion => 1;
        /// <summary>
        /// Reports false for the base class's iOS backup setting.
        /// </summary>
        public override bool IOSBackupFlag => false;
        
        /// <summary>
        /// Calls the base reset first, then assigns each field its fresh value. The collections are
        /// cleared in place rather than replaced. SoundMute, BGMMute, HapticMute, Npsn and
        /// UseStageBonus are not assigned here.
        /// </summary>
        public override void MakeDefault()
        {
            base.MakeDefault();

            // Stores the system language as a string, in the same format GetLangCode parses back.
            LangCode = GetDefaultLangCode();
            HeartCount = 5;
            // The heart charge clock starts at the reset moment, in UTC ticks.
            LastHeartChargeTick = DateTime.UtcNow.Ticks;
            ContinuousPlayedStageId = string.Empty;
            ContinuousStageFailed = 0;
            AccumulatedStageFailed = 0;
            // The local times in this method pass through ToClockTime before being stored, except
            // LastUpdateRecommendedTime below.
            LastPlayTime = DateTime.Now.ToClockTime();
            DifficultyLevel = DifficultyOptions.DefaultLevel;
            DifficultyUpdateTime = DateTime.Now.ToClockTime();
            LevelTryCount = 0;
            Tutorial.Clear();
            // A fresh store starts with this story id, which GetLastVisitRegionId passes to
            // StoryStorage.GetCorrectedRegionId.
            LastVisitStoryId = "JamieHouse";
            CharacterArrangementInfo.Clear();
            LastWatchTimeForMailBoxAd = DateTime.MinValue;
            LastWatchTimeForTodoListAd = DateTime.MinValue;
            LastWatchTimeForBonusHeartAd = DateTime.MinValue;
            LastWatchTimeForInterstitialAd = DateTime.MinValue;
            LastWatchTimeForStageStartBonusAd = DateTime.MinValue;
            LastWatchTimeForStageDoubleRewardAd = DateTime.MinValue;
            LastWatchTimeForDailyRewardAd = DateTime.MinValue;
            MailBoxAdWatchCount = 0;
            TodoListAdWatchCount = 0;
            DoubleBonusRewardAdWatchCount = 0;

            ReserveHeartUse = false;
            LastStageStartTime = DateTime.Now.ToClockTime(); // 이 값이 저장되는 순간만 현재와 다를 수 있고, 초기 상태에서 이 값이 현재와 다르면 안됨.
            LastHeartUseTime = DateTime.Now.ToClockTime();

            LocalPushes.Clear();

            LastSpecialOfferTime = DateTime.Now.AddYears(-1).ToClockTime(); // 타이머 시작 직전 날짜와 같은 값을 적어놓는다.
            NextSpecialOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            LastBillingTime = DateTime.Now.AddYears(-1).ToClockTime();

            LastSpecialOfferId = string.Empty;
            LastSpecialOfferDuration = TimeSpan.Zero;
            // Like the offer times above, the auto-pop date starts one year in the past.
            LastAutoPopSpecialOfferDate = DateTime.Now.AddYears(-1).ToClockTime();

            RepeatStageGroup = null;
            RepeatStageUnlockedMainStageNumber = 0;
            RepeatStageCountDownStarted = false;
            RepeatStageEndTime = DateTime.MinValue;
            // The week counter starts at 1 on reset, while the highest week shown
            // (RepeatStageLast) starts at 0.
            RepeatStageCurrent = 1;
            RepeatStageLast = 0;
            IsOnCutsceneAutoPlay = false;

            StageBonusType = BonusType.None;

            LastFacebookSuggestTime = DateTime.MinValue;
            FacebookSuggestCount = 0;

            LastPlayedNonstopEventSeason = string.Empty;
            // Set to one month before now, without the ToClockTime call that its neighbours use.
            LastUpdateRecommendedTime = DateTime.Now.AddMonths(-1);
            NonstopEventProgress.Clear();
            ReceivedNonstopEventRewards.Clear();
            InfiniteHeartEndTime = DateTime.MinValue;
            LastAutoPopNonstopEventDate = DateTime.MinValue;

            PiggyBankProductId = string.Empty;
            PiggyBankExpireTime = DateTime.MinValue;
            NextPiggyBankTime = DateTime.MinValue;
            LastPiggyBankAutoPopupTime = DateTime.MinValue;
            PiggyBankExpiredCount = 0;
            IsPiggyBankASoldOut = false;
            IsPiggyBankATimerInitialized = false;
            IsPiggyBankBTimerInitialized = false;
            IsFullPiggyBankPopupped = false;

            TimeAdjustForDev = TimeSpan.Zero;

            IsEvaluated = false;

            // Battery packs start full at 5, with the charge clock starting now in UTC ticks,
            // matching the heart setup.
            BatteryPackCount = 5;
            LastBatteryPackChargeTick = DateTime.UtcNow.Ticks;
            ReserveBatteryPackUse = false;
            LastBatteryPackUseTime = DateTime.Now.ToClockTime(); // 이 값이 저장되는 순간만 현재와 다를 수 있고, 초기 상태에서 이 값이 현재와 다르면 안됨.
            LastWatchTimeForBonusBatteryPackAd = DateTime.MinValue;
            LastButterflyCollectingEventDialogDisplayedTime = DateTime.MinValue;

            TailorClassPopupShown = false;
            BoosterUpdateNotice = false;
            
            ShownMailIds.Clear();

            IsLocalPushEnabled = true;
            
            InfiniteBoosterRocketAndButterflyEndTime = DateTime.MinValue;
            InfiniteBoosterBombEndTime = DateTime.MinValue;
            InfiniteBoosterCubeEndTime = DateTime.MinValue;
            
            IsEvalutionReserved = false;

            LocalPushVersion = 0;

            IsLoadingFinished = false;
            
            LastLimitedOfferId = string.Empty;
            LastLimitedOfferDuration = TimeSpan.Zero;
            LastAutoPopLimitedOfferDate = DateTime.Now.AddYears(-1).ToClockTime();
            LastLimitedOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            NextLimitedOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            
            // -1 matches the load fallback for this field in Deserialize.
            LastPlayedNonstopEventGroup = -1;
            IsNonstopEventBegin = false;
            
            LastWatchTimeForLevelContinueAd = DateTime.MinValue;
            LastWatchTimeForCoinShopAd = DateTime.MinValue;
            LevelContinueAdWatchCount = 0;
            CoinShopAdCoolTime = TimeSpan.Zero;
            LastWatchTimeForBonusTicketAd = DateTime.MinValue;
            BonusTicketAdCoolTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Writes one JSON object. DateTime values are stored as the long from ToBinary, and
        /// TimeSpan values as their Ticks. The two-level map, LocalPushes and NonstopEventProgress
        /// are each flattened into arrays of objects. The key order matches the read order in
        /// Deserialize.
        /// </summary>
        protected override void Serialize(JsonWriter w)
        {
            w.StartObject();
            {
                w.Property("LangCode", LangCode);
                w.Property("SoundMute", SoundMute);
                w.Property("BGMMute", BGMMute);
                w.Property("HeartCount", HeartCount);
                w.Property("LastHeartChargeTick", LastHeartChargeTick);
                w.Property("ContinuousPlayedStageId", ContinuousPlayedStageId);
                w.Property("ContinuousStageFailed", ContinuousStageFailed);
                w.Property("AccumulatedStageFailed", AccumulatedStageFailed);

                // ToBinary packs the ticks and the DateTime kind into one long. Deserialize reads
                // it back with TryPropertyFromLong.
                w.Property("LastPlayTime", LastPlayTime.ToBinary());

                w.Property("DifficultyLevel", DifficultyLevel);
                w.Property("DifficultyUpdateTime", DifficultyUpdateTime.ToBinary());

                w.Property("LevelTryCount", LevelTryCount);

                w.Property("Tutorial", Tutorial);
                w.Property("LastVisitStoryId", LastVisitStoryId);

                // Walks the map's Raw keys and their inner pairs, writing one object per (Key1,
                // Key2) entry. An empty map writes an empty array.
                w.StartArrayProperty("CharacterArrangementInfo");
                foreach (var key1 in CharacterArrangementInfo.Raw.Keys)
                {
                    foreach (var pair in CharacterArrangementInfo.Raw[key1])
                    {
                        w.StartObject();
                        {
                            w.Property("Key1", key1);
                            w.Property("Key2", pair.Key);
                            w.StartObjectProperty("Value");
                            {
                                w.Property("UseCellCenter", pair.Value.UseCellCenter);
                                // Position is written as a nested X/Y object. Deserialize reads it
                                // as required in both branches.
                                w.StartObjectProperty("Position");
                                {
                                    w.Property("X", pair.Value.Position.x);
                                    w.Property("Y", pair.Value.Position.y);
                                }
                                w.End();
                                // Direction goes through PropertyEnum, while StageBonusType below
                                // uses PropertyEnumInt. Each must be read back with the matching
                                // enum reader.
                                w.PropertyEnum("Direction", pair.Value.Direction);
                            }
                            w.End();
                        }
                        w.End();
                    }
                }
                w.End();

                w.Property("ReserveHeartUse", ReserveHeartUse);
                w.Property("LastStageStartTime", LastStageStartTime.ToBinary());
                w.Property("LastWatchTimeForMailBoxAd", LastWatchTimeForMailBoxAd.ToBinary());
                w.Property("LastWatchTimeForTodoListAd", LastWatchTimeForTodoListAd.ToBinary());
                w.Property("LastWatchTimeForBonusHeartAd", LastWatchTimeForBonusHeartAd.ToBinary());
                w.Property("LastWatchTimeForInterstitialAd", LastWatchTimeForInterstitialAd.ToBinary());
                w.Property("LastWatchTimeForStageStartBonusAd", LastWatchTimeForStageStartBonusAd.ToBinary());
                // The key here differs from the field name (LastWatchTimeForStageDoubleRewardAd).
                // Deserialize reads this same key.
                w.Property("LastWatchTimeForStageResultBonusAd", LastWatchTimeForStageDoubleRewardAd.ToBinary());
                w.Property("LastWatchTimeForDailyRewardAd", LastWatchTimeForDailyRewardAd.ToBinary());

                w.Property("LastHeartUseTime", LastHeartUseTime.ToBinary());

                w.Property("LastSpecialOfferTime", LastSpecialOfferTime.ToBinary());
                w.Property("NextSpecialOfferTime", NextSpecialOfferTime.ToBinary());
                w.Property("LastBillingTime", LastBillingTime.ToBinary());

                w.Property("MailBoxAdWatchCount", MailBoxAdWatchCount);
                w.Property("TodoListAdWatchCount", TodoListAdWatchCount);
                w.Property("DoubleBonusRewardAdWatchCount", DoubleBonusRewardAdWatchCount);

                w.Property("LastSpecialOfferId", LastSpecialOfferId);
                w.Property("LastSpecialOfferDuration", LastSpecialOfferDuration.Ticks);
                w.Property("LastAutoPopSpecialOfferDate", LastAutoPopSpecialOfferDate.ToBinary());

                w.Property("RepeatStageGroup", RepeatStageGroup);
                w.Property("RepeatStageUnlockedMainStageNumber", RepeatStageUnlockedMainStageNumber);
                w.Property("RepeatStageCountDownStarted", RepeatStageCountDownStarted);
                w.Property("RepeatStageEndTime", RepeatStageEndTime.ToBinary());
                w.Property("RepeatStageCurrent", RepeatStageCurrent);
                w.Property("RepeatStageLast", RepeatStageLast);
                w.Property("IsOnCutsceneAutoPlay", IsOnCutsceneAutoPlay);

                // One object per entry, with the int key written alongside the LocalPush fields.
                // The push's own Key is not written separately, because loading rebuilds it from
                // "Key".
                w.StartArrayProperty("LocalPushes");
                foreach (KeyValuePair<int, LocalPush> pair in LocalPushes)
                {
                    w.StartObject();
                    {
                        w.Property("Key", pair.Key);
                        w.Property("Date", pair.Value.Date.ToBinary());
                        w.Property("StrKey", pair.Value.StrKey);
                        w.Property("Arg1", pair.Value.Arg1);
                        w.Property("Arg2", pair.Value.Arg2);
                        w.Property("BadgeNumber", pair.Value.BadgeNumber);
                    }
                    w.End();
                }
                w.End();

                w.PropertyEnumInt("StageBonusType", StageBonusType);

                w.Property("LastFacebookSuggestTime", LastFacebookSuggestTime.ToBinary());
                w.Property("FacebookSuggestCount", FacebookSuggestCount);

                w.Property("LastPlayedNonstopEventSeason", LastPlayedNonstopEventSeason);
                w.Property("LastUpdateRecommendedTime", LastUpdateRecommendedTime.ToBinary());

                // One object per event entry, holding the string key and a nested Value with the
                // seven progress fields.
                w.StartArrayProperty("NonstopEventProgress");
                foreach (var keyValuePair in NonstopEventProgress)
                {
                    w.StartObject();
                    {
                        w.Property("Key", keyValuePair.Key);
                        w.StartObjectProperty("Value");
                        {
                            w.Property("Phase", keyValuePair.Value.Phase);
                            w.Property("Level", keyValuePair.Value.Level);
                            w.Property("Group", keyValuePair.Value.Group);
                            w.Property("IsStageCleared", keyValuePair.Value.IsStageCleared);
                            w.Property("IsStageFailed", keyValuePair.Value.IsStageFailed);
                            w.Property("IsAllCompleted", keyValuePair.Value.IsAllCompleted);
                            w.Property("IsEndNoticeShown", keyValuePair.Value.IsEndNoticeShown);
                        }
                        w.End();
                    }
                    w.End();
                }
                w.End();

                // The hash set is written as one collection value.
                w.Property("ReceivedNonstopEventRewards", ReceivedNonstopEventRewards);

                w.Property("InfiniteHeartEndTime", InfiniteHeartEndTime.ToBinary());
                w.Property("LastAutoPopNonstopEventDate", LastAutoPopNonstopEventDate.ToBinary());

                w.Property("PiggyBankProductId", PiggyBankProductId);
                w.Property("PiggyBankExpireTime", PiggyBankExpireTime.ToBinary());
                w.Property("NextPiggyBankTime", NextPiggyBankTime.ToBinary());
                w.Property("LastPiggyBankAutoPopupTime", LastPiggyBankAutoPopupTime.ToBinary());
                w.Property("PiggyBankExpiredCount", PiggyBankExpiredCount);
                w.Property("IsPiggyBankASoldOut", IsPiggyBankASoldOut);
                w.Property("IsPiggyBankATimerInitialized", IsPiggyBankATimerInitialized);
                w.Property("IsPiggyBankBTimerInitialized", IsPiggyBankBTimerInitialized);
                w.Property("IsFullPiggyBankPopupped", IsFullPiggyBankPopupped);

                // Ticks are written so that TryPropertyFromLong can rebuild the TimeSpan on load.
                w.Property("TimeAdjustForDev", TimeAdjustForDev.Ticks);

                w.Property("IsEvaluated", IsEvaluated);

                w.Property("BatteryPackCount", BatteryPackCount);
                w.Property("LastBatteryPackChargeTick", LastBatteryPackChargeTick);
                w.Property("ReserveBatteryPackUse", ReserveBatteryPackUse);
                w.Property("LastBatteryPackUseTime", LastBatteryPackUseTime.ToBinary());
                w.Property("LastWatchTimeForBonusBatteryPackAd", LastWatchTimeForBonusBatteryPackAd.ToBinary());
                w.Property("LastButterflyCollectingEventDialogDisplayedTime", LastButterflyCollectingEventDialogDisplayedTime.ToBinary());

                w.Property("TailorClassPopupShown", TailorClassPopupShown);
                w.Property("BoosterUpdateNotice", BoosterUpdateNotice);
                w.Property("HapticMute", HapticMute);
                
                w.Property("ShownMailIds", ShownMailIds);
                
                w.Property("IsLocalPushEnabled", IsLocalPushEnabled);
                
                w.Property("InfiniteBoosterRocketAndButterflyEndTime", InfiniteBoosterRocketAndButterflyEndTime.ToBinary());
                w.Property("InfiniteBoosterBombEndTime", InfiniteBoosterBombEndTime.ToBinary());
                w.Property("InfiniteBoosterCubeEndTime", InfiniteBoosterCubeEndTime.ToBinary());
                
                w.Property("IsEvalutionReserved", IsEvalutionReserved);

                w.Property("LocalPushVersion", LocalPushVersion);
                w.Property("IsLoadingFinished", IsLoadingFinished);
                
                w.Property("LastLimitedOfferId", LastLimitedOfferId);
                w.Property("LastLimitedOfferDuration", LastLimitedOfferDuration.Ticks);
                w.Property("LastAutoPopLimitedOfferDate", LastAutoPopLimitedOfferDate.ToBinary());
                w.Property("LastLimitedOfferTime", LastLimitedOfferTime.ToBinary());
                w.Property("NextLimitedOfferTime", NextLimitedOfferTime.ToBinary());
                
                w.Property("LastPlayedNonstopEventGroup", LastPlayedNonstopEventGroup);
                w.Property("IsNonstopEventBegin", IsNonstopEventBegin);
                
                w.Property("LastWatchTimeForLevelContinueAd", LastWatchTimeForLevelContinueAd.ToBinary());
                w.Property("LastWatchTimeForCoinShopAd", LastWatchTimeForCoinShopAd.ToBinary());
                w.Property("LevelContinueAdWatchCount", LevelContinueAdWatchCount);
                w.Property("CoinShopAdCoolTime", CoinShopAdCoolTime.Ticks);
                w.Property("LastWatchTimeForBonusTicketAd", LastWatchTimeForBonusTicketAd.ToBinary());
                w.Property("BonusTicketAdCoolTime", BonusTicketAdCoolTime.Ticks);
            }
            w.End();
        }

        /// <summary>
        /// Reads keys in the order Serialize writes them. Optional keys use TryProperty with a
        /// fallback as the third argument, and keys that no longer have a field are passed to
        /// DropProperty. Several fallbacks differ from MakeDefault values: DifficultyLevel 0,
        /// RepeatStageCurrent 0, LastVisitStoryId null, and default(DateTime) for times. A file
        /// missing those keys therefore differs from a fresh reset.
        /// </summary>
        protected override void Deserialize(JsonReader r)
        {
            // A format mismatch resets everything and returns before reading any key, so none of
            // the file's values survive.
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            r.StartObject();
            {
                // If the language key is missing, the current system language is used, in the same
                // string form that MakeDefault stores.
                r.TryProperty("LangCode", out LangCode, GetDefaultLangCode());
                r.TryProperty("SoundMute", out SoundMute, false);
                r.TryProperty("BGMMute", out BGMMute, false);
                r.TryProperty("HeartCount", out HeartCount, 5);
                // If the key is missing, the heart charge clock restarts at the moment of loading.
                r.TryProperty("LastHeartChargeTick", out LastHeartChargeTick, DateTime.UtcNow.Ticks);

                // These reads use Property, with no fallback argument, unlike the TryProperty
                // reads around them.
                r.Property("ContinuousPlayedStageId", out ContinuousPlayedStageId);
                r.Property("ContinuousStageFailed", out ContinuousStageFailed);

                r.Property("AccumulatedStageFailed", out AccumulatedStageFailed);
                // Consumes a key that older files carry but that has no field any more.
                r.DropProperty("LastPurchaseTime");

                r.TryPropertyFromLong("LastPlayTime", out LastPlayTime, default(DateTime));

                // The fallback is 0, not DifficultyOptions.DefaultLevel as used in MakeDefault.
                r.TryProperty("DifficultyLevel", out DifficultyLevel, 0);
                r.TryPropertyFromLong("DifficultyUpdateTime", out DifficultyUpdateTime, default(DateTime));

                r.DropProperty("IsFirstTry");
                r.DropProperty("TotalLevelFailOrGiveUpCount"); // 2020-07-02: 폐기됨
                r.TryProperty("LevelTryCount", out LevelTryCount, 0);

                r.Property("Tutorial", Tutorial);

                r.TryProperty("LastVisitStoryId", out LastVisitStoryId, null);

                // The whole block is skipped when the name is absent, leaving the map as it was.
                // Entries are added to the current map, which is not cleared here, unlike
                // NonstopEventProgress below.
                if (r.TryPropertyName("CharacterArrangementInfo"))
                {
                    r.StartArray();
                    while (!r.TryEndArray())
                    {
                        string key1;
                        string key2;
                        var arrangementInfo = new Character.ArrangementInfo();
                        r.StartObject();
                        {
                            r.Property("Key1", out key1);
                            r.Property("Key2", out key2);
                            r.PropertyName("Value");
                            r.StartObject();
                            {
                                // When TryProperty returns false for UseCellCenter, the entry is
                                // set to true instead of the false fallback. For example, an entry
                                // without the key loads as UseCellCenter true. Position is read
                                // the same way in both branches.
                                if (r.TryProperty("UseCellCenter", out arrangementInfo.UseCellCenter, false))
                                {
                                    r.PropertyName("Position");
                                    r.StartObject();
                                    r.Property("X", out arrangementInfo.Position.x);
                                    r.Property("Y", out arrangementInfo.Position.y);
                                    r.EndObject();
                                }
                                else
                                {
                                    arrangementInfo.UseCellCenter = true;
                                    r.PropertyName("Position");
                                    r.StartObject();
                                    r.Property("X", out arrangementInfo.Position.x);
                                    r.Property("Y", out arrangementInfo.Position.y);
                                    r.EndObject();
                                }
                                // Must use the enum reader that pairs with Serialize's
                                // PropertyEnum.
                                r.PropertyEnum("Direction", out arrangementInfo.Direction);
                            }
                            r.EndObject();
                        }
                        r.EndObject();
                        // The entry is added only after its Value object has closed, so each array
                        // item yields exactly one (key1, key2) entry.
                        CharacterArrangementInfo.Add(key1, key2, arrangementInfo);
                    }
                }

                r.Property("ReserveHeartUse", out ReserveHeartUse);

                r.TryPropertyFromLong("LastStageStartTime", out LastStageStartTime, default(DateTime));

                r.TryPropertyFromLong("LastWatchTimeForMailBoxAd", out LastWatchTimeForMailBoxAd, default(DateTime));
                r.TryPropertyFromLong("LastWatchTimeForTodoListAd", out LastWatchTimeForTodoListAd, default(DateTime));
                r.TryPropertyFromLong("LastWatchTimeForBonusHeartAd", out LastWatchTimeForBonusHeartAd, default(DateTime));
                r.TryPropertyFromLong("LastWatchTimeForInterstitialAd", out LastWatchTimeForInterstitialAd, default(DateTime));
                r.TryPropertyFromLong("LastWatchTimeForStageStartBonusAd", out LastWatchTimeForStageStartBonusAd, default(DateTime));
                // Reads the stage-result key that Serialize writes for the double-reward field.
                r.TryPropertyFromLong("LastWatchTimeForStageResultBonusAd", out LastWatchTimeForStageDoubleRewardAd, default(DateTime));
                r.TryPropertyFromLong("LastWatchTimeForDailyRewardAd", out LastWatchTimeForDailyRewardAd, default(DateTime));

                r.TryPropertyFromLong("LastHeartUseTime", out LastHeartUseTime, default(DateTime));

                r.TryPropertyFromLong("LastSpecialOfferTime", out LastSpecialOfferTime, default(DateTime));
                // Dropped keys sit between live ones in the same place older files wrote them.
                r.DropProperty("LastSpecialOfferBuyTime");
                r.TryPropertyFromLong("NextSpecialOfferTime", out NextSpecialOfferTime, default(DateTime));
                r.TryPropertyFromLong("LastBillingTime", out LastBillingTime, default(DateTime));

                r.TryProperty("MailBoxAdWatchCount", out MailBoxAdWatchCount, 0);
                r.TryProperty("TodoListAdWatchCount", out TodoListAdWatchCount, 0);
                r.TryProperty("DoubleBonusRewardAdWatchCount", out DoubleBonusRewardAdWatchCount, 0);

                // Two cool-time keys from older files that no longer map to a field.
                r.DropProperty("BonusHeartAdCoolTime");
                r.DropProperty("InterstitialAdCoolTime");

                r.TryProperty("LastSpecialOfferId", out LastSpecialOfferId, null);
                r.TryPropertyFromLong("LastSpecialOfferDuration", out LastSpecialOfferDuration, default(TimeSpan));
                r.TryPropertyFromLong("LastAutoPopSpecialOfferDate", out LastAutoPopSpecialOfferDate, default(DateTime));
                r.DropProperty("LastSpecialOfferPIds");
                r.DropProperty("SpecialOfferShownIds");

                r.TryProperty("RepeatStageGroup", out RepeatStageGroup, null);
                r.TryProperty("RepeatStageUnlockedMainStageNumber", out RepeatStageUnlockedMainStageNumber, 0);
                r.TryProperty("RepeatStageCountDownStarted", out RepeatStageCountDownStarted, false);
                r.TryPropertyFromLong("RepeatStageEndTime", out RepeatStageEndTime, default(DateTime));
                // The fallback here is 0, while a reset gives 1.
                r.TryProperty("RepeatStageCurrent", out RepeatStageCurrent, 0);
                r.TryProperty("RepeatStageLast", out RepeatStageLast, 0);
                r.TryProperty("IsOnCutsceneAutoPlay", out IsOnCutsceneAutoPlay, false);

                r.DropProperty("ScreenshotLogoPos");
                
                r.DropProperty("LocalPushTimes");
                // Builds each LocalPushes entry from one array object. Date is required, while
                // BadgeNumber falls back to 0.
                r.TryProperty("LocalPushes", LocalPushes, p =>
                {
                    r.Property("Key", out p.Key);
                    // The push object is created right after the key is read so that its Key
                    // matches the dictionary key.
                    p.Value = new LocalPush { Key = p.Key };
                    r.PropertyFromLong("Date", out p.Value.Date);
                    r.Property("StrKey", out p.Value.StrKey);

                    r.Property("Arg1", out p.Value.Arg1);
                    r.Property("Arg2", out p.Value.Arg2);
                    r.TryProperty("BadgeNumber", out p.Value.BadgeNumber, 0);
                    return p;
                });

                r.DropProperty("BonusActionCount"); // 2019-09-17 : 이미 무료 보상 개념이 박멸됨.
                // Reads the integer form written by PropertyEnumInt, falling back to None.
                r.TryPropertyEnumInt("StageBonusType", out StageBonusType, BonusType.None);

                r.TryPropertyFromLong("LastFacebookSuggestTime", out LastFacebookSuggestTime, default(DateTime));
                r.TryProperty("FacebookSuggestCount", out FacebookSuggestCount, 0);

                r.TryProperty("LastPlayedNonstopEventSeason", out LastPlayedNonstopEventSeason, string.Empty);
                r.TryPropertyFromLong("LastUpdateRecommendedTime", out LastUpdateRecommendedTime, default(DateTime));
                // Cleared before reading so that loaded entries replace, rather than merge with,
                // any entries already in memory.
                NonstopEventProgress.Clear();
                // Unlike most blocks here, this array is read without a Try, and its presence is
                // assumed.
                r.PropertyName("NonstopEventProgress");
                r.StartArray();
                while (!r.TryEndArray())
                {
                    var pair = NonstopEventProgress.Pair();
                    // A fresh progress object is attached before the fields are read into it, so
                    // entries never share an instance.
                    pair.Value = new NonstopEventDataManager.EventProgressData();

                    r.StartObject();
                    r.Property("Key", out pair.Key);
                    r.PropertyName("Value");
                    r.StartObject();
                    r.Property("Phase", out pair.Value.Phase);
                    r.Property("Level", out pair.Value.Level);
                    r.Property("Group", out pair.Value.Group);
                    r.Property("IsStageCleared", out pair.Value.IsStageCleared);
                    r.Property("IsStageFailed", out pair.Value.IsStageFailed);
                    r.Property("IsAllCompleted", out pair.Value.IsAllCompleted);
                    // The one optional field in an entry, falling back to true. Every other field
                    // in the entry is read with Property.
                    r.TryProperty("IsEndNoticeShown", out pair.Value.IsEndNoticeShown, true);
                    r.EndObject();
                    r.EndObject();
                    // The reader's pair is cast to a KeyValuePair so it can be added to the
                    // dictionary.
                    NonstopEventProgress.Add((KeyValuePair<string, NonstopEventDataManager.EventProgressData>)pair);
                }
                r.TryProperty("ReceivedNonstopEventRewards", ReceivedNonstopEventRewards);
                r.TryPropertyFromLong("InfiniteHeartEndTime", out InfiniteHeartEndTime, default(DateTime));
                r.TryPropertyFromLong("LastAutoPopNonstopEventDate", out LastAutoPopNonstopEventDate, default(DateTime));

                r.TryProperty("PiggyBankProductId", out PiggyBankProductId, string.Empty);
                r.TryPropertyFromLong("PiggyBankExpireTime", out PiggyBankExpireTime, default(DateTime));
                r.DropProperty("LastPiggyBankBuyTime");
                r.TryPropertyFromLong("NextPiggyBankTime", out NextPiggyBankTime, default(DateTime));
                r.TryPropertyFromLong("LastPiggyBankAutoPopupTime", out LastPiggyBankAutoPopupTime, default(DateTime));
                r.TryProperty("PiggyBankExpiredCount", out PiggyBankExpiredCount, 0);
                r.TryProperty("IsPiggyBankASoldOut", out IsPiggyBankASoldOut, false);
                r.TryProperty("IsPiggyBankATimerInitialized", out IsPiggyBankATimerInitialized, false);
                r.TryProperty("IsPiggyBankBTimerInitialized", out IsPiggyBankBTimerInitialized, false);
                r.TryProperty("IsFullPiggyBankPopupped", out IsFullPiggyBankPopupped, false);
                
                r.DropProperty("IsOldLocalPushCleared");

                r.TryPropertyFromLong("TimeAdjustForDev", out TimeAdjustForDev, default(TimeSpan));
                r.TryProperty("IsEvaluated", out IsEvaluated, false);

                r.TryProperty("BatteryPackCount", out BatteryPackCount, 5);
                // A missing key restarts the battery pack charge clock at the moment of loading,
                // matching the heart fallback.
                r.TryProperty("LastBatteryPackChargeTick", out LastBatteryPackChargeTick, DateTime.UtcNow.Ticks);
                r.TryProperty("ReserveBatteryPackUse", out ReserveBatteryPackUse, false);
                r.TryPropertyFromLong("LastBatteryPackUseTime", out LastBatteryPackUseTime, default(DateTime));

                r.TryPropertyFromLong("LastWatchTimeForBonusBatteryPackAd", out LastWatchTimeForBonusBatteryPackAd, default(DateTime));
                r.DropProperty("BonusBatteryPackAdCoolTime");
                r.TryPropertyFromLong("LastButterflyCollectingEventDialogDisplayedTime", out LastButterflyCollectingEventDialogDisplayedTime, default(DateTime));
                
                r.TryProperty("TailorClassPopupShown", out TailorClassPopupShown, false);
                r.DropProperty("TailorClassStartStage");
                r.TryProperty("BoosterUpdateNotice", out BoosterUpdateNotice, false);
                
                r.TryProperty("HapticMute", out HapticMute, false);
                
                r.TryProperty("ShownMailIds", ShownMailIds);
                // Falls back to true, in line with MakeDefault.
                r.TryProperty("IsLocalPushEnabled", out IsLocalPushEnabled, true);
                
                r.TryPropertyFromLong("InfiniteBoosterRocketAndButterflyEndTime", out InfiniteBoosterRocketAndButterflyEndTime, default(DateTime));
                r.TryPropertyFromLong("InfiniteBoosterBombEndTime", out InfiniteBoosterBombEndTime, default(DateTime));
                r.TryPropertyFromLong("InfiniteBoosterCubeEndTime", out InfiniteBoosterCubeEndTime, default(DateTime));
                
                r.TryProperty("IsEvalutionReserved", out IsEvalutionReserved, false);
                
                r.TryProperty("LocalPushVersion", out LocalPushVersion, 0);
                
                r.TryProperty("IsLoadingFinished", out IsLoadingFinished, false);
                
                r.TryProperty("LastLimitedOfferId", out LastLimitedOfferId, null);
                r.TryPropertyFromLong("LastLimitedOfferDuration", out LastLimitedOfferDuration, default(TimeSpan));
                r.TryPropertyFromLong("LastAutoPopLimitedOfferDate", out LastAutoPopLimitedOfferDate, default(DateTime));
                r.TryPropertyFromLong("LastLimitedOfferTime", out LastLimitedOfferTime, default(DateTime));
                r.TryPropertyFromLong("NextLimitedOfferTime", out NextLimitedOfferTime, default(DateTime));
                
                // A missing key yields -1, the same value as a reset.
                r.TryProperty("LastPlayedNonstopEventGroup", out LastPlayedNonstopEventGroup, -1);
                r.TryProperty("IsNonstopEventBegin", out IsNonstopEventBegin, false);
                
                r.TryPropertyFromLong("LastWatchTimeForLevelContinueAd", out LastWatchTimeForLevelContinueAd, default(DateTime));
                r.TryPropertyFromLong("LastWatchTimeForCoinShopAd", out LastWatchTimeForCoinShopAd, default(DateTime));
                r.TryProperty("LevelContinueAdWatchCount", out LevelContinueAdWatchCount, 0);
                r.TryPropertyFromLong("CoinShopAdCoolTime", out CoinShopAdCoolTime, default(TimeSpan));
                r.TryPropertyFromLong("LastWatchTimeForBonusTicketAd", out LastWatchTimeForBonusTicketAd, default(DateTime));
                r.TryPropertyFromLong("BonusTicketAdCoolTime", out BonusTicketAdCoolTime, default(TimeSpan));
                
            }
            r.EndObject();
        }

        /// <summary>
        /// No checks run here, so loaded values are used as read.
        /// </summary>
        protected override void Validate()
        {

        }
        #endregion

        #region Util Methods
        /// <summary>
        /// Parses the stored string into the enum. If the stored value does not parse, for example
        /// when it is null, it returns the current system language without changing LangCode.
        /// </summary>
        public static MT.Common.LangCode GetLangCode()
        {
            if (StringConv.TryParseEnum(LangCode, out MT.Common.LangCode retVal, false))
            {
                return retVal;
            }
            return I18N.GetSystemLangCode();
        }

        /// <summary>
        /// Returns without saving when the argument is null, empty or equal to the current Npsn.
        /// Otherwise it stores the new value and saves the store at once.
        /// </summary>
        public static void UpdateNpsnAndResetProgress(string npsn)
        {
            if (npsn.IsNullOrEmpty() || Npsn == npsn)
            {
                return;
            }

            Npsn = npsn;

            StorageModule.Save<BasicStorage>();
        }

        /// <summary>
        /// Replaces any existing entry for the same key and character id instead of adding a second
        /// one, then saves the whole store.
        /// </summary>
        public static void UpdateCharacterArrangementInfo(string key, string characterId, Character.ArrangementInfo arrangementInfo)
        {
            if (CharacterArrangementInfo.Contains(key, characterId))
            {
                CharacterArrangementInfo.Remove(key, characterId);
            }

            CharacterArrangementInfo.Add(key, characterId, arrangementInfo);

            StorageModule.Save<BasicStorage>();
        }

        /// <summary>
        /// Returns an empty string when no story id is stored. Otherwise the id is mapped to a
        /// region by StoryStorage.GetCorrectedRegionId.
        /// </summary>
        public static string GetLastVisitRegionId()
        {
            if (LastVisitStoryId.IsNullOrEmpty())
            {
                return string.Empty;
            }

            return StoryStorage.GetCorrectedRegionId(LastVisitStoryId);
        }

        /// <summary>
        /// Uses ToString on the enum, so the result parses back through GetLangCode's TryParseEnum.
        /// </summary>
        private static string GetDefaultLangCode()
        {
            return I18N.GetSystemLangCode().ToString();
        }
        #endregion
    }
}
