/*
 * Holds the player's counts of stackable items and can broadcast each change as an ItemUpdated
 * message. Every public property setter goes through a private Set helper that ignores unchanged
 * values and calls Notify, so Set, Add, Remove and CopyTo all produce messages when notifying is
 * enabled. Set overwrites counts from server items, Add and Remove adjust them by a matching
 * item's count, and IsAffordable compares a requested count with the held one. Add hands timed
 * items to Heart and InfiniteBooster and does not store them here. One static message object is
 * shared by every instance and reused on each dispatch.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections.Generic;

namespace MT
{
    public class Inventory
    {
        /// <summary>
        /// Off by default, so an Inventory changes silently until this is turned on; Notify checks
        /// it on every changed value.
        /// </summary>
        public bool IsNotifyingEnabled = false;

        public class ItemUpdated : MessageBase
        {
            public ServerItemType Type;
            public int Value;
        }
        /// <summary>
        /// One static message is reused for every dispatch across all Inventory instances; its Type
        /// and Value are overwritten before each Dispatch, so a handler that keeps the reference
        /// may later read the values of a newer change.
        /// </summary>
        private static ItemUpdated itemUpdatedMsg = new ItemUpdated();

        #region Fields
        /// <summary>
        /// Backing fields start at zero and are written only inside the Set helpers, which is what
        /// makes every change pass through Notify.
        /// </summary>
        private int coin = 0;
        private int star = 0;
        private int eventTicket = 0;
        private int boosterRnB = 0;
        private int boosterBomb = 0;
        private int boosterCube = 0;
        private int eraser = 0;
        private int scissors = 0;
        private int hammer = 0;
        #endregion
        #region Properties
        public int Coin
        {
            get { return coin; }
            set { SetCoin(value); }
        }
        public int Star
        {
            get { return star; }
            set { SetStar(value); }
        }
        public int EventTicket
        {
            get { return eventTicket; }
            set { SetEventTicket(value); }
        }
        public int BoosterRnB
        {
            get { return boosterRnB; }
            set { SetBoosterRnB(value); }
        }
        public int BoosterBomb
        {
            get { return boosterBomb; }
            set { SetBoosterBomb(value); }
        }
        public int BoosterCube
        {
            get { return boosterCube; }
            set { SetBoosterCube(value); }
        }
        public int Eraser
        {
            get { return eraser; }
            set { SetEraser(value); }
        }
        public int Scissors
        {
            get { return scissors; }
            set { SetScissors(value); }
        }
        public int Hammer
        {
            get { return hammer; }
            set { SetHammer(value); }
        }
        /// <summary>
        /// Plain auto-property with no notification; Set, Add and Remove never touch it, and only
        /// CopyTo carries it across.
        /// </summary>
        public int StageNumber { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Copies through rhs's public setters, so rhs dispatches one ItemUpdated per value that
        /// differs, in assignment order with EventTicket last, if its notifying is enabled; equal
        /// values send nothing.
        /// </summary>
        public void CopyTo(Inventory rhs)
        {
            rhs.Coin = Coin;
            rhs.Star = Star;
            rhs.BoosterRnB = BoosterRnB;
            rhs.BoosterBomb = BoosterBomb;
            rhs.BoosterCube = BoosterCube;
            rhs.Eraser = Eraser;
            rhs.Scissors = Scissors;
            rhs.Hammer = Hammer;
            rhs.EventTicket = EventTicket;
            rhs.StageNumber = StageNumber;
        }

        /// <summary>
        /// Replaces the held count with item.Count for the matching type. Heart, Costume, CashCoin,
        /// FreeCoin, the infinite types and NoMeaningYet change nothing here, and a type with no
        /// case falls through the switch with no effect; unlike Add, CashCoin and FreeCoin do not
        /// reach Coin.
        /// </summary>
        public void Set(ServerItem item)
        {
            switch (item.Type)
            {
                case ServerItemType.Coin: Coin = item.Count; break;

                case ServerItemType.Heart: break;
                case ServerItemType.InfiniteHeart: break;

                case ServerItemType.BoosterRocketAndButterfly: BoosterRnB = item.Count; break;
                case ServerItemType.BoosterBomb: BoosterBomb = item.Count; break;
                case ServerItemType.BoosterCube: BoosterCube = item.Count; break;

                case ServerItemType.Eraser: Eraser = item.Count; break;
                case ServerItemType.Scissors: Scissors = item.Count; break;
                case ServerItemType.Hammer: Hammer = item.Count; break;

                case ServerItemType.NoMeaningYet: break;

                case ServerItemType.EventTicket: EventTicket = item.Count; break;
                case ServerItemType.Star: Star = item.Count; break;

                case ServerItemType.Costume: break;

                case ServerItemType.CashCoin: break;
                case ServerItemType.FreeCoin: break;

                case ServerItemType.InfiniteBoosterRnB: break;
                case ServerItemType.InfiniteBoosterBomb: break;
                case ServerItemType.InfiniteBoosterCube: break;
            }
        }

        /// <summary>
        /// Applied in list order, so if a type appears twice the later count wins.
        /// </summary>
        public void Set(List<ServerItem> items)
        {
            foreach (var item in items) Set(item);
        }

        /// <summary>
        /// Timed types use item.Minute as a duration and ignore Count. In the default branch each
        /// GetStackableItemCount call returns item.Count only for its own type, so at most one line
        /// adds a nonzero amount, and Coin, FreeCoin and CashCoin all fold into Coin. Example: Coin
        /// 100 plus {FreeCoin, Count 50} gives Coin 150; the other lines add 0, and because the
        /// setters skip unchanged values they dispatch nothing. Heart matches no line and changes
        /// nothing.
        /// </summary>
        public void Add(ServerItem item)
        {
            switch (item.Type)
            {
                case ServerItemType.InfiniteHeart:
                    Heart.AddInifiniteTime(TimeSpan.FromMinutes(item.Minute));
                    break;

                case ServerItemType.InfiniteBoosterRnB:
                case ServerItemType.InfiniteBoosterBomb:
                case ServerItemType.InfiniteBoosterCube:
                    InfiniteBooster.AddInfiniteTime(item.Type, TimeSpan.FromMinutes(item.Minute));
                    break;

                default:
                    Coin += GetStackableItemCount(item, ServerItemType.Coin);
                    Coin += GetStackableItemCount(item, ServerItemType.FreeCoin);
                    Coin += GetStackableItemCount(item, ServerItemType.CashCoin);

                    Star += GetStackableItemCount(item, ServerItemType.Star);

                    BoosterRnB += GetStackableItemCount(item, ServerItemType.BoosterRocketAndButterfly);
                    BoosterBomb += GetStackableItemCount(item, ServerItemType.BoosterBomb);
                    BoosterCube += GetStackableItemCount(item, ServerItemType.BoosterCube);

                    Eraser += GetStackableItemCount(item, ServerItemType.Eraser);
                    Scissors += GetStackableItemCount(item, ServerItemType.Scissors);
                    Hammer += GetStackableItemCount(item, ServerItemType.Hammer);

                    EventTicket += GetStackableItemCount(item, ServerItemType.EventTicket);
                    break;
            }
        }
        /// <summary>
        /// Applied in list order; repeated types accumulate.
        /// </summary>
        public void Add(List<ServerItem> items)
        {
            foreach (var item in items) Add(item);
        }

        /// <summary>
        /// Mirrors Add's default branch with subtraction. Nothing here keeps counts at zero or
        /// above, so removing more than is held leaves a negative value; IsAffordable is the
        /// comparison for that. Timed types match no line and subtract nothing.
        /// </summary>
        public void Remove(ServerItem item)
        {
            Coin -= GetStackableItemCount(item, ServerItemType.Coin);
            Coin -= GetStackableItemCount(item, ServerItemType.FreeCoin);
            Coin -= GetStackableItemCount(item, ServerItemType.CashCoin);

            Star -= GetStackableItemCount(item, ServerItemType.Star);

            BoosterRnB -= GetStackableItemCount(item, ServerItemType.BoosterRocketAndButterfly);
            BoosterBomb -= GetStackableItemCount(item, ServerItemType.BoosterBomb);
            BoosterCube -= GetStackableItemCount(item, ServerItemType.BoosterCube);

            Eraser -= GetStackableItemCount(item, ServerItemType.Eraser);
            Scissors -= GetStackableItemCount(item, ServerItemType.Scissors);
            Hammer -= GetStackableItemCount(item, ServerItemType.Hammer);

            EventTicket -= GetStackableItemCount(item, ServerItemType.EventTicket);
        }
        public void Remove(List<ServerItem> items)
        {
            foreach (var item in items) Remove(item);
        }

        /// <summary>
        /// True when the requested count is at most the held one, e.g. Coin 30 with {Coin, Count
        /// 30} gives true and Count 31 gives false. FreeCoin and CashCoin return false even though
        /// Add and Remove map them onto Coin; types with no case, such as Costume, reach the final
        /// return false.
        /// </summary>
        public bool IsAffordable(ServerItem item)
        {
            switch (item.Type)
            {
                case ServerItemType.Coin: return (item.Count <= Coin);

                case ServerItemType.Heart: return false;
                case ServerItemType.InfiniteHeart: return false;

                case ServerItemType.BoosterRocketAndButterfly: return (item.Count <= BoosterRnB);
                case ServerItemType.BoosterBomb: return (item.Count <= BoosterBomb);
                case ServerItemType.BoosterCube: return (item.Count <= BoosterCube);

                case ServerItemType.Eraser: return (item.Count <= Eraser);
                case ServerItemType.Scissors: return (item.Count <= Scissors);
                case ServerItemType.Hammer: return (item.Count <= Hammer);

                case ServerItemType.NoMeaningYet: return false;

                case ServerItemType.EventTicket: return (item.Count <= EventTicket);
                case ServerItemType.Star: return (item.Count <= Star);

                case ServerItemType.CashCoin: return false;
                case ServerItemType.FreeCoin: return false;

                case ServerItemType.InfiniteBoosterRnB: return false;
                case ServerItemType.InfiniteBoosterBomb: return false;
                case ServerItemType.InfiniteBoosterCube: return false;
            }
            return false;
        }
        /// <summary>
        /// Each entry is checked alone against the current counts, so two entries of one type are
        /// not summed: {Coin 20, Coin 20} passes with Coin 30. Stops at the first false; an empty
        /// list returns true.
        /// </summary>
        public bool IsAffordable(List<ServerItem> items)
        {
            foreach (var item in items)
            {
                if (IsAffordable(item) == false) return false;
            }
            return true;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The equality check means assigning the same value sends no message; the new value is
        /// stored before Notify, so handlers reading the property see it.
        /// </summary>
        private void SetCoin(int value)
        {
            if (coin == value) return;
            coin = value;
            Notify(ServerItemType.Coin, value);
        }
        private void SetStar(int value)
        {
            if (star == value) return;
            star = value;
            Notify(ServerItemType.Star, value);
        }
        private void SetEventTicket(int value)
        {
            if (eventTicket == value) return;
            eventTicket = value;
            Notify(ServerItemType.EventTicket, value);
        }
        private void SetBoosterRnB(int value)
        {
            if (boosterRnB == value) return;
            boosterRnB = value;
            Notify(ServerItemType.BoosterRocketAndButterfly, value);
        }
        private void SetBoosterBomb(int value)
        {
            if (boosterBomb == value) return;
            boosterBomb = value;
            Notify(ServerItemType.BoosterBomb, value);
        }
        private void SetBoosterCube(int value)
        {
            if (boosterCube == value) return;
            boosterCube = value;
            Notify(ServerItemType.BoosterCube, value);
        }
        private void SetEraser(int value)
        {
            if (eraser == value) return;
            eraser = value;
            Notify(ServerItemType.Eraser, value);
        }
        private void SetScissors(int value)
        {
            if (scissors == value) return;
            scissors = value;
            Notify(ServerItemType.Scissors, value);
        }
        private void SetHammer(int value)
        {
            if (hammer == value) return;
            hammer = value;
            Notify(ServerItemType.Hammer, value);
        }
        private void Notify(ServerItemType type, int value)
        {
            if (IsNotifyingEnabled == false) return;

            itemUpdatedMsg.Type = type;
            itemUpdatedMsg.Value = value;
            itemUpdatedMsg.Dispatch();
        }

        /// <summary>
        /// Returns item.Count when the type matches and 0 otherwise, which lets Add and Remove
        /// write one unconditional line per type.
        /// </summary>
        private int GetStackableItemCount(ServerItem item, ServerItemType type)
        {
            return (item.Type == type) ? item.Count : 0;
        }
        /// <summary>
        /// Returns the count of the first matching entry only, ignoring later duplicates, and 0
        /// when none match.
        /// </summary>
        private int GetStackableItemCount(List<ServerItem> items, ServerItemType type)
        {
            foreach (var item in items)
            {
                if (item.Type == type) return item.Count;
            }
            return 0;
        }
        #endregion
    }
}
