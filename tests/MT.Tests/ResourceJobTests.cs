/*
 * Drives the running game end to end through JobRun to test the town's purchases, hearts, battery
 * packs, mail between two players, ads, settings, logout, the offerwall and the daily reward.
 * InTown starts a session, lets the caller act at the title, resets the player through dev
 * requests in Setup and reopens the server connection, then enters the town and runs the check.
 * Most tests close the arrival popups with PassPopups, set coins with dev item requests, click
 * through dialogs, and compare SyncResources, module state and UI text with expected values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class ResourceJobTests
    {
        /// <summary>
        /// Path prefix of the canvas that holds most dialogs.
        /// </summary>
        const string Dialogs = "UIRoot/DialogCanvas/";
        /// <summary>
        /// The settings dialog sits on a separate canvas.
        /// </summary>
        const string Settings = "UIRoot/CustomDialogCanvas/GameSettingDialog/";

        /// <summary>Starts; the server's dev requests make a fresh player at stage 25 (past the tutorials); then the town.</summary>
        static void InTown(Action check, Action atTitle = null, int stage = 25)
        {
            JobRun.Start(() =>
            {
                atTitle?.Invoke();
                JobRun.WaitForServer();
                // Runs the reset as a chore and polls it every 10 frames, up to 300 times, until
                // it is done.
                var setup = Chore.Execute(Setup(stage));
                for (int i = 0; i < 300 && !setup.IsDone; i++)
                    JobRun.Frames(10);
                JobRun.ToTown();
                check();
            });
        }

        /// <summary>
        /// Resets the play record, then sets the stage, each waiting for its reply, then closes the
        /// server connection and yields until it is open again.
        /// </summary>
        static IEnumerator Setup(int stage)
        {
            yield return WaitFor.Reply(new Protocol.DevResetPlayRecordReq());
            yield return WaitFor.Reply(new Protocol.DevSetStageReq { StageNumber = stage });
            GameSystem.FindModule<ServerModule>().Close();
            yield return ServerModule.TryOpen();
        }

        /// <summary>
        /// JobRun.Do returns null on success, so a failed click fails the test; the frames let the
        /// UI react.
        /// </summary>
        static void Click(string path, int frames = 60)
        {
            Assert.Null(JobRun.Do("click " + path));
            JobRun.Frames(frames);
        }

        /// <summary>
        /// A failed dev command fails the test the same way a failed click does.
        /// </summary>
        static void DevCommand(string name)
        {
            Assert.Null(JobRun.DevCommand(name));
            JobRun.Frames(60);
        }

        static bool Shown(string path) => PlayerLoop.FindActive(path) != null;

        /// <summary>Closes the town's popups (offers, suggestions) until the popup sequence ends or the named dialog is on top.</summary>
        static void PassPopups(string until = null)
        {
            // Capped at 30 rounds; the CloseButton click is not asserted, since a popup may lack
            // one.
            for (int i = 0; i < 30 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
            {
                var top = DialogModule.CurrentDialog;
                // Returns before closing, leaving the named dialog on top for the caller.
                if (top != null && top.Tr.name == until)
                    return;
                if (top != null)
                    JobRun.Do("click " + Dialogs + top.Tr.name + "/CloseButton");
                JobRun.Frames(60);
            }
            JobRun.Frames(60);
        }

        [Fact]
        public void J17_HeartsBoughtWithCoins()
        {
            InTown(() =>
            {
                PassPopups();
                Heart.Remove_Dev();
                // DevSetItemReq sets the coin count, here to 0; the chore is not awaited, so the
                // frames below give its reply time.
                Chore.Execute(Reply(new ServerDevModule.DevSetItemReq { Item = ServerItem.NewCoin(0) }));
                JobRun.Frames(60);
                Click("UIRoot/PlayerStatusCanvas/HeartStatus");
                // With no coins, the buy shows a notice whose OK leads to the coin shop, and the
                // hearts stay at 0.
                Click(Dialogs + "BuyHeartDialog/OkButton");
                Assert.True(Shown(Dialogs + "BasicDialog"));
                Click(Dialogs + "BasicDialog/OkButton");
                Assert.True(Shown(Dialogs + "CoinShopDialog"));
                Click(Dialogs + "CoinShopDialog/CloseButton");
                Assert.Equal(0, Heart.CurrentState.Count);

                // DevAddItemReq adds to the current count, taking coins from 0 to 3000.
                Chore.Execute(Reply(new ServerDevModule.DevAddItemReq { Item = ServerItem.NewCoin(3000) }));
                JobRun.Frames(60);
                Click("UIRoot/PlayerStatusCanvas/HeartStatus");
                Click(Dialogs + "BuyHeartDialog/OkButton", 120);
                // The purchase fills the hearts to MAX_COUNT and takes BUY_PRICE, and the status
                // bar shows "5".
                Assert.Equal(Heart.MAX_COUNT, Heart.CurrentState.Count);
                Assert.Equal(3000 - Heart.BUY_PRICE, SyncResources.Coin);
                Assert.Equal("5", PlayerLoop.FindActive("UIRoot/PlayerStatusCanvas/HeartStatus/CountText").GetComponent<UnityEngine.UI.Text>().text);
            });
        }

        /// <summary>
        /// Wraps WaitFor.Reply in an iterator so Chore.Execute can run it.
        /// </summary>
        static IEnumerator Reply(RequestBase req)
        {
            yield return WaitFor.Reply(req);
        }

        /// <summary>Two players of one server (two guest accounts): the second sends the first a heart and asks one; the first takes the heart and gives one back from the mailbox rows.</summary>
        [Fact]
        public void J17_J21_FriendsSendAndAskHeartsThroughTheMailbox()
        {
            // The guest account file; restoring it below makes the third session sign in as the
            // first player.
            var guest = Path.Combine(Application.persistentDataPath, "PublisherSDK", "guest.txt");
            long first = 0;
            string account = null;
            InTown(() =>
            {
                first = GameSystem.FindModule<ServerModule>().UserId;
                account = GameSystem.FindModule<ToyModule>().Npsn;
            });
            // Unregistering the service between sessions lets the next start sign in as a new
            // guest, the second player.
            NPA.Toy.Instance.UnregisterService(_ => { });
            long second = 0;
            InTown(() =>
            {
                PassPopups();
                second = GameSystem.FindModule<ServerModule>().UserId;
                // The second player sends a heart, then asks for one, each from the buy-heart
                // dialog.
                foreach (var button in new[] { "SendButton", "RequestButton" })
                {
                    Click("UIRoot/PlayerStatusCanvas/HeartStatus");
                    Click(Dialogs + "BuyHeartDialog/" + button, 120);
                }
            });
            NPA.Toy.Instance.UnregisterService(_ => { });
            Directory.CreateDirectory(Path.GetDirectoryName(guest));
            // Writes back the first player's account so the third session plays as that player.
            File.WriteAllText(guest, account);
            InTown(() =>
            {
                PassPopups();
                // Leaves two hearts, so hearts taken from the mailbox can raise the count.
                Heart.Use(Heart.CurrentState.Count - 2);
                const string rows = "UIRoot/CustomDialogCanvas/MailBoxDialog/MailList/Container/";
                Click("UIRoot/TownMenuCanvas/MailBox", 120);
                var mails = GameSystem.FindModule<MailModule>().Mails;
                Assert.Contains(mails, m => m.SenderId == second && m.Type == MailType.Heart);
                Assert.Contains(mails, m => m.SenderId == second && m.Type == MailType.HeartAsking);
                int hearts = mails.Count(m => m.Type == MailType.Heart);
                // Each row's counter shows how many mails of its type are waiting.
                Assert.Equal(hearts.ToString(), PlayerLoop.FindActive(rows + "Heart/HeartLayout/ConfirmObject/ConfirmCount").GetComponent<UnityEngine.UI.Text>().text);
                Assert.Equal(mails.Count(m => m.Type == MailType.HeartAsking).ToString(), PlayerLoop.FindActive(rows + "HeartAsking/HeartLayout/GiveObject/GiveCount").GetComponent<UnityEngine.UI.Text>().text);
                Click(rows + "Heart/HeartLayout/ConfirmButton", 120);
                // Taking the hearts adds one per heart mail, capped at MAX_COUNT: with 2 left and
                // 3 heart mails the count is 5, unless MAX_COUNT is lower.
                Assert.Equal(Math.Min(Heart.MAX_COUNT, 2 + hearts), Heart.CurrentState.Count);
                Click(rows + "HeartAsking/HeartLayout/ConfirmButton", 120);
                // Once confirmed, both rows disappear from the list.
                Assert.False(Shown(rows + "Heart") || Shown(rows + "HeartAsking"));
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(120);
                Assert.False(Shown("UIRoot/CustomDialogCanvas/MailBoxDialog"));
            });
            // Reads the local server's player book and checks that the second player received a
            // mail from the first, the heart given back.
            var book = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine("LocalServer", "Players.json")));
            Assert.Contains(((Newtonsoft.Json.Linq.JObject)book["Players"]).PropertyValues().Single(p => (long)p["UserId"] == second)["Mails"], m => (long)m["SenderId"] == first);
        }

        [Fact]
        public void J18_BatteryPacksBoughtWithCoins()
        {
            InTown(() =>
            {
                PassPopups();
                // Shows the battery pack and coin status at once, so the battery button can be
                // clicked.
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.BatteryPack | StatusType.Coin, IsInstant = true }.Dispatch();
                BatteryPack.Remove_Dev();
                Chore.Execute(Reply(new ServerDevModule.DevAddItemReq { Item = ServerItem.NewCoin(1000) }));
                JobRun.Frames(60);
                var coin = SyncResources.Coin;
                Click("UIRoot/PlayerStatusCanvas/BatteryPackStatus");
                Click(Dialogs + "BuyBatteryPackDialog/OkButton", 120);
                // Buying fills the packs to MAX_COUNT and costs BUY_PRICE from the coins read
                // before the purchase.
                Assert.Equal(BatteryPack.MAX_COUNT, BatteryPack.CurrentCount);
                Assert.Equal(coin - BatteryPack.BUY_PRICE, SyncResources.Coin);
            });
        }

        [Fact]
        public void J18_AfterTheStudioEventOpensTheTownLoadsWithItsMenusAndBatteryCounter()
        {
            InTown(() =>
            {
                PassPopups();
                // Runs the named dev command from the game's dev menu; the event must be playable
                // afterwards.
                DevCommand("스튜디오 이벤트 오픈");
                Assert.True(GameSystem.FindModule<NonstopEventModule>().IsEventPlayable());
            }, stage: 30);
            // A second session without the reset, so the town loads with the event state left by
            // the first.
            JobRun.Start(() =>
            {
                JobRun.WaitForServer();
                JobRun.ToTown();
                PassPopups();
                Assert.True(Shown("UIRoot/TownMenuCanvas/MailBox"));
                Assert.True(Shown("UIRoot/PlayerStatusCanvas/HeartStatus"));
                Assert.True(Shown("UIRoot/TownMenuCanvas/NonstopEventInfo/ProgressBar/Film_0/Case"));
                // Switches the status bar to the event's default set, which includes the battery
                // counter.
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.NonstopEventDefault, IsInstant = true }.Dispatch();
                JobRun.Frames(10);
                Assert.True(Shown("UIRoot/PlayerStatusCanvas/BatteryPackStatus"));
            });
        }

        [Fact]
        public void J19_CoinPurchaseRefusedAndRestoreFindsNothing()
        {
            InTown(() =>
            {
                PassPopups();
                var coin = SyncResources.Coin;
                Click("UIRoot/PlayerStatusCanvas/CoinStatus");
                // The packages list only the items they give.
                Assert.DoesNotContain(PlayerLoop.FindActive(Dialogs + "CoinShopDialog/Products").GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == "x0");
                // The fourth product, whose coin text reads "1,000".
                const string product = Dialogs + "CoinShopDialog/Products/CoinShopItemParent(Clone)#3/Left/CoinShopItem(Clone)/";
                Assert.Equal("1,000", PlayerLoop.FindActive(product + "CoinText").GetComponent<UnityEngine.UI.Text>().text);
                Click(product + "OkButton", 180);
                Assert.False(Shown(Dialogs + "CoinShopDialog"));
                // The purchase does not go through: the shop closes, coins are unchanged and no
                // input block remains.
                Assert.Equal(coin, SyncResources.Coin);
                Assert.False(Shown("UIRoot/InputBlockCanvas"));

                Click("UIRoot/TownMenuCanvas/GameSetting");
                Click(Settings + "RestoreButton");
                // Confirming the restore shows the localized notice that nothing was found, and
                // the coins stay the same.
                Click(Dialogs + "BasicDialog/OkButton", 180);
                Assert.Equal(I18N.GetText("dialog_billingRestoreNotExists"), PlayerLoop.FindActive(Dialogs + "BasicDialog/DescText").GetComponent<UnityEngine.UI.Text>().text);
                Click(Dialogs + "BasicDialog/OkButton");
                Assert.Equal(coin, SyncResources.Coin);
            });
        }

        [Fact]
        public void J13_StageItemShortOfCoinsOpensTheCoinShop()
        {
            InTown(() =>
            {
                PassPopups();
                Chore.Execute(Reply(new ServerDevModule.DevSetItemReq { Item = ServerItem.NewCoin(0) }));
                Click("UIRoot/TownMenuCanvas/PlayStage", 120);
                // The long wait lets the stage load after the prepare dialog.
                Click(Dialogs + "StagePrepareDialog/OkButton", 900);
                // Using the eraser with no coins shows the no-coin notice, whose OK opens the coin
                // shop without granting an eraser.
                Click("UIRoot/StageCanvas/ItemPanel/EraserButton/ItemButton", 120);
                Assert.Equal(I18N.GetText("dialog_noCoin"), PlayerLoop.FindActive(Dialogs + "BasicDialog/DescText").GetComponent<UnityEngine.UI.Text>().text);
                Click(Dialogs + "BasicDialog/OkButton");
                Assert.True(Shown(Dialogs + "CoinShopDialog"));
                Assert.Equal(0, GameSystem.FindModule<InventoryModule>().Server.Eraser);
                Assert.Equal(0, SyncResources.Coin);
            });
        }

        [Fact]
        public void J24_SpecialOfferShowsItsDiscount()
        {
            InTown(() =>
            {
                PassPopups();
                // The group rotates its slots; unfolded, it lists them all.
                const string group = "UIRoot/TownMenuCanvas/OfferGroup/";
                Click(group + "ButtonParent/ExpandButton");
                // Clicks the first slot currently showing a special offer, since the group rotates
                // which slot holds it.
                Click(new[] { "MainSlot", "Slots/1", "Slots/2" }.Select(s => group + s + "/SpecialOffer").First(Shown), 120);
                // The offer dialog shows the package's discount as "62%".
                Assert.Equal("62%", PlayerLoop.FindActive(Dialogs + "SpecialOfferDialog/Package/Percent").GetComponent<UnityEngine.UI.Text>().text);
            });
        }

        [Fact]
        public void J34_SettingsMuteAndLanguage()
        {
            InTown(() =>
            {
                PassPopups();
                var lang = BasicStorage.LangCode;
                var mute = SoundModule.IsBGMMute;
                // finally restores the mute state and language, so a failed assertion does not
                // leave changed settings in the saves for later tests.
                try
                {
                    Click("UIRoot/TownMenuCanvas/GameSetting");
                    Click(Settings + "BGMToggle", 10);
                    // The toggle flips both the playing state and the stored setting.
                    Assert.Equal(!mute, SoundModule.IsBGMMute);
                    Assert.Equal(!mute, BasicStorage.BGMMute);
                    Click(Settings + "Language/DE", 10);
                    Assert.Equal("DE", BasicStorage.LangCode);
                    // Choosing a language stores its code and marks its button as selected.
                    Assert.True(Shown(Settings + "Language/DE/Selected"));
                    Click(Settings + "CloseButton");
                    Assert.False(Shown(Settings));
                }
                finally
                {
                    new SoundModule.MuteBGMCall { Value = mute }.Dispatch();
                    BasicStorage.LangCode = lang;
                }
            });
        }

        [Fact]
        public void J35_LogoutClearsLocalDataAndReturnsToTitle()
        {
            InTown(() =>
            {
                PassPopups();
                // Sets a stored counter to 3 so the test can see logout reset it to 0.
                BasicStorage.FacebookSuggestCount = 3;
                Click("UIRoot/TownMenuCanvas/GameSetting");
                Click(Settings + "LogoutButton");
                Click(Dialogs + "BasicDialog/OkButton", 900);
                Assert.Equal(AppStateModule.State.Title, JobRun.State);
                Assert.Equal(0, BasicStorage.FacebookSuggestCount);
                // Logout returns to the title with the server connection still open.
                Assert.True(GameSystem.FindModule<ServerModule>().IsOpened);
            });
        }

        [Fact]
        public void J22_AdGivesAHeart()
        {
            InTown(() =>
            {
                PassPopups();
                // Leaves two hearts, so the ad's reward can be seen as the count going up to 3.
                Heart.Use(Heart.CurrentState.Count - 2);
                Click("UIRoot/PlayerStatusCanvas/HeartStatus");
                Click(Dialogs + "BuyHeartDialog/AdWatchButton", 300);
                Assert.True(Shown(Dialogs + "AdRewardDialog"));
                Assert.Equal("Collect", PlayerLoop.FindActive(Dialogs + "AdRewardDialog/OkButton/Text").GetComponent<UnityEngine.UI.Text>().text);
                Click(Dialogs + "AdRewardDialog/OkButton", 120);
                Assert.Equal(3, Heart.CurrentState.Count);
                // After collecting, the ad module no longer reports an ad being watched.
                Assert.False(GameSystem.FindModule<AdModule>().IsWatching);
            });
        }

        [Fact]
        public void J22_J19_CoinShopAdAddsItsCoinsOnTheServer()
        {
            InTown(() =>
            {
                PassPopups();
                // Sets coins to 100, then runs a dev command before opening the shop.
                Chore.Execute(Reply(new ServerDevModule.DevSetItemReq { Item = ServerItem.NewCoin(100) }));
                DevCommand("광고 시청 시간 초기화");
                Click("UIRoot/PlayerStatusCanvas/CoinStatus");
                Click(Dialogs + "CoinShopDialog/AdWatchButton", 300);
                Click(Dialogs + "AdRewardDialog/OkButton", 300);
                // The ad reward raises the coins from 100 to 150, both in the server inventory and
                // in the synced value.
                Assert.Equal(150, GameSystem.FindModule<InventoryModule>().Server.Coin);
                Assert.Equal(150, SyncResources.Coin);
            });
        }

        /// <summary>
        /// Records each offerwall check and mail fetch reply with its success flag, in arrival
        /// order.
        /// </summary>
        public class Replies : Module
        {
            public readonly List<string> Names = new List<string>();

            [ReplyHandler]
            void Handler(Protocol.CheckOfferwallReq req) => Names.Add("check " + req.Success);

            [ReplyHandler]
            void Handler(Protocol.FetchMailsReq req) => Names.Add("fetch " + req.Success);
        }

        [Fact]
        public void J23_OfferwallOpensClosesThenTheServerIsCheckedAndMailsFetched()
        {
            InTown(() =>
            {
                PassPopups();
                var replies = new Replies();
                GameSystem.RegisterModule(replies);
                // Waits 960 frames so the offerwall can open and close and the replies can come
                // in.
                Click("UIRoot/TownMenuCanvas/Offerwall", 60 * 16);
                // Expects one successful check followed by three successful mail fetches.
                Assert.Equal(new[] { "check True", "fetch True", "fetch True", "fetch True" }, replies.Names);
            });
        }

        [Fact]
        public void J20_DailyRewardOncePerDay()
        {
            InTown(() =>
            {
                PassPopups();
                var coin = SyncResources.Coin;
                // IgnoreCoolTime skips the check's waiting time; the frames let the reply and its
                // dialog arrive.
                Chore.Execute(Reply(new AttendanceModule.CheckAttendanceRequest { IgnoreCoolTime = true }));
                JobRun.Frames(200);
                Assert.True(Shown(Dialogs + "AttendanceEventDialog"));
                Click(Dialogs + "AttendanceEventDialog/OkButton", 300);
                Assert.False(Shown(Dialogs + "AttendanceEventDialog"));
                // Collecting the day's reward adds 100 coins.
                Assert.Equal(coin + 100, SyncResources.Coin);

                // A second check on the same day shows no dialog and leaves the coins unchanged,
                // even with the waiting time ignored.
                Chore.Execute(Reply(new AttendanceModule.CheckAttendanceRequest { IgnoreCoolTime = true }));
                JobRun.Frames(200);
                Assert.False(Shown(Dialogs + "AttendanceEventDialog"));
                Assert.Equal(coin + 100, SyncResources.Coin);
            });
        }
    }
}
