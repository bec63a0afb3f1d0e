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
        /// <summary>Runs the job in the town, its popups closed with the back key, with the player at the given main stage (the local server's record); the record and the local saves are restored after.</summary>
        static void AtStage(int stage, int coins, Action check)
        {
            const string data = "LocalServer/Players.json";
            var saved = File.Exists(data) ? File.ReadAllText(data) : null;
            var saves = Directory.Exists(Application.persistentDataPath) ? Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllBytes) : new Dictionary<string, byte[]>();
            if (saved == null)
                JobRun.Start(() => JobRun.WaitForServer());
            var book = PlayerBook.Load(data);
            foreach (var player in book.Players.Values)
            {
                player.MainStageNumber = stage;
                player.Items[ServerItemType.Coin] = coins;
            }
            book.Save();
            try
            {
                JobRun.Start(() =>
                {
                    JobRun.WaitForServer();
                    Assert.Null(JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                    JobRun.Frames(600);
                    JobRun.SkipCutscene();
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
            for (var t = GameObject.Find("UIRoot").transform.FindChildByPath(name); t != null; t = t.parent)
                path = "/" + t.name + path;
            return path;
        }

        [Fact]
        public void J32_LimitedCostumeBundleBoughtWithCoins()
        {
            AtStage(30, 1000, () =>
            {
                Assert.NotNull(GameSystem.FindModule<EventScheduleModule>().GetActiveEvent(LimitedCostumeMenu.EVENT_TYPE));
                foreach (var item in SaintPatrickEventDialog.EVENT_ITMES[0].Items)
                    CostumeStorage.CollectCostumes.Remove(item);
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/SeasonEventGroup/ButtonParent/ExpandButton"));
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("click " + PathOf("LimitedCostume")));
                JobRun.Frames(120);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/SaintPatrickEventDialog/Goods/0/OkButton0"));
                JobRun.Frames(300);
                Assert.Equal(100, SyncResources.Coin);
                Assert.All(SaintPatrickEventDialog.EVENT_ITMES[0].Items, item => Assert.Contains(item, CostumeStorage.CollectCostumes));
            });
        }

        [Fact]
        public void J31_TicketMachineGivesOneTicketThenCoolsDown()
        {
            AtStage(10, 0, () =>
            {
                StashStorage.SetDateTime("TicketMachineLastReceiptDate", DateTime.MinValue);
                int tickets = SyncResources.EventTicket;
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/TicketMachine"));
                JobRun.Frames(120);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/TicketMachineDialog/OkButton"));
                JobRun.Frames(600);
                Assert.Equal(tickets + 1, SyncResources.EventTicket);
                Assert.False(GameSystem.FindModule<TicketMachineModule>().CanReceiveTicket());
            });
        }

        [Fact]
        public void J24_SpecialOfferOpensFromItsSlotAndStaysUnpaid()
        {
            AtStage(10, 0, () =>
            {
                var offers = GameSystem.FindModule<SpecialOfferModule>();
                Assert.True(offers.IsSpecialOfferOnSale);
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton"));
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("click " + PathOf("SpecialOffer")));
                JobRun.Frames(120);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/SpecialOfferDialog/OkButton"));
                JobRun.Frames(600);
                Assert.True(offers.IsSpecialOfferOnSale);
                Assert.Empty(SyncResources.InAppPayInfo.BoughtIds);
            });
        }

        [Fact]
        public void J25_PiggyBankSellsOnlyOnceItsMinimumIsSaved()
        {
            AtStage(20, 0, () =>
            {
                var piggy = GameSystem.FindModule<PiggyBankModule>();
                Assert.NotNull(piggy.GetItem());
                const string dialog = "UIRoot/DialogCanvas/BuyPiggyBankDialog";
                PiggyBankModule.CurrentCoin = 0;
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton"));
                JobRun.Frames(60);
                foreach (var coins in new[] { 100, 1000 })
                {
                    piggy.AddCoin(coins);
                    Assert.Null(JobRun.Do("click " + PathOf("PiggyBank")));
                    JobRun.Frames(120);
                    Assert.Equal(PiggyBankModule.CurrentCoin < piggy.GetItem().ArgMin, PlayerLoop.FindActive(dialog + "/OkButton/Lock") != null);
                    Assert.Null(JobRun.Do("click " + dialog + "/CloseButton"));
                    JobRun.Frames(120);
                }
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
            });
        }
    }
}
