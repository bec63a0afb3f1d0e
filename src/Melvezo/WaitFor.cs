/*
 * Builds what a chore yields to wait: null for the next frame, or a ChoreSignal triggered when
 * time passes, a reply arrives, a group completes, or the scheduler reaches its display step.
 * TimeSignal and GroupSignal check their condition in Poll. ReplySignal is triggered by the
 * dispatcher callback, and DisplaySignal by the scheduler through Release. The reply and group
 * signals undo their own waiting in Cancel before the base cancel runs.
 */
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// What a chore yields to wait.
    /// </summary>
    public static class WaitFor
    {
        private class TimeSignal : ChoreSignal
        {
            private readonly bool realtime;
            private readonly float end;

            public TimeSignal(float seconds, bool realtime)
            {
                this.realtime = realtime;
                // The end time is fixed when the signal is built, not when it is yielded. For
                // example, Seconds(2) built at realtime 10 triggers at the first Poll at 12 or
                // later.
                end = Now() + seconds;
            }

            protected override void Poll()
            {
                if (Now() >= end)
                    Trigger();
            }

            private float Now()
            {
                return realtime ? Time.realtimeSinceStartup : Time.time;
            }
        }

        private class ReplySignal<T> : ChoreSignal where T : RequestBase
        {
            /// <summary>
            /// The dispatcher is taken from Cord.Current at construction, and Cancel unregisters
            /// from that same one.
            /// </summary>
            private readonly Dispatcher dispatcher = Cord.Current.GetDispatcher();
            private readonly System.Action<T> handler;

            public ReplySignal(T req, object filter)
            {
                // The delegate is kept in a field so Cancel can unregister the very instance that
                // was registered.
                handler = OnReply;
                if (!dispatcher.Request(req, handler, filter))
                    Trigger();
            }

            public override void Cancel()
            {
                dispatcher.UnregisterHandler(handler);
                base.Cancel();
            }

            private void OnReply(T req)
            {
                Trigger();
            }
        }

        private class GroupSignal : ChoreSignal
        {
            private readonly List<ChoreSignal> signals;
            private readonly bool any;

            public GroupSignal(List<ChoreSignal> signals, bool any)
            {
                // The list is the copy made in All or Any, so later changes to the caller's array
                // do not reach it.
                this.signals = signals;
                this.any = any;
            }

            public override void Cancel()
            {
                CancelWaiting();
                base.Cancel();
            }

            protected override void Poll()
            {
                // Each Poll counts the triggered signals. All of them completes an All group; at
                // least one completes an Any group. An empty list completes at the first Poll,
                // since 0 equals Count.
                int count = 0;
                foreach (var signal in signals)
                {
                    if (signal.IsTriggered)
                        count++;
                }
                if (count == signals.Count || (any && count > 0))
                {
                    // The others are cancelled before triggering, skipping sharable signals and
                    // those already triggered.
                    CancelWaiting();
                    Trigger();
                }
            }

            private void CancelWaiting()
            {
                foreach (var signal in signals)
                {
                    if (!signal.IsSharable && !signal.IsTriggered)
                        signal.Cancel();
                }
            }
        }

        /// <summary>
        /// Released by the scheduler at OnDisplaying.
        /// </summary>
        internal class DisplaySignal : ChoreSignal
        {
            internal void Release()
            {
                Trigger();
            }
        }

        /// <summary>
        /// Suspends the chore until its owner calls Execute again.
        /// </summary>
        internal class ResumeSignal : ChoreSignal
        {
        }

        /// <summary>
        /// Goes on in the next frame.
        /// </summary>
        public static object Update()
        {
            return null;
        }

        /// <summary>
        /// Seconds on the frame clock (Time.time).
        /// </summary>
        public static ChoreSignal GameSeconds(float seconds)
        {
            return new TimeSignal(seconds, false);
        }

        /// <summary>
        /// Seconds on the unscaled clock (Time.realtimeSinceStartup).
        /// </summary>
        public static ChoreSignal Seconds(float seconds)
        {
            return new TimeSignal(seconds, true);
        }

        public static ChoreSignalMessage<T> Message<T>(object filter = null) where T : MessageBase
        {
            return new ChoreSignalMessage<T>(filter);
        }

        public static ChoreSignalMessages Messages()
        {
            return new ChoreSignalMessages();
        }

        public static ChoreSignalMessages<T1, T2> Messages<T1, T2>() where T1 : MessageBase where T2 : MessageBase
        {
            return new ChoreSignalMessages<T1, T2>();
        }

        /// <summary>
        /// Sends the request and waits for its reply; goes on at once when no handler takes it.
        /// </summary>
        public static ChoreSignal Reply<T>(T req, object filter = null) where T : RequestBase
        {
            // The request is sent right here, inside the signal's constructor, not when the signal
            // is yielded.
            return new ReplySignal<T>(req, filter);
        }

        public static ChoreSignalChoreFinished Chore(Chore chore)
        {
            return new ChoreSignalChoreFinished(chore);
        }

        public static ChoreSignalHTTP Http(HTTPRequest request)
        {
            return new ChoreSignalHTTP(request);
        }

        public static ChoreSignal All(params ChoreSignal[] signals)
        {
            return new GroupSignal(new List<ChoreSignal>(signals), false);
        }

        public static ChoreSignal All<T>(IEnumerable<T> signals) where T : ChoreSignal
        {
            return new GroupSignal(new List<ChoreSignal>(signals), false);
        }

        /// <summary>
        /// Goes on when one of the signals is triggered; the others are cancelled.
        /// </summary>
        public static ChoreSignal Any(params ChoreSignal[] signals)
        {
            return new GroupSignal(new List<ChoreSignal>(signals), true);
        }

        /// <summary>
        /// Goes on at the scheduler's OnDisplaying, after the frame is drawn.
        /// </summary>
        public static ChoreSignal OnDisplaying()
        {
            var signal = new DisplaySignal();
            // The signal is registered with the current chore scheduler at once, so the display
            // step can release it.
            Cord.Current.GetChoreScheduler().AddDisplaying(signal);
            return signal;
        }

        public static ChoreSignal Resume()
        {
            // Nothing in this class triggers it; the wait ends only through the chore's owner.
            return new ResumeSignal();
        }
    }
}
