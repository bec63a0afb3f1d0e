/*
 * Owns the six resource widgets shown at the top of the screen: coin, star, heart, event ticket,
 * event time and battery pack. It runs their Setup, Update and Cleanup along with the module
 * lifecycle. SetVisibleCall passes its flags through OverrideVisibleStatus, places the coin and
 * ticket widgets from the resulting combination, and then shows or hides each widget. Other
 * messages enable or disable all widget buttons, or lift the status canvas above the dialog canvas
 * and back. Dev commands add or reset resources, either through server requests or through Heart
 * and BatteryPack calls.
 */
using UnityEngine;
using System;
using System.Collections;
using Melvezo;
using MT.Model;
using MT.Common;

namespace MT
{
    public class PlayerStatus : Module
    {
        #region Messages
        public class SetVisibleCall : MessageBase
        {
            public StatusType VisibleStatus;
            public bool IsInstant = false;
            /// <summary>
            /// When set, the coin widget is moved to the right-hand X position even if no heart or
            /// battery pack is visible.
            /// </summary>
            public bool FixCoinToRightPosition = false;
        }

        public class SetEnableCall : MessageBase
        {
            public bool Enable;
        }

        public class EnableStatusChanged : MessageBase
        {
            public bool Enable;
        }

        public class ChangerOrderLayer : MessageBase
        {
            public bool IsLayerOverDialog;
        }
        #endregion

        #region Field

        [SceneObject("UIRoot/PlayerStatusCanvas")]
        private RectTransform playerStatus;

        [SceneObject("UIRoot/PlayerStatusCanvas")]
        private Canvas playerStatusCanvas;

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas dialogCanvas;

        /// <summary>
        /// Sorting order captured from the status canvas at registration and restored when the
        /// canvas is taken back below dialogs.
        /// </summary>
        int baseOrderLayer;

        CoinStatus coinStatus = new CoinStatus();
        StarStatus starStatus = new StarStatus();
        HeartStatus heartStatus = new HeartStatus();
        EventTicketStatus eventTicketStatus = new EventTicketStatus();
        EventTimeStatus eventTimeStatus = new EventTimeStatus();
        BatteryPackStatus batteryPackStatus = new BatteryPackStatus();

        /// <summary>
        /// Mirrors the last value passed to SetEnableStatusButtons, starting as enabled.
        /// </summary>
        bool isStatusButtonsEnabled = true;

        #endregion

        #region Property

        /// <summary>
        /// Holds the status after OverrideVisibleStatus, which can differ from the requested value.
        /// </summary>
        public StatusType CurVisibleStatus { get; private set; }

        #endregion

        #region Module Implementation

        public override void OnRegistered()
        {
            coinStatus.Setup();
            starStatus.Setup();
            heartStatus.Setup();
            eventTicketStatus.Setup();
            eventTimeStatus.Setup();
            batteryPackStatus.Setup();

            // Read at registration, before any ChangerOrderLayer can raise the order, so the
            // restored value is the canvas's own.
            baseOrderLayer = playerStatusCanvas.sortingOrder;

            playerStatus.SetActive(true);
        }

        public override void Update()
        {
            coinStatus.Update();
            starStatus.Update();
            heartStatus.Update();
            eventTicketStatus.Update();
            eventTimeStatus.Update();
            batteryPackStatus.Update();
        }

        public override void OnUnregistering()
        {
            // The canvas is hidden first and each widget is cleaned up afterwards, in the same
            // order as Setup.
            playerStatus.SetActive(false);

            coinStatus.Cleanup();
            starStatus.Cleanup();
            heartStatus.Cleanup();
            eventTicketStatus.Cleanup();
            eventTimeStatus.Cleanup();
            batteryPackStatus.Cleanup();
        }

        #endregion

        #region Msg Process

        [Handler]
        void Handler(ChangerOrderLayer msg)
        {
            if (msg.IsLayerOverDialog)
            {
                // One above the dialog canvas's order as read at this moment. Later changes to the
                // dialog order are not followed.
                playerStatusCanvas.sortingOrder = dialogCanvas.sortingOrder + 1;
            }
            else
            {
                playerStatusCanvas.sortingOrder = baseOrderLayer;
            }
        }

