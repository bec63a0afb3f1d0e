/*
 * Tracks timed unlimited-use periods for three boosters. It keeps one end time per booster in
 * BasicStorage and compares it with TimeModule's universal time. Base booster types or indices are
 * first mapped to their infinite counterparts by TranslateInfiniteItem. AddInfiniteTime,
 * IsInfiniteTime and GetInfiniteRemainTime then switch on that infinite type to pick the stored
 * field. Those three are gated on a static flag set when TimeModule.Initialized arrives, so before
 * it they do nothing, return false or return zero. Adding time saves storage at once and then
 * broadcasts InfiniteBoosterAdded.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class InfiniteBooster : Module
    {
        #region Message

        /// <summary>
        /// Broadcast after time is added. BoosterIndex is 0 for rocket-and-butterfly, 1 for bomb
        /// and 2 for cube, as assigned in AddInfiniteTime.
        /// </summary>
        public class InfiniteBoosterAdded : MessageBase
        {
            public int BoosterIndex;
        }
        #endregion

        #region Dev
        [DevCommand("MT Resource", "무제한 부스터 30분 추가")]
        IEnumerator Dev_AddInfiniteBooster()
        {
            var dialog = InputDialog.Show("Add Infinite Booster(1~3)", "부스터 타입 입력(1~3)", "확인", "취소", DialogOptions.AutoClose);
            yield return dialog.WaitForClose();

            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
                yield break;

            // The dialog takes 1-based input and anything outside 1..3 ends the command. Below,
            // index - 1 turns it into the 0-based index passed to BoosterIndexToType.
            var index = dialog.Input.ToInt(0);
            if (index != 1 && index != 2 && index != 3)
                yield break;

            var type = SyncResources.BoosterIndexToType(index - 1);
            var infiniteType = TranslateInfiniteItem(type);
            // Adds 30 minutes on top of any active period. Nothing happens if TimeModule has not
            // initialized yet.
            AddInfiniteTime(infiniteType, TimeSpan.FromMinutes(30));
        }
        [DevCommand("MT Resource", "무제한 부스터 제거")]
        IEnumerator Dev_RemoveInfiniteBooster()
        {
            var dialog = InputDialog.Show("Remove Infinite Booster(1~3)", "부스터 타입 입력(1~3)", "확인", "취소", DialogOptions.AutoClose);
            yield return dialog.WaitForClose();

            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
                yield break;

            var index = dialog.Input.ToInt(0);
            if (index != 1 && index != 2 && index != 3)
                yield break;

            var type = SyncResources.BoosterIndexToType(index - 1);
            var infiniteType = TranslateInfiniteItem(type);
            // Clears the stored end time directly, without the initialization check that the other
            // time methods apply.
            Dev_RemoveInfiniteTime(infiniteType);
        }
        #endregion

        #region IPC
        /// <summary>
        /// Static flag, and nothing in this class clears it once TimeModule reports initialization.
        /// </summary>
        [Handler] void Handler(TimeModule.Initialized msg) { isInitialzed = true; }
        #endregion

        #region Static Method
        /// <summary>
        /// The index goes through BoosterIndexToType first. An index that maps to anything other
        /// than the three base boosters lands in the warning branch of the other overload.
        /// </summary>
        public static ServerItemType TranslateInfiniteItem(int index)
        {
            var type = SyncResources.BoosterIndexToType(index);
            return TranslateInfiniteItem(type);
        }

        public static ServerItemType TranslateInfiniteItem(ServerItemType type)
        {
            switch (type)
            {
                case ServerItemType.BoosterRocketAndButterfly: return ServerItemType.InfiniteBoosterRnB;
                case ServerItemType.BoosterBomb: return ServerItemType.InfiniteBoosterBomb;
                case ServerItemType.BoosterCube: return ServerItemType.InfiniteBoosterCube;
                // Unknown types come back unchanged, so the caller receives a non-infinite type,
                // which AddInfiniteTime and the other switches then reject with their own warning.
                default:
                    Debug.LogWarning($"InfiniteBooster.TranslateInfiniteItem, 유효하지 않은 타입입니다. type={type}");
                    return type;
            }
        }

        public static void AddInfiniteTime(ServerItemType type, TimeSpan duration)
        {
            if (isInitialzed == false)
                return;

            int boosterIndex;
            switch (type)
            {
                case ServerItemType.InfiniteBoosterRnB:
                    // An active period is extended from its current end, and an expired one
                    // restarts from now. With end 10:00, now 09:40 and +30 min the result is
                    // 10:30; if the end was 09:00, the result is 10:10.
                    BasicStorage.InfiniteBoosterRocketAndButterflyEndTime = (IsInfiniteTime(type) ? BasicStorage.InfiniteBoosterRocketAndButterflyEndTime : UtcNow()) + duration;
                    boosterIndex = 0;
                    break;
                case ServerItemType.InfiniteBoosterBomb:
                    BasicStorage.InfiniteBoosterBombEndTime = (IsInfiniteTime(type) ? BasicStorage.InfiniteBoosterBombEndTime : UtcNow()) + duration;
                    boosterIndex = 1;
                    break;
                case ServerItemType.InfiniteBoosterCube:
                    BasicStorage.InfiniteBoosterCubeEndTime = (IsInfiniteTime(type) ? BasicStorage.InfiniteBoosterCubeEndTime : UtcNow()) + duration;
                    boosterIndex = 2;
                    break;
                default:
                    Debug.LogWarning($"InfiniteBooster.AddInfiniteBoosterTime, 유효하지 않은 타입입니다. type={type}");
                    return;
            }
            // Saved before dispatch, so listeners of InfiniteBoosterAdded see the new end time
            // already persisted.
            StorageModule.SaveNow<BasicStorage>();
            new InfiniteBoosterAdded() { BoosterIndex = boosterIndex }.Dispatch();
        }

        public static bool IsInfiniteTime(ServerItemType type)
        {
            if (isInitialzed == false)
                return false;

            DateTime endTime;
            switch (type)
            {
                case ServerItemType.InfiniteBoosterRnB: endTime = BasicStorage.InfiniteBoosterRocketAndButterflyEndTime; break;
                case ServerItemType.InfiniteBoosterBomb: endTime = BasicStorage.InfiniteBoosterBombEndTime; break;
                case ServerItemType.InfiniteBoosterCube: endTime = BasicStorage.InfiniteBoosterCubeEndTime; break;
                default:
                    Debug.LogWarning($"InfiniteBooster.IsInfiniteBoosterTime, 유효하지 않은 타입입니다. type={type}");
                    return false;
            }
            // Inclusive comparison: the period still counts as active at the exact end instant.
            return UtcNow() <= endTime;
        }

        public static int GetInfiniteRemainTime(ServerItemType type, long customEndTimeTick = 0)
        {
            if (isInitialzed == false)
                return 0;

            DateTime endTime;
            switch (type)
            {
                // A nonzero customEndTimeTick replaces the stored end time. It is read as raw
                // DateTime ticks and compared against the UTC value from TimeModule.
                case ServerItemType.InfiniteBoosterRnB: endTime = customEndTimeTick == 0 ? BasicStorage.InfiniteBoosterRocketAndButterflyEndTime : new DateTime(customEndTimeTick); break;
                case ServerItemType.InfiniteBoosterBomb: endTime = customEndTimeTick == 0 ? BasicStorage.InfiniteBoosterBombEndTime : new DateTime(customEndTimeTick); break;
                case ServerItemType.InfiniteBoosterCube: endTime = customEndTimeTick == 0 ? BasicStorage.InfiniteBoosterCubeEndTime : new DateTime(customEndTimeTick); break;
                default:
                    Debug.LogWarning($"InfiniteBooster.GetInfiniteRemaintTime, 유효하지 않은 타입입니다. type={type}");
                    return 0;
            }

            var timeSpan = endTime - UtcNow();
            // The cast truncates toward zero and negatives are clamped. For example, 90.7 s gives
            // 90, and an end one minute in the past gives 0.
            var result = (int)timeSpan.TotalSeconds;
            return Math.Max(result, 0);
        }

        public static string GetInfiniteRemainTimeString(ServerItemType type, long customEndTimeTick = 0)
        {
            var timeSpan = TimeSpan.FromSeconds(GetInfiniteRemainTime(type, customEndTimeTick));
            return I18N.GetLocalizedTimeSpanForStatus(timeSpan);
        }

        /// <summary>
        /// Reads TimeModule.UniversalTime on every call, which is why the public time methods wait
        /// for isInitialzed.
        /// </summary>
        static DateTime UtcNow()
        {
            var timeModule = GameSystem.FindModule<TimeModule>();
            return timeModule.UniversalTime;
        }

        static void Dev_RemoveInfiniteTime(ServerItemType type)
        {
            switch (type)
            {
                // DateTime.MinValue makes IsInfiniteTime false and the remaining time 0. Unknown
                // types return before the save.
                case ServerItemType.InfiniteBoosterRnB: BasicStorage.InfiniteBoosterRocketAndButterflyEndTime = DateTime.MinValue; break;
                case ServerItemType.InfiniteBoosterBomb: BasicStorage.InfiniteBoosterBombEndTime = DateTime.MinValue; break;
                case ServerItemType.InfiniteBoosterCube: BasicStorage.InfiniteBoosterCubeEndTime = DateTime.MinValue; break;
                default:
                    return;
            }
            StorageModule.SaveNow<BasicStorage>();
        }
        #endregion

        #region Private
        static bool isInitialzed = false;
        #endregion
    }
}
