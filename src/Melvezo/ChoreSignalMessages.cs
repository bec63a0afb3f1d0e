/*
 * A chore signal that fires once, on the first message of any registered kind or at an optional
 * real-time deadline. Kind registers a handler with the dispatcher of the Cord that created the
 * signal. Whichever comes first, message or deadline, unregisters all handlers before triggering,
 * so later messages are not recorded. Message holds what arrived, and IsExpired tells a timeout
 * apart from a message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Triggered by the first message of any kind added with Kind, or when it expires.
    /// </summary>
    public class ChoreSignalMessages : ChoreSignal
    {
        /// <summary>
        /// Read at construction, so handlers go to the creating Cord's dispatcher.
        /// </summary>
        private readonly Dispatcher dispatcher = Cord.Current.GetDispatcher();
        private readonly List<Delegate> handlers = new List<Delegate>();
        /// <summary>
        /// MaxValue means no deadline until Expire is called.
        /// </summary>
        private float expireAt = float.MaxValue;

        /// <summary>
        /// The message that came.
        /// </summary>
        public MessageBase Message { get; private set; }

        public bool IsExpired { get; private set; }

        public void Kind<T>(object filter = null) where T : MessageBase
        {
            // The delegate is kept so Unregister can remove this same instance.
            Action<T> handler = OnMessage;
            handlers.Add(handler);
            dispatcher.RegisterHandler(handler, filter, HandlerPriority.Default, DispatchKind.Message, false);
        }

        public T GetMessage<T>() where T : MessageBase
        {
            return Message as T;
        }

        /// <summary>
        /// Stops waiting after the given real-time seconds.
        /// </summary>
        public void Expire(float seconds)
        {
            // Counted from now: Expire(2) called at 10.0 s fires on the first poll at or after
            // 12.0 s.
            expireAt = Time.realtimeSinceStartup + seconds;
        }

        public override void Cancel()
        {
            Unregister();
            base.Cancel();
        }

        protected override void Poll()
        {
            if (Time.realtimeSinceStartup >= expireAt)
            {
                // Set before triggering, so waiters see a timeout with Message still null.
                IsExpired = true;
                Unregister();
                Trigger();
            }
        }

        private void OnMessage<T>(T msg) where T : MessageBase
        {
            Message = msg;
            Unregister();
            Trigger();
        }

        private void Unregister()
        {
            foreach (var handler in handlers)
                dispatcher.UnregisterHandler(handler);
            handlers.Clear();
        }
    }

    /// <summary>
    /// Triggered by the first message of either type.
    /// </summary>
    public class ChoreSignalMessages<T1, T2> : ChoreSignalMessages where T1 : MessageBase where T2 : MessageBase
    {
        /// <summary>
        /// Both kinds register at construction, with no filter.
        /// </summary>
        public ChoreSignalMessages()
        {
            Kind<T1>();
            Kind<T2>();
        }

        public T1 Message1
        {
            // Null unless the message that arrived is a T1.
            get { return Message as T1; }
        }

        public T2 Message2
        {
            get { return Message as T2; }
        }
    }
}