        [Handler]
        void Handler(SetVisibleCall msg)
        {
            Debug.LogFormat("PLAYER STATUS VISIBLE CALL {0} IsInstant={1}", msg.VisibleStatus, msg.IsInstant);

            // The override runs first, so a forced None or NonstopEventDefault decides every flag
            // below.
            CurVisibleStatus = OverrideVisibleStatus(msg.VisibleStatus);

            var isVisibleCoin = CurVisibleStatus.HasFlag(StatusType.Coin);
            var isVisibleStar = CurVisibleStatus.HasFlag(StatusType.Star);
            var isVisibleHeart = CurVisibleStatus.HasFlag(StatusType.Heart);
            var isVisibleEventTicket = CurVisibleStatus.HasFlag(StatusType.EventTicket);
            var isVisibleEventTime = CurVisibleStatus.HasFlag(StatusType.EventTime);
            var isVisibleBatteryPack = CurVisibleStatus.HasFlag(StatusType.BatteryPack);

            if (isVisibleCoin)
            {
                // Coin with heart or battery pack, or with the fix flag, goes to 290, and
                // otherwise to 50. For example, coin alone gives 50 and coin plus heart gives 290.
                coinStatus.SetPositionX(isVisibleHeart || isVisibleBatteryPack || msg.FixCoinToRightPosition ? 290 : 50);
            }
            else if (msg.FixCoinToRightPosition)
            {
                // The hidden coin widget is still moved to 290 when the fix flag is set.
                coinStatus.SetPositionX(290);
            }

            if (isVisibleEventTicket)
            {
                int posX = 50;
                // The ticket goes to 540 when coin and heart or battery pack are all visible, and
                // to 300 when only one of those groups is visible. With none of them it stays at
                // 50; for example, ticket plus heart gives 300.
                if ((isVisibleHeart || isVisibleBatteryPack) && isVisibleCoin)
                {
                    posX = 540;
                }
                else if (isVisibleHeart || isVisibleBatteryPack || isVisibleCoin)
                {
                    posX = 300;
                }
                eventTicketStatus.SetPositionX(posX);
            }

            // Positions are applied above before visibility changes. IsInstant is passed unchanged
            // to every widget.
            coinStatus.SetVisible(isVisibleCoin, msg.IsInstant);
            starStatus.SetVisible(isVisibleStar, msg.IsInstant);
            heartStatus.SetVisible(isVisibleHeart, msg.IsInstant);
            eventTicketStatus.SetVisible(isVisibleEventTicket, msg.IsInstant);
            eventTimeStatus.SetVisible(isVisibleEventTime, msg.IsInstant);
            batteryPackStatus.SetVisible(isVisibleBatteryPack, msg.IsInstant);
        }

        [Handler]
        void Handler(SetEnableCall msg)
        {
            SetEnableStatusButtons(msg.Enable);
        }

        #endregion

        #region Dev Method

        [DevCommand("MT Resource", "코인 3000개 획득")]
        IEnumerator Dev_GainCoin()
        {
            // Waits for the server reply, and a failure is only logged. The other server-backed
            // dev commands follow the same pattern.
            var req = new ServerDevModule.DevAddItemReq();
            req.Item = ServerItem.NewCoin(3000);
            yield return WaitFor.Reply(req);

            if (req.Success == false)
                Debug.LogError("코인을 추가하는데 실패하였습니다.");
        }

        [DevCommand("MT Resource", "코인을 0개로")]
        IEnumerator Dev_ResetCoin()
        {
            var req = new ServerDevModule.DevSetItemReq();
            req.Item = ServerItem.NewCoin(0);
            yield return WaitFor.Reply(req);

            if (req.Success == false)
                Debug.LogError("코인을 초기화하는데 실패하였습니다.");
        }

        [DevCommand("MT Resource", "별 10개 획득")]
        IEnumerator Dev_GainStar()
        {
            var req = new ServerDevModule.DevAddItemReq();
            req.Item = ServerItem.NewStar(10);
            yield return WaitFor.Reply(req);

            if (req.Success == false)
                Debug.LogError("별을 추가하는데 실패하였습니다.");
        }

        [DevCommand("MT Resource", "별 0개로")]
        IEnumerator Dev_ResetStar()
        {
            var req = new ServerDevModule.DevSetItemReq();
            req.Item = ServerItem.NewStar(0);
            yield return WaitFor.Reply(req);

            if (req.Success == false)
                Debug.LogError("별을 초기화하는데 실패하였습니다.");
        }

        [DevCommand("MT Resource", "이벤트 티켓 30개 획득")]
        IEnumerator Dev_GainEventTicket()
        {
            var req = new ServerDevModule.DevAddItemReq();
            req.Item = ServerItem.NewStackable(ServerItemType.EventTicket, 30);
            yield return WaitFor.Reply(req);

            if (req.Success == false)
                Debug.LogError("이벤트 티켓을 추가하는데 실패하였습니다.");
        }

