/*
 * Drains a MessageBridgeQueue on each Update and replays every entry on the owner's dispatcher as
 * a dispatch, a request or a reply. Initialize must run first, since it creates the queue; Cleanup
 * discards whatever is still queued.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Pumps a MessageBridgeQueue on its owner's thread: queued messages, requests and replies go
    /// to the owner's dispatcher (GameSystem's when the owner is null).
    /// </summary>
    public class MessageBridge
    {
        private Cord owner;
        private List<MessageBridgeQueue.Entry> spare = new List<MessageBridgeQueue.Entry>();

        public MessageBridgeQueue Queue { get; private set; }

        public void Initialize(Cord owner = null)
        {
            this.owner = owner;
            Queue = new MessageBridgeQueue();
        }

        public void Update()
        {
            // The spare list is handed to TakeAll, and the returned list becomes the next spare
            // once cleared, so the two lists alternate from one Update to the next.
            var entries = Queue.TakeAll(spare);
            var dispatcher = owner.GetDispatcher();
            foreach (var e in entries)
            {
                switch (e.Kind)
                {
                case MessageBridgeQueue.Kind.Dispatch:
                    dispatcher.Dispatch(e.Receiver, (MessageBase)e.Message, e.Filter);
                    break;
                case MessageBridgeQueue.Kind.Request:
                    // The request is dispatched with the entry's reply target, filter and sender,
                    // and the last argument is always null here.
                    dispatcher.DoRequest((RequestBase)e.Message, e.ReplyAs, e.Filter, e.From, null);
                    break;
                case MessageBridgeQueue.Kind.Reply:
                    dispatcher.Reply((RequestBase)e.Message);
                    break;
                }
            }
            // Cleared after dispatching so the entries don't keep messages alive while the list
            // waits as the spare.
            entries.Clear();
            spare = entries;
        }

        public void Cleanup()
        {
            Queue.Clear();
        }
    }
}
