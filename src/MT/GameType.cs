/*
 * Enums and three data structs for stage play, dialogs, menus, costumes and tutorials. Enums
 * marked Flags use one bit per member and define named combinations with |, so membership is
 * tested with bitwise AND rather than equality; other enums depend on explicit numbers or on
 * aliases that share a value. Some are tied by number: MenuDepth's values equal two MenuType
 * combinations, and SpawnTile, SummonType and TileColor list their colors in orders that do not
 * all match.
 */
namespace MT
{
    /// <summary>
    /// No explicit values: None 0, Empty 1, Filled 2, then Color 3 onward, so the order of the
    /// first line fixes the numbers of everything after it.
    /// </summary>
    public enum CellType
    {
        None, Empty, Filled,
        Color, Group, Bomb, Cherry, Icecream, Pudding, FlowerPot, Gemstone, ButtonBox, Coffee, Balloon, Bulb, Battery, DyeBottle, Iron, BombBalloon, FilledLock, MagicianHat, ColorButtonBasket,
    }
    [System.Flags]
    public enum CharacterSpecialty
    {
        None = 0,
        HoldPosition = 1 << 0,
        Customizable = 1 << 1,
        CostumeShareable = 1 << 2,
    }
    /// <summary>
    /// Default is 4, the last member, not 0; default(CostumeState) is Locked.
    /// </summary>
    public enum CostumeState
    {
        Locked,             // 도감미등록, 재화로 구입 못함
        Unlocked,           // 도감미등록, 재화로 구입 가능
        Collected,          // 도감등록, 재화로 구입 불가능
        Hidden, // 현재는 사용하지 않음
        Default,
    }
    /// <summary>
    /// Values are explicit and contiguous from 0 to 3.
    /// </summary>
    public enum DestroyType
    {
        Match = 0,      // 블록에 의한 타일 파괴
        Bomb = 1,       // 폭탄에 의한 타일 파괴
        Self = 2,       // 타일 자체에 의한 타일 파괴

        Item = 3,       // 아이템에 의한 타일 파괴
    }
    public enum DialogCancelType
    {
        None,
        Cancel,
        Close,
        Background,
    }
    public enum DialogConfirmType
    {
        None,
        Ok,
        Other,
    }
    /// <summary>
    /// Bits 0 to 4 are single options; combined names are ORs of them, so test with a bitwise AND
    /// against the whole mask.
    /// </summary>
    [System.Flags]
    public enum DialogOptions
    {
        None = 0,
        AutoClose = 1 << 0,
        CancelWhenTouchOutside = 1 << 1,
        ChildDialog = 1 << 2,

        NoBackground = 1 << 3,
        ConfirmWhenEscpae = 1 << 4,

        /// <summary>
        /// AutoClose 1 | ChildDialog 4 = 5; HasFlag on this value is true only when both bits are
        /// set.
        /// </summary>
        AutoCloseChildDialog = AutoClose | ChildDialog,

