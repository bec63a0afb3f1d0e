/*
 * Keeps the in-period event rows and the live event modules, and runs the event popup flow. Event
 * rows arrive from a sync reply or from SyncResources.Events, are filtered by the current clock,
 * indexed by id, and then announced with EventInfoUpdated. The popup request finishes modules
 * whose time is up, asks each in-period row for a module to start, and then shows each remaining
 * module's dialog one at a time before replying. GetEventInfo and GetActiveEvent only see what the
 * last refresh, restore or start left behind.
 */
using Melvezo;
using MT.Common;
using MT.Protocol;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
    public class EventManagerModule : Module
    {
        #region Inner Types
        public class DisplayEventPopupRequest : RequestBase { }
        public class EventInfoUpdated : MessageBase { }
        #endregion

        #region Injections
        [Injection] TimeModule timeModule;
        #endregion

        /// <summary>
        /// Live event modules in the order they were restored or started; GetActiveEvent returns
        /// the first match in this order.
        /// </summary>
        List<EventModule> activeEvents = new List<EventModule>();

        /// <summary>
        /// Rebuilt together with eventDic by UpdateEvents, so both hold only rows whose period
        /// covered the clock at the last refresh.
        /// </summary>
        List<EventInfoRowV2> eventInfos = new List<EventInfoRowV2>();
        Dictionary<string, EventInfoRowV2> eventDic = new Dictionary<string, EventInfoRowV2>();

        /// <summary>
        /// One message instance is reused for every dispatch instead of creating one per update.
        /// </summary>
        EventInfoUpdated eventInfoUpdatedMsg = new EventInfoUpdated();

        #region Module
        public override void OnUnregistering()
        {
            CleanupModule();
        }

        [Handler]
        void Handler(AppStateModule.StateChanged msg)
        {
            if (msg.State == AppStateModule.State.Title) CleanupModule();
        }

        // NOTE: 튜토리얼이 끝나는 지점이 이벤트 복구되고 현재 진행중인 이벤트만 필터링하는 DisplayEventPopupRequest 이전이라 활성된 이벤트를 복구 해줌.
        [Handler]
        void Handler(EventModule.EventRestored msg)
        {
            activeEvents.Add(msg.Event);
        }

        [ReplyHandler]
        void Handler(SyncReqV3 req)
        {
            UpdateEvents(req.EventInfos);
        }

        [RequestHandler]
        IEnumerator Handler(DisplayEventPopupRequest req)
        {
            UpdateEvents(SyncResources.Events);

            // Removals wait until after the loop, because removing from activeEvents while
            // enumerating it would throw. A finish request that reports failure leaves the module
            // active, and its dialog is still shown below.
            HashSet<EventModule> finishedEvents = new HashSet<EventModule>();
            foreach (EventModule activeEvent in activeEvents)
            {
                if (!activeEvent.IsEventInProgress)
                {
                    var finishReq = new EventModule.EventFinishRequest();
                    // Each finish request is awaited before the next module is checked, so
                    // finishes run one after another.
                    yield return WaitFor.Reply(finishReq, activeEvent);
                    if (finishReq.Success) finishedEvents.Add(activeEvent);
                }
            }

            foreach (EventModule finishedEvent in finishedEvents) activeEvents.Remove(finishedEvent);

            foreach (var eventInfo in eventInfos)
            {
                var startQuery = new EventModule.EventStartQuery()
                {
                    EventInfo = eventInfo
                };
                // AddIfNotExist keeps a restored or already started module from being listed
                // twice. A query with no answer or a null Event adds nothing.
                if (startQuery.Query() && startQuery.Event != null) activeEvents.AddIfNotExist(startQuery.Event);
            }

            foreach (EventModule activeEvent in activeEvents)
            {
                // A module finished above was already removed, so it can only be here if the start
                // query returned it again; this skip keeps its dialog from showing.
                if (finishedEvents.Contains(activeEvent)) continue;
                var displayReq = new EventModule.DisplayDialogRequest();
                yield return WaitFor.Reply(displayReq, activeEvent);
            }

            // The caller's request is answered only after every dialog request has replied.
            yield return Exit.Reply(req);
        }
        #endregion

        public EventManagerModule()
        {
        }

        #region Public API
        public EventInfoRowV2 GetEventInfo(string eventId)
        {
            // Only rows kept by the last UpdateEvents are found, so an unknown or out-of-period id
            // yields null, as does a null or empty id.
            if (eventId.IsNullOrEmpty())
                return null;
            else
                return eventDic.GetOrDefault(eventId, null);
        }

        public T GetActiveEvent<T>() where T :  Module
        {
            var type = typeof(T);
            // NOTE: 나비 이벤트의 경우 따로 빼준다.
            if (type == typeof(ButterflyCollectingEventModule))
            {
                // The butterfly module is found through GameSystem instead of activeEvents; if it
                // is missing or not activated, the search falls through to the list below.
                var butterflyCollectingModule = GameSystem.FindModule<ButterflyCollectingEventModule>();
                if (butterflyCollectingModule != null && butterflyCollectingModule.IsEventActivated())
                {
                    return butterflyCollectingModule as T;
                }
            }

            foreach (EventModule evt in activeEvents)
            {
                T module;
                // Because of the as cast, asking for a base type returns the first module deriving
                // from it.
                module = evt as T;
                if (module != null)
                    return module;
            }

            return null;
        }
        #endregion

        #region Private Methods
        void UpdateEvents(List<EventInfoRowV2> source)
        {
            eventInfos.Clear();
            foreach(var item in source)
            {
                // Example: a row whose period has not begun or has already ended at ClockTime is
                // skipped, so it disappears from both the list and the dictionary.
                if(item.IsBetweenPeriodFromClock(timeModule.ClockTime))
                {
                    eventInfos.Add(item);
                }
            }

            eventDic.Clear();
            foreach (var eventInfo in eventInfos)
            {
                // Dictionary.Add throws on a repeated key, so the in-period rows are expected to
                // have distinct ids.
                eventDic.Add(eventInfo.Id, eventInfo);
            }

            // Dispatched only after both collections are rebuilt, so handlers read the new rows.
            eventInfoUpdatedMsg.Dispatch();
        }

        /// <summary>
        /// Runs on unregister and on the return to the title, where the event modules of the
        /// gameplay group go, dropping all cached infos and active modules.
        /// </summary>
        void CleanupModule()
        {
            eventInfos.Clear();
            eventDic.Clear();
            activeEvents.Clear();
        }
        #endregion
    }
}
