using System;
using System.Linq;
using Melvezo;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Local pushes while the app is away. On leaving (focus lost, quit) it builds the pushes (hearts
    /// full from the heart state, the running offers' LocalPushTimes, hours before their end), saves
    /// them in BasicStorage.LocalPushes and reserves them with the publisher SDK, none while pushes
    /// are turned off. As the app comes back (start, focus, a notification in the app) they are
    /// cancelled and dropped and the badge is reset. Pushes saved by a build of another
    /// LocalPushVersion are cancelled and dropped at start.
    /// </summary>
    public class LocalPushModule : Module
    {
        const int VERSION = 1;

        const int HEART_FULL_KEY = 1;
        const int SPECIAL_OFFER_KEY = 100;
        const int LIMITED_OFFER_KEY = 200;

        [Injection] ToyModule toyModule;
        [Injection] SpecialOfferModule specialOfferModule;

        public override void OnRegistered()
        {
            if (toyModule == null)
                return;
            CancelAll();
            BasicStorage.LocalPushVersion = VERSION;
            StorageModule.Save<BasicStorage>();
        }

        [Handler]
        void Handler(Execution.Focused msg)
        {
            if (msg.Focus)
                CancelAll();
            else
                ReserveAll();
            StorageModule.SaveNow<BasicStorage>();
        }

        [Handler]
        void Handler(Execution.Quitting msg)
        {
            ReserveAll();
            StorageModule.SaveNow<BasicStorage>();
        }

        [Handler]
        void Handler(ToyModule.NotificationReceived msg)
        {
            toyModule.ResetBadgeCount();
        }

        void CancelAll()
        {
            foreach (var push in BasicStorage.LocalPushes.Values)
                toyModule.CancelLocalPush(push.Key);
            BasicStorage.LocalPushes.Clear();
            toyModule.CancelAllLocalPush();
            toyModule.ResetBadgeCount();
        }

        void ReserveAll()
        {
            CancelAll();
            if (!BasicStorage.IsLocalPushEnabled)
                return;

            var now = DateTime.Now;
            var heart = Heart.CurrentState;
            if (!heart.InfiniteStatus && heart.Count < Heart.MAX_COUNT)
            {
                // A charge takes its elapsed plus its remaining seconds; the rest of the hearts a whole charge each.
                int charge = Heart.GetChargeElapsedTime() + Heart.GetChargeRemainTime();
                Add(HEART_FULL_KEY, now.AddSeconds(Heart.GetChargeRemainTime() + (Heart.MAX_COUNT - heart.Count - 1) * charge), "desc_heartFull");
            }

            if (specialOfferModule != null && specialOfferModule.IsSpecialOfferOnSale)
                AddOffer(SPECIAL_OFFER_KEY, specialOfferModule.GetCurrentSpecialOfferArgs(), now + (specialOfferModule.SpecialOfferEndTime - TimeModule.Now() - BasicStorage.TimeAdjustForDev));
            if (specialOfferModule != null && specialOfferModule.IsLimitedOfferOnSale)
                AddOffer(LIMITED_OFFER_KEY, specialOfferModule.GetCurrentLimitedOfferArgs(), now + (specialOfferModule.LimitedOfferEndTime - TimeModule.Now() - BasicStorage.TimeAdjustForDev));

            foreach (var push in BasicStorage.LocalPushes.Values.ToList())
                toyModule.ReserveLocalPush(push.Key, push.GetLocalizedString(), push.Date, null, push.BadgeNumber);
        }

        /// <summary>
        /// A push each LocalPushTimes hours before the offer ends, those still to come.
        /// </summary>
        void AddOffer(int firstKey, SpecialOfferModule.SpecialOfferArgs args, DateTime end)
        {
            if (args == null)
                return;
            for (int i = 0; i < args.LocalPushTimes.Count; i++)
            {
                var date = end.AddHours(-args.LocalPushTimes[i]);
                if (0 < args.LocalPushTimes[i] && DateTime.Now < date)
                    Add(firstKey + i, date, "desc_specialOfferPush", args.LocalPushTimes[i].ToString());
            }
        }

        void Add(int key, DateTime date, string strKey, string arg1 = null)
        {
            BasicStorage.LocalPushes[key] = new LocalPush { Key = key, Date = date, StrKey = strKey, Arg1 = arg1, BadgeNumber = 1 };
        }
    }
}