        // Names other callers use for the same options.
        Default = AutoClose,
        /// <summary>
        /// Each alias here equals an existing value: Default and CannotClickNever are 1, Cancelable
        /// and CannotClickBlocker are 2, Exclusive is 5; a switch cannot list two names with the
        /// same value, and ToString cannot tell them apart.
        /// </summary>
        Cancelable = CancelWhenTouchOutside,
        Exclusive = AutoCloseChildDialog,
        CannotClickNever = AutoClose,
        CannotClickBlocker = CancelWhenTouchOutside,
    }
    /// <summary>
    /// Tier n has value n, 0 to 6.
    /// </summary>
    public enum Difficulty
    {
        Tier0, Tier1, Tier2, Tier3, Tier4, Tier5, Tier6,
    }
    [System.Flags]
    public enum FindOptions
    {
        None = 0,
        AllowNotActive = 1 << 0,
        WithoutNextSceneArea = 1 << 1,
        CurrentAreaOnly = 1 << 2,
        Occupied = 1 << 3,
        PlayedSceneArea = 1 << 4,
        WithoutNotPlayedSceneArea = 1 << 5,
    }
    /// <summary>
    /// Clear shares 0 with Success and GiveUp shares 2 with Giveup; the two spellings are
    /// interchangeable in comparisons, but a switch cannot use both names of one value as labels.
    /// </summary>
    public enum FinishType
    {
        Success,
        Fail,
        Giveup,
        Clear = Success,
        GiveUp = Giveup,
    }
    public enum GimmickType
    {
        None, Dye, Wire, Muffler
    }
    /// <summary>
    /// None is 0 here and the order differs from MoreMountains.NiceVibrations.HapticTypes, so equal
    /// names carry different numbers (LightImpact is 2 here, 4 there); UI, StageDefault, DeployBomb
    /// and ExplodeBomb have no counterpart there.
    /// </summary>
    public enum HapticType
    {
        None,
        Selection,
        LightImpact,
        MediumImpact,
        HeavyImpact,
        Success,
        Failure,
        Warning,
        UI,
        StageDefault,
        DeployBomb,
        ExplodeBomb,
    }
    public enum InteractionType
    {
        ActiveProp, Event, Always
    }
    /// <summary>
    /// Unknown is -1, so the zero value and default is Eraser. These numbers differ from
    /// ServerItemType, where Eraser is 6, Scissors 14 and Hammer 15, so one cannot be cast into the
    /// other.
    /// </summary>
    public enum ItemType
    {
        Unknown = -1,
        Eraser = 0,         // 지우개
        Scissors = 1,    // 가위
        Hammer = 2,      // 망치
    }
    /// <summary>
    /// Both values are MenuType totals written out as numbers: 26111 is MenuType.Default
    /// (GameSetting 1 + Bottom 1086 + Right 448 + Left 24576) and 6657 is
    /// MenuType.NonstopEventDefault (1 + 512 + 2048 + 4096). Being literals, they do not follow
    /// changes to the MenuType bits.
    /// </summary>
    public enum MenuDepth
    {
        Default = 26111,
        NonstopEvent = 6657,
    }
    /// <summary>
    /// Each single member is one of bits 0 to 15. All is 0x7FFF, bits 0 to 14, so it holds every
    /// single bit up to TicketMachine (1 &lt;&lt; 14) but not NonstopEvent (1 &lt;&lt; 15, 0x8000).
    /// </summary>
    [System.Flags]
    public enum MenuType
    {
        None = 0,
        GameSetting = 1 << 0,
        StoryQuest = 1 << 1,
        WorldMap = 1 << 2,
        Wardrobe = 1 << 3,
        PlayStage = 1 << 4,
        MailBox = 1 << 5,
        OfferGroup = 1 << 6,
        SeasonEventGroup = 1 << 7,
        RegularEventGroup = 1 << 8,
        NonstopEventInfo = 1 << 9,
        PlayRepeatStage = 1 << 10,
        PlayNonstopEvent = 1 << 11,
        Back = 1 << 12,
        Offerwall = 1 << 13,
        TicketMachine = 1 << 14,
        NonstopEvent = 1 << 15,
        /// <summary>
        /// Bottom = 2 + 4 + 8 + 16 + 32 + 1024 = 1086, Right = 64 + 128 + 256 = 448, Left = 8192 +
        /// 16384 = 24576.
        /// </summary>
        Bottom = StoryQuest | WorldMap | Wardrobe | PlayStage | MailBox | PlayRepeatStage,
        Right = OfferGroup | SeasonEventGroup | RegularEventGroup,
        Left = Offerwall | TicketMachine,
        Default = GameSetting | Bottom | Right | Left,
        NonstopEventDefault = GameSetting | NonstopEventInfo | PlayNonstopEvent | Back,
        All = 0x7FFF,
    }
    /// <summary>
    /// AlwaysOpen shares 0 with ChapterUnlock, so both names compare equal and both are the
    /// default.
    /// </summary>
    [System.Serializable]
    public enum OpenCondition
    {
        ChapterUnlock,
        ChapterClear,
        EpisodeClear,
        AlwaysOpen = ChapterUnlock,
    }
    [System.Serializable]
    public enum OpenType
    {
        Unlock,
        Collect,
    }
    /// <summary>
    /// Explicit 0 to 4; None is 0 and the default.
    /// </summary>
    public enum OverlayTileType
    {
        None = 0, Pin = 1, Ice = 2, Cotton = 3, Box = 4,
    }
    public enum ShopItemType
    {
        Normal = 0,
        SpecialOffer = 1,
        PiggyBank = 2,
    }
    /// <summary>
    /// Color is 0, the six colors 1 to 6, groups 7 to 12, then Homing 13 onward to GemstoneLv3 24.
    /// The color order here is Red, Green, Blue, Cyan, Yellow, Magenta, unlike TileColor, so
    /// ColorYellow (5) minus 1 gives 4, which is TileColor.Cyan, not Yellow.
    /// </summary>
    public enum SpawnTile
    {
        Color = 0,
        ColorRed,
        ColorGreen,
        ColorBlue,
        ColorCyan,
        ColorYellow,
        ColorMagenta,
        Group1,
        Group2,
        Group3,
        Group4,
        Group5,
        Group6,
        Homing,
        Horizontal,
        Vertical,
        Round,
        Cube,
        Icecream,
        PuddingLv1,
        PuddingLv2,
        PuddingLv3,
        GemstoneLv1,
        GemstoneLv2,
        GemstoneLv3,
    }
    /// <summary>
    /// Explicit 0 to 3; None is 0 and the default.
    /// </summary>
    public enum SpawnType
    {
        None = 0,
        Basic = 1,
        Icecream = 2,
        Special = 3,
    }
    public enum SpineSkeletonType
    {
        None,
        Animation,
        Graphic,
    }
    /// <summary>
    /// MAIN is a whole name, the others are prefixes; each value's text equals a StageKind member
    /// name, for example StageKind.NonstopB.ToString() is "NonstopB".
    /// </summary>
    public static class StageGroup
    {
        public const string MAIN = "Main";
        public const string REPEAT_PREFIX = "Repeat";
        public const string NONSTOP_A_PREFIX = "NonstopA";
        public const string NONSTOP_B_PREFIX = "NonstopB";
        public const string NONSTOP_C_PREFIX = "NonstopC";
    }
    /// <summary>
    /// Only the relative size of these values matters; groups leave gaps so each base has +1 and +2
    /// steps, for example OverlayGroup2_2 is 23, still below OverlayGroup3 at 26.
    /// </summary>
    public enum StageSortingOrder
    {
        Plate = -20,
        Board = -17,
        Cell = -14,
        Dye = -7,
        Wire = -3,
        Highlight = -1, // 현재 사용 안함. 마지막 타일에 하이라이트 이펙트를 두는 방식으로 대체됨

