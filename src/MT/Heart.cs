using System;
using System.Collections;
using Melvezo;
using MT.Model;
using MT.Protocol;
using Debug = UnityEngine.Debug;

namespace MT
{
    /// <summary>
    /// Lives, shared through static state: one refills every CHARGE_DURATION seconds up to
    /// MAX_COUNT, and while infinite hearts last, playing spends none. Count, charge tick and the
    /// infinite end time persist in BasicStorage on every change.
    /// </summary>
    public class Heart : Module
    {
        public struct State
        {
            public int Count;
            public bool InfiniteStatus;
        }

        /// <summary>
        /// A heart held back while a stage is played; spent by CheckAndUseReserved when the stage
        /// is lost. Persisted, so quitting mid-stage spends it at the next start.
        /// </summary>
        public static bool ReserveUse
        {
            get
            {
                return BasicStorage.ReserveHeartUse;
            }
            set
            {
                BasicStorage.ReserveHeartUse = value;
                SaveInfo();
            }
        }

        public static bool BuyAtTown = false;

        public class StateUpdated : MessageBase { }

        public const int MAX_COUNT = 5;
        public const int BUY_PRICE = 900;

        const int CHARGE_DURATION = 1800;

        static int count;
        static int chargeDeltaTime;
        static DateTime lastChargeDateTime;
        static bool isInitialized = false;
        static Chore chore;
        static StateUpdated stateUpdatedMsg = new StateUpdated();

        public static State CurrentState
        {
            get
            {
                return new State
                {
                    Count = isInitialized ? count : BasicStorage.HeartCount,
                    InfiniteStatus = IsInfinite(),
                };
            }
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
            isInitialized = false;
        }

        [Handler]
        void Handler(TimeModule.Initialized msg)
        {
            StartTimer();
        }

        public static void Init()
        {
            if (isInitialized) return;

            count = BasicStorage.HeartCount;
            lastChargeDateTime = new DateTime(BasicStorage.LastHeartChargeTick);

            // A heart reserved when the game ended mid-stage is spent now.
            CheckAndUseReserved(false, true);
            isInitialized = true;
        }

        public static void StartTimer()
        {
            Init();

            Smart.Cleanup(ref chore);
            chore = Chore.Execute(UpdateCount);

            stateUpdatedMsg.Dispatch();
        }

        public static int GetChargeRemainTime()
        {
            int passed = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;
            return Math.Max(CHARGE_DURATION - passed, 0);
        }

        public static int GetChargeElapsedTime()
        {
            return CHARGE_DURATION - GetChargeRemainTime();
        }

        public static string GetChargeRemainTimeString()
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(GetChargeRemainTime());
            return $"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }

        public static string GetInfiniteRemainTimeString()
        {
            TimeSpan timeSpan = BasicStorage.InfiniteHeartEndTime - UtcNow();
            if (timeSpan < TimeSpan.Zero) timeSpan = TimeSpan.Zero;
            return $"{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }

        public static bool CanUse(int cost)
        {
            if (IsInfinite()) return true;

            // A reserved heart is already taken, so it is held back from the count.
            return cost <= count - (ReserveUse ? 1 : 0);
        }

        /// <summary>
        /// While infinite hearts last nothing is spent and the call succeeds.
        /// </summary>
        public static bool Use(int cost, bool silentUpdate = false, bool keepChargeTimer = false)
        {
            BasicStorage.LastHeartUseTime = TimeModule.Now();
            if (IsInfinite())
            {
                StorageModule.SaveNow<BasicStorage>();
                return true;
            }

            if (count < cost) return false;

            var beforeCount = count;
            var success = Modify(-cost, silentUpdate: silentUpdate);
            // The countdown starts when the count drops from full; below full it keeps running.
            if (success && !keepChargeTimer && MAX_COUNT <= beforeCount && count < MAX_COUNT)
                ResetChargeTimer(silentUpdate: silentUpdate);

            return success;
        }

        /// <summary>
        /// Spends the reserved heart unless cancelled (a stage won); the reservation ends either
        /// way.
        /// </summary>
        public static void CheckAndUseReserved(bool cancel, bool keepChargeTimer = false)
        {
            if (!ReserveUse) return;

            if (!cancel)
                Use(1, keepChargeTimer: keepChargeTimer);

            ReserveUse = false;
        }

        /// <summary>
        /// Adds amount hearts, by default no more than MAX_COUNT, and restarts the countdown
        /// chargeTimeOffset seconds from now (a negative offset keeps elapsed progress).
        /// </summary>
        public static bool Charge(int amount, int chargeTimeOffset = 0, bool allowOverCharge = false, bool silentUpdate = false)
        {
            if (amount <= 0)
            {
                Debug.LogWarning("Heart.Charge: amount must be above 0.");
                return false;
            }

            var success = Modify(amount, allowOverCharge, silentUpdate);
            if (success)
                ResetChargeTimer(chargeTimeOffset, silentUpdate);
            return success;
        }

        public static void AddInifiniteTime(TimeSpan time)
        {
            var now = UtcNow();
            var from = BasicStorage.InfiniteHeartEndTime < now ? now : BasicStorage.InfiniteHeartEndTime;
            BasicStorage.InfiniteHeartEndTime = from + time;
            StorageModule.SaveNow<BasicStorage>();
            stateUpdatedMsg.Dispatch();
        }

        /// <summary>
        /// Offers hearts for coins; without enough coins the coin shop opens instead. A send or
        /// request chosen in the dialog goes to HeartTransfer.
        /// </summary>
        public static IEnumerator Buy(Action funcOnSuccess = null, Action funcOnFail = null, Action funcOnCancel = null)
        {
            new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = true }.Dispatch();
            new PlayerStatus.SetEnableCall() { Enable = false }.Dispatch();

            var dialog = BuyHeartDialog.Show(BUY_PRICE);
            yield return dialog.WaitForClose();

            if (!dialog.IsConfirmed)
            {
                if (dialog.Order != HeartTransfer.Order.None)
                    new HeartTransfer.OrderCall { Order = dialog.Order }.Dispatch();
                funcOnCancel.Fire();
            }
            else if (BUY_PRICE <= SyncResources.Coin)
            {
                yield return TryBuy(funcOnSuccess, funcOnFail);
            }
            else
            {
                yield return DialogSequence.PurchaseCoin(true);
            }

            new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = false }.Dispatch();
            new PlayerStatus.SetEnableCall() { Enable = true }.Dispatch();
        }

