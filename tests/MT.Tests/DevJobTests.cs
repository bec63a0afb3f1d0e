using System;
using System.IO;
using System.Linq;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class DevJobTests
    {
        static void WaitOpened()
        {
            Assert.True(JobRun.WaitForServer());
        }

        static void Command(string name)
        {
            Assert.Null(JobRun.Do("click UIRoot/DebugMenuCanvas/OpenButton"));
            JobRun.Frames(2);
            Assert.Null(JobRun.Do("click UIRoot/DebugMenuCanvas/Panel/Content/Command" + GameSystem.CommandManager.Commands.FindIndex(c => c.Name == name)));
            JobRun.Frames(2);
            Assert.Null(PlayerLoop.FindActive("UIRoot/DebugMenuCanvas/Panel"));
        }

        [Fact]
        public void J36_BackupComesBackOnANewDevice()
        {
            JobRun.Start(() =>
            {
                WaitOpened();
                StashStorage.SetInt("J36", 7);
                StorageModule.Save<StashStorage>();
                JobRun.Frames(300);
            });
            File.Delete(Path.Combine(Application.persistentDataPath, "StashStorage.json"));
            JobRun.Start(() =>
            {
                WaitOpened();
                Assert.Equal(7, StashStorage.GetInt("J36"));
            });
        }

        [Fact]
        public void J36_J40_ReportsMadeOfflineReachTheServerOnReconnect()
        {
            JobRun.Start(() =>
            {
                WaitOpened();
                var inventory = GameSystem.FindModule<InventoryModule>();
                Command("서버 연결토글");
                Assert.False(GameSystem.FindModule<ServerModule>().IsOpened);
                var coin = inventory.Client.Coin;
                GameSystem.FindModule<SyncReportModule>().GainAdReward("J36", new System.Collections.Generic.List<Common.ServerItem> { Common.ServerItem.NewCoin(5) });
                JobRun.Frames(60);
                Assert.Single(SyncStorage.Requests);
                Command("서버 연결토글");
                WaitOpened();
                for (int i = 0; i < 600 && SyncStorage.Requests.Count > 0; i++)
                    JobRun.Frames(1);
                Assert.Empty(SyncStorage.Requests);
                Assert.Equal(coin + 5, inventory.Server.Coin);
                Assert.Equal(coin + 5, inventory.Client.Coin);
            });
        }

        [Fact]
        public void J38_LeavingWithHeartsShortReservesAHeartFullPushUnlessTurnedOff()
        {
            var pushes = NPA.Toy.Instance.LocalPushes;
            JobRun.Start(() =>
            {
                WaitOpened();
                Heart.Remove_Dev();
                new Execution.Focused { Focus = false }.Dispatch();
                var push = Assert.Single(pushes);
                Assert.Equal(I18N.GetText("desc_heartFull"), push.Message);
                Assert.InRange((BasicStorage.LocalPushes[push.Id].Date - DateTime.Now).TotalMinutes, 149, 150);
                new Execution.Focused { Focus = true }.Dispatch();
                Assert.Empty(pushes);
                Assert.Empty(BasicStorage.LocalPushes);

                BasicStorage.IsLocalPushEnabled = false;
                new Execution.Focused { Focus = false }.Dispatch();
                Assert.Empty(pushes);
                BasicStorage.IsLocalPushEnabled = true;
                Heart.Charge(Heart.MAX_COUNT);
            });
        }

        [Fact]
        public void J39_ReachingTheTownSendsItsFunnelSteps()
        {
            var file = Path.Combine(Application.persistentDataPath, "analytics.log");
            JobRun.Start(() =>
            {
                var before = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
                Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                JobRun.Frames(900);
                var sent = string.Join("\n", File.ReadAllLines(file).Skip(before));
                Assert.Contains("Funnel_Load_Town_Module_Complete", sent);
                Assert.Contains("Funnel_Load_All_Module_Complete", sent);
            });
        }

        [Fact]
        public void J40_J42_J43_DebugMenuShowsTheLogPanelWithTheNewestLines()
        {
            JobRun.Start(() =>
            {
                Command("Log 보기");
                var log = PlayerLoop.FindActive("UIRoot/LogCanvas/Content");
                Assert.NotNull(log);
                bool Shown() => log.GetComponentsInChildren<Text>().Any(t => t.text == "에디터에서만 녹화가 가능합니다.");
                Assert.Null(JobRun.Do("key F8"));
                JobRun.Frames(3);
                Assert.True(Shown());
                Assert.Null(JobRun.Do("drag UIRoot/LogCanvas/ScrollbarVertical 0 40"));
                JobRun.Frames(3);
                Assert.False(Shown());
                Assert.Null(JobRun.Do("click UIRoot/LogCanvas/AutoScrollButton"));
                JobRun.Frames(3);
                Assert.True(Shown());
                Assert.Null(PlayerLoop.FindActive("UIRoot/LogCanvas/AutoScrollButton"));
            });
        }

        [Fact]
        public void J40_ServerCommandAddsCoinsInTown()
        {
            JobRun.Start(() =>
            {
                WaitOpened();
                Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                JobRun.Frames(900);
                var coin = SyncResources.Coin;
                Command("코인 3000개 획득");
                for (int i = 0; i < 600 && SyncResources.Coin == coin; i++)
                    JobRun.Frames(1);
                Assert.Equal(coin + 3000, SyncResources.Coin);
            });
        }

        [Fact]
        public void J41_J44_ConfigAndEditorTestPlayBootStraightIntoTheStage()
        {
            void Boot(string stage) => JobRun.Start(() =>
            {
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);
                Assert.Equal(stage, EntitySystem.Get<StageData>().PlayInfo.StageFileName);
                new AppStateModule.ExitCall { ForceToReturnTitle = true }.Dispatch();
                JobRun.Frames(300);
            });
            GameSystem.Config["StageStart"] = "True";
            GameSystem.Config["StartStage"] = "Main_002";
            GameSystem.Config["StageOptions.NoPrepareDialog"] = "True";
            try
            {
                Boot("Main_002");
            }
            finally
            {
                StageOptions.NoPrepareDialog = false;
            }
            EditorLocalPrefsAccess.SetString("StageEditor_TestPlayStage", "Main_003");
            Boot("Main_003");
            Assert.Equal("", EditorLocalPrefsAccess.GetString("StageEditor_TestPlayStage"));
        }
    }
}
