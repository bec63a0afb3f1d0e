/*
 * Forwards analytics events and purchases to the ad SDK. The static helpers dispatch messages, and
 * this module's handlers make the SDK calls. Once-a-day events are deduplicated through
 * PlayerPrefs, which hold the last tracked date per event under PREFS_KEY_PREFIX plus the event
 * name, stored as a DateTime binary value in a string. The SDK user id is set on registration and
 * again after a successful login. Each time it is set, a login event is tracked.
 */
using Melvezo;
using UnityEngine;
using com.nexon.mpub;
using TOYSDK;
using com.nexon.toy;
using System;

namespace MT
{
    public class NxAdsModule : Module
    {
        #region Message
        public class TrackingEventCall : MessageBase
        {
            public string EventName;
            public bool IsOnceADay;
        }
        public class TrackingPurchaseCall : MessageBase
        {
            public string ItemId;
            public double ItemPrice;
            public string Currency;
        }
        #endregion

        #region Inspector field

        [Injection]
        private ToyModule toyModule;

        #endregion

        #region Const
        const string PREFS_KEY_PREFIX = "MT.NxAdsModule:Event:";
        #endregion

        #region Module implementation
        public override void OnRegistered()
        {
            // Acts only when already logged in. The LoginFinished handler covers logins that
            // complete later.
            SetUserId();
        }

        [Handler]
        void Handler(ToyModule.LoginFinished msg)
        {
            if (msg.Success && toyModule.IsLogined)
                SetUserId();
        }

        [Handler]
        void Handler(TrackingEventCall msg)
        {
            if (msg.IsOnceADay && IsTrackedAlreadyToday(msg.EventName))
            {
                Debug.Log($"NxAdsModule: Tracking Skipped (IsOnceADay) - {msg.EventName}");
                return;
            }
            NXAds.instance.trackingEvent(msg.EventName);
            // The date is stored after every tracked event, including ones not flagged once-a-day.
            // A later once-a-day call with the same name on that day is therefore skipped.
            UpdateLastEventTrackDate(msg.EventName);
        }

        [Handler]
        void Handler(TrackingPurchaseCall msg)
        {
            Debug.Log("NxAdsModule: Tracking - PURCHASE");
            NXAds.instance.trackingPurchase(msg.ItemId, msg.ItemPrice, msg.Currency);
        }
        #endregion

        #region Public Method
        /// <summary>
        /// eventName 처리
        /// </summary>
        /// <param name="eventName"></param>
        public static void TrackingEvent(string eventName, bool isOnceADay = false)
        {
            var msg = new TrackingEventCall()
            { 
                EventName = eventName,
                IsOnceADay = isOnceADay
            };
            // An unprocessed message is only logged, and the event is dropped.
            var processed = msg.Dispatch();
            
            if (processed == false)
                Debug.Log($"NxAdsModule: Tracking not processed. - {eventName}");
        }

        public static void TrackingPurchase(string itemId, double itemPrice, string curency)
        {
            var msg = new TrackingPurchaseCall()
            {
                ItemId = itemId,
                ItemPrice = itemPrice,
                Currency = curency
            };
            var processed = msg.Dispatch();

            if (processed == false)
                Debug.Log($"NxAdsModule: Tracking not processed. - PURCHASE");
        }
        #endregion

        #region Private Method
        private void SetUserId()
        {
            if (toyModule.IsLogined)
            {
                NXAds.instance.setUserId(toyModule.Npsn);
                // Goes through TrackingEvent, so it takes the same message path and date
                // bookkeeping as any other event.
                TrackingEvent("01_NPSN LOGIN");
            }
        }

        private bool IsTrackedAlreadyToday(string eventName)
        {
            var now = GetEventTrackDateNow();
            var last = GetLastEventTrackDate(eventName);

            // Only calendar dates are compared. A stored date later than now also counts as
            // already tracked.
            if (now.Date <= last.Date)
                return true;

            return false;
        }

        private DateTime GetLastEventTrackDate(string eventName)
        {
            var key = GetPrefsKey(eventName);
            var value = PlayerPrefs.GetString(key);

            // No stored value yields DateTime.MinValue, so the first call for an event always
            // passes.
            if (value.IsNullOrEmpty())
                return DateTime.MinValue;

            return DateTime.FromBinary(Convert.ToInt64(value));
        }

        private void UpdateLastEventTrackDate(string eventName)
        {
            var key = GetPrefsKey(eventName);
            PlayerPrefs.SetString(key, Convert.ToString(GetEventTrackDateNow().ToBinary()));
        }

        private DateTime GetEventTrackDateNow()
        {
            // UTC shifted forward nine hours, so the tracking day changes at 15:00 UTC. For
            // example, 16:00 UTC on day D counts as day D+1.
            return DateTime.UtcNow + new TimeSpan(9, 0, 0);
        }

        private string GetPrefsKey(string eventName)
        {
            return PREFS_KEY_PREFIX + eventName;
        }
        #endregion
    }
}
