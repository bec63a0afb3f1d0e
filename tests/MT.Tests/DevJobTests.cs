/*
 * Exercises the developer and diagnostic features through JobRun: the splash screen and log panel,
 * Escape on the settings, dev commands run from the debug menu, restoring a backup, offline sync
 * reports, heart-full local pushes, analytics funnel lines, the FPS and memory readouts, remote
 * log sinks with the editor command client, the stage editor's auto test play, and booting
 * straight into a stage. Command runs a named dev command and checks that the debug menu closed.
 * InTown resets the player through dev requests, reopens the server connection, enters town and
 * closes popups with Escape before running the check. Tests that change config, prefs or listeners
 * restore them in finally blocks.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MT.Tests
{
    [Collection("Global")]
    public class DevJobTests
    {
        static void WaitOpened()
        {
            Assert.True(JobRun.WaitForServer());
        }

        /// <summary>
        /// Two frames after the command the debug menu panel must be inactive, so every command
        /// used here is checked to close the menu.
        /// </summary>
        static void Command(string name)
        {
            Assert.Null(JobRun.DevCommand(name));
            JobRun.Frames(2);
            Assert.Null(PlayerLoop.FindActive("UIRoot/DebugMenuCanvas/Panel"));
        }

        /// <summary>Starts; the server's dev requests put a fresh player at stage 25 (past the tutorials); the town with its popups closed by Escape.</summary>
        static void InTown(Action check)
        {
            JobRun.Start(() =>
            {
                WaitOpened();
                // Setup runs as a Chore coroutine. The loop polls up to 300 times, 10 frames each,
                // and moves on once IsDone turns true.
                var setup = Chore.Execute(Setup());
                for (int i = 0; i < 300 && !setup.IsDone; i++)
                    JobRun.Frames(10);
                JobRun.ToTown();
                // Up to 30 rounds of 60 frames. Escape is pressed only while a dialog is current;
                // otherwise the round just waits.
                for (int i = 0; i < 30 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
                {
                    if (DialogModule.CurrentDialog != null)
                        JobRun.Do("key Escape");
                    JobRun.Frames(60);
                }
                check();
            });
        }

        static IEnumerator Setup()
        {
            // The play record is reset first and the stage set second, each waiting for its reply.
            yield return WaitFor.Reply(new Protocol.DevResetPlayRecordReq());
            yield return WaitFor.Reply(new Protocol.DevSetStageReq { StageNumber = 25 });
            // The connection is closed and reopened after both replies, and the coroutine waits on
            // TryOpen before finishing.
            GameSystem.FindModule<ServerModule>().Close();
            yield return ServerModule.TryOpen();
        }

        [Fact]
        public void J1_J42_TheSplashShowsBeforeTheTitleAndShowLogPanelTheLog()
        {
            // This test loads the Main scene itself rather than going through JobRun.Start, so the
            // config is set before the load.
            GameSystem.Config["ShowLogPanel"] = "True";
            StoryQuestDB.Data.Clear();
            SceneManager.LoadScene("Main");
            try
            {
                JobRun.Frames(30);
                // At 30 frames the logo shows and the title does not. After 570 more frames the
                // splash is gone and the title's touch area is active.
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/SplashScreenCanvas/Logo"));
                Assert.Null(PlayerLoop.FindActive("UIRoot/TitleCanvas"));
                JobRun.Frames(570);
                Assert.Null(PlayerLoop.FindActive("UIRoot/SplashScreenCanvas"));
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/TitleCanvas/Touch"));
                // A line logged with Debug.Log must appear as a Text under the log panel's content
                // two frames later.
                Debug.Log("J42");
                JobRun.Frames(2);
                Assert.Contains(PlayerLoop.FindActive("UIRoot/LogCanvas/Content").GetComponentsInChildren<Text>(), t => t.text == "J42");
            }
            finally
            {
                // The scene's root objects are destroyed and GameSystem is cleaned up, so later
                // tests start without this scene.
                foreach (var name in new[] { "Execution", "EventSystem", "UIRoot", "2DRoot", "Data" })
                    Object.DestroyImmediate(GameObject.Find(name));
                GameSystem.Cleanup();
            }
        }

        [Fact]
        public void J37_EscapeClosesTheSettings()
        {
            InTown(() =>
            {
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/GameSetting"));
                JobRun.Frames(60);
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/CustomDialogCanvas/GameSettingDialog"));
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(60);
                Assert.Null(PlayerLoop.FindActive("UIRoot/CustomDialogCanvas"));
                // Both the dialog canvas and DialogModule's current dialog must be cleared, not
                // only the settings dialog.
                Assert.Null(DialogModule.CurrentDialog);
            });
        }

        [Fact]
        public void J40_RegionCommandMovesTheTownToTheTypedRegion()
        {
            InTown(() =>
            {
                var town = GameSystem.FindModule<TownModule>();
                // The last visited story id is kept here, written back at the end and saved.
                var last = BasicStorage.LastVisitStoryId;
                // The town must start elsewhere, so reaching RunwayHall proves the command moved
                // it.
                Assert.NotEqual("RunwayHall", town.GetCurrentRegionId());
                Command("지역맵 로드");
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("type UIRoot/DialogCanvas/InputDialog/InputField RunwayHall"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                JobRun.Frames(300);
                Assert.Equal("RunwayHall", town.GetCurrentRegionId());
                BasicStorage.LastVisitStoryId = last;
                StorageModule.Save<BasicStorage>();
            });
        }

        [Fact]
        public void J36_BackupComesBackOnANewDevice()
        {
            JobRun.Start(() =>
            {
                WaitOpened();
                // The value is saved in the first session and 300 frames are run before it ends.
                StashStorage.SetInt("J36", 7);
                StorageModule.Save<StashStorage>();
                JobRun.Frames(300);
            });
            // Deleting the local stash file between sessions leaves the second start only the
            // backup to get the 7 from.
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
                // The first toggle closes the connection, as the next assert checks; the second
                // toggle reopens it.
                Command("서버 연결토글");
                Assert.False(GameSystem.FindModule<ServerModule>().IsOpened);
                var coin = inventory.Client.Coin;
                // Made while offline, the 5-coin reward is kept as exactly one queued request in
                // SyncStorage.
                GameSystem.FindModule<SyncReportModule>().GainAdReward("J36", new System.Collections.Generic.List<Common.ServerItem> { Common.ServerItem.NewCoin(5) });
                JobRun.Frames(60);
                Assert.Single(SyncStorage.Requests);
                Command("서버 연결토글");
                WaitOpened();
                // Polls for up to 600 frames until the queue drains. Both the server and client
                // coin counts must then be exactly 5 higher.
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
                // Removing hearts leaves them short, and the lost focus then schedules exactly one
                // push with the heart-full text.
                Heart.Remove_Dev();
                new Execution.Focused { Focus = false }.Dispatch();
                var push = Assert.Single(pushes);
                Assert.Equal(I18N.GetText("desc_heartFull"), push.Message);
                // The stored date of that push must lie 149 to 150 minutes after now.
                Assert.InRange((BasicStorage.LocalPushes[push.Id].Date - DateTime.Now).TotalMinutes, 149, 150);
                // Regaining focus must clear both the scheduled pushes and the stored record.
                new Execution.Focused { Focus = true }.Dispatch();
                Assert.Empty(pushes);
                Assert.Empty(BasicStorage.LocalPushes);

                // With pushes turned off, losing focus schedules nothing. The setting and the
                // hearts are then restored for later tests.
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
                // Counting the existing lines first means only lines written during this run are
                // searched; a missing file counts as 0.
                var before = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
                Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                // 900 frames after the title tap give the town time to load and log both funnel
                // steps.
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
                // The command opens the log panel; Shown looks for the line that pressing F8 logs.
                Command("Log 보기");
                var log = PlayerLoop.FindActive("UIRoot/LogCanvas/Content");
                Assert.NotNull(log);
                bool Shown() => log.GetComponentsInChildren<Text>().Any(t => t.text == "에디터에서만 녹화가 가능합니다.");
                Assert.Null(JobRun.Do("key F8"));
                JobRun.Frames(3);
                Assert.True(Shown());
                // Dragging the scrollbar by 40 moves the view off the newest lines, so the line is
                // no longer among the shown Texts.
                Assert.Null(JobRun.Do("drag UIRoot/LogCanvas/ScrollbarVertical 0 40"));
                JobRun.Frames(3);
                Assert.False(Shown());
                // The auto-scroll button brings the newest lines back and then hides itself.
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
                // Coin is read before the command. The loop polls for up to 600 frames for any
                // change, and the rise must then be exactly 3000.
                var coin = SyncResources.Coin;
                Command("코인 3000개 획득");
                for (int i = 0; i < 600 && SyncResources.Coin == coin; i++)
                    JobRun.Frames(1);
                Assert.Equal(coin + 3000, SyncResources.Coin);
            });
        }

        [Fact]
        public void J41_ShowFpsAndShowMemoryShowTheFrameRateAndMemory()
        {
            // Both readouts are switched on through config before the session starts.
            GameSystem.Config["UIOptions.ShowFps"] = "True";
            GameSystem.Config["UIOptions.ShowMemory"] = "True";
            try
            {
                JobRun.Start(() =>
                {
                    Assert.StartsWith("FPS 6", PlayerLoop.FindActive("UIRoot/DebugMenuCanvas/FpsText").GetComponent<Text>().text);
                    Assert.StartsWith("MEM ", PlayerLoop.FindActive("UIRoot/DebugMenuCanvas/MemoryText").GetComponent<Text>().text);
                    // Switching ShowFps off at runtime must hide its text within two frames.
                    UIOptions.ShowFps = false;
                    JobRun.Frames(2);
                    Assert.Null(PlayerLoop.FindActive("UIRoot/DebugMenuCanvas/FpsText"));
                });
            }
            finally
            {
                // Both options are turned off and their saved dev variables deleted, so the
                // readouts do not carry into later tests.
                UIOptions.ShowFps = UIOptions.ShowMemory = false;
                EditorLocalPrefsAccess.DeleteKey("DevVariable.UIOptions.ShowFps");
                EditorLocalPrefsAccess.DeleteKey("DevVariable.UIOptions.ShowMemory");
            }
        }

        [Fact]
        public void J42_RemoteLogsReachLocalListenersAndTheEditorsCommandRuns()
        {
            // A local HTTP listener on port 18101 records each request as its path plus the
            // URL-decoded body. The background task serves requests for as long as the listener
            // runs.
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:18101/");
            http.Start();
            var posted = new System.Collections.Concurrent.ConcurrentBag<string>();
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    var context = http.GetContext();
                    posted.Add(context.Request.Url.AbsolutePath + " " + WebUtility.UrlDecode(new StreamReader(context.Request.InputStream).ReadToEnd()));
                    context.Response.Close();
                }
            });
            var editor = new TcpListener(IPAddress.Loopback, 54321);
            editor.Start();
            GameSystem.Config["EnableSlackLog"] = GameSystem.Config["EnableSheetLog"] = GameSystem.Config["EnableEditorCommandClient"] = "True";
            GameSystem.Config["SlackLogHookUrl"] = "http://127.0.0.1:18101/slack";
            GameSystem.Config["SheetLogUrl"] = "http://127.0.0.1:18101/sheet";
            GameSystem.Config["BuildHostIP"] = "127.0.0.1";
            try
            {
                JobRun.Start(() =>
                {
                    // Waits up to 10 seconds for the game to connect.
                    var accepted = editor.AcceptTcpClientAsync();
                    Assert.True(accepted.Wait(10000));
                    using (var client = accepted.Result)
                    {
                        var stream = client.GetStream();
                        stream.ReadTimeout = 10000;
                        // Sends the command line. Lines are then read until the expected log line
                        // arrives; a null line means the stream ended first and fails the test,
                        // and each read times out after 10 seconds.
                        stream.Write(Encoding.UTF8.GetBytes("테스트 로그\n"));
                        JobRun.Frames(60);
                        var reader = new StreamReader(stream);
                        string line;
                        while ((line = reader.ReadLine()) != "[Info] TEST LOG~!! 0")
                            Assert.NotNull(line);
                    }
                    // Polls for up to 300 frames until two posts carry the line, one for each
                    // sink.
                    for (int i = 0; i < 300 && posted.Count(p => p.Contains("TEST LOG~!! 0")) < 2; i++)
                        JobRun.Frames(1);
                    // The /slack post carries JSON text with the level prefix; the /sheet post
                    // carries form fields kind and text.
                    Assert.Contains(posted, p => p.StartsWith("/slack ") && p.Contains("\"text\": \"[Info] TEST LOG~!! 0\""));
                    Assert.Contains(posted, p => p.StartsWith("/sheet ") && p.Contains("kind=Info&text=TEST LOG~!! 0"));
                });
            }
            finally
            {
                // Both listeners stop whether or not the session passed.
                editor.Stop();
                http.Close();
            }
        }

        [Fact]
        public void J44_EditorAutoTestPlayRowsHoldEachRunsOwnTurns()
        {
            const string results = "Tools/Scouter/result";
            // Clearing the results first lets Single find only the file this run writes.
            if (Directory.Exists(results))
                Directory.Delete(results, true);
            // Seeding Random with 2 makes the auto test play repeatable.
            UnityEngine.Random.InitState(2);
            // These editor prefs make the game auto test play Main_002 at start.
            EditorLocalPrefsAccess.SetString("StageEditor_TestPlayStage", "Main_002");
            EditorLocalPrefsAccess.SetBool("StageEditor_TestPlayAuto", true);
            JobRun.Start(() =>
            {
                // Waits up to 60 × 60 frames for Scouter to finish, then up to 30 × 60 frames for
                // the town.
                for (int i = 0; i < 60 && Scouter.IsActive(); i++)
                    JobRun.Frames(60);
                Assert.False(Scouter.IsActive());
                for (int i = 0; i < 30 && JobRun.State != AppStateModule.State.Town; i++)
                    JobRun.Frames(60);
                Assert.Equal(AppStateModule.State.Town, JobRun.State);
                // Forcing a return to the title ends the session before the results file is read.
                new AppStateModule.ExitCall { ForceToReturnTitle = true }.Dispatch();
                JobRun.Frames(300);
            });
            // Rows: the header, the turn each run cleared at, then the turns it passed 80, 60, 40 and 20 %.
            var rows = File.ReadAllLines(Directory.GetFiles(results).Single()).Select(l => l.Split(',')).ToArray();
            // 11 columns: a first column plus one column for each of the 10 runs read below.
            Assert.Equal(11, rows[0].Length);
            // Rows 2 to 5 must hold, for each run, a turn from 1 up to that run's clear turn in
            // row 1. For example, a run cleared at turn 12 needs each of its four turns between 1
            // and 12.
            for (int run = 1; run <= 10; run++)
                foreach (var row in rows.Skip(2).Take(4))
                    Assert.InRange(int.Parse(row[run]), 1, int.Parse(rows[1][run]));
        }

        [Fact]
        public void J41_J44_ConfigAndEditorTestPlayBootStraightIntoTheStage()
        {
            // Each start must land directly in the Stage state with the given stage file, then
            // return to the title.
            void Boot(string stage) => JobRun.Start(() =>
            {
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);
                Assert.Equal(stage, EntitySystem.Get<StageData>().PlayInfo.StageFileName);
                new AppStateModule.ExitCall { ForceToReturnTitle = true }.Dispatch();
                JobRun.Frames(300);
            });
            // The first boot takes the config route, with the prepare dialog skipped.
            GameSystem.Config["StageStart"] = "True";
            GameSystem.Config["StartStage"] = "Main_002";
            GameSystem.Config["StageOptions.NoPrepareDialog"] = "True";
            try
            {
                Boot("Main_002");
            }
            finally
            {
                // NoPrepareDialog is turned off again even if the first boot fails.
                StageOptions.NoPrepareDialog = false;
            }
            // The second boot takes the editor-pref route with no config change.
            EditorLocalPrefsAccess.SetString("StageEditor_TestPlayStage", "Main_003");
            Boot("Main_003");
            // The pref is read back empty after the boot that used it.
            Assert.Equal("", EditorLocalPrefsAccess.GetString("StageEditor_TestPlayStage"));
        }
    }
}