        [DevCommand("MT Resource", "이벤트 티켓 0개로")]
        IEnumerator Dev_ResetEventTicket()
        {
            var req = new ServerDevModule.DevSetItemReq();
            req.Item = ServerItem.NewStackable(ServerItemType.EventTicket, 0);
            yield return WaitFor.Reply(req);

            if (req.Success == false)
                Debug.LogError("이벤트 티켓을 초기화하는데 실패하였습니다.");
        }

        [DevCommand("MT Resource", "하트 가득 충전")]
        void Dev_ChargeHeart()
        {
            Heart.Charge(5, 0, false, false);
        }

        [DevCommand("MT Resource", "하트 제거")]
        void Dev_ResetHeart()
        {
            Heart.Remove_Dev();
        }

        [DevCommand("MT Resource", "무제한 하트 2시간 추가")]
        void Dev_SetInfiniteHeart()
        {
            Heart.AddInifiniteTime(TimeSpan.FromHours(2));
        }

        [DevCommand("MT Resource", "무제한 하트 제거")]
        void Dev_UnsetInfiniteHeart()
        {
            Heart.RemoveInfiniteTime_Dev();
        }

        [DevCommand("MT Resource", "배터리팩 가득 충전")]
        void Dev_ChargeBatteryPack()
        {
            BatteryPack.Charge(5, 0, false, false);
        }

        [DevCommand("MT Resource", "배터리팩 제거")]
        void Dev_ResetBatteryPack()
        {
            BatteryPack.Remove_Dev();
        }
        #endregion

        #region Pops/Pushes

        /// <summary>
        /// Returns null for None or any combined flag value, because GetStatus matches single
        /// values only.
        /// </summary>
        public RectTransform GetIconTransform(StatusType statusType)
        {
            var status = GetStatus(statusType);

            if (status != null)
                return status.GetIconTransform();
            return null;
        }

        public void PopAnimation(StatusType statusType)
        {
            var status = GetStatus(statusType);

            if (status != null)
                status.Pop();
        }

        public void PushAnimation(StatusType statusType)
        {
            var status = GetStatus(statusType);

            if (status != null)
                status.Push();
        }

        /// <summary>
        /// Only the star widget has a track mode, so this goes straight to it.
        /// </summary>
        public void SetStarTrackMode(bool isTrackMode, int customValue = 0)
        {
            starStatus.SetTrackMode(isTrackMode, customValue);
        }

        #endregion

        #region ETC Method

        StatusType OverrideVisibleStatus(StatusType visibleStatus)
        {
            // The first town cutscene hides every widget, whatever was requested.
            if (TownTutorial.IsFirstCutscene())
            {
                return StatusType.None;
            }

            // 지진속 마을은 맵에서는 무한 이벤트 상태지만 디폴트로 요청이 오면 무한 이벤트 출력
            var town = GameSystem.FindModule<TownModule>();
            // Only a Default request is replaced. The region check comes first, then the current
            // stage's nonstop flag, and any other request passes through unchanged.
            if (visibleStatus == StatusType.Default)
            {
                if (town != null && town.GetCurrentRegionId() == "JustinStudio")
                {
                    return StatusType.NonstopEventDefault;
                }

                var stageData = EntitySystem.Get<StageData>();
                if (stageData != null && stageData.PlayInfo.IsNonstopStage())
                {
                    return StatusType.NonstopEventDefault;
                }
            }

            return visibleStatus;
        }

        /// <summary>
        /// Maps a single StatusType value to its widget. Anything unmatched gives null, which the
        /// pop, push and icon helpers treat as a no-op.
        /// </summary>
        StatusEntity GetStatus(StatusType statusType)
        {
            switch (statusType)
            {
                case StatusType.Heart:
                    return heartStatus;

                case StatusType.Star:
                    return starStatus;

                case StatusType.Coin:
                    return coinStatus;

                case StatusType.EventTicket:
                    return eventTicketStatus;

                case StatusType.EventTime:
                    return eventTimeStatus;

                case StatusType.BatteryPack:
                    return batteryPackStatus;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Each call sets every widget button and dispatches EnableStatusChanged, even when the
        /// value has not changed.
        /// </summary>
        void SetEnableStatusButtons(bool value)
        {
            isStatusButtonsEnabled = value;
            coinStatus.Button.enabled = value;
            starStatus.Button.enabled = value;
            heartStatus.Button.enabled = value;
            eventTicketStatus.Button.enabled = value;
            eventTimeStatus.Button.enabled = value;
            batteryPackStatus.Button.enabled = value;
            new EnableStatusChanged() { Enable = value }.Dispatch();
        }

        public bool IsStatusButtonsEnabled()
        {
            return isStatusButtonsEnabled;
        }
        #endregion
    }
}
