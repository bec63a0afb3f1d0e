/*
 * Runs the session as a state machine: Closed, then Opening, then Opened. Open starts OpenChore
 * with a new session number, and every Close increments it. A chore from an older Open therefore
 * stops at its next check after a yield, instead of reporting into a newer session. The chore
 * connects, then awaits login, sync and the optional backup request in that order. Any failure
 * goes through Fail, which disconnects, sets Closed and dispatches the given Closed message.
 * Static helpers probe for or launch a local server process, which unregistering kills.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Melvezo;
using MT.Common;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// The game server session: connects through SSEModule to the config's ServerHost/ServerPort,
    /// logs in (LoginReq), syncs (SyncReqV3) and runs the backup step, then dispatches Opened. A
    /// refused login closes with the server's answer: update required, maintenance or blocked (the
    /// reply's Message then holds the block end in UTC, '|', and the reason).
    /// </summary>
    public class ServerModule : Module
    {
        public enum State
        {
            Closed,
            Opening,
            Opened,
        }

        public class Opened : MessageBase
        {
            /// <summary>
            /// Copied from the login reply when the session opens.
            /// </summary>
            public bool IsUpdatedRecommended;
        }

        public class Closed : MessageBase
        {
            /// <summary>
            /// These flags are set only for a refused login. A Closed from Close, a failed connect,
            /// sync or backup has them all false. IsVersionHigh marks Maintenance.
            /// </summary>
            public bool IsVersionLow;
            public bool IsVersionHigh;
            public bool IsBlocked;
            public DateTime BlockEndDateUtc;
            public string BlockReason;
        }

        /// <summary>
        /// Asked of the backup module, if one takes it, once logged in; a failure closes the session.
        /// </summary>
        public class LoginTaskBackupReq : SuccessRequestBase
        {
        }

        [Injection] SSEModule sseModule;
        [Injection] ToyModule toyModule;

        static Process localServer;
        /// <summary>
        /// Each Open and Close increments it; OpenChore compares its own copy after every wait.
        /// </summary>
        int session;

        public State CurrentState { get; private set; }
        public bool IsOpened => CurrentState == State.Opened;
        public bool IsClosed => CurrentState == State.Closed;
        public long UserId { get; private set; }
        public string ServerName { get; private set; }
        public string SnsId { get; private set; }
        public bool UseModuleLog;

        /// <summary>
        /// A connection lost while open closes the session.
        /// </summary>
        public override void Update()
        {
            // Only an Opened session is closed here; during Opening the chore itself checks the
            // connection after connecting.
            if (IsOpened && !sseModule.IsConnected)
                Close();
        }

        public override void OnUnregistering()
        {
            // Close runs first so the session ends before the local server process is stopped.
            Close();
            if (localServer != null && !localServer.HasExited)
            {
                localServer.Kill();
                // The wait for the killed process is capped at 5000 ms.
                localServer.WaitForExit(5000);
            }
            localServer = null;
        }

        public void Open()
        {
            // Opening or Opened ignores the call, so a second Open never starts a second chore.
            if (CurrentState != State.Closed)
                return;
            CurrentState = State.Opening;
            Chore.Execute(OpenChore(++session));
        }

        public void Close()
        {
            // Bumping session first makes a running OpenChore return at its next check, so it
            // cannot set Opened after this close.
            session++;
            sseModule.Disconnect();
            // Closed is dispatched only on the transition, so repeated Close calls send one
            // message.
            if (CurrentState == State.Closed)
                return;
            CurrentState = State.Closed;
            new Closed().Dispatch();
        }

        /// <summary>
        /// Opens the server unless it is open, and waits until it is opened or closed.
        /// </summary>
        public static IEnumerator TryOpen()
        {
            var module = GameSystem.FindModule<ServerModule>();
            if (module == null || module.IsOpened)
                yield break;
            // The wait is set up before Open, so a reply dispatched during Open is still caught.
            // If an open is already under way, Open returns at once and this waits for that open's
            // result.
            var wait = WaitFor.Messages<Opened, Closed>();
            module.Open();
            yield return wait;
        }

        /// <summary>
        /// True when something accepts connections at the configured server address.
        /// </summary>
        public static bool DetectLocalServer()
        {
            using (var tcp = new TcpClient())
            {
                try
                {
                    // Wait(500) returns false on timeout, and a refused connection surfaces as an
                    // AggregateException from Wait. The result is true only for a connection made
                    // within 500 ms.
                    return tcp.ConnectAsync(GameSystem.Config["ServerHost"], GameSystem.Config["ServerPort"].ToInt()).Wait(500) && tcp.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Starts the local game server program (config LocalServerPath, beside the game) on the
        /// configured address, keeping the player file LocalServerData. It stops with this module.
        /// </summary>
        public static bool LaunchLocalServer()
        {
            var config = GameSystem.Config;
            // A missing LocalServerPath leaves just the base directory, which File.Exists reports
            // as false.
            var path = Path.Combine(AppContext.BaseDirectory, config["LocalServerPath"] ?? string.Empty);
            if (!File.Exists(path))
            {
                UnityEngine.Debug.LogError("ServerModule.LaunchLocalServer(): no server program at " + path);
                return false;
            }
            var start = new ProcessStartInfo("dotnet");
            // The program runs through dotnet. The data path is made absolute against the current
            // working directory.
            foreach (var arg in new[] { path, "--host", config["ServerHost"], "--port", config["ServerPort"], "--data", Path.GetFullPath(config["LocalServerData"]) })
                start.ArgumentList.Add(arg);
            start.UseShellExecute = false;
            localServer = Process.Start(start);
            // The process is kept in a static field so OnUnregistering can kill it.
            return localServer != null;
        }

        IEnumerator OpenChore(int current)
        {
            Log("connecting");
            yield return sseModule.Connect(GameSystem.Config["ServerHost"], GameSystem.Config["ServerPort"].ToInt());
            if (current != session)
                yield break;
            // The connect step finished but no connection came up.
            if (!sseModule.IsConnected)
            {
                Fail(new Closed());
                yield break;
            }

            var protocol = new MTProtocol();
            var login = new LoginReq();
            login.ClientVersion = GameSystem.Config["Version"];
            login.ProtocolVersion = protocol.Version;
            // Adds every entry's FieldSignature, wrapping on overflow because of unchecked. For
            // example, signatures 3 and 4 send "7". A ProtocolFieldSignatureInvalid reply is
            // handled below like a client that needs an update.
            login.ProtocolFieldSignature = protocol.Entries.Values.Aggregate(0, (sum, e) => unchecked(sum + e.FieldSignature)).ToString();
            bool toyLogined = toyModule != null && toyModule.IsLogined;
            // With a logged-in toy account, its Npsn, tokens and a Guest link are sent. Otherwise
            // the device identifier is sent with null tokens and AccountLink.None.
            login.LoginKey = toyLogined ? toyModule.Npsn : UnityEngine.SystemInfo.deviceUniqueIdentifier;
            login.NpToken = toyLogined ? toyModule.NpToken : null;
            login.NpaCode = toyLogined ? toyModule.NpaCode : null;
            login.AccountLink = toyLogined ? AccountLink.Guest : AccountLink.None;
            login.OS = UnityEngine.SystemInfo.operatingSystem;
            login.Device = UnityEngine.SystemInfo.deviceModel;
            login.ClockTime = DateTime.Now;
            yield return WaitFor.Reply(login);
            if (current != session)
                yield break;
            // The request must succeed and the result must be OK; anything else closes with the
            // flags below.
            if (!login.Success || login.Result != LoginResult.OK)
            {
                Log("login refused: " + login.Result);
                var closed = new Closed();
                closed.IsVersionLow = login.Result == LoginResult.UpdateRequired || login.Result == LoginResult.ProtocolFieldSignatureInvalid;
                closed.IsVersionHigh = login.Result == LoginResult.Maintenance;
                closed.IsBlocked = login.Result == LoginResult.Blocked || login.Result == LoginResult.AccountSuspended;
                // Message is split at '|' into the end time and the reason. The end time is parsed
                // with RoundtripKind, so a UTC mark keeps the UTC kind. With no '|' the reason is
                // empty, and a reason containing '|' keeps only its first piece.
                if (closed.IsBlocked && login.Message != null)
                {
                    var parts = login.Message.Split('|');
                    closed.BlockEndDateUtc = DateTime.Parse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    closed.BlockReason = parts.Length > 1 ? parts[1] : string.Empty;
                }
                Fail(closed);
                yield break;
            }
            // Account fields are stored only after a successful login.
            UserId = login.UserId;
            ServerName = login.ServerName;
            SnsId = login.SnsId;

            var sync = new SyncReqV3();
            yield return WaitFor.Reply(sync);
            if (current != session)
                yield break;
            if (!sync.Success)
            {
                Fail(new Closed());
                yield break;
            }

            var backup = new LoginTaskBackupReq();
            bool backedUp = false;
            // Request returns false when nothing takes the request, and then the backup step is
            // skipped. Otherwise the callback sets backedUp, and the loop yields one frame at a
            // time until then.
            if (Cord.Current.GetDispatcher().Request(backup, r => backedUp = true, null))
            {
                while (!backedUp)
                    yield return null;
                if (current != session)
                    yield break;
                if (!backup.Success)
                {
                    Fail(new Closed());
                    yield break;
                }
            }

            Log("opened as " + UserId);
            // Opened is set only after connect, login, sync and backup have all passed for this
            // session.
            CurrentState = State.Opened;
            new Opened() { IsUpdatedRecommended = login.IsUpdatedRecommended }.Dispatch();
        }

        void Fail(Closed closed)
        {
            // Fail does not change session, since it runs from within the current chore as it
            // ends.
            sseModule.Disconnect();
            CurrentState = State.Closed;
            closed.Dispatch();
        }

        void Log(string text)
        {
            // Logging happens only when UseModuleLog is set.
            if (UseModuleLog)
                UnityEngine.Debug.Log("ServerModule: " + text);
        }
    }
}
