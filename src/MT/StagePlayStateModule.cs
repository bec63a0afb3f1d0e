/*
 * Records per stage group when the player last acted and last cleared a stage, and saves both to
 * StashStorage under the prefix plus the group name. Every action-count change rewrites the play
 * time, and a successful finish rewrites the clear time. Both rely on StageDomain.Initialized
 * having already supplied stageData. The getters create a missing entry with the current clock
 * time before reading it. Two developer commands shift the Main group's stored times by a number
 * of hours typed into a dialog.
 */
namespace MT
{
    using Melvezo;
    using Model;
    using MT.Common;
    using System;

    /// <summary>
    /// 스테이지 플레이 상태 저장 모듈
    /// </summary>
    public class StagePlayStateModule : Module
    {
        [Injection]
        private TimeModule timeModule = null;

        private const string LAST_PLAY_TIME_PREFIX = "LastPlayTime_";
        private const string LAST_CLEAR_TIME_PREFIX = "LastClearTime_";

        private StageData stageData;

        /// <summary>
        /// 스테이지 마지막 플레이한 시간 체크 및 저장 모듈을 생성한다.
        /// </summary>
        public StagePlayStateModule()
        {
        }

        [Melvezo.Handler]
        private void Handler(StageDomain.Initialized msg)
        {
            this.stageData = msg.Domain.StageData;
        }

        [Melvezo.Handler]
        private void Handler(Stage.ActionCountChanged msg)
        {
            // Written and saved on every action, so the stored time tracks the latest move.
            UpdateLastPlayTime(stageData.PlayInfo.Group);
        }

        [Melvezo.Handler]
        private void Handler(StageFinishDirect.StageTotallyFinished msg)
        {
            if (msg.FinishType == FinishType.Success)
            {
                UpdateLastClearTime(stageData.PlayInfo.Group);
            }
        }

        /// <summary>
        /// The input defaults to "-24", meaning one day earlier than the current clock time.
        /// </summary>
        [Melvezo.DevCommand("MT Progress", "마지막 일반 레벨 플레이 시간 변경")]
        System.Collections.IEnumerator ChangeLastPlayTime()
        {
            var dialog = InputDialog.Show("마지막 일반 레벨 플레이 시간 변경",
                "변경할 시간 변화량 입력 (시)",
                "확인",
                "취소",
                DialogOptions.AutoClose);

            dialog.Input = "-24";

            yield return DialogEx.WaitForClose(dialog);

            if (dialog.IsConfirmed == false || string.IsNullOrEmpty(dialog.Input))
            {
                yield break;
            }

            double diffHour = Convert.ToDouble(dialog.Input);
            var clockTime = timeModule.ClockTime + new TimeSpan(Convert.ToInt64(diffHour * 36000000000.0));
            // This key equals LAST_PLAY_TIME_PREFIX followed by "Main", so GetLastPlayTime("Main")
            // reads it.
            MT.Model.StashStorage.SetDateTime("LastPlayTime_Main", clockTime);

            Melvezo.StorageModule.Save<MT.Model.StashStorage>();

            if (Scouter.IsActive() == false)
                UnityEngine.Debug.LogFormat("Last Play Time ({0}): {1:G}", "Main", clockTime);

            NotificationModule.ShowMessage($"날짜 변경됨: {clockTime.ToString("G")}", 4.0f);
        }

        [Melvezo.DevCommand("MT Progress", "마지막 일반 레벨 클리어 시간 변경")]
        System.Collections.IEnumerator ChangeLastClearTime()
        {
            var dialog = InputDialog.Show("마지막 일반 레벨 클리어 시간 변경",
                "변경할 시간 변화량 입력 (시)",
                "확인",
                "취소",
                DialogOptions.AutoClose);

            dialog.Input = "-24";

            yield return DialogEx.WaitForClose(dialog);

            if (dialog.IsConfirmed == false || string.IsNullOrEmpty(dialog.Input))
            {
                yield break;
            }

            double diffHour = Convert.ToDouble(dialog.Input);
            var clockTime = timeModule.ClockTime + new TimeSpan(Convert.ToInt64(diffHour * 36000000000.0));
            MT.Model.StashStorage.SetDateTime("LastClearTime_Main", clockTime);

            Melvezo.StorageModule.Save<MT.Model.StashStorage>();

            UnityEngine.Debug.LogFormat("Last Clear Time ({0}): {1:G}", "Main", clockTime);

            NotificationModule.ShowMessage($"날짜 변경됨: {clockTime.ToString("G")}", 4.0f);
        }

        public DateTime GetLastPlayTime(string stageGroup)
        {
            var key = LAST_PLAY_TIME_PREFIX + stageGroup;

            // A group with no stored time first gets the current clock time saved, so the first
            // call returns now and later calls return that same stored value.
            if (StashStorage.LongKeys.ContainsKey(key) == false)
            {
                UpdateLastPlayTime(stageGroup);
            }

            return StashStorage.GetDateTime(key, timeModule.ClockTime);
        }

        public DateTime GetLastClearTime(string stageGroup)
        {
            // Same rule as GetLastPlayTime, applied to the clear-time key.
            var key = LAST_CLEAR_TIME_PREFIX + stageGroup;

            if (StashStorage.LongKeys.ContainsKey(key) == false)
            {
                UpdateLastClearTime(stageGroup);
            }

            return StashStorage.GetDateTime(key, timeModule.ClockTime);
        }

        private void UpdateLastPlayTime(string stageGroup)
        {
            var key = LAST_PLAY_TIME_PREFIX + stageGroup;
            var clockTime = timeModule.ClockTime;
            MT.Model.StashStorage.SetDateTime(key, clockTime);

            // Each update saves the whole stash right away.
            Melvezo.StorageModule.Save<MT.Model.StashStorage>();
        }

        private void UpdateLastClearTime(string stageGroup)
        {
            var key = LAST_CLEAR_TIME_PREFIX + stageGroup;
            var clockTime = timeModule.ClockTime;
            MT.Model.StashStorage.SetDateTime(key, clockTime);

            Melvezo.StorageModule.Save<MT.Model.StashStorage>();
        }
    }
}
