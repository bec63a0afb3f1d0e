/*
 * Exercises game systems inside the shared GameSystem lifecycle. Each test runs in Run, which
 * initializes the system and always cleans it up afterwards. Tests advance frames with Pump until
 * a condition holds or 600 frames pass. The tests cover heart charging and spending, event
 * lifetime across app states, purchase replies from a registered request handler, special-offer
 * selection, and story episode progress. They write static storage such as BasicStorage,
 * SyncResources and StoryStorage directly, so several reset that storage in finally blocks.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using Xunit;

namespace MT.Tests
{
    /// <summary>
    /// Placed in the "Global" collection so xUnit does not run these tests in parallel with other
    /// classes in it, since they all set the same static storage and GameSystem state.
    /// </summary>
    [Collection("Global")]
    public class EventTests
    {
        /// <summary>
        /// Answers the coin purchases as the game server would: refused, or taken with the new
        /// totals.
        /// </summary>
        public class Shop : Module
        {
            /// <summary>
            /// Starts false, so a newly registered Shop refuses every purchase until a test sets
            /// it.
            /// </summary>
            public bool Accept;

            /// <summary>
            /// Handles PurchaseReq. When accepting, it first sets the server totals to 100 coins so
            /// the reply carries them. When refusing, it replies false and sends no totals.
            /// </summary>
            [RequestHandler]
            void Handler(PurchaseReq req)
            {
                if (Accept)
                    req.TotalItems = new List<ServerItem> { ServerItem.NewCoin(100) };
                req.ReplyResult(Accept);
            }
        }

        /// <summary>
        /// Wraps a test body between GameSystem.Initialize and GameSystem.Cleanup. The finally
        /// block runs Cleanup even when an assertion throws, so the next test starts from a
        /// torn-down system.
        /// </summary>
        static void Run(Action test)
        {
            GameSystem.Initialize();
            try
            {
                test();
            }
            finally
            {
                GameSystem.Cleanup();
            }
        }

        /// <summary>
        /// Runs whole frames in the fixed order Update, LastUpdate, LateUpdate, EndFrame. The
        /// condition is checked before each frame, so a condition that is already true costs no
        /// frame. The loop stops after 600 frames at most, and the final assertion fails the test
        /// instead of looping forever.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); ++i)
            {
                GameSystem.Update();
                GameSystem.LastUpdate();
                GameSystem.LateUpdate();
                GameSystem.EndFrame();
            }
            Assert.True(done());
        }

        [Fact]
        public void HeartsRefillOverTimeAndAReservedHeartIsSpentOnlyWhenTheStageIsLost()
        {
            Run(() =>
            {
                // Seeds storage before StartTimer: two hearts, a last charge 65 minutes back, no
                // reserved use, and an infinite-heart end time of DateTime.MinValue.
                BasicStorage.HeartCount = 2;
                BasicStorage.LastHeartChargeTick = DateTime.UtcNow.AddMinutes(-65).Ticks;
                BasicStorage.ReserveHeartUse = false;
                BasicStorage.InfiniteHeartEndTime = DateTime.MinValue;
                Heart.StartTimer();

                // 65 minutes give two hearts; the five minutes over count toward the next one.
                Pump(() => Heart.CurrentState.Count == 4);
                // Elapsed time is in seconds: 65 minutes is two 30-minute charges plus 300
                // seconds. The range allows for the time spent between seeding and checking.
                Assert.InRange(Heart.GetChargeElapsedTime(), 299, 302);

                // A reserved heart is held back while the stage is played.
                Heart.ReserveUse = true;
                // At a count of 4 with a use reserved, CanUse(4) is false but CanUse(3) is true,
                // so one heart is held back from what can be spent.
                Assert.False(Heart.CanUse(4));
                Assert.True(Heart.CanUse(3));
                // Passing true keeps the count at 4 and clears the reservation. Passing false
                // spends the held heart, and the drop to 3 is also written to
                // BasicStorage.HeartCount.
                Heart.CheckAndUseReserved(true);
                Assert.Equal(4, Heart.CurrentState.Count);
                Assert.False(Heart.ReserveUse);
                Heart.ReserveUse = true;
                Heart.CheckAndUseReserved(false);
                Assert.Equal(3, Heart.CurrentState.Count);
                Assert.Equal(3, BasicStorage.HeartCount);

                // The bonus-heart ad is offered below five hearts; its heart keeps the countdown.
                var ad = new BonusHeartAdUnit();
                Assert.True(ad.IsAvailable());
                var remain = Heart.GetChargeRemainTime();
                // Passes minus the current elapsed time as the second argument. The next checks
                // show the count rises to 4 while the countdown to the next heart stays within a
                // second of its earlier value.
                Assert.True(Heart.Charge(1, -Heart.GetChargeElapsedTime(), false, false));
                Assert.Equal(4, Heart.CurrentState.Count);
                Assert.InRange(Heart.GetChargeRemainTime(), remain - 1, remain);
                // Charging nine more stops at MAX_COUNT rather than going past it. At the cap the
                // ad is no longer available, and Charge(0) returns false.
                Assert.True(Heart.Charge(9));
                Assert.Equal(Heart.MAX_COUNT, Heart.CurrentState.Count);
                Assert.False(ad.IsAvailable());
                Assert.False(Heart.Charge(0));

                // Infinite hearts: playing spends none.
                Heart.AddInifiniteTime(TimeSpan.FromHours(2));
                Assert.True(Heart.CurrentState.InfiniteStatus);
                Assert.True(Heart.Use(1));
                Assert.Equal(Heart.MAX_COUNT, Heart.CurrentState.Count);
                // Turns the infinite status off again so the last steps spend real hearts.
                Heart.RemoveInfiniteTime_Dev();
                Assert.False(Heart.CurrentState.InfiniteStatus);

                // Spending exactly MAX_COUNT succeeds and leaves zero. A further Use fails, and
                // the count stays at 0 rather than going negative.
                Assert.True(Heart.Use(Heart.MAX_COUNT));
                Assert.False(Heart.CanUse(1));
                Assert.False(Heart.Use(1));
                Assert.Equal(0, Heart.CurrentState.Count);
            });
        }

        [Fact]
        public void AnActiveEventStaysOverTheTownAndStageAndGoesOnTheReturnToTheTitle()
        {
            Run(() =>
            {
                // Only the manager is registered; the costume design event reaches it through the
                // EventRestored message.
                var manager = new EventManagerModule();
                GameSystem.RegisterModule(manager);
                var design = new CostumeDesignEventModule();
                new EventModule.EventRestored { Event = design }.Dispatch();
                // Town, Stage and back to Town must all keep the same instance active. Only the
                // change to Title drops it, after which GetActiveEvent returns null.
                foreach (var state in new[] { AppStateModule.State.Town, AppStateModule.State.Stage, AppStateModule.State.Town })
                {
                    new AppStateModule.StateChanged { State = state }.Dispatch();
                    Assert.Same(design, manager.GetActiveEvent<CostumeDesignEventModule>());
                }
                new AppStateModule.StateChanged { State = AppStateModule.State.Title }.Dispatch();
                Assert.Null(manager.GetActiveEvent<CostumeDesignEventModule>());
            });
        }

        [Fact]
        public void ARefusedPurchaseLeavesTheResourcesUnchanged()
        {
            Run(() =>
            {
                var inventory = new InventoryModule();
                var shop = new Shop();
                GameSystem.RegisterModule(inventory);
                GameSystem.RegisterModule(shop);
                // Empties SyncStorage.Requests so the purchase starts with no queued requests.
                SyncStorage.Requests.Clear();
                // Server coin is set to 1000 and copied to the client, giving a known total to
                // compare against after each reply.
                inventory.Server.Coin = 1000;
                inventory.CopyServerToClient();

                // Chore.Execute runs the purchase routine, and Pump advances frames until it stops
                // executing; Value then holds the purchase result.
                var refused = PurchaseHelper.WaitForPurchaseReturn(PurchaseKind.HeartFull);
                var chore = Chore.Execute(refused);
                Pump(() => !chore.IsExecuting);
                Assert.False(refused.Value);
                // The refused reply leaves SyncResources.Coin at 1000.
                Assert.Equal(1000, SyncResources.Coin);

                shop.Accept = true;
                var bought = PurchaseHelper.WaitForPurchaseReturn(PurchaseKind.HeartFull);
                chore = Chore.Execute(bought);
                Pump(() => !chore.IsExecuting);
                Assert.True(bought.Value);
                // After acceptance the coin total is the 100 from the Shop reply, not 1000 minus a
                // price, so the client takes the totals the server sent.
                Assert.Equal(100, SyncResources.Coin);
            });
        }

        [Fact]
        public void ASpecialOfferStartsOnlyWhenNotBoughtAndMeantForThePlayersStage()
        {
            // Builds a small UI tree: UIRoot, then DialogCanvas, then Background and Touch. It is
            // built outside Run so the finally block can destroy it even if Run throws.
            var root = new UnityEngine.GameObject("UIRoot", typeof(UnityEngine.RectTransform));
            var canvas = new UnityEngine.GameObject("DialogCanvas", typeof(UnityEngine.RectTransform));
            canvas.transform.SetParent(root.transform, false);
            new UnityEngine.GameObject("Background", typeof(UnityEngine.RectTransform), typeof(UnityEngine.CanvasGroup)).transform.SetParent(canvas.transform, false);
            new UnityEngine.GameObject("Touch", typeof(UnityEngine.RectTransform)).transform.SetParent(canvas.transform, false);
            try
            {
                Run(() =>
                {
                    var inventory = new InventoryModule();
                    GameSystem.RegisterModule(inventory);
                    GameSystem.RegisterModule(new DialogModule());
                    var offers = new SpecialOfferModule();
                    GameSystem.RegisterModule(offers);
                    // At stage 70 the expected pick is so_expert, the row whose args carry
                    // after60. so_bought is out because its product is in BoughtIds.
                    inventory.Client.StageNumber = 70;
                    // Clears the last offer, its duration, the wait for the next offer and the dev
                    // time shift, so the choice depends only on the rows dispatched below.
                    BasicStorage.LastSpecialOfferId = null;
                    BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;
                    BasicStorage.NextSpecialOfferTime = DateTime.MinValue;
                    BasicStorage.TimeAdjustForDev = TimeSpan.Zero;
                    SyncResources.InAppPayInfo.BoughtIds = new HashSet<string> { "p_bought" };

                    var now = DateTime.UtcNow;
                    // Every row is on sale from a day ago to a day ahead, so only the product and
                    // args tell them apart.
                    Func<string, string, string, SpecialOfferRow> row = (id, product, args) => new SpecialOfferRow
                    {
                        Id = id, ProductId1 = product, Begin = now.AddDays(-1), End = now.AddDays(1), ArgsForClient = args,
                    };
                    new SyncReportModule.ShopItemListUpdated
                    {
                        PayItems = new List<PayItemRow>(),
                        SpecialOffers = new List<SpecialOfferRow>
                        {
                            row("so_bought", "p_bought", "priority=0"),
                            row("so_beginner", "p_a", "priority=0,to60=true"),
                            row("so_limited", "p_b", "priority=3"),
                            row("so_expert", "p_c", "priority=0,after60=true,remainTime=6"),
                        },
                    }.Dispatch();

                    // Each UpdateOnly request goes through Ask, and Pump runs frames until its
                    // reply arrives and the chore stops.
                    var req = new SpecialOfferModule.OpenSpecialOfferReq { UpdateOnly = true };
                    var chore = Chore.Execute(Ask(req));
                    Pump(() => !chore.IsExecuting);
                    Assert.Equal("so_expert", offers.GetCurrentSpecialOfferId());
                    Assert.True(offers.IsSpecialOfferOnSale);
                    // remainTime=6 in the chosen row gives an end about six hours past
                    // TimeModule.Now, checked as 5.9 to 6.0 hours.
                    Assert.InRange((offers.SpecialOfferEndTime - TimeModule.Now()).TotalHours, 5.9, 6.0);

                    // Once it ends the next one waits three days, then goes by the player's stage.
                    SyncResources.InAppPayInfo.BoughtIds.Add("p_c");
                    Assert.True(offers.IsPurchaseFinishedOffer("so_expert"));
                    // Once the product is bought, the offer can be finished. Asking again at stage
                    // 50 then sells nothing while the wait runs. Resetting NextSpecialOfferTime
                    // ends the wait, and at stage 50 the to60 row, so_beginner, is picked.
                    offers.FinishSpecialOffer();
                    inventory.Client.StageNumber = 50;
                    chore = Chore.Execute(Ask(new SpecialOfferModule.OpenSpecialOfferReq { UpdateOnly = true }));
                    Pump(() => !chore.IsExecuting);
                    Assert.False(offers.IsSpecialOfferOnSale);
                    BasicStorage.NextSpecialOfferTime = DateTime.MinValue;
                    chore = Chore.Execute(Ask(new SpecialOfferModule.OpenSpecialOfferReq { UpdateOnly = true }));
                    Pump(() => !chore.IsExecuting);
                    Assert.Equal("so_beginner", offers.GetCurrentSpecialOfferId());
                });
            }
            finally
            {
                // Removes the UI tree and restores BoughtIds and the last offer id even if a step
                // failed, because they live in static storage.
                UnityEngine.Object.DestroyImmediate(root);
                SyncResources.InAppPayInfo.BoughtIds = new HashSet<string>();
                BasicStorage.LastSpecialOfferId = null;
            }
        }

        /// <summary>
        /// Wraps a request in a one-step routine that yields WaitFor.Reply, so Chore.Execute can
        /// run it to completion.
        /// </summary>
        static System.Collections.IEnumerator Ask(RequestBase req)
        {
            yield return WaitFor.Reply(req);
        }

        [Fact]
        public void EpisodeProgressCountsTheCostOfClearedQuestsAfterTheFirst()
        {
            Run(() =>
            {
                // Fails the test if the game database does not load, then reloads the story quest
                // data the progress checks read.
                Assert.True(GameDB.Initialize());
                StoryQuestDB.Reload();
                var quest = new StoryQuest();
                try
                {
                    // Chapter 1, episode 2: q_1_2_1 opens it (cost 1), q_1_2_2 costs 2.
                    StoryStorage.CurrentAreaNumber = 1;
                    StoryStorage.CurrentDayNumber = 2;
                    StoryStorage.CompletedDayQuests.Clear();
                    // With nothing completed, progress reads 100. With only the opening quest
                    // q_1_2_1 done, it reads 0, since the opening cost is not counted. Adding
                    // q_1_2_2 gives 2 of 2, which is 100.
                    Assert.Equal(100, quest.GetEpisodeProgress());
                    StoryStorage.CompletedDayQuests.Add("q_1_2_1");
                    Assert.Equal(0, quest.GetEpisodeProgress());
                    Assert.False(quest.IsCurrentEpisodeCleared());
                    StoryStorage.CompletedDayQuests.Add("q_1_2_2");
                    Assert.Equal(100, quest.GetEpisodeProgress());
                    Assert.True(quest.IsCurrentEpisodeCleared());
                    // Clearing episode 2 here also counts as clearing chapter 1.
                    Assert.True(quest.IsCurrentChapterCleared());

                    // The tutorial episode goes by fixed steps.
                    StoryStorage.CurrentDayNumber = 1;
                    StoryStorage.CompletedDayQuests.Clear();
                    StoryStorage.CompletedDayQuests.Add("q_1_1_1");
                    // One cleared quest in episode 1 gives 30, a fixed step rather than a share of
                    // costs.
                    Assert.Equal(30, quest.GetEpisodeProgress());
                }
                finally
                {
                    // Restores chapter 1, episode 1 and an empty completed list whatever the
                    // assertions did, because StoryStorage is shared.
                    StoryStorage.CurrentAreaNumber = 1;
                    StoryStorage.CurrentDayNumber = 1;
                    StoryStorage.CompletedDayQuests.Clear();
                }
            });
        }
    }
}
