/*
 * Exercises the message dispatcher end to end: plain messages with filters and priorities,
 * requests with reply handlers, queries, node-relative handlers, work queued from other threads or
 * delayed, coroutine handlers, and requests answered inside a cord. The nested classes own
 * attributed handler methods that append to the static log, and each test compares that log with
 * the order it expects. xUnit builds a fresh instance per test, so the constructor clears the log
 * and initializes GameSystem, and Dispose cleans it up. The "Global" collection keeps these tests
 * from running alongside others that share the static GameSystem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class MessagingTests : IDisposable
    {
        /// <summary>
        /// Static so that every handler object, wherever it was created, writes into one list; the
        /// constructor clears it once per test, never between dispatches.
        /// </summary>
        static readonly List<string> log = new List<string>();

        public class Ping : MessageBase
        {
        }

        public class Job : SuccessRequestBase
        {
        }

        public class Ask : QueryBase
        {
        }

        /// <summary>
        /// Four Ping handlers that differ only in their filter, so one dispatch shows which filters
        /// matched: no filter takes every Ping, the path takes matching dispatch paths, the key
        /// takes that key, and Filter.This takes only dispatches aimed at this very object.
        /// </summary>
        class Listener
        {
            public string Name;

            [Handler]
            void Any(Ping msg) { log.Add(Name + ":any"); }

            [Handler("TownCanvas/Back")]
            void Back(Ping msg) { log.Add(Name + ":back"); }

            [Handler(KeyCode.Escape)]
            void Escape(Ping msg) { log.Add(Name + ":escape"); }

            [Handler(Melvezo.Filter.This)]
            void Self(Ping msg) { log.Add(Name + ":self"); }
        }

        /// <summary>
        /// Takes a Job only when the request names this worker as its filter, then replies with
        /// success, which reaches both the requester's callback and the reply handlers.
        /// </summary>
        class Worker
        {
            public string Name;

            [RequestHandler(Melvezo.Filter.This)]
            void Take(Job job)
            {
                log.Add(Name);
                job.ReplyResult(true);
            }
        }

        /// <summary>
        /// Logs every Job reply, including one sent by Reply on a job that no request handler took.
        /// </summary>
        class Watcher
        {
            [ReplyHandler]
            void Seen(Job job) { log.Add("watcher"); }
        }

        /// <summary>
        /// Returning true answers the query and ends it; returning false lets the next handler in
        /// order try.
        /// </summary>
        class Answerer
        {
            public string Name;
            public bool Says;

            [Handler]
            bool Answer(Ask q)
            {
                log.Add(Name);
                return Says;
            }
        }

        /// <summary>
        /// "./OkButton" is relative to the node this object is registered on, and the Local handler
        /// takes any Ping sent from under that node; neither fires while the object is registered
        /// only with GameSystem.
        /// </summary>
        class Dialog
        {
            [Handler("./OkButton")]
            void Ok(Ping msg) { log.Add("ok"); }

            [Handler(Local = true)]
            void AnyClick(Ping msg) { log.Add("local"); }
        }

        /// <summary>
        /// Each coroutine yields once between its two log entries, so the log shows whether a
        /// coroutine was resumed or stopped.
        /// </summary>
        class Runner
        {
            [Handler(ChoreScheme.SingleManaged)]
            IEnumerator Managed(Ping msg)
            {
                log.Add("managed");
                yield return null;
                log.Add("managed done");
            }

            [Handler(ChoreScheme.Single)]
            IEnumerator Single(Ping msg)
            {
                log.Add("single");
                yield return null;
                log.Add("single done");
            }
        }

        /// <summary>
        /// Replies with Cord.Current != null, so the requester's Success tells whether the handler
        /// ran inside a cord.
        /// </summary>
        class Taker
        {
            [RequestHandler]
            void Take(Job job)
            {
                job.ReplyResult(Cord.Current != null);
            }
        }

        /// <summary>
        /// Registers a Taker when the cord initializes, so requests sent to this cord are handled
        /// inside it.
        /// </summary>
        class WorkerCord : Cord
        {
            public WorkerCord()
            {
                SleepInterval = 1;
            }

            protected override void OnInitialize()
            {
                RegisterObject(new Taker());
            }
        }

        public MessagingTests()
        {
            log.Clear();
            GameSystem.Initialize();
        }

        public void Dispose()
        {
            GameSystem.Cleanup();
        }

        [Fact]
        public void Dispatch_ReachesHandlersWhoseFilterMatches_InPriorityThenRegistrationOrder()
        {
            var a = new Listener { Name = "a" };
            var b = new Listener { Name = "b" };
            GameSystem.RegisterObject(a);
            GameSystem.RegisterObject(b);
            // Registered after both listeners but with Early priority, so it runs before them;
            // with the final argument true it shows up only in the first dispatch's entries.
            GameSystem.Dispatcher.RegisterHandler((Action<Ping>)(m => log.Add("early")), null, HandlerPriority.Early, DispatchKind.Message, true);

            Assert.True(new Ping().Dispatch("UIRoot/TownCanvas/Menu/Back"));
            new Ping().Dispatch("UIRoot/MyTownCanvas/Back");
            new Ping().Dispatch(KeyCode.Escape);
            new Ping().Dispatch(b);
            new Ping().DispatchTo(a, KeyCode.Escape);
            // Traced per dispatch: the path with a TownCanvas segment hits any and back on a, then
            // on b; "MyTownCanvas" is not that segment, so only any; Escape adds escape;
            // dispatching with b as filter adds b:self; DispatchTo a with Escape reaches a alone.
            Assert.Equal(new[]
            {
                "early", "a:any", "a:back", "b:any", "b:back",
                "a:any", "b:any",
                "a:any", "a:escape", "b:any", "b:escape",
                "a:any", "b:any", "b:self",
                "a:any", "a:escape",
            }, log);

            GameSystem.UnregisterObject(a);
            GameSystem.UnregisterObject(b);
            // With both listeners unregistered and the early handler no longer called, nothing
            // takes the message and Dispatch returns false.
            Assert.False(new Ping().Dispatch());
        }

        [Fact]
        public void Request_IsTakenByOneHandler_AndAnsweredThroughReplyHandlers()
        {
            GameSystem.RegisterObject(new Watcher());
            var job = new Job();
            Job replied = null;

            // No request handler exists yet, so Request returns false; the later Reply still
            // reaches the Watcher (the first "watcher") but the callback stays uncalled.
            Assert.False(GameSystem.Request(job, (Job j) => replied = j));
            job.Reply();
            Assert.Null(replied);

            var first = new Worker { Name = "first" };
            var second = new Worker { Name = "second" };
            GameSystem.RegisterObject(first);
            GameSystem.RegisterObject(second);
            // Both workers are registered, but the filter names second, so only second takes the
            // job; its ReplyResult(true) hands the same job to the callback and logs the second
            // "watcher".
            Assert.True(GameSystem.Request(job, (Job j) => replied = j, second));
            Assert.Same(job, replied);
            Assert.True(job.Success);
            Assert.Equal(new[] { "watcher", "second", "watcher" }, log);
        }

        [Fact]
        public void Query_StopsAtTheFirstHandlerThatAnswers()
        {
            var no = new Answerer { Name = "no" };
            var yes = new Answerer { Name = "yes", Says = true };
            GameSystem.RegisterObject(no);
            GameSystem.RegisterObject(yes);
            GameSystem.RegisterObject(new Answerer { Name = "never" });
            // Handlers are asked in registration order: "no" answers false, "yes" answers true and
            // ends the query, so "never" is not asked.
            Assert.True(new Ask().Query());
            Assert.Equal(new[] { "no", "yes" }, log);

            log.Clear();
            GameSystem.UnregisterObject(yes);
            // Without "yes", both remaining handlers are asked, none answers, and Query returns
            // false.
            Assert.False(new Ask().Query());
            Assert.Equal(new[] { "no", "never" }, log);
        }

        [Fact]
        public void PathAndLocalHandlers_LiveOnTheNodeTheyAreRegisteredOn()
        {
            var root = new GameObject("UIRoot");
            var dialog = new GameObject("Dialog");
            dialog.transform.SetParent(root.transform);
            var ok = new GameObject("OkButton");
            ok.transform.SetParent(dialog.transform);
            // Dispatches as if sent from the OkButton node.
            var sender = new NodeForwarder();
            sender.Setup(ok.transform);
            var owner = new Dialog();

            GameSystem.RegisterObject(owner);
            // Registered only with GameSystem, the owner has no node, so neither its relative path
            // nor its local handler matches.
            Assert.False(sender.Dispatch(null, new Ping(), ok.transform.GetFullName()));

            // Renaming the root after registering still matches, so the handlers are bound to the
            // node rather than to the path text; the ok path reaches both handlers, while the
            // root's path from the same sender reaches only the local one.
            DispatcherNodeComponent.Register(dialog.transform, owner);
            root.name = "Moved";
            sender.Dispatch(null, new Ping(), ok.transform.GetFullName());
            sender.Dispatch(null, new Ping(), root.transform.GetFullName());
            Assert.Equal(new[] { "ok", "local", "local" }, log);

            DispatcherNodeComponent.Unregister(dialog.transform, owner);
            Assert.False(sender.Dispatch(null, new Ping(), ok.transform.GetFullName()));
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public void QueuedWork_IsDeliveredWhenGameSystemUpdates()
        {
            var received = new List<object>();
            // Records each message's filter; with the final argument false it stays registered for
            // both messages.
            GameSystem.Dispatcher.RegisterHandler((Action<Ping>)(m => received.Add(m.Filter)), null, HandlerPriority.Default, DispatchKind.Message, false);
            GameSystem.RegisterModule(new FileLoadModule());
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "hello");
            FileLoadModule.ReadTextRequest replied = null;

            // Enqueued from another thread; Join makes sure the message is queued before the
            // checks below.
            var worker = new Thread(() => new Ping().EnqueueDispatch("queued"));
            worker.Start();
            worker.Join();
            new Ping().DelayedDispatch(0f, "delayed");
            Assert.True(GameSystem.Request(new FileLoadModule.ReadTextRequest { Path = path }, r => replied = r));
            // Neither the queued nor the zero-delay message is delivered until GameSystem.Update
            // runs.
            Assert.Empty(received);

            // Pumps Update every 5 ms for at most 500 rounds, stopping once the file reply
            // arrives; the messages come in the order queued, then delayed.
            for (int i = 0; i < 500 && replied == null; i++)
            {
                Thread.Sleep(5);
                GameSystem.Update();
            }
            File.Delete(path);
            Assert.Equal(new object[] { "queued", "delayed" }, received);
            Assert.True(replied.Success);
            Assert.Equal("hello", replied.Data);
        }

        [Fact]
        public void ChoreHandlers_IgnoreMessagesWhileRunning_AndManagedOnesStopWithTheirOwner()
        {
            var runner = new Runner();
            GameSystem.RegisterObject(runner);
            // Both coroutine handlers start; while they run they ignore the next Ping, so the
            // second Dispatch finds no taker and returns false.
            Assert.True(new Ping().Dispatch());
            Assert.False(new Ping().Dispatch());

            // Update and LastUpdate let coroutines resume: Single runs to its end, while
            // SingleManaged was stopped with its unregistered owner and never logs "managed done".
            GameSystem.UnregisterObject(runner);
            GameSystem.Update();
            GameSystem.LastUpdate();
            Assert.Equal(new[] { "managed", "single", "single done" }, log);
        }

        [Fact]
        public void RequestToACord_IsAnsweredOnTheSendersThread()
        {
            var cord = new WorkerCord();
            Assert.True(cord.Run("worker"));
            Job replied = null;
            Thread replyThread = null;
            // Records the calling thread so the test can check that the reply comes back on the
            // sender's thread.
            Cord.RequestTo(cord, new Job(), (Job j) =>
            {
                replied = j;
                replyThread = Thread.CurrentThread;
            });

            // Replies are delivered through GameSystem.Update on this thread; the loop pumps it
            // every 5 ms until the reply arrives or 500 rounds pass.
            for (int i = 0; i < 500 && replied == null; i++)
            {
                Thread.Sleep(5);
                GameSystem.Update();
            }
            Assert.True(replied.Success);
            Assert.Same(Thread.CurrentThread, replyThread);
        }
    }
}
