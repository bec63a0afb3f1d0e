/*
 * Hands out event tickets from a ticket machine in two ways: one free ticket every eight hours,
 * and a bonus ticket after a rewarded ad. CanReceiveTicket and CanWatchAd both require stage 6 or
 * higher. Each path keeps its own receipt counter and ticket total in StashStorage, and that
 * counter picks the reward id. Only the free path stamps the last receipt time read by the
 * cooldown, and only it dispatches TicketReceived. While the ticket machine dialog is open, the
 * player status bar shows event tickets instead of the default view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    public class TicketMachineModule : Module
    {
        private const string EVENT_ID = "ticketMachine";
        private const string EVENT_REWARD_ID_FORMAT = "ticketMachine_{0}";

        private const string AD_REWARD_ID_FORMAT = "ticketMachineAd_{0}";

        private const int MIN_STAGE_LEVEL = 6;

        private static readonly TimeSpan COOLDOWN_TIME = TimeSpan.FromHours(8);

        [Injection] private TimeModule timeModule;
        [Injection] private SyncReportModule syncModule;
        [Injection] private AdModule adModule;

        [DevCommand("MT", "티켓 자판기 쿨타임 제거")]
        void Dev_RemoveTicketMachineCooldownTime()
        {
            // Setting the last receipt to exactly eight hours ago makes the next receive time
            // equal to now, so GetRemainCooldownTime returns zero.
            StashStorage.SetDateTime("TicketMachineLastReceiptDate", timeModule.UniversalTime - COOLDOWN_TIME);
        }

        [Handler]
        void Handler(Dialog.Opening msg)
        {
            if (msg.Dialog is TicketMachineDialog)
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.EventTicket }.Dispatch();
        }

        [Handler]
        void Handler(Dialog.Closed msg)
        {
            if (msg.Dialog is TicketMachineDialog)
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
        }

        public bool CanAccessMachine()
        {
            return MIN_STAGE_LEVEL <= SyncResources.StageNumber;
        }

        public bool CanReceiveTicket()
        {
            if (CanAccessMachine() == false)
                return false;

            return GetRemainCooldownTime() == TimeSpan.Zero;
        }

        public TimeSpan GetRemainCooldownTime()
        {
            // With no stored date, the default DateTime.MinValue puts the next receive time far in
            // the past, so a first-time player gets zero. Example: last receipt at 10:00 UTC and
            // now 15:00 give a next time of 18:00, so 3 hours remain.
            DateTime lastReceivedDateTime = StashStorage.GetDateTime("TicketMachineLastReceiptDate", DateTime.MinValue);
            DateTime nextReceiveDateTime = lastReceivedDateTime + COOLDOWN_TIME;

            if (nextReceiveDateTime <= timeModule.UniversalTime)
                return TimeSpan.Zero;

            return nextReceiveDateTime - timeModule.UniversalTime;
        }

        public bool TryReceiveTicket(bool adReward = false)
        {
            // The ad path has no stage or cooldown check in this method.
            if (adReward == false)
            {
                if (CanReceiveTicket() == false)
                    return false;
            }

            EventRewardDB.Item itemOption = EventRewardDB.Get(EVENT_ID, EVENT_ID, 1);

            // Returning here leaves every counter and the cooldown untouched.
            if (string.IsNullOrEmpty(itemOption.Id))
                return false;

            var accumulateReceiptCount = 0;
            var accumulateTicketAmount = 0;
            string rewardId;

            if (adReward)
            {
                accumulateReceiptCount = StashStorage.GetInt("TicketMachineAdAccumulateReceiptCount");
                accumulateTicketAmount = StashStorage.GetInt("TicketMachineAdAccumulateReceiptTicketAmount");
                // Reward ids carry the next 1-based receipt number: after two earlier ad receipts
                // this is "ticketMachineAd_3".
                rewardId = string.Format(AD_REWARD_ID_FORMAT, accumulateReceiptCount + 1);
            }
            else
            {
                accumulateReceiptCount = StashStorage.GetInt("TicketMachineAccumulateReceiptCount");
                accumulateTicketAmount = StashStorage.GetInt("TicketMachineAccumulateReceiptTicketAmount");
                rewardId = string.Format(EVENT_REWARD_ID_FORMAT, accumulateReceiptCount + 1);
            }

            syncModule.GainEventReward(rewardId, itemOption);

            // The amount added to the running total is the count of the reward's EventTicket item.
            int ticketAmount = itemOption.ServerItems.Find((ServerItem x) => x.Type == ServerItemType.EventTicket).Count;

            // The ad path leaves TicketMachineLastReceiptDate alone, so watching an ad does not
            // restart the eight-hour wait.
            if (adReward)
            {
                StashStorage.SetInt("TicketMachineAdAccumulateReceiptCount", accumulateReceiptCount + 1);
                StashStorage.SetInt("TicketMachineAdAccumulateReceiptTicketAmount", accumulateTicketAmount + ticketAmount);
            }
            else
            {
                StashStorage.SetDateTime("TicketMachineLastReceiptDate", timeModule.UniversalTime);
                StashStorage.SetInt("TicketMachineAccumulateReceiptCount", accumulateReceiptCount + 1);
                StashStorage.SetInt("TicketMachineAccumulateReceiptTicketAmount", accumulateTicketAmount + ticketAmount);
                new TicketReceived().Dispatch();
            }

            return true;
        }

        public void SetupAd()
        {
            if (adModule.IsAvailable(AdKind.BonusTicket))
            {
                adModule.Load(AdKind.BonusTicket);
            }
        }

        public bool CanWatchAd()
        {
            if (CanAccessMachine() == false)
                return false;

            return adModule.IsAvailable(AdKind.BonusTicket);
        }

        public TimeSpan GetRemainAdCooldownTime()
        {
            // Zero whenever an ad can be watched now; otherwise the gap is measured against
            // ClockTime, while the free-ticket cooldown uses UniversalTime.
            if (CanWatchAd())
                return TimeSpan.Zero;

            return adModule.GetNextWatchTime(AdKind.BonusTicket) - timeModule.ClockTime;
        }

        /// <summary>
        /// Shows the bonus-ticket ad, waits for AdModule.WatchFinished and yields true when the
        /// watch reports success.
        /// </summary>
        public IEnumerator<ChoreReturn<bool>> TryWatchAd()
        {
            if (adModule.IsAvailable(AdKind.BonusTicket))
            {
                adModule.Show(AdKind.BonusTicket);

                var wait = WaitFor.Message<AdModule.WatchFinished>(null);
                yield return wait;

                if (wait.Message.Success)
                {
                    yield return true;
                }
            }

            // Reached when no ad is available or the watch failed, and also after a true result if
            // the enumerator is advanced again.
            yield return false;
        }

        public TicketMachineDialog ShowDialog()
        {
            // During the ReceiveTicket tutorial step Cancelable is left out; at any other step it
            // is added to the default options.
            DialogOptions options = DialogOptions.Default |
                                    (TownTutorial.GetCurrentKind() == TownTutorial.Kind.ReceiveTicket ? 0 : DialogOptions.Cancelable);

            return TicketMachineDialog.Show(I18N.GetText("btn_ok"), options);
        }

        public class TicketReceived : MessageBase
        {
        }
    }
}
