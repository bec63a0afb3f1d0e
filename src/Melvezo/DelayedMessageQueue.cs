/*
 * Each Enqueue method wraps its send in a closure, stored with a due time in real seconds from now
 * or as a wall-clock DateTime. DispatchAll moves the due entries into a separate list before
 * sending them. So a send that queues again only changes entries, and the new entry waits for a
 * later call even with a delay of zero.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Messages, requests and replies held until a time: a delay in real-time seconds, or a
    /// DateTime compared with DateTime.Now. DispatchAll sends, in the order queued, those that are
    /// due; what is queued meanwhile waits for the next call.
    /// </summary>
    public class DelayedMessageQueue
    {
        /// <summary>
        /// Only one of Time and TargetTime is used, chosen by IsDateTime.
        /// </summary>
        private class Entry
        {
            public float Time;
            public DateTime TargetTime;
            public bool IsDateTime;
            public Action<Dispatcher> Send;
        }

        private List<Entry> entries = new List<Entry>();
        private readonly List<Entry> due = new List<Entry>();

        public void EnqueueDispatch(float delay, object receiver, MessageBase msg, object filter)
        {
            Add(delay, d => d.Dispatch(receiver, msg, filter));
        }

        public void EnqueueDispatch(DateTime targetTime, object receiver, MessageBase msg, object filter)
        {
            Add(targetTime, d => d.Dispatch(receiver, msg, filter));
        }

        public void EnqueueRequest(float delay, object receiver, RequestBase req, object replyAs, object filter)
        {
            // Cord.Current is read when the entry is sent, not when it is queued, so the request
            // goes through whatever Cord calls DispatchAll.
            Add(delay, d => d.DoRequest(req, replyAs, filter, Cord.Current, receiver));
        }

        public void EnqueueRequest(DateTime targetTime, object receiver, RequestBase req, object replyAs, object filter)
        {
            Add(targetTime, d => d.DoRequest(req, replyAs, filter, Cord.Current, receiver));
        }

        public void EnqueueRequestWithHandler<T>(float delay, object receiver, T req, Action<T> replyHandler, object filter) where T : RequestBase
        {
            // The reply handler is passed to the dispatcher together with the request.
            Add(delay, d => d.Request(req, replyHandler, filter));
        }

        public void EnqueueRequestWithHandler<T>(DateTime targetTime, object receiver, T req, Action<T> replyHandler, object filter) where T : RequestBase
        {
            Add(targetTime, d => d.Request(req, replyHandler, filter));
        }

        public void EnqueueReply(float delay, RequestBase req)
        {
            Add(delay, d => d.Reply(req));
        }

        public void EnqueueReply(DateTime targetTime, RequestBase req)
        {
            Add(targetTime, d => d.Reply(req));
        }

        public void DispatchAll(Dispatcher dispatcher)
        {
            if (entries.Count == 0)
            {
                return;
            }
            // Both clocks are read once, so all entries are judged against the same instant.
            float now = TimeEx.RealtimeSinceStartup;
            DateTime nowDate = DateTime.Now;
            // Entries are checked in the order queued and RemoveAll keeps the rest in order, so
            // the due ones are sent in order.
            entries.RemoveAll(e =>
            {
                // An entry queued at 5.0 s with a delay of 0.5 is due on the first call at 5.5 s
                // or later.
                bool isDue = e.IsDateTime ? e.TargetTime <= nowDate : e.Time <= now;
                if (isDue)
                {
                    due.Add(e);
                }
                return isDue;
            });
            // Sending happens after removal, so a send that queues more cannot disturb this pass.
            foreach (var e in due)
            {
                e.Send(dispatcher);
            }
            due.Clear();
        }

        public void Clear()
        {
            // Pending entries are dropped without being sent.
            entries.Clear();
        }

        private void Add(float delay, Action<Dispatcher> send)
        {
            entries.Add(new Entry { Time = TimeEx.RealtimeSinceStartup + delay, Send = send });
        }

        private void Add(DateTime targetTime, Action<Dispatcher> send)
        {
            entries.Add(new Entry { TargetTime = targetTime, IsDateTime = true, Send = send });
        }
    }
}
