/*
 * Tests the game framework's chores (coroutine-like jobs), its FSM helper and attribute-bound
 * message handlers, running on the stub Unity frame loop. Each test goes through Run, which clears
 * the shared log, initializes GameSystem and creates a Driver object; while that object lives,
 * PlayerLoop.RunFrames moves GameSystem forward a frame at a time. Coroutine bodies, state methods
 * and handlers append to the static log, and the assertions compare it with the order expected.
 * The Global collection keeps these tests from running in parallel with others that share
 * GameSystem and the log.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MT.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, which matters here because log and
    /// GameSystem are static.
    /// </summary>
    [Collection("Global")]
    public class ChoreTests
    {
        static readonly List<string> log = new List<string>();

        public class Ping : MessageBase
        {
        }

        public class Req : RequestBase
        {
        }

        /// <summary>Pumps GameSystem from the frame loop, as Execution does.</summary>
        public class Driver : MonoBehaviour
        {
            /// <summary>
            /// Update is followed at once by LastUpdate, and LateUpdate by OnDisplaying and
            /// EndFrame, so one stub frame drives every GameSystem phase in that order.
            /// </summary>
            void Update()
            {
                GameSystem.Update();
                GameSystem.LastUpdate();
            }

            void LateUpdate()
            {
                GameSystem.LateUpdate();
                GameSystem.OnDisplaying();
                GameSystem.EndFrame();
            }
        }

        public enum Phase
        {
            Idle,
            Run,
        }

        /// <summary>
        /// Each [FSM] method is named after a Phase value and takes the event it reacts to; the log
        /// shows BeginState, Updating and EndState run on entering, updating and leaving that
        /// state.
        /// </summary>
        public class Walker
        {
            public FSM<Phase> Fsm = new FSM<Phase>();
            public int Pings;

            [FSM] void Idle(BeginState e) { log.Add("+Idle"); }
            [FSM] void Idle(Updating e) { log.Add("idle"); }
            [FSM] void Idle(EndState e) { log.Add("-Idle"); }
            [FSM] void Run(BeginState e) { log.Add("+Run"); }
            [FSM] void Run(EndState e) { log.Add("-Run"); }
            /// <summary>
            /// Restricted to Phase.Run: the FSM test dispatches a Ping in each state, and only the
            /// one sent while in Run counts.
            /// </summary>
            [FSM(Phase.Run), Handler] void Hit(Ping msg) { Pings++; }

            [FSM]
            IEnumerator Run(Updating e)
            {
                log.Add("run");
                yield return WaitFor.Update();
                // Exit.SwitchTo both moves the FSM to Idle and ends this enumerator, which is why
                // "never" is missing from the expected log.
                yield return Exit.SwitchTo(Fsm, Phase.Idle);
                log.Add("never");
            }
        }

        public class Listener
        {
            /// <summary>
            /// The path filter means a click reaches this handler only when it comes from the
            /// Canvas/OkButton object, so Other stays silent when OkButton is clicked.
            /// </summary>
            [Handler("Canvas/OkButton")]
            void Ok(InputAssistant.Clicked msg) { log.Add("ok " + msg.GameObject.name); }

            [Handler("Canvas/Other")]
            void Other(InputAssistant.Clicked msg) { log.Add("other"); }

            [Handler(KeyCode.Escape)]
            void Escape(InputModule.KeyDowned msg) { log.Add("escape"); }
        }

        /// <summary>
        /// Ordering matters: GameSystem must be initialized before the Driver starts pumping it,
        /// and in the finally the Driver is destroyed before Cleanup, so no frame can reach a
        /// GameSystem already cleaned up.
        /// </summary>
        static void Run(System.Action test)
        {
            log.Clear();
            GameSystem.Initialize();
            var driver = new GameObject("Driver", typeof(Driver));
            try
            {
                test();
            }
            finally
            {
                Object.DestroyImmediate(driver);
                GameSystem.Cleanup();
            }
        }

        /// <summary>
        /// Shows three waits: one frame, a quarter second of game time, and a Ping dispatched with
        /// the key "x"; the awaited object keeps the message it received.
        /// </summary>
        static IEnumerator Waits()
        {
            log.Add("a");
            yield return WaitFor.Update();
            log.Add("b");
            yield return WaitFor.GameSeconds(0.25f);
            log.Add("c");
            var ping = WaitFor.Message<Ping>("x");
            yield return ping;
            log.Add("d " + (ping.Message != null));
        }

        /// <summary>
        /// Yielding an int converts it to a ChoreReturn and ends the enumerator, so "after return"
        /// is never logged; the WaitFor.Update before it still holds the caller for a frame.
        /// </summary>
        static IEnumerator<ChoreReturn<int>> Twice(int v)
        {
            yield return ChoreReturn.Control(WaitFor.Update());
            yield return v * 2;
            log.Add("after return");
        }

        static IEnumerator Inner()
        {
            log.Add("inner");
            // Exit.Dispatch sends the Ping at once and also ends Inner, which is why the waiter
            // set up on "inner" is already triggered when Chore.Execute returns.
            yield return Exit.Dispatch(new Ping(), "inner");
            log.Add("never");
        }

        static IEnumerator Deep()
        {
            yield return WaitFor.Reply(new Req());
            // Exit.AllChoreChain ends both Deep and Chain, so Chain's "never" is skipped, but the
            // Chore.Execute wrapping Chain still finishes and Outer goes on to "chain done".
            yield return Exit.AllChoreChain();
        }

        static IEnumerator Chain()
        {
            yield return Deep();
            log.Add("never");
        }

        static IEnumerator Outer()
        {
            yield return Inner();
            var call = ChoreReturn.Call(Twice(21));
            yield return call;
            log.Add("value " + call.Value);
            yield return Chore.Execute(Chain());
            log.Add("chain done");
            // Exitable.Action runs its action and lets the enumerator carry on, so "exited" is
            // followed by "goes on".
            yield return Exitable.Action(() => log.Add("exited"));
            log.Add("goes on");
        }

        [Fact]
        public void ChoreWaitsForAFrameSecondsAndAMessage()
        {
            Run(() =>
            {
                var finished = 0;
                // Execute runs the body right away up to its first yield, so "a" is logged before
                // any frame passes.
                var chore = Chore.Execute(Waits);
                chore.OnFinished += c => finished++;
                Assert.Equal(new[] { "a" }, log);
                PlayerLoop.RunFrames(1);
                Assert.Equal(new[] { "a", "b" }, log);
                // After ten frames the quarter second is not yet over; after ten more it is, and
                // "c" is logged.
                PlayerLoop.RunFrames(10);
                Assert.Equal(2, log.Count);
                PlayerLoop.RunFrames(10);
                Assert.Equal("c", log[2]);

                // Dispatch returns false when nothing waits for that key; the chore waits only for
                // "x", so it keeps running.
                Assert.False(new Ping().Dispatch("y"));
                PlayerLoop.RunFrames(1);
                Assert.True(chore.IsExecuting);
                Assert.True(new Ping().Dispatch("x"));
                PlayerLoop.RunFrames(1);
                Assert.Equal("d True", log[3]);
                Assert.True(chore.IsDone);
                Assert.Equal(1, finished);

                // Reset allows the same chore to be run again. Cancel during the message wait
                // removes the waiter, so the later dispatch finds nobody (false), and OnFinished
                // fires for the cancel too, bringing finished to 2.
                chore.Reset();
                chore.Execute();
                PlayerLoop.RunFrames(21);
                chore.Cancel();
                Assert.False(new Ping().Dispatch("x"));
                Assert.Equal(2, finished);
                Assert.Equal(new[] { "a", "b", "c", "d True", "a", "b", "c" }, log);
            });
        }

        static IEnumerator Nothing()
        {
            yield break;
        }

        /// <summary>Polls as BasicDailyReward does while a closed dialog is never confirmed.</summary>
        static IEnumerator Polls()
        {
            for (int i = 0; i < 3; i++)
            {
                // Nothing ends without yielding, yet the nested call still costs a frame: "poll 0"
                // appears only after the first frame, and the third poll ends the chore on the
                // third frame.
                yield return Nothing();
                log.Add("poll " + i);
            }
        }

        [Fact]
        public void ANestedEnumeratorThatEndsAtOnceStillTakesAFrame()
        {
            Run(() =>
            {
                var chore = Chore.Execute(Polls);
                Assert.Empty(log);
                PlayerLoop.RunFrames(1);
                Assert.Equal(new[] { "poll 0" }, log);
                PlayerLoop.RunFrames(2);
                Assert.True(chore.IsDone);
            });
        }

        [Fact]
        public void NestedChoresReturnValuesAndExits()
        {
            Run(() =>
            {
                // Registered before the chore starts, so it can catch the Ping that Inner
                // dispatches synchronously inside Chore.Execute.
                var pings = WaitFor.Message<Ping>("inner");
                var chore = Chore.Execute(Outer);
                Assert.True(pings.IsTriggered);
                // One frame is enough for all of Outer, including the frame Twice waits for and
                // the reply wait in Deep.
                PlayerLoop.RunFrames(1);
                Assert.True(chore.IsDone);
                Assert.Equal(new[] { "inner", "value 42", "chain done", "exited", "goes on" }, log);
            });
        }

        [Fact]
        public void FsmEntersAndExitsStatesAndTakesMessagesOnlyInItsState()
        {
            Run(() =>
            {
                var walker = new Walker();
                // Setup enters Idle right away ("+Idle"); the Ping sent next is ignored because
                // Hit only listens in Run, and Fsm.Update drives Idle's Updating ("idle").
                walker.Fsm.Setup(walker, Phase.Idle);
                new Ping().Dispatch();
                walker.Fsm.Update();
                // Switching to the current state returns false and logs nothing; with the second
                // argument true, as further down, the state is left and entered again ("-Idle",
                // "+Idle").
                Assert.False(walker.Fsm.SwitchTo(Phase.Idle));

                Assert.True(walker.Fsm.SwitchTo(Phase.Run));
                Assert.Equal(Phase.Idle, walker.Fsm.PrevState);
                new Ping().Dispatch();
                // During this frame Run's Updating coroutine logs "run" and switches back to Idle,
                // giving "-Run" and "+Idle".
                PlayerLoop.RunFrames(1);
                Assert.Equal(Phase.Idle, walker.Fsm.CurrentState);
                Assert.True(walker.Fsm.SwitchTo(Phase.Idle, true));

                // Setting CurrentState directly leaves Idle and enters Run, as a switch does.
                // After Cleanup(true), which ends the log with "-Run", Hit no longer receives
                // Pings, so the count stays 1.
                walker.Fsm.CurrentState = Phase.Run;
                walker.Fsm.Cleanup(true);
                new Ping().Dispatch();
                PlayerLoop.RunFrames(1);
                Assert.Equal(1, walker.Pings);
                Assert.Equal(new[] { "+Idle", "idle", "-Idle", "+Run", "run", "-Run", "+Idle", "-Idle", "+Idle", "-Idle", "+Run", "run", "-Run" }, log);
            });
        }

        [Fact]
        public void ClickAndKeyReachOnlyTheHandlerOfTheirFilter()
        {
            Run(() =>
            {
                // The button paths used by Listener's filters come from this parent:
                // "Canvas/OkButton" and "Canvas/Other".
                var canvas = new GameObject("Canvas", typeof(RectTransform));
                try
                {
                    foreach (var name in new[] { "OkButton", "Other" })
                    {
                        var button = new GameObject(name, typeof(RectTransform), typeof(Button), typeof(InputAssistant));
                        button.transform.SetParent(canvas.transform, false);
                    }
                    var input = new InputModule();
                    // F1 is registered with the input module but no handler listens for it, so
                    // "key F1" adds nothing to the log.
                    input.RegisterKey(KeyCode.Escape);
                    input.RegisterKey(KeyCode.F1);
                    GameSystem.RegisterModule(input);
                    GameSystem.RegisterObject(new Listener());

                    // Each scripted input returns null; the log then holds only OkButton's click
                    // and the Escape key, in the order they were sent.
                    Assert.Null(PlayerLoop.Execute("click Canvas/OkButton"));
                    Assert.Null(PlayerLoop.Execute("key F1"));
                    Assert.Null(PlayerLoop.Execute("key Escape"));
                    Assert.Equal(new[] { "ok OkButton", "escape" }, log);
                }
                finally
                {
                    Object.DestroyImmediate(canvas);
                }
            });
        }
    }
}
