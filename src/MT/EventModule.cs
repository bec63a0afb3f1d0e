/*
 * Abstract base for one running event. It carries the event row and id that subclasses set, and it
 * derives the remaining time from the injected clock. It also declares the messages, the start
 * query, the finish request and the dialog request that the event manager uses to talk to each
 * event module.
 */
using System;
using Melvezo;
using MT.Common;

namespace MT
{
    public abstract class EventModule : Module
    {
        #region Messages
        public class EventMessageBase : MessageBase
        {
            public EventModule Event;
        }
        public class EventRestored : EventMessageBase { }
        public class EventStarted : EventMessageBase { }
        public class EventFinished : EventMessageBase { }
        #endregion

        #region Queries & Requests
        public class EventStartQuery : QueryBase
        {
            public EventInfoRowV2 EventInfo;
            [QueryReply]
            public EventModule Event;
        }

        public class EventFinishRequest : SuccessRequestBase { }
        public class DisplayDialogRequest : RequestBase
        {
            public bool Manual;
        }
        #endregion

        #region Injections
        [Injection] TimeModule timeModule;
        #endregion

        #region Properties

        public String EventId
        {
            get;
            protected set;
        }


        public EventInfoRowV2 EventInfo
        {
            get;
            protected set;
        }

        public TimeSpan RemainTime
        {
            get
            {
                // Without an event row the remaining time is zero, so such a module never counts
                // as in progress.
                return EventInfo == null ? TimeSpan.Zero : EventInfo.GetRemainTimeFromClock(timeModule.ClockTime);
            }
        }

        public bool IsEventInProgress
        {
            get
            {
                // The comparison is strictly greater than zero, so a remaining time of exactly
                // zero or less counts as over and makes the manager send EventFinishRequest.
                return RemainTime > TimeSpan.Zero;
            }
        }

        #endregion

        #region Module

        protected EventModule()
        {
        }

        #endregion
    }
}
