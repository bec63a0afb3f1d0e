/*
 * Checks the seasonal events and paid offers in town at a chosen main stage: costume bundles, the
 * ticket machine, the special, Mother's Day and Christmas offers, the piggy bank, the special
 * costume event and the comeback reward. AtStage edits the local server's player file and may
 * first run an earlier session (before) to change stored state. It then enters town, closes popups
 * and runs the check, and afterwards restores the player file and every file under
 * persistentDataPath. PathOf and ClickSlot find buttons inside the town menu's foldable groups.
 * BothPlayThenStand waits on the animations of the two characters beside a dialog. BuyUnpaid
 * asserts that a refused purchase leaves nothing bought.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using MT.Common;
using MT.Model;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class EventJobTests
    {
        /// <summary>Runs the job in the town, its popups closed with the back key, with the player at the given main stage (the local server's record); the record and the local saves are restored after.
        /// before runs at the title of an earlier start.</summary>
        static void AtStage(int stage, int coins, Action check, Action before = null)
        {
            // The player file and every file under persistentDataPath are copied as bytes, so the
            // finally block can put them back exactly.
            const string data = "LocalServer/Players.json";
            var saved = File.Exists(data) ? File.ReadAllText(data) : null;
            var saves = Directory.Exists(Application.persistentDataPath) ? Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllBytes) : new Dictionary<string, byte[]>();
            // The device's account and its player are made first where either is missing.
            if (saved == null || !saves.Keys.Any(f => f.EndsWith("guest.txt")))
                JobRun.Start(() => JobRun.WaitForServer());
            // Every player in the book gets the stage and coin count, so whichever one belongs to
            // this device starts there.
            var book = PlayerBook.Load(data);
            foreach (var player in book.Players.Values)
            {
                player.MainStageNumber = stage;
                player.Items[ServerItemType.Coin] = coins;
            }
            book.Save();
            try
            {
                if (before != null)
                    JobRun.Start(() => { JobRun.WaitForServer(); before(); });
                JobRun.Start(() =>
                {
                    JobRun.WaitForServer();
                    Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                    // 600 frames after the title tap, any cutscene is skipped.
                    JobRun.Frames(600);
                    JobRun.SkipCutscene();
                    // Up to 20 rounds of 120 frames, pressing Escape only while a dialog is
                    // visible.
                    for (int i = 0; i < 20 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
                    {
                        if (GameSystem.FindModule<DialogModule>().AnyVisible())
                            JobRun.Do("key Escape");
                        JobRun.Frames(120);
                    }
                    check();
                });
            }
            finally
            {
                // Files created during the run are deleted. Every snapshotted file, including any
                // deleted during the run, is rewritten with its original bytes.
                if (saved == null)
                    File.Delete(data);
                else
                    File.WriteAllText(data, saved);
                foreach (var file in Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Where(f => !saves.ContainsKey(f)))
                    File.Delete(file);
                foreach (var pair in saves)
                    File.WriteAllBytes(pair.Key, pair.Value);
            }
        }

        /// <summary>The full path of the active object of that name under UIRoot, wherever its group slotted it.</summary>
        static string PathOf(string name)
        {
            var path = string.Empty;
            // Walks up the parents, prepending "/name" at each step. For example, a Button under
            // Group, under TownMenuCanvas, under UIRoot gives
            // "/UIRoot/TownMenuCanvas/Group/Button". If no object is found, the path stays empty.
            for (var t = GameObject.Find("UIRoot").transform.FindChildByPath(name); t != null; t = t.parent)
                path = "/" + t.name + path;
            return path;
        }

        /// <summary>Clicks the group's slot of that name, unfolding the group first when it is folded with more than one slot.</summary>
        static void ClickSlot(string group, string slot, int frames = 120)
        {
            var expand = "UIRoot/TownMenuCanvas/" + group + "/ButtonParent/ExpandButton";
            // An active Folded child marks the group as folded, and only then is the expand button
            // clicked. The 60 frames run either way.
            if (PlayerLoop.FindActive(expand + "/Folded") != null)
                Assert.Null(JobRun.Do("click " + expand));
            JobRun.Frames(60);
            Assert.Null(JobRun.Do("click " + PathOf(slot)));
            JobRun.Frames(frames);
        }

        /// <summary>Runs frames until both characters beside the dialog play the clip, then until both stand; each within 300 frames.</summary>
        static void BothPlayThenStand(string clip)
        {
            // Handles the clip first, then "standing". A missing character or an empty track
            // counts as not yet playing, and the assert fails once 300 frames pass.
            foreach (var name in new[] { clip, "standing" })
                for (int n = 0; !new[] { "jamie", "jerome" }.All(id => PlayerLoop.FindActive("UIRoot/UICharacterCanvas/UICharacterEffect/" + id)?.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.GetCurrent(0)?.Animation.Name == name); n++)
                {
                    Assert.True(n < 300, "both characters play " + name);
                    JobRun.Frames(1);
                }
        }

        /// <summary>Buys through the dialog's button; the payment is refused as unpaid and the screen is free after.</summary>
        static void BuyUnpaid(string button)
        {
            Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/" + button));
            // After 600 frames the blocker must be gone and no purchase recorded.
            JobRun.Frames(600);
            Assert.Null(PlayerLoop.FindActive("UIRoot/InputBlockCanvas/Blocker"));
            Assert.Empty(SyncResources.InAppPayInfo.BoughtIds);
        }

        [Fact]
        public void J32_LimitedCostumeBundlesBoughtWithCoinsGiveTheirItems()
        {
            // 900 + 5500 + 12000 = 18400 coins, and the check ends at exactly 0, so buying every
            // bundle must spend all of them.
            AtStage(30, 900 + 5500 + 12000, () =>
            {
                Assert.NotNull(GameSystem.FindModule<EventScheduleModule>().GetActiveEvent(LimitedCostumeMenu.EVENT_TYPE));
                // Each bundle's items are removed from the collection first, so their arrival
                // after each purchase can be observed.
                foreach (var bundle in SaintPatrickEventDialog.EVENT_ITMES)
                    foreach (var item in bundle.Items)
                        CostumeStorage.CollectCostumes.Remove(item);
                for (int i = 0; i < SaintPatrickEventDialog.EVENT_ITMES.Count; i++)
                {
                    // Passes 0 frames because BothPlayThenStand does its own waiting.
                    ClickSlot("SeasonEventGroup", "LimitedCostume", 0);
                    BothPlayThenStand("change5");
                    // Bundle i's button sits under Goods/i; for example, i = 1 gives
                    // Goods/1/OkButton1.
                    Assert.Null(JobRun.Do($"click UIRoot/DialogCanvas/SaintPatrickEventDialog/Goods/{i}/OkButton{i}"));
                    JobRun.Frames(300);
                    Assert.All(SaintPatrickEventDialog.EVENT_ITMES[i].Items, item => Assert.Contains(item, CostumeStorage.CollectCostumes));
                }
                Assert.Equal(0, SyncResources.Coin);
            });
        }

        [Fact]
        public void J31_TicketMachineGivesAFreeAndAnAdTicketThatTheCounterShows()
        {
            AtStage(10, 0, () =>
            {
                // A minimum last-receipt date makes the machine ready to give a ticket.
                StashStorage.SetDateTime("TicketMachineLastReceiptDate", DateTime.MinValue);
                int tickets = SyncResources.EventTicket;
                // The first pass takes the free ticket and backs out. The second takes the ad
                // ticket and breaks, leaving that ticket waiting for the tap on the foreground.
                foreach (var button in new[] { "OkButton", "AdWatchButton" })
                {
                    Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/TicketMachine"));
                    JobRun.Frames(120);
                    Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/TicketMachineDialog/" + button));
                    JobRun.Frames(400);
                    // Diana stands beside the machine, and the waiting ticket asks for the tap.
                    Assert.NotNull(PlayerLoop.FindActive("UIRoot/UICharacterCanvas/UICharacterEffect/diana"));
                    var tap = PlayerLoop.FindActive("UIRoot/DialogCanvas/TicketMachineDialog/Text_Tap");
                    Assert.Equal(1f, tap.GetComponent<UnityEngine.CanvasGroup>().alpha);
                    Assert.Equal(Model.I18N.GetText("desc_ticketMachineTap"), tap.GetComponent<UnityEngine.UI.Text>().text);
                    if (button == "AdWatchButton")
                        break;
                    // Back while the free ticket waits for the tap: the counter shows the server's count.
                    Assert.Null(JobRun.Do("key Escape"));
                    JobRun.Frames(200);
                    // One pass has run, so the counter must show one more ticket than at the
                    // start.
                    Assert.Equal(tickets + 1, EntitySystem.Get<EventTicketStatus>().EventTicketValue);
                }
                // Thrown collects exceptions raised while the waiting ticket is tapped, and none
                // may occur.
                Assert.Empty(JobRun.Thrown(() =>
                {
                    Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/TicketMachineDialog/Foreground"));
                    JobRun.Frames(400);
                }));
                Assert.Equal(tickets + 2, SyncResources.EventTicket);
                Assert.Equal((tickets + 2).ToString(), PlayerLoop.FindActive("UIRoot/PlayerStatusCanvas/EventTicketStatus/Text").GetComponent<UnityEngine.UI.Text>().text);
                // After the free and ad tickets the machine must refuse another.
                Assert.False(GameSystem.FindModule<TicketMachineModule>().CanReceiveTicket());
                // The counter's help shows once the machine is closed.
                Assert.Null(JobRun.Do("click UIRoot/PlayerStatusCanvas/EventTicketStatus"));
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(200);
                Assert.Equal(Model.I18N.GetText("desc_eventTicket"), PlayerLoop.FindActive("UIRoot/DialogCanvas/EventTicketDescDialog/GuideText/Text").GetComponent<UnityEngine.UI.Text>().text);
            });
        }

        [Fact]
        public void J24_SpecialOfferFromItsSlotShowsItsStorePriceAndEndsUnpaid()
        {
            AtStage(10, 0, () =>
            {
                Assert.True(GameSystem.FindModule<SpecialOfferModule>().IsSpecialOfferOnSale);
                ClickSlot("OfferGroup", "SpecialOffer");
                // The buy button shows the store's price text.
                Assert.Equal("$4.99", PlayerLoop.FindActive("UIRoot/DialogCanvas/SpecialOfferDialog/BuyText").GetComponent<UnityEngine.UI.Text>().text);
                BuyUnpaid("SpecialOfferDialog/OkButton");
                // The refused payment leaves the offer still on sale.
                Assert.True(GameSystem.FindModule<SpecialOfferModule>().IsSpecialOfferOnSale);
                // The coin shop's second row is the special offer.
                Assert.Null(JobRun.Do("click UIRoot/PlayerStatusCanvas/CoinStatus"));
                JobRun.Frames(180);
                // #2 names the second of the same-named cloned product rows.
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/DialogCanvas/CoinShopDialog/Products/CoinShopItemParent(Clone)#2/Center/CoinShopSpecialOffer(Clone)"));
            });
        }

        [Fact]
        public void J24_MothersDayOfferShowsItsOwnTimeAndClosesWhenItEnds()
        {
            AtStage(20, 0, () =>
            {
                var offers = GameSystem.FindModule<SpecialOfferModule>();
                // so0006 is the current limited offer, and its timer text must differ from the
                // special offer's while matching the dialog's.
                Assert.Equal("so0006", offers.GetCurrentLimitedOfferId());
                ClickSlot("SeasonEventGroup", "LimitedCostume_MothersDay");
                var time = offers.GetLimitedOfferRemainTimeText();
                Assert.NotEqual(offers.GetSpecialOfferRemainTimeText(), time);
                Assert.Equal(time, PlayerLoop.FindActive("UIRoot/DialogCanvas/SpecialOfferDialog/Timer/TimeText").GetComponent<UnityEngine.UI.Text>().text);
                // The offers' clock moved past the offer's end.
                BasicStorage.TimeAdjustForDev += offers.LimitedOfferEndTime - TimeModule.Now() - BasicStorage.TimeAdjustForDev + TimeSpan.FromSeconds(1);
                JobRun.Frames(60);
                Assert.Null(PlayerLoop.FindActive("UIRoot/DialogCanvas/SpecialOfferDialog"));
            }, () =>
            {
                // Runs in the earlier session: the adjustment puts the clock one hour into
                // so0006's window, and SaveNow writes it before that session ends.
                BasicStorage.TimeAdjustForDev = EventSchedule.SpecialOffers(DateTime.UtcNow).Find(o => o.Id == "so0006").Begin.AddHours(1) - DateTime.UtcNow;
                StorageModule.SaveNow<BasicStorage>();
            });
        }

        [Fact]
        public void J24_ChristmasOfferInItsTurnOpensFromItsSlotAndEndsUnpaid()
        {
            // The offers' clock moved into the Christmas offer's window, as the dev command "결제상품 타임머신" moves it.
            AtStage(20, 0, () =>
            {
                Assert.Equal("so0005", GameSystem.FindModule<SpecialOfferModule>().GetCurrentLimitedOfferId());
                ClickSlot("SeasonEventGroup", "ChristmasOffer");
                BuyUnpaid("ChristmasOfferDialog/OkButton1");
            }, () =>
            {
                // The same adjustment as the Mother's Day test, here for so0005.
                BasicStorage.TimeAdjustForDev = EventSchedule.SpecialOffers(DateTime.UtcNow).Find(o => o.Id == "so0005").Begin.AddHours(1) - DateTime.UtcNow;
                StorageModule.SaveNow<BasicStorage>();
            });
        }

        [Fact]
        public void J25_PiggyBankSellsOnlyOnceItsMinimumIsSavedAndEndsUnpaid()
        {
            AtStage(20, 0, () =>
            {
                var piggy = GameSystem.FindModule<PiggyBankModule>();
                Assert.NotNull(piggy.GetItem());
                const string dialog = "UIRoot/DialogCanvas/BuyPiggyBankDialog";
                // The saved coins start at 0 so the bank begins empty.
                PiggyBankModule.CurrentCoin = 0;
                // An empty bank's plain OK buys nothing: no purchase logs its result.
                int purchases = 0;
                // Counts every log message that equals a name of BillingModule.ResultType.
                Application.LogCallback count = (text, stack, type) => purchases += Enum.GetNames(typeof(BillingModule.ResultType)).Contains(text) ? 1 : 0;
                Application.logMessageReceived += count;
                ClickSlot("OfferGroup", "PiggyBank");
                Assert.Null(JobRun.Do("click " + dialog + "/OkButton"));
                JobRun.Frames(120);
                Assert.Equal(0, purchases);
                // The first pass adds 100 and the second adds ArgMin. For example, with ArgMin
                // 500, the bank holds 100 after the first pass (Lock shown, dialog closed) and 600
                // after the second (no Lock, dialog left open).
                foreach (var coins in new[] { 100, piggy.GetItem().ArgMin })
                {
                    piggy.AddCoin(coins);
                    ClickSlot("OfferGroup", "PiggyBank");
                    // The Lock child is active exactly while the saved coins are below the
                    // minimum.
                    Assert.Equal(PiggyBankModule.CurrentCoin < piggy.GetItem().ArgMin, PlayerLoop.FindActive(dialog + "/OkButton/Lock") != null);
                    if (PiggyBankModule.CurrentCoin < piggy.GetItem().ArgMin)
                        Assert.Null(JobRun.Do("click " + dialog + "/CloseButton"));
                    JobRun.Frames(120);
                }
                var saved = PiggyBankModule.CurrentCoin;
                BuyUnpaid("BuyPiggyBankDialog/OkButton");
                Application.logMessageReceived -= count;
                // The unpaid purchase logs exactly one result and leaves the saved coins
                // unchanged.
                Assert.Equal(1, purchases);
                Assert.Equal(saved, PiggyBankModule.CurrentCoin);
                // The coin shop's fourth entry is the piggy bank.
                Assert.Null(JobRun.Do("click UIRoot/PlayerStatusCanvas/CoinStatus"));
                JobRun.Frames(180);
                // #3 names the third same-named cloned product row, on its Right side.
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/DialogCanvas/CoinShopDialog/Products/CoinShopItemParent(Clone)#3/Right/CoinShopPiggyBank(Clone)"));
            });
        }

        [Fact]
        public void J29_SpecialCostumeEventOpensFromItsSlot()
        {
            AtStage(30, 0, () =>
            {
                var costume = GameSystem.FindModule<SpecialCostumeEventModule>();
                Assert.True(costume.IsEventOn());
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton"));
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("click " + PathOf("SpecialCostumeEvent")));
                JobRun.Frames(120);
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/DialogCanvas/SpecialCostumeEventDialog"));

                // The offers' clock moved past the event's end (the dev command) with the town open: its slot is dropped.
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(60);
                Assert.Empty(JobRun.Thrown(() =>
                {
                    Assert.Null(JobRun.DevCommand("결제상품 타임머신"));
                    JobRun.Frames(60);
                    // Types the event's remaining minutes plus 2, truncated; for example, 90.4
                    // minutes left gives 92.
                    Assert.Null(JobRun.Do("type UIRoot/DialogCanvas/InputDialog/InputField " + (int)(costume.GetRemainTime().TotalMinutes + 2)));
                    Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                    JobRun.Frames(120);
                }));
                // Once the clock is past the event's end, the slot's object is no longer found
                // active.
                Assert.Null(PlayerLoop.FindActive(PathOf("SpecialCostumeEvent")));
            });
        }

        [Fact]
        public void J33_ComebackAfterTheSetAbsenceGainsItsRewardOnce()
        {
            // Filled in by the earlier session, so the check compares against the ticket count
            // from before the reward.
            int tickets = 0;
            AtStage(20, 0, () =>
            {
                // The comeback is counted once and gives 3 tickets.
                Assert.Equal(1, StashStorage.GetInt(StorageKey.COMEBACK_REWARD_COUNT));
                Assert.Equal(tickets + 3, SyncResources.EventTicket);
                // A second request is sent but does not succeed, and the ticket count stays
                // unchanged.
                var again = new ComebackRewardModule.Check();
                Assert.True(again.Request());
                JobRun.Frames(120);
                Assert.False(again.Success);
                Assert.Equal(tickets + 3, SyncResources.EventTicket);
            }, () =>
            {
                tickets = SyncResources.EventTicket;
                // The last comeback date is set exactly COMEBACK_DAYS before now and saved before
                // the next boot.
                StashStorage.SetDateTime(StorageKey.COMEBACK_REWARD_LAST_DATE, TimeModule.Now().AddDays(-ComebackRewardModule.COMEBACK_DAYS));
                StorageModule.SaveNow<StashStorage>();
            });
        }
    }
}
