using System.Collections.Generic;
using System.Threading;

namespace Melvezo
{
    /// <summary>
    /// Thread-safe queue of messages, requests and replies for one GameSystem or Cord, pumped by
    /// its MessageBridge. Every enqueue sets the queue event, which wakes a waiting Cord.
    /// </summary>
    public class MessageBridgeQueue
    {
        internal enum Kind
        {
            Dispatch,
            Request,
            Reply,
        }

        internal struct Entry
        {
            public Kind Kind;
            public Cord From;
            public object Receiver;
            public MessageCore Message;
            public object ReplyAs;
            public object Filter;
        }

        private readonly object sync = new object();
        private List<Entry> entries = new List<Entry>();
        private AutoResetEvent queueEvent;

        public void EnqueueDispatch(Cord from, object receiver, MessageBase msg, object filter)
        {
            Enqueue(new Entry { Kind = Kind.Dispatch, From = from, Receiver = receiver, Message = msg, Filter = filter });
        }

        /// <summary>
        /// The reply goes back to from, or to the Cord that enqueues when from is null.
        /// </summary>
        public void EnqueueRequest(Cord from, RequestBase req, object replyAs, object filter)
        {
            Enqueue(new Entry { Kind = Kind.Request, From = from ?? Cord.Current, Message = req, ReplyAs = replyAs, Filter = filter });
        }

        public void EnqueueReply(Cord from, RequestBase req)
        {
            Enqueue(new Entry { Kind = Kind.Reply, From = from, Message = req });
        }

        public void SetQueueEvent(AutoResetEvent ev)
        {
            lock (sync)
            {
                queueEvent = ev;
            }
        }

        public bool WaitQueueEvent(int msTimeout)
        {
            AutoResetEvent ev;
            lock (sync)
            {
                ev = queueEvent;
            }
            return ev != null && ev.WaitOne(msTimeout);
        }

        /// <summary>
        /// Takes everything queued so far; what is enqueued meanwhile waits for the next call.
        /// </summary>
        internal List<Entry> TakeAll(List<Entry> empty)
        {
            lock (sync)
            {
                var taken = entries;
                entries = empty;
                return taken;
            }
        }

        internal void Clear()
        {
            lock (sync)
            {
                entries.Clear();
            }
        }

        private void Enqueue(Entry entry)
        {
            lock (sync)
            {
                entries.Add(entry);
                if (queueEvent != null)
                {
                    queueEvent.Set();
                }
            }
        }
    }
}