        public static bool Remove_Dev()
        {
            var result = Modify(-count);
            if (result)
                ResetChargeTimer();
            return result;
        }

        public static void RemoveInfiniteTime_Dev()
        {
            BasicStorage.InfiniteHeartEndTime = DateTime.MinValue;
            StorageModule.SaveNow<BasicStorage>();
            stateUpdatedMsg.Dispatch();
        }

        //------------------------------------------
        // Privates
        //------------------------------------------

        static bool IsInfinite()
        {
            return UtcNow() < BasicStorage.InfiniteHeartEndTime;
        }

        static IEnumerator UpdateCount()
        {
            while (true)
            {
                Refill();
                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Charges one heart for each full period passed, keeping the leftover seconds; otherwise
        /// tells the views once a second so timers tick.
        /// </summary>
        static void Refill()
        {
            int deltaTime = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;

            if (count < MAX_COUNT && CHARGE_DURATION <= deltaTime)
            {
                Charge(deltaTime / CHARGE_DURATION, -(deltaTime % CHARGE_DURATION));
            }
            else if (chargeDeltaTime != deltaTime)
            {
                stateUpdatedMsg.Dispatch();
                chargeDeltaTime = deltaTime;
            }
        }

        static DateTime UtcNow()
        {
            return TimeModule.UtcNow();
        }

        static bool Modify(int delta, bool allowOverCharge = false, bool silentUpdate = false)
        {
            if (count + delta < 0) return false;

            count += delta;
            if (!allowOverCharge && MAX_COUNT < count) count = MAX_COUNT;

            if (!silentUpdate) stateUpdatedMsg.Dispatch();

            SaveInfo();
            return true;
        }

        static void ResetChargeTimer(int chargeTimeOffset = 0, bool silentUpdate = false)
        {
            var now = UtcNow();
            lastChargeDateTime = now.AddSeconds(chargeTimeOffset);
            chargeDeltaTime = (int)(now - lastChargeDateTime).TotalSeconds;

            if (!silentUpdate) stateUpdatedMsg.Dispatch();

            SaveInfo();
        }

        static void SaveInfo()
        {
            BasicStorage.HeartCount = count;
            BasicStorage.LastHeartChargeTick = lastChargeDateTime.Ticks;
            StorageModule.SaveNow<BasicStorage>();
        }

        static IEnumerator TryBuy(Action funcOnSuccess, Action funcOnFail)
        {
            var getResult = PurchaseHelper.WaitForPurchaseReturn(PurchaseKind.HeartFull);
            yield return getResult;
            if (getResult.Value == false)
            {
                funcOnFail.Fire();
                yield break;
            }

            if (Charge(MAX_COUNT))
                funcOnSuccess.Fire();
            else
                funcOnFail.Fire();
        }
    }
}
