/*
 * Starts the game's local server on a free loopback port with a temporary player file, drives the
 * client's ServerModule against it and checks the replies. Run initializes the global game system,
 * puts the server settings into its config, launches the server and waits for it, registers a
 * LoginLog, an SSEModule and a ServerModule, hands the last two test objects to the test, and
 * always cleans up afterwards. Pump turns module frames until a condition holds; Send and Open
 * build on it. A test that calls Run twice on one file checks what the server kept across a
 * restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Melvezo;
using MT.Common;
using MT.Protocol;
using Xunit;

namespace MT.Tests
{
    /// <summary>
    /// Every test class in the "Global" collection runs one at a time under xUnit, which these
    /// tests need because GameSystem and its config are shared static state.
    /// </summary>
    [Collection("Global")]
    public class ServerTests
    {
        /// <summary>
        /// A module the tests register to watch what the server module reports: the new-user flag
        /// of each successful login, in order, and the last close notice.
        /// </summary>
        public class LoginLog : Module
        {
            public readonly List<bool> NewUser = new List<bool>();
            /// <summary>
            /// Stays null until a Closed message arrives, so tests read its members only after an
            /// Open that was expected to fail.
            /// </summary>
            public ServerModule.Closed Closed;

            [Handler]
            void Handler(ServerModule.Closed msg)
            {
                Closed = msg;
            }

            /// <summary>
            /// Runs on LoginReq replies. Only successful OK logins are logged, so a first run on a
            /// new file records [true] and a later run on the same file records [false].
            /// </summary>
            [ReplyHandler]
            void Handler(LoginReq req)
            {
                if (req.Success && req.Result == LoginResult.OK)
                    NewUser.Add(req.IsNewUser);
            }
        }

        /// <summary>
        /// Starts the local server on a free loopback port with the given player file, as the
        /// local server setting does, and stops it with the modules at the end.
        /// </summary>
        static void Run(string data, Action<ServerModule, LoginLog> test)
        {
            // Port 0 lets the operating system pick a free port. Reading the port and stopping the
            // listener leaves that port for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();

            GameSystem.Initialize();
            try
            {
                GameSystem.Config["ServerHost"] = IPAddress.Loopback.ToString();
                GameSystem.Config["ServerPort"] = port;
                GameSystem.Config["LocalServerPath"] = "GameServer.dll";
                GameSystem.Config["LocalServerData"] = data;
                // No server may answer on the chosen port before the launch, so the detection
                // after it can only see the server started here.
                Assert.False(ServerModule.DetectLocalServer());
                Assert.True(ServerModule.LaunchLocalServer());
                // Waits up to Pump's 20 seconds for the launched server to be detected.
                Pump(ServerModule.DetectLocalServer);

                var log = new LoginLog();
                GameSystem.RegisterModule(log);
                GameSystem.RegisterModule(new SSEModule());
                var server = new ServerModule();
                GameSystem.RegisterModule(server);
                test(server, log);
            }
            finally
            {
                // Cleanup runs in finally, so the server is also stopped when an assert inside the
                // test throws.
                GameSystem.Cleanup();
            }
            // A connection to the port must now fail, which shows that the cleanup stopped the
            // server.
            using (var tcp = new TcpClient())
                Assert.ThrowsAny<Exception>(() => tcp.Connect(IPAddress.Loopback, int.Parse(port)));
        }

        /// <summary>
        /// Runs one full module frame (Update, LastUpdate, LateUpdate, EndFrame) every 5 ms until
        /// done returns true. The condition is checked before each frame, so a condition that is
        /// already true runs no frame. After 20 seconds the test fails.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                GameSystem.Update();
                GameSystem.LastUpdate();
                GameSystem.LateUpdate();
                GameSystem.EndFrame();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// When the dispatcher does not send the request, nothing is pumped and the request comes
        /// back as it was, with Success false; the tests rely on this before Open and after Close.
        /// Otherwise frames run until the reply callback sets the flag, and the same object, now
        /// filled by the reply, is returned.
        /// </summary>
        static T Send<T>(T req) where T : RequestBase
        {
            bool replied = false;
            if (Cord.Current.GetDispatcher().Request(req, r => replied = true, null))
                Pump(() => replied);
            return req;
        }

        /// <summary>
        /// Waits only while the state is Opening, so both a finished login and a refused one end
        /// the wait. The opens argument says which of the two is expected.
        /// </summary>
        static void Open(ServerModule server, bool opens = true)
        {
            server.Open();
            Pump(() => server.CurrentState != ServerModule.State.Opening);
            Assert.Equal(opens, server.IsOpened);
        }

        /// <summary>
        /// Adds the counts of every entry of that type, so split stacks are summed; a list with
        /// none of that type gives 0.
        /// </summary>
        static int Count(List<ServerItem> items, ServerItemType type)
        {
            return items.Where(i => i.Type == type).Sum(i => i.Count);
        }

        [Fact]
        public void LoginMakesThenFindsThePlayerWhoseReportsAreKept()
        {
            // A fresh temp file per test keeps the player data apart between tests, and finally
            // deletes it.
            var data = Path.Combine(Path.GetTempPath(), "MTServerTests-" + Guid.NewGuid() + ".json");
            long userId = 0;
            try
            {
                Run(data, (server, log) =>
                {
                    // Before Open there is no session, so a sync is refused.
                    Assert.False(Send(new SyncReqV3()).Success);
                    Open(server);
                    userId = server.UserId;
                    // The first login on a file with no player creates one, which is logged as a
                    // new user.
                    Assert.Equal(new[] { true }, log.NewUser);

                    var items = new List<ServerItem>() { ServerItem.NewCoin(30), ServerItem.NewStar(2) };
                    var reward = Send(new StoryRewardedReq() { PostReportId = 10, RewardId = "r1", RewardedItems = items });
                    Assert.True(reward.Success);
                    Assert.Equal(30, Count(reward.TotalItems, ServerItemType.Coin));
                    // The same report sent again (after a lost reply) is not counted twice.
                    var again = Send(new StoryRewardedReq() { PostReportId = 10, RewardId = "r1", RewardedItems = items });
                    Assert.Equal(30, Count(again.TotalItems, ServerItemType.Coin));
                    // The total star count is 2 rewarded minus 1 used, which is 1.
                    Assert.Equal(1, Send(new StarUsedReq() { PostReportId = 11, UsedStarCount = 1 }).TotalStarCount);

                    // The first-week reward comes once a day: day 1 gives 100 coins.
                    var daily = Send(new FirstDailyRewardReq() { LocalTime = DateTime.Now });
                    Assert.True(daily.Success);
                    Assert.Equal(1, daily.DayNumber);
                    Assert.Equal(100, Count(daily.GainedItems, ServerItemType.FreeCoin));
                    Assert.Equal(DailyRewardReqResult.AlreadyRewarded, Send(new FirstDailyRewardReq() { LocalTime = DateTime.Now }).Result);
                    // The dev date shift moves the basic reward's last day back (and sets its table), so day 2 comes at once.
                    Assert.Equal(1, Send(new BasicDailyRewardReq() { LocalTime = DateTime.Now }).DayNumber);
                    Assert.True(Send(new DevSetAttendanceTimeReq() { Time = DateTime.Now.AddDays(-1), Table = BasicDailyRewardTable.C }).Success);
                    var next = Send(new BasicDailyRewardReq() { LocalTime = DateTime.Now });
                    Assert.Equal(2, next.DayNumber);
                    Assert.Equal(BasicDailyRewardTable.C, next.Table);
                });
                // The second Run reuses the same file, so the restarted server must find the
                // player it made before.
                Run(data, (server, log) =>
                {
                    Open(server);
                    Assert.Equal(new[] { false }, log.NewUser);
                    Assert.Equal(userId, server.UserId);
                    var sync = Send(new SyncReqV3());
                    Assert.True(sync.Success);
                    // 11 is the id of the last report sent in the first run, the star use.
                    Assert.Equal(11, sync.LastPostReportId);
                    // The 30 story coins are in this total only once; the rest can only come from
                    // the daily rewards claimed in the first run.
                    Assert.Equal(230, Count(sync.TotalItems, ServerItemType.Coin));
                    Assert.Equal(1, Count(sync.TotalItems, ServerItemType.Star));
                    Assert.Equal(1, sync.DailyRewardSolid.LastFirstRewardDayNumber);
                    Assert.Equal(2, sync.DailyRewardSolid.LastBasicRewardDayNumber);
                    Assert.Equal(1, sync.MainStageNumber);
                });
            }
            finally
            {
                File.Delete(data);
            }
        }

        [Fact]
        public void MaintenanceAndBlockedAccountsCloseWithTheServersAnswer()
        {
            var data = Path.Combine(Path.GetTempPath(), "MTServerTests-" + Guid.NewGuid() + ".json");
            // The player entry below is keyed by this device id and uses it as its login key, so
            // this client's login finds the blocked player.
            var key = UnityEngine.SystemInfo.deviceUniqueIdentifier;
            var end = new DateTime(2050, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            try
            {
                // A file with only the maintenance flag is expected to close the login with
                // IsVersionHigh set and IsBlocked clear.
                File.WriteAllText(data, "{ \"Maintenance\": true }");
                Run(data, (server, log) =>
                {
                    Open(server, false);
                    Assert.True(log.Closed.IsVersionHigh);
                    Assert.False(log.Closed.IsBlocked);
                });
                // The blocked-until time is written in round-trip "o" format from a UTC value, and
                // the block reason is the text "3".
                File.WriteAllText(data, "{ \"LastUserId\": 1, \"Players\": { \"" + key + "\": { \"UserId\": 1, \"LoginKey\": \"" + key + "\", \"BlockedUntilUtc\": \"" + end.ToString("o") + "\", \"BlockReason\": \"3\" } } }");
                Run(data, (server, log) =>
                {
                    Open(server, false);
                    Assert.True(log.Closed.IsBlocked);
                    // Equal compares exactly, so the server must hand back the same UTC instant
                    // that was written to the file.
                    Assert.Equal(end, log.Closed.BlockEndDateUtc);
                    Assert.Equal("3", log.Closed.BlockReason);
                    Assert.False(log.Closed.IsVersionLow);
                });
            }
            finally
            {
                File.Delete(data);
            }
        }

        [Fact]
        public void PayRequestsAreRefusedAndClosingStopsTheSession()
        {
            var data = Path.Combine(Path.GetTempPath(), "MTServerTests-" + Guid.NewGuid() + ".json");
            try
            {
                Run(data, (server, log) =>
                {
                    Open(server);
                    // PreparePayReq is refused outright, and a pay request with an empty billing
                    // info is answered with StampInvalid.
                    Assert.False(Send(new PreparePayReq() { ProductId = "coin1" }).Success);
                    var pay = Send(new PayReq() { ItemId = "coin1", ToyBillingInfo = new ToyBillingInfo() });
                    Assert.False(pay.Success);
                    Assert.Equal(PayReqResult.StampInvalid, pay.Result);

                    // Close takes effect at once: IsClosed is true with no frames pumped, and a
                    // later request is refused without a reply.
                    server.Close();
                    Assert.True(server.IsClosed);
                    Assert.False(Send(new SyncReqV3()).Success);
                });
            }
            finally
            {
                File.Delete(data);
            }
        }
    }
}
