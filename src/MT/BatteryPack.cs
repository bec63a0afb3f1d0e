/*
 * Keeps a static count of battery packs, capped at MAX_COUNT, that regains one pack per
 * CHARGE_DURATION seconds of universal time, and mirrors the count and the charge start time into
 * BasicStorage through SaveInfo. Init loads both from storage once. StartTimer runs when
 * TimeModule reports Initialized: it calls Init and restarts a per-frame chore that grants elapsed
 * charges. Every count change passes through Modify, which clamps the count, dispatches
 * StateUpdated for the status display and saves. Buy drives a confirmation dialog and, with enough
 * coin, a purchase that refills the packs.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Melvezo;
using MT.Model;
using MT.Protocol;
using Debug = UnityEngine.Debug;

namespace MT
{
    public class BatteryPack : Module
    {
        /// <summary>
        /// A reservation holds back one pack from CanUse, and the setter saves the flag at once.
        /// </summary>
        public static bool ReserveUse
        {
            get
            {
                return BasicStorage.ReserveBatteryPackUse;
            }
            set
            {
                BasicStorage.ReserveBatteryPackUse = value;
                SaveInfo();
            }
        }

        public static bool BuyAtTown = false;
        
        public class StateUpdated : MessageBase { }
        public class Used : MessageBase { }

        public const int MAX_COUNT = 5;
        public const int BUY_PRICE = 900;

        const int CHARGE_DURATION = 1800;

        static int count;
        /// <summary>
        /// Before Init runs, this reads the stored count, so callers get a value before the timer
        /// starts.
        /// </summary>
        public static int CurrentCount => isInitialzed ? count : BasicStorage.BatteryPackCount;

        /// <summary>
        /// Elapsed seconds last reported by UpdateCount, used to dispatch StateUpdated only when
        /// that second changes.
        /// </summary>
        static int chargeDeltaTime;
        /// <summary>
        /// Universal time from which the current pack's charge is measured, saved as ticks.
        /// </summary>
        static DateTime lastChargeDateTime;

        static bool isInitialzed = false;

        static Chore chore;

        static StateUpdated stateUpdatedMsg = new StateUpdated();
        static Used usedMsg = new Used();

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
        }

        [Handler]
        void Handler(TimeModule.Initialized msg)
        {
            StartTimer();
        }

        public static void Init()
        {
            if (isInitialzed) return;

            count = BasicStorage.BatteryPackCount;
            lastChargeDateTime = new DateTime(BasicStorage.LastBatteryPackChargeTick);

            // 하트 셋업시 충전 대기중이면 자동으로 사용
            CheckAndUseReserved(false, true);
            // Marked after loading, so later Init calls return at once.
            isInitialzed = true;
        }

        public static void StartTimer()
        {
            Init();
            
            // Any earlier chore is cleaned up before a new UpdateCount loop starts, so repeated
            // calls restart the loop rather than add another.
            Smart.Cleanup(ref chore);
            chore = Chore.Execute(UpdateCount);

            stateUpdatedMsg.Dispatch();
        }

        public static int GetChargeRemainTime()
        {
            int passed = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;
            // Clamped at zero, so an overdue charge reads as 0 until UpdateCount grants it.
            int remain = Math.Max(CHARGE_DURATION - passed, 0);
            return remain;
        }

        public static int GetChargeElapsedTime()
        {
            int remain = GetChargeRemainTime();
            
            // Seconds already charged toward the next pack, from 0 to CHARGE_DURATION.
            return CHARGE_DURATION - remain;
        }

        public static string GetChargeRemainTimeString()
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(GetChargeRemainTime());
            // Only the minute and second parts are used, because the remaining time never exceeds
            // 1800 seconds; for example, 605 seconds gives 10:05.
            string minuteText = timeSpan.Minutes.ToString().PadLeft(2, '0');
            string secondText = timeSpan.Seconds.ToString().PadLeft(2, '0');
            return $"{minuteText}:{secondText}";
        }

        public static bool CanUse(int cost)
        {
            // With a reservation one pack is kept back: a count of 1 and a cost of 1 gives false.
            return cost <= count - (ReserveUse ? 1 : 0);
        }

        public static bool Use(int cost, bool silentUpdate = false, bool keepChargeTimer = false)
        {
            // Fails without changing anything when there are too few packs.
            if (count < cost) return false;

            BasicStorage.LastBatteryPackUseTime = UtcNow();

            var beforeCount = count;
            var success = Modify(-cost, silentUpdate);
            if (!keepChargeTimer && success)
            {
                // The charge timer restarts only when this use drops a full stock below five, so
                // charging counts from now; otherwise the running charge keeps its progress.
                if (5 <= beforeCount && count < 5) ResetChargeTimer(silentUpdate: silentUpdate);
            }

            if (success)
            {
                usedMsg.Dispatch();
            }

            return success;
        }

        public static void CheckAndUseReserved(bool cancel, bool keepChargeTimer = false)
        {
            if (!ReserveUse) return;

            if (!cancel)
            {
                // The reserved pack is spent here, while cancel drops the reservation without
                // spending it.
                Use(1, keepChargeTimer: keepChargeTimer);
            }

            ReserveUse = false;
        }

        /// <summary>
        /// amount만큼 배터리팩 충전
        /// </summary>
        ///
        /// <param name="allowOverCharge">
        ///  true: MAX_COUNT을 넘어서는 수량만큼 추가할 수 있음
        /// false: MAX_COUNT을 넘어서는 수량은 MAX_COUNT만 채움 (충전이 성공됨)
        /// </param>
        public static bool Charge(int amount, int chargeTimeOffset = 0, bool allowOverCharge = false, bool silentUpdate = false)
        {
            if (amount <= 0)
            {
                Debug.LogWarning("BatteryPack.Charge 실패: 0이하의 값은 인자로 사용할 수 없습니다.");
                return false;
            }

            var success = Modify(amount, allowOverCharge, silentUpdate);
            if (success)
            {
                // A negative chargeTimeOffset backdates the new timer, so leftover seconds carry
                // into the next pack.
                ResetChargeTimer(chargeTimeOffset, silentUpdate);
            }
            return success;
        }
        
        public static IEnumerator Buy(Action funcOnSuccess = null, Action funcOnFail = null, Action funcOnCancel = null)
        {
            // The status bar is raised above the dialog and disabled until the flow ends, then
            // both are restored.
            new PlayerStatus.ChangerOrderLayer() {IsLayerOverDialog = true}.Dispatch();
            new PlayerStatus.SetEnableCall() {Enable = false}.Dispatch();
            
            var dialog = BuyBatteryPackDialog.Show(BUY_PRICE, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return dialog.WaitForClose();

            if (!dialog.IsConfirmed)
            {
                funcOnCancel.Fire();
            }
            else
            {
                // Without enough coin the coin purchase sequence runs instead, and the battery
                // purchase is not retried.
                if (BUY_PRICE <= SyncResources.Coin)
                {
                    yield return TryBuy(funcOnSuccess, funcOnFail);
                }
                else
                {
                    yield return MT.DialogSequence.PurchaseCoin(true);
                }
            }

            new PlayerStatus.ChangerOrderLayer() {IsLayerOverDialog = false}.Dispatch();
            new PlayerStatus.SetEnableCall() {Enable = true}.Dispatch();
        }

        public static DateTime GetFullChargedTime()
        {
            if(count == MAX_COUNT)
                return Now();

            var chargeRemainTime = GetChargeRemainTime();
            // Example: a count of 3 with 600 seconds left gives 600 + 1800 × 1 = 2400 seconds from
            // now, in clock time.
            var remainTime = chargeRemainTime
                             + CHARGE_DURATION * (Math.Max(MAX_COUNT - count -1, 0));
            return Now().Add(TimeSpan.FromSeconds(remainTime));
        }

        public static bool Remove_Dev()
        {
            // Empties the stock to zero and restarts the timer.
            var result = Modify(-count);
            if(result == true)
                ResetChargeTimer();
            return result;
        }
        
        //------------------------------------------
        // Privates
        //------------------------------------------

        static IEnumerator UpdateCount()
        {
            while (true)
            {
                int deltaTime = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;

                // Example: a count of 2 with 4000 seconds elapsed charges 4000/1800 = 2 packs with
                // an offset of -400, so the new timer starts 400 seconds in the past.
                if (count < MAX_COUNT && CHARGE_DURATION <= deltaTime)
                {
                    Charge(deltaTime / CHARGE_DURATION, -(deltaTime % CHARGE_DURATION));
                }
                else if (chargeDeltaTime != deltaTime)
                {
                    stateUpdatedMsg.Dispatch();
                    chargeDeltaTime = deltaTime;
                }

                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Charging uses universal time, while GetFullChargedTime reports clock time through Now.
        /// </summary>
        static DateTime UtcNow()
        {
            var timeModule = GameSystem.FindModule<TimeModule>();
            return timeModule.UniversalTime;
        }

        static DateTime Now()
        {
            var timeModule = GameSystem.FindModule<TimeModule>();
            return timeModule.ClockTime;
        }

        static bool Modify(int delta, bool allowOverCharge = false, bool silentUpdate = false)
        {
            // Refuses any change that would go below zero; above MAX_COUNT the count is clamped
            // unless over-charge is allowed.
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
            // This equals -chargeTimeOffset, the elapsed seconds UpdateCount will next measure, so
            // it does not dispatch again for the same second.
            chargeDeltaTime = (int)(now - lastChargeDateTime).TotalSeconds;

            if (!silentUpdate) stateUpdatedMsg.Dispatch();

            SaveInfo();
        }

        static void SaveInfo()
        {
            // Count and charge start are written together, so a reload restores both the stock and
            // the charge progress.
            BasicStorage.BatteryPackCount = count;
            BasicStorage.LastBatteryPackChargeTick = lastChargeDateTime.Ticks;
            StorageModule.SaveNow<BasicStorage>();
        }

        static IEnumerator TryBuy(Action funcOnSuccess, Action funcOnFail)
        {
            var getResult = PurchaseHelper.WaitForPurchaseReturn(PurchaseKind.BatteryFull);
            yield return getResult;
            if (getResult.Value == false)
            {
                funcOnFail.Fire();
                yield break;
            }

            // Charging 5 refills to MAX_COUNT, since any packs above it are clamped.
            var success = Charge(5);
            if (success)
            {
                funcOnSuccess.Fire();
            }
            else
            {
                funcOnFail.Fire();
            }
        }
    }
}
