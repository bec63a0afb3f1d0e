// Stand-in for the game server's event and offer schedule: the events, offers and offer products a live server runs.
using System;
using System.Collections.Generic;
using MT.Common;

namespace GameServer
{
    /// <summary>
    /// Events recur in weekly rounds counted from Monday 2026-01-05 (UTC); an event's id is its type
    /// and round number. Butterfly collecting and costume design take turns week by week; the
    /// longer events and the offers run for two weeks. A schedule set in the player file
    /// (PlayerBook.Events) takes the place of the weekly events.
    /// </summary>
    public static class EventSchedule
    {
        static readonly DateTime epoch = new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc);

        public static List<EventInfoRowV2> Events(DateTime utcNow, List<EventInfoRowV2> set)
        {
            if (set != null)
                return set;
            int week = (int)Math.Floor((utcNow - epoch).TotalDays / 7);
            var events = new List<EventInfoRowV2>()
            {
                Event(week % 2 == 0 ? "ButterflyCollectingEvent" : "CostumeDesignEvent", week, 1, string.Empty),
                Event("tailorClassEvent", week, 1, string.Empty),
            };
            foreach (var type in new[] { "NonstopEvent", "SpecialCostumeEvent", "LimitedCostume" })
                events.Add(Event(type, week - week % 2, 2, type == "SpecialCostumeEvent" ? "stageClear=30,period=10" : string.Empty));
            return events;
        }

        public static List<SpecialOfferRow> SpecialOffers(DateTime utcNow)
        {
            int week = (int)Math.Floor((utcNow - epoch).TotalDays / 7);
            var begin = epoch.AddDays(7 * (week - week % 2));
            return new List<SpecialOfferRow>()
            {
                new SpecialOfferRow() { Id = "so0001", ProductId1 = "com.example.mt.specialoffer", Begin = begin, End = begin.AddDays(14), ArgsForClient = "priority=0,remainTime=48,packageName=pkg_special" },
                LimitedOffer(new SpecialOfferRow() { Id = "so0003", ProductId1 = "com.example.mt.limitedoffer", ArgsForClient = "priority=1,type=HappyEaster,packageName=pkg_happyeaster" }, week / 2, 0),
                LimitedOffer(new SpecialOfferRow() { Id = "so0005", ProductId1 = "com.example.mt.christmasoffer1", ProductId2 = "com.example.mt.christmasoffer2", ArgsForClient = "priority=1,type=Christmas" }, week / 2, 1),
                LimitedOffer(new SpecialOfferRow() { Id = "so0006", ProductId1 = "com.example.mt.mothersdayoffer", ArgsForClient = "priority=1,type=MothersDay,packageName=pkg_mothersday" }, week / 2, 2),
            };
        }

        /// <summary>
        /// The limited offers take turns by two-week round (Happy Easter, Christmas, Mother's Day);
        /// each is listed with the window of its current or next round.
        /// </summary>
        static SpecialOfferRow LimitedOffer(SpecialOfferRow offer, int round, int turn)
        {
            round += ((turn - round) % 3 + 3) % 3;
            offer.Begin = epoch.AddDays(14 * round);
            offer.End = offer.Begin.AddDays(14);
            return offer;
        }

        /// <summary>
        /// The products of the offers and the piggy bank (type A and B, filled between ArgMin and ArgMax coins).
        /// An offer's discount (shown by SpecialOfferDialog) is what its price saves on the worth of its contents:
        /// its coins and items at their coin prices (PlayerBook.Prices), bought at the plain coin row's rate
        /// (Coin_1: 1000 coins for $0.99); e.g. the special offer, 5000 + 3 x 1900 + 3 x 900 = 13400 coins, is worth
        /// $13.27, so $4.99 saves 62%.
        /// </summary>
        public static List<PayItemRow> PayItems()
        {
            return new List<PayItemRow>()
            {
                new PayItemRow() { Id = "specialoffer", ProductId = "com.example.mt.specialoffer", Price = 4.99f, TotalCoin = 5000, Bomb = 3, Cube = 3, ArgsForClient = "discount=62", Costumes = string.Empty },
                new PayItemRow() { Id = "limitedoffer", ProductId = "com.example.mt.limitedoffer", Price = 9.99f, TotalCoin = 12000, RocketAndButterfly = 5, Hammer = 2, ArgsForClient = "discount=61", Costumes = string.Empty },
                new PayItemRow() { Id = "christmasoffer1", ProductId = "com.example.mt.christmasoffer1", Price = 9.99f, TotalCoin = 12000, Bomb = 5, ArgsForClient = string.Empty, Costumes = string.Empty },
                new PayItemRow() { Id = "christmasoffer2", ProductId = "com.example.mt.christmasoffer2", Price = 19.99f, TotalCoin = 25000, Bomb = 5, Cube = 5, ArgsForClient = string.Empty, Costumes = string.Empty },
                new PayItemRow() { Id = "mothersdayoffer", ProductId = "com.example.mt.mothersdayoffer", Price = 9.99f, TotalCoin = 12000, Cube = 3, Scissors = 2, ArgsForClient = "discount=55", Costumes = string.Empty },
                new PayItemRow() { Id = "piggybankA", ProductId = MT.PiggyBankModule.TYPE_A_PID, Price = 2.99f, ArgMin = 1500, ArgMax = 6000, ArgsForClient = string.Empty, Costumes = string.Empty },
                new PayItemRow() { Id = "piggybankB", ProductId = MT.PiggyBankModule.TYPE_B_PID, Price = 4.99f, ArgMin = 3000, ArgMax = 12000, ArgsForClient = string.Empty, Costumes = string.Empty },
            };
        }

        static EventInfoRowV2 Event(string type, int week, int weeks, string args)
        {
            var begin = epoch.AddDays(7 * week);
            return new EventInfoRowV2() { Id = type + week.ToString("000"), Type = type, Begin = begin, End = begin.AddDays(7 * weeks), Active = true, ArgsForClient = args };
        }
    }
}
