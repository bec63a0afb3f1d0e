/*
 * Tracks which event ids from SyncResources.Events are inside their period at the current clock,
 * and announces changes as EventStarted and EventEnded messages that carry only the id. While
 * isInitialized is true, Update compares every row with the running id list each frame. When the
 * server connection opens, running ids that no longer appear in the resources are ended. Before
 * initialization, rows already in their period are recorded silently instead. EventInfoUpdated is
 * then dispatched on every open. The public lookups read SyncResources.Events directly and do not
 * use the running list.
 */
using MT.Common;
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    public class EventScheduleModule : Module
    {
        #region Injections
        [Injection] TimeModule timeModule;
        #endregion

        #region Inner Types
        /// <summary>
        /// This is a distinct type from EventManagerModule.EventInfoUpdated; a handler for one does
        /// not receive the other.
        /// </summary>
        public class EventInfoUpdated : MessageBase { }
        public class EventStarted : MessageBase
        {
            public string EventId = null;
        }
        public class EventEnded : MessageBase
        {
            public string EventId = null;
        }
        #endregion

        #region Variables
        /// <summary>
        /// Ids currently treated as running; ProcessEventStart and ProcessEventEnd are the only
        /// places that change it.
        /// </summary>
        List<string> runningEventIds = new List<string>();
        bool isInitialized;
        #endregion

        #region Module
        public override void Update()
        {
            // Until the flag is set, per-frame tracking is skipped entirely.
            if(isInitialized == false)
            {
                return;
            }

            UpdateRunningEvent(false);
        }

        [Handler]
        private void Hanler(ServerModule.Opened msg)
        {
            /// NOTE: 서비스 기간이 끝난 녀석들은 그냥 처리해준다.
            if (isInitialized == true)
            {
                // Walks backwards because ProcessEventEnd removes the current entry: with [a, b,
                // c] and b gone from the resources, removing index 1 leaves index 0 still valid
                // for the next step.
                for (int i = runningEventIds.Count - 1; i >= 0; --i)
                {
                    var running = runningEventIds[i];
                    // UpdateRunningEvent only visits rows that are still present, so an id whose
                    // row vanished would never be ended there.
                    var exist = SyncResources.Events.Exists(x =>
                    {
                        return x.Id == running;
                    });

                    if (exist == false)
                    {
                        ProcessEventEnd(running);
                    }
                }
            }

            /// NOTE: 최초 진입시에만, 이미 돌고있던 이벤트는 무시해준다.
            if (isInitialized == false)
            {
                // The ids are still added to runningEventIds, so later frames see them as already
                // running and do not announce them.
                UpdateRunningEvent(true);
            }
            /// NOTE: ScheduleModule에서 이벤트 정보를 서버로부터 받아오고 갱신될 때 이벤트를 발송해 준다.
            /// NOTE: 스킨변경 이벤트 등 EventScheduleModule만 받는 메시지도 있어서 이미 연결되어 있는 메시지를 중복사용하지 않고 별도로 사용한다.
            new EventInfoUpdated().Dispatch();
        }
        #endregion

        public EventScheduleModule()
        {
        }

        #region Public API
        public EventInfoRowV2 GetActiveEvent(string eventType)
        {
            foreach (var eventInfo in SyncResources.Events)
            {
                // Returns the first match in resource order, not the earliest-starting one;
                // GetActiveEvents sorts when order matters.
                if (eventInfo.Type == eventType && IsActiveEvent(eventInfo))
                {
                    return eventInfo;
                }
            }
            return null;
        }

        public List<EventInfoRowV2> GetActiveEvents(string eventType)
        {
            var events = new List<EventInfoRowV2>();
            foreach (var eventInfo in SyncResources.Events)
            {
                if (eventInfo.Type == eventType && IsActiveEvent(eventInfo))
                {
                    events.Add(eventInfo);
                }
            }
            
            // Sorted by Begin ascending so the earliest-starting active event comes first;
            // List.Sort is not stable, so rows with equal Begin may come back in any order.
            events.Sort((a, b) =>
            {
                return a.Begin.CompareTo(b.Begin);
            });
            return events;
        }

        public bool IsActiveEvent(EventInfoRowV2 eventInfo)
        {
            // Every period check in this module goes through here and uses the injected clock.
            return eventInfo.IsBetweenPeriodFromClock(timeModule.ClockTime);
        }
        #endregion

        #region Private Methods
        void UpdateRunningEvent(bool silent)
        {
            foreach (var eventInfo in SyncResources.Events)
            {
                // Example: a row with id x enters its period, so x is added and one EventStarted
                // is sent. Later frames find x in the list and send nothing until the row leaves
                // its period, when one EventEnded follows.
                if (IsActiveEvent(eventInfo) == true)
                {
                    /// NOTE: 어라 방금 시작함
                    if (runningEventIds.Contains(eventInfo.Id) == false)
                    {
                        ProcessEventStart(eventInfo.Id, silent);
                    }
                }
                else if (runningEventIds.Contains(eventInfo.Id) == true)
                {
                    // The silent flag also suppresses EventEnded here.
                    ProcessEventEnd(eventInfo.Id, silent);
                }
            }
        }

        void ProcessEventStart(string eventId, bool silent = false)
        {
            // Add does not check for duplicates; the only caller checks Contains first, so each id
            // is listed once.
            runningEventIds.Add(eventId);
            if (silent == false)
            {
                new EventStarted
                {
                    /// NOTE: 클라가 할 일이 없으므로 그냥 id만 날리는 걸로...
                    EventId = eventId
                }.Dispatch();
            }
        }

        void ProcessEventEnd(string eventId, bool silent = false)
        {
            // Remove takes out the first matching id and does nothing if the id is absent, yet
            // EventEnded is still sent when not silent.
            runningEventIds.Remove(eventId);
            if (silent == false)
            {
                new EventEnded
                {
                    /// NOTE: 클라가 할 일이 없으므로 그냥 id만 날리는 걸로...
                    EventId = eventId
                }.Dispatch();
            }
        }
        #endregion
    }
}