        PortalBack = 5,

        Tile = 11,
        Tile_1 = Tile + 1,
        Tile_2 = Tile + 2,

        OverlayGroup1 = 16, // OverlayType.Ice, Cotton, Pin의 덮개가 될 오브젝트 그룹 (ColorTile 등)
        OverlayGroup1_1 = OverlayGroup1 + 1,
        OverlayGroup1_2 = OverlayGroup1 + 2,

        OverlayGroup2 = 21, // OverlayType.Ice, Cotton, Pin의 덮개가 될 오브젝트 그룹 (RawColorTile 제외한 ColorTile)
        OverlayGroup2_1 = OverlayGroup2 + 1,
        OverlayGroup2_2 = OverlayGroup2 + 2,

        OverlayGroup3 = 26, // OverlayType.Ice, Cotton, Pin의 덮개가 될 오브젝트 그룹 (RawColorTile만)
        OverlayGroup3_1 = OverlayGroup3 + 1,
        OverlayGroup3_2 = OverlayGroup3 + 2,

        PortalFront = 35,

        Muffler = 40,
        SwapTile = 45,
        Vent = 48,

        Frame = 50,
        Fragment = 81,

        HitByNewClear = 96,     // 클리어 조건: 신규 타일 타격 시

        Focusing = 99,

        Cover = 100,
    }
    /// <summary>
    /// One bit per option, bits 0 to 12; a stage can carry several at once, so test each with
    /// bitwise AND.
    /// </summary>
    [System.Flags]
    public enum StageSpecialty
    {
        None = 0,
        DisableDifficultyController = 1 << 0,   // 특별히 난이도 조절을 비활성화 해줄때만 사용
        DisableDifficultyAdjustRule = 1 << 1,   // 특별히 난이도 조절 규칙을 비활성화 해줄때만 사용
        EnableDifficultyLevelBoost = 1 << 2,   // 난이도 보정치 (스테이지 시작 시) 적용 허용 여부

        BoosterNotAvailable = 1 << 3,   // 버터,로켓,폭탄 사용할 수 없도록 설정한 스테이지

        DifficultLevel = 1 << 4,   // 난이도가 너무 높을때 경고 메시지 출력

        IgnoreGiftBox = 1 << 5,

        InfinityEraser = 1 << 6,
        InfinityScissors = 1 << 7,
        InfinityHammer = 1 << 8,

        FixSelectJamie = 1 << 9,
        FixSelectJerome = 1 << 10, // 제롬 사용 전용 에피소드

        EnableDifficultyLevelBoost2 = 1 << 11, // 강제로 활성화된 스테이지

        AlwaysDifficultyLevelDown = 1 << 12, // 사용 전용 에피소드(테일러 평가항목 조각 수집 목적)
    }
    /// <summary>
    /// Default = 1|2|4 = 7, NonstopEventDefault = 1|16|32 = 49, and All = 63, every defined bit.
    /// </summary>
    [System.Flags]
    public enum StatusType
    {
        None = 0,
        Coin = 1 << 0,
        Star = 1 << 1,
        Heart = 1 << 2,
        EventTicket = 1 << 3,   // 테일러 클래스 응모권
        EventTime = 1 << 4,
        BatteryPack = 1 << 5,
        Default = Coin | Star | Heart,
        NonstopEventDefault = Coin | EventTime | BatteryPack,
        All = Coin | Star | Heart | EventTicket | EventTime | BatteryPack,
    }
    /// <summary>
    /// No explicit values: GiftBoxRed is 12 and the six gift boxes follow TileColor's order, so
    /// GiftBoxRed + (int)TileColor.Blue (3) = 15, GiftBoxBlue.
    /// </summary>
    public enum SummonType
    {
        Homing,
        Horizontal,
        Vertical,
        Round,
        Cube,
        Pin,
        Ice,
        Balloon,
        BombBalloon,
        Pudding,
        Coffee,
        Gemstone,
        GiftBoxRed,
        GiftBoxGreen,
        GiftBoxYellow,
        GiftBoxBlue,
        GiftBoxCyan,
        GiftBoxMagenta,
    }
    public enum TileAnimationType
    {
        Nothing,
        Idle,
        BombIdle,
        Swap,
        SwapFail,
        MoveFail,
        Landing,
        Recommending,
        Relocating,
        PopIn,
        FadeOut,
        FocusOut,
        BounceOut,
        BombOut,
        Tremble,
        Breakout,
        BeforeExplosion,
        Crack,
    }
    public enum TileColor
    {
        Red,
        Green,
        Yellow,
        Blue,
        Cyan,
        Magenta
    }
    /// <summary>
    /// None is -1, so the zero value and default is Match.
    /// </summary>
    public enum TutorialClearCondition
    {
        None = -1,
        Match,
        Touch,
        SelectEraser,
        UseEraser,
        Waiting,
        SelectScissors,
        SelectHammer,
        UseScissors,
        UseHammer,
    }
    public enum TutorialStartCondition
    {
        None = 0,                                                                   //항상 시작
        PlayableColorObjectiveNotExist = 1,         // 게임 내에 플레이어블한 컬러 타일 목표가 없을 때
    }
    public enum UICharacterDirection
    {
        Left,
        Right
    }
    public enum UserRecordType
    {
        None,                   // 0
        ClearEpisode,           // 1
        ClearLevel,             // 2
        GetAttendanceReward,    // 3
        UseCoin,                // 4
        UseButterfly,           // 5
        ConnectFacebook,        // 6
        SendHeart,              // 7
        ShareSnapshot,          // 8
        WatchAdvertisement,     // 9
        UseBomb                 // 10
    }
    /// <summary>
    /// There is no zero member: default(WireDir) is 0 with no name, meaning no direction bit set;
    /// combinations such as Up | Right give 9.
    /// </summary>
    [System.Flags]
    public enum WireDir
    {
        Up = 1 << 0,
        Down = 1 << 1,
        Left = 1 << 2,
        Right = 1 << 3,
    }
    /// <summary>
    /// A default ObjectiveResult has IsCompleted false and RemainCount 0, so those two fields alone
    /// cannot distinguish an unfilled entry from one with nothing left.
    /// </summary>
    public struct ObjectiveResult
    {
        public ObjectiveInfo Info;
        public bool IsCompleted;
        public int RemainCount;
    }
    public struct ObjectiveSummary
    {
        public Melvezo.Fixed2<ObjectiveResult> Results;
    }
    public struct SceneInfo
    {
        public Melvezo.PointI Origin; // 씬 시작 좌표
    }
}
