/*
 * Plays the town through its UI the way a player would, by sending click, key and drag commands
 * through JobRun and PlayerLoop. The tests check tutorials, arrival popups, quests, the world map,
 * the wardrobe, screenshots and attendance rewards. Prepare sets the player's stage, stars and
 * coins on the local server with dev requests and resets the stored story; Arrive adds the title
 * tap, so most tests go through both. A null from JobRun.Do means the command was accepted, and
 * most steps run frames afterwards so the UI can settle before the next check.
 */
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
    public class TownJobTests
    {
        /// <summary>Logs in, sets the main stage, stars (and coins) on the server, starts the story afresh and taps the title.</summary>
        static void Arrive(int stage, int stars = 0, int coins = 0)
        {
            Prepare(stage, stars, coins);
            // Prepare clears the seen cutscenes, so this mark has to come after it. Without the
            // mark, an arrival past stage 1 first plays that cutscene, as the stage 3 test relies
            // on.
            if (stage > 1)
                StoryStorage.SeenCutscenes.Add("tc_st01e01s01");
            // ToTown gives null when the title tap went through, and the app must then be in the
            // Town state.
            Assert.Null(JobRun.ToTown());
            Assert.Equal(AppStateModule.State.Town, JobRun.State);
        }

        /// <summary>Arrive's part before the title's tap: the server's stage, stars and coins, the story afresh with no cutscene seen.</summary>
        static void Prepare(int stage, int stars = 0, int coins = 0)
        {
            Assert.True(JobRun.WaitForServer());
            new Protocol.DevSetStageReq { StageNumber = stage }.Request();
            // Stars are set every time, to zero by default, while coins are only set when a count
            // is given.
            new ServerDevModule.DevSetItemReq { Item = ServerItem.NewStar(stars) }.Request();
            if (coins > 0)
                new ServerDevModule.DevSetItemReq { Item = ServerItem.NewCoin(coins) }.Request();
            // Gives the dev requests' replies time to arrive before the local inventory is
            // changed.
            JobRun.Frames(120);
            var inventory = GameSystem.FindModule<InventoryModule>();
            // The server and client copies of the stage number are both set, so they agree without
            // waiting for a sync.
            inventory.Server.StageNumber = inventory.Client.StageNumber = stage;
            StoryStorage.CurrentAreaNumber = StoryStorage.CurrentDayNumber = 1;
            StoryStorage.CompletedDayQuests.Clear();
            StoryStorage.CurrentQuests.Clear();
            StoryStorage.SeenCutscenes.Clear();
            BasicStorage.FacebookSuggestCount = 0;
            BasicStorage.LastFacebookSuggestTime = System.DateTime.MinValue;
            BasicStorage.LastPlayTime = TimeModule.Now();
        }

        /// <summary>Closes the arrival popups one by one until the sequence ends.</summary>
        static int ClosePopups()
        {
            // At most 10 rounds. Each round clicks the current dialog's CloseButton by the
            // dialog's object name and counts only accepted clicks. Frames run even when no dialog
            // is shown, so the sequence can bring up its next popup. A popup that has no
            // CloseButton is never counted, and the final assert then fails after the 10 rounds.
            int closed = 0;
            for (int i = 0; i < 10 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
            {
                var dialog = DialogModule.CurrentDialog;
                if (dialog != null && JobRun.Do("click UIRoot/DialogCanvas/" + dialog.Tr.name + "/CloseButton") == null)
                    closed++;
                JobRun.Frames(120);
            }
            Assert.True(TownPopupSequenceModule.IsSequenceEnd());
            return closed;
        }

        /// <summary>
        /// True only when the object at the path exists and is active.
        /// </summary>
        static bool Shown(string path) => PlayerLoop.FindActive(path) != null;

        /// <summary>Clicks the active object at the path (refused clicks fail the test), then runs the frames.</summary>
        static void Tap(string path, int frames = 120)
        {
            Assert.Null(JobRun.Do("click " + path));
            JobRun.Frames(frames);
        }

        [Fact]
        public void J4_FirstRunTutorialRunsToItsEnd()
        {
            static TownTutorial.Kind Kind() => TownTutorial.GetCurrentKind();
            // Unlike Tap, this ignores a refused command. It is used for taps and keys that are
            // repeated until something changes, some of which may land while nothing takes them.
            static void Try(string line)
            {
                JobRun.Do(line);
                JobRun.Frames(120);
            }
            // Back in the town the star counter follows the player's stars, and the character view holds only the town's characters.
            static void ClearStage()
            {
                // The stage must be cleared up to its summary; the summary's OK with 600 frames
                // must bring the app back to the town.
                Assert.True(JobRun.ClearToSummary());
                Tap(JobRun.SummaryOk, 600);
                Assert.Equal(AppStateModule.State.Town, JobRun.State);
                Assert.Equal(SyncResources.Star, EntitySystem.Get<StarStatus>().Star);
                // The number of character objects under the view must equal the number of
                // characters the module holds.
                Assert.Equal(GameSystem.FindModule<CharacterViewModule>().GetCharacters().Count, GameObject.Find("2DRoot/CharacterView").transform.childCount);
            }
            // Deleting the saved data and the local server's folder makes this a true first run: a
            // new player with no tutorial cleared.
            foreach (var dir in new[] { Application.persistentDataPath, "LocalServer" })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            // Error logs are gathered over the whole run so the test can check them after
            // JobRun.Start returns.
            var errors = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (text, stack, type) =>
            {
                if (type == LogType.Error)
                    errors.Add(text);
            };
            Application.logMessageReceived += onLog;
            JobRun.Start(() =>
            {
                Arrive(1);
                Assert.Equal(TownTutorial.Kind.FirstCutscene, Kind());
                // Escape during the first cutscene must not open the basic dialog.
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(60);
                Assert.False(Shown("UIRoot/DialogCanvas/BasicDialog"));
                // Up to 20 taps on the cutscene's foreground, until the cutscene hands over to the
                // stage and the state leaves Town.
                for (int i = 0; i < 20 && JobRun.State == AppStateModule.State.Town; i++)
                    Try("click UIRoot/TownCanvas/CutsceneForeground");
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);
                // A tutorial step is stored as cleared under its kind's name.
                Assert.True(Tutorial.IsCleared(TownTutorial.Kind.FirstCutscene.ToString()));
                ClearStage();

                // The second cutscene is the unlock cutscene of the first quest; then the quest menu is the only way on.
                Assert.Equal(TownTutorial.Kind.SecondCutscene, Kind());
                // Taps go on only while the second cutscene is still the current step, at most 30
                // times.
                for (int i = 0; i < 30 && Kind() == TownTutorial.Kind.SecondCutscene; i++)
                    Try("click UIRoot/TownCanvas/CutsceneForeground");
                Assert.Contains("tc_st01e01s01", StoryStorage.SeenCutscenes);
                JobRun.Frames(300);
                Assert.Equal(TownTutorial.Kind.QuestMenuFocusStartForced, Kind());
                Tap("UIRoot/TownMenuCanvas/StoryQuest", 300);
                Assert.Equal(TownTutorial.Kind.QuestSelectForced, Kind());
                Tap("UIRoot/CustomDialogCanvas/TownStoryDialogV2/TodoList/Container/Item(Clone)/QuestLayout/StartStoryQuest", 600);

                // Its clear cutscene gives the clothes: the dialog's OK confirms them, the runway's exit ends the step.
                Assert.Equal(TownTutorial.Kind.SelectClothesConfirm, Kind());
                Tap("UIRoot/DialogCanvas/CostumeDialog/OkButton", 300);
                Assert.Equal(TownTutorial.Kind.SelectClothesExit, Kind());
                Tap("UIRoot/RunwayCanvas/CutsceneRightButtons/ExitButton", 600);
                Tap("UIRoot/DialogCanvas/EvaluationDialog/CloseButton", 300);
                Assert.Contains("q_1_1_1", StoryStorage.CompletedDayQuests);
                Assert.Equal(TownTutorial.Kind.WardrobeMenuFocusStartForced, Kind());
                Tap("UIRoot/TownMenuCanvas/Wardrobe", 600);
                Assert.Equal(TownTutorial.Kind.SelectWardrobe, Kind());
                Tap("UIRoot/DialogCanvas/TutorialTextBox/Touch");
                Tap("UIRoot/RunwayCanvas/WardrobeCanvas/BottomButtons/OkButton", 600);
                Assert.Equal(TownTutorial.Kind.StagePlayButtonFocusStartForced, Kind());
                Tap("UIRoot/TownMenuCanvas/PlayStage", 300);
                Assert.Equal(TownTutorial.Kind.HideStagePrepareDialogExit, Kind());
                // In this step the prepare dialog's close button is hidden, so its OK is the only
                // way on.
                Assert.False(Shown("UIRoot/DialogCanvas/StagePrepareDialog/CloseButton"));
                Tap("UIRoot/DialogCanvas/StagePrepareDialog/OkButton", 600);
                Assert.Equal(TownTutorial.Kind.None, Kind());
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);
                ClearStage();

                // Back in the town at stage 3 the tutorial's next part leads to the quest menu, which opens the quests.
                JobRun.Frames(300);
                Assert.Equal(TownTutorial.Kind.QuestMenuFocusStartForced, Kind());
                Tap("UIRoot/TownMenuCanvas/StoryQuest", 300);
                Tap("UIRoot/CustomDialogCanvas/TownStoryDialogV2/TodoList/Container/Item(Clone)/QuestLayout/StartStoryQuest", 600);

                // Its clear cutscene gives clothes too; the day's episode ends with it, and past its dialogs the play button starts stage 3.
                Assert.Equal(TownTutorial.Kind.SelectClothesConfirm, Kind());
                Tap("UIRoot/DialogCanvas/CostumeDialog/OkButton", 300);
                Tap("UIRoot/RunwayCanvas/CutsceneRightButtons/ExitButton", 600);
                Assert.Equal(TownTutorial.Kind.StagePlayButtonFocusStartForced, Kind());
                // The episode-clear and evaluation dialogs come first and the story dialog is
                // closed next; only then does the play button open the stage prepare dialog.
                Tap("UIRoot/DialogCanvas/EpisodeClearDialog/OkButton", 600);
                Tap("UIRoot/DialogCanvas/EvaluationDialog/CloseButton", 600);
                Tap("UIRoot/CustomDialogCanvas/TownStoryDialogV2/CloseButton", 600);
                Tap("UIRoot/TownMenuCanvas/PlayStage", 300);
                Tap("UIRoot/DialogCanvas/StagePrepareDialog/OkButton", 600);
                Assert.Equal(TownTutorial.Kind.None, Kind());
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);
                ClearStage();
                Assert.Equal(TownTutorial.Kind.None, Kind());

                // Past its popups the settings button is back in this session: settings open and logout goes to the title.
                for (int i = 0; i < 10 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
                    Try("key Escape");
                Tap("UIRoot/TownMenuCanvas/GameSetting");
                Tap("UIRoot/CustomDialogCanvas/GameSettingDialog/LogoutButton");
                Tap("UIRoot/DialogCanvas/BasicDialog/OkButton", 900);
                Assert.Equal(AppStateModule.State.Title, JobRun.State);
            });
            Application.logMessageReceived -= onLog;
            // Only errors that start with this prefix fail the test; other logged errors are
            // allowed.
            Assert.DoesNotContain(errors, e => e.StartsWith("Smart.Cleanup"));
        }

        [Fact]
        public void J4_StageThreeTutorialGoesOnAfterPlayStageUnderTheClothesCutscene()
        {
            JobRun.Start(() =>
            {
                // A first arrival at stage 3 plays the first quest's clothes cutscene over the play button's step.
                Prepare(3);
                // The title is tapped here without Arrive's cutscene mark, so the first quest's
                // clothes cutscene plays on arrival.
                JobRun.Do("click UIRoot/TitleCanvas/Touch");
                // Waits in steps of 60 frames, up to 30 steps, for the cutscene's skip button to
                // show.
                for (int i = 0; i < 30 && !Shown("UIRoot/TownCanvas/CutsceneForeground/SkipButton"); i++)
                    JobRun.Frames(60);
                // This click on the play button comes while the cutscene covers it, and its result
                // is not checked; the steps after it show that the tutorial still goes on.
                JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage");
                JobRun.Frames(60);
                Tap("UIRoot/TownCanvas/CutsceneForeground/SkipButton", 300);
                Tap("UIRoot/TownMenuCanvas/PlayStage", 300);
                Tap("UIRoot/DialogCanvas/StagePrepareDialog/OkButton", 600);
                Assert.Equal(AppStateModule.State.Stage, JobRun.State);
            });
        }

        [Fact]
        public void J4_CoinShopTutorialShowsJamieWithHerLineUntilATouch()
        {
            JobRun.Start(() =>
            {
                // Removes every stored tutorial id that starts with "CoinShop", so the coin shop
                // tutorial is due again.
                BasicStorage.Tutorial.RemoveAll(id => id.StartsWith("CoinShop"));
                Arrive(15);
                ClosePopups();
                Assert.Equal(TownTutorial.Kind.CoinShopStart, TownTutorial.GetCurrentKind());
                // Tapping the coin status opens the coin shop, with the tutorial's character and
                // its info bubble shown.
                Tap("UIRoot/PlayerStatusCanvas/CoinStatus");
                Assert.True(Shown("UIRoot/UICharacterCanvas/UICharacterEffect/jamie"));
                // The bubble must show the localized text for the tutorial's first line.
                Assert.Equal(I18N.GetText("tutorial_coinShop1"), PlayerLoop.FindActive("UIRoot/DialogCanvas/InfoBubble/Text").GetComponent<UnityEngine.UI.Text>().text);
                // A touch on a row takes the line away; Jamie stays until the tutorial's step ends.
                Tap("UIRoot/DialogCanvas/CoinShopDialog/Products/CoinShopItemParent(Clone)#3", 10);
                // Only 10 frames are run after the tap, so the bubble must be gone right after the
                // touch.
                Assert.False(Shown("UIRoot/DialogCanvas/InfoBubble"));
                Assert.True(Shown("UIRoot/UICharacterCanvas/UICharacterEffect/jamie"));
            });
        }

        [Fact]
        public void J5_DraggingTheTownPansTheCamera()
        {
            JobRun.Start(() =>
            {
                Arrive(8);
                ClosePopups();
                var camera = GameObject.Find("2DRoot").transform.Find("Camera");
                var before = camera.position;
                // A drag with positive offsets must lower both the camera's x and y while its z
                // stays the same.
                Assert.Null(JobRun.Do("drag UIRoot/TownCanvas/TownPanel 200 150"));
                JobRun.Frames(60);
                var after = camera.position;
                Assert.True(after.x < before.x && after.y < before.y);
                Assert.Equal(before.z, after.z);
            });
        }

        [Fact]
        public void J6_ArrivalPopupsWaitForEachOtherThenEnd()
        {
            JobRun.Start(() =>
            {
                Arrive(8);
                // Right after the arrival the popup sequence must still be running.
                Assert.False(TownPopupSequenceModule.IsSequenceEnd());
                Assert.True(ClosePopups() >= 1);
                // Prepare reset the suggest count to 0, so 1 means that exactly one suggestion was
                // shown during this arrival.
                Assert.Equal(1, BasicStorage.FacebookSuggestCount);
                Assert.True(Shown("UIRoot/TownMenuCanvas/StoryQuest"));
            });
        }

        /// <summary>The story dialog's episode and progress texts as PlayQuest last opened it.</summary>
        static string header;

        /// <summary>Opens the to-do list, starts its first quest and answers what follows; the quest started.</summary>
        static string PlayQuest(System.Action<string> onScreen = null)
        {
            Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/StoryQuest"));
            JobRun.Frames(120);
            const string episode = "UIRoot/CustomDialogCanvas/TownStoryDialogV2/EpisodeProgress/";
            // Joins the episode text and the progress text with a space, for example "Day 1 100%".
            // It is read as the dialog opens, before the quest is started.
            header = PlayerLoop.FindActive(episode + "EpisodeText/Text").GetComponent<UnityEngine.UI.Text>().text + " " + PlayerLoop.FindActive(episode + "Progress/FillArea/Text").GetComponent<UnityEngine.UI.Text>().text;
            const string row = "UIRoot/CustomDialogCanvas/TownStoryDialogV2/TodoList/Container/Item(Clone)";
            // The quest id is read from the same row object that the start click below goes to.
            var quest = PlayerLoop.FindActive(row).GetComponent<ListViewTownStoryComponentV2>().QuestId;
            Assert.Null(JobRun.Do("click " + row + "/QuestLayout/StartStoryQuest"));
            // Twelve rounds of 150 frames answer whatever shows up. onScreen runs first, then the
            // current dialog's CloseButton is clicked; when that click is refused, the dialog's
            // OkButton is clicked instead. The story dialog is closed whenever it is shown. These
            // results are not checked, because most rounds find nothing to click.
            for (int i = 0; i < 12; i++)
            {
                JobRun.Frames(150);
                onScreen?.Invoke(quest);
                var dialog = DialogModule.CurrentDialog;
                if (dialog != null && JobRun.Do("click UIRoot/DialogCanvas/" + dialog.Tr.name + "/CloseButton") != null)
                    JobRun.Do("click UIRoot/DialogCanvas/" + dialog.Tr.name + "/OkButton");
                if (Shown("UIRoot/CustomDialogCanvas/TownStoryDialogV2/CloseButton"))
                    JobRun.Do("click UIRoot/CustomDialogCanvas/TownStoryDialogV2/CloseButton");
            }
            return quest;
        }

        [Fact]
        public void J5_J7_QuestsClearAChapterItsEndingShowsAndTheWorldMapMovesOn()
        {
            JobRun.Start(() =>
            {
                // Arrives at stage 8 with 10 stars to pay for quests.
                Arrive(8, 10);
                ClosePopups();
                Assert.Equal("q_1_1_1", PlayQuest());
                // The first quest spends one star: 10 becomes 9.
                Assert.Equal(9, SyncResources.Star);
                Assert.Equal("q_1_1_2", PlayQuest());
                // The next day's opening quest is listed under the day just finished, full; past it the header names the new day.
                Assert.Equal("q_1_2_1", PlayQuest());
                Assert.Equal("Day 1 100%", header);
                bool ending = false;
                Assert.Equal("q_1_2_2", PlayQuest(quest =>
                {
                    const string dialog = "UIRoot/CustomDialogCanvas/ChapterClearDialog(Clone)";
                    if (!Shown(dialog))
                        return;
                    // The flag is kept once it is set, so an ending seen in any round counts. The
                    // cancel click then closes the chapter dialog so the rounds can go on.
                    ending |= Shown(dialog + "/Chapter1Ending(Clone)");
                    Assert.Null(JobRun.Do("click " + dialog + "/CancelButton"));
                }));
                Assert.True(ending);
                // With the chapter cleared, the header has moved on to the new day with no
                // progress.
                Assert.Equal("Day 2 0%", header);
                Assert.True(EntitySystem.Get<StoryQuestMenu>().IsVisible);
                // The world map must still be locked after the first chapter.
                Assert.False(WorldMapMenu.IsWorldMapUnlocked());

                Assert.Equal("q_2_1_1", PlayQuest());
                var town = GameSystem.FindModule<TownModule>();
                Assert.Equal("RunwayHall", town.GetCurrentRegionId());
                // The backstage door's arrow moves the town to the backstage map, where the world
                // map menu must then be visible.
                Assert.Null(JobRun.Do("click UIRoot/TownCanvas/TownPanel/PortalIndicator_BackstageDoor/Arrow"));
                JobRun.Frames(120);
                Assert.Equal("RunwayHall_Backstage", town.GetCurrentMap());
                Assert.True(EntitySystem.Get<WorldMapMenu>().IsVisible);
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/WorldMap"));
                JobRun.Frames(60);
                // Picking a region on the world map must move the town to that region.
                Assert.Null(JobRun.Do("click UIRoot/TownCanvas/WorldMap/Regions/JamieHouse"));
                JobRun.Frames(300);
                Assert.Equal("JamieHouse", town.GetCurrentRegionId());
            });
        }

        /// <summary>Clicks the shown costume of the wardrobe tab whose price tag reads price.</summary>
        static string ClickCostume(string tab, string price)
        {
            // Price tags are matched by their exact text, and items without a tag are skipped.
            // Each matching item is renamed "Priced" + price so the click path below can reach it,
            // and the result of that click is returned.
            var content = PlayerLoop.FindActive("UIRoot/RunwayCanvas/WardrobeCanvas/" + tab + "Content/Content").transform;
            foreach (Transform item in content)
                if (item.Find("PriceTag/Text")?.GetComponent<UnityEngine.UI.Text>().text == price)
                    item.name = "Priced" + price;
            return JobRun.Do("click UIRoot/RunwayCanvas/WardrobeCanvas/" + tab + "Content/Content/Priced" + price + "/Collider");
        }

        [Fact]
        public void J8_AnotherCharactersCostumeIsRefusedThenBoughtWornAndSaved()
        {
            JobRun.Start(() =>
            {
                Arrive(8, 0, 500);
                ClosePopups();
                const string wardrobe = "UIRoot/RunwayCanvas/WardrobeCanvas/";
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/Wardrobe"));
                JobRun.Frames(300);
                // Jamie's jacket locked before its quest shows its unlock notice.
                foreach (Transform item in PlayerLoop.FindActive(wardrobe + "JacketContent/Content").transform)
                    if (item.Find("LockedTag").gameObject.activeSelf)
                        item.name = "Locked";
                Assert.Null(JobRun.Do("click " + wardrobe + "JacketContent/Content/Locked/Collider"));
                JobRun.Frames(60);
                // The OK closes the unlock notice.
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/BasicDialog/OkButton"));
                JobRun.Frames(60);
                // Opens the character list and switches the wardrobe to another character, whose
                // name label must then change.
                Assert.Null(JobRun.Do("click " + wardrobe + "LeftButtons/CharacterSelectButton"));
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("click " + wardrobe + "LeftButtons/CharacterSelectButton/List/jerome"));
                JobRun.Frames(300);
                Assert.Equal("Jerome", PlayerLoop.FindActive(wardrobe + "LeftButtons/CharacterSelectButton/Name").GetComponent<UnityEngine.UI.Text>().text);

                // Switching tabs must show only the chosen tab's content.
                Assert.Null(JobRun.Do("click " + wardrobe + "Tabs/PantsTab"));
                JobRun.Frames(60);
                Assert.True(Shown(wardrobe + "PantsContent") && !Shown(wardrobe + "JacketContent"));
                Assert.Null(JobRun.Do("click " + wardrobe + "Tabs/JacketTab"));
                JobRun.Frames(60);
                Assert.True(Shown(wardrobe + "JacketContent") && !Shown(wardrobe + "PantsContent"));

                // The jacket of that price picked, the wardrobe's OK, then the buy dialog's OK.
                void Buy(string price, int frames)
                {
                    Assert.Null(ClickCostume("Jacket", price));
                    JobRun.Frames(60);
                    Assert.Null(JobRun.Do("click " + wardrobe + "BottomButtons/OkButton"));
                    JobRun.Frames(200);
                    Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/CostumeBuyDialog/OkButton"));
                    JobRun.Frames(frames);
                }
                // The coin count is kept before buying, so each purchase can be checked against
                // it.
                int coins = SyncResources.Coin;
                // The 9000 jacket is refused: a notice whose OK opens the coin shop, and after it
                // the coins and the collected costumes are unchanged.
                Buy("9000", 200);
                Assert.True(Shown("UIRoot/DialogCanvas/BasicDialog"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/BasicDialog/OkButton"));
                JobRun.Frames(200);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/CoinShopDialog/CloseButton"));
                JobRun.Frames(200);
                var jacket = new CostumeItem(CostumeItemType.Jacket, "jerome", "jerome_jacket02");
                Assert.Equal(coins, SyncResources.Coin);
                Assert.DoesNotContain(jacket, CostumeStorage.CollectCostumes);

                Buy("300", 60);
                // A bought 300 jacket lowers the coins by exactly its price.
                Assert.Equal(coins - 300, SyncResources.Coin);
                JobRun.Frames(300);
                Assert.Contains(jacket, CostumeStorage.CollectCostumes);
                Assert.Equal(jacket, GameSystem.FindModule<WardrobeModule>().Get(CostumeItemType.Jacket, "jerome"));
                // The first saved customize file found under the data folder must hold the new
                // jacket's id.
                var saved = Directory.GetFiles(Application.persistentDataPath, "CustomizeStorage*", SearchOption.AllDirectories);
                Assert.Contains("jerome_jacket02", File.ReadAllText(saved[0]));
            });
        }

        [Fact]
        public void J8_J9_J37_WardrobePhotoAndBackKey()
        {
            // Clears the saved data and the local server's folder, so today's attendance reward is
            // still unclaimed when the wardrobe closes.
            foreach (var dir in new[] { Application.persistentDataPath, "LocalServer" })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            JobRun.Start(() =>
            {
                Arrive(8);
                ClosePopups();
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/Wardrobe"));
                JobRun.Frames(300);
                Assert.True(Shown("UIRoot/RunwayCanvas/WardrobeCanvas/BottomButtons/OkButton"));

                // The wardrobe's screenshot button opens the screenshot mode, where the background
                // is set to Street and checked by its sprite's name.
                Assert.Null(JobRun.Do("click UIRoot/RunwayCanvas/WardrobeCanvas/LeftButtons/ScreenshotButton"));
                JobRun.Frames(300);
                Assert.Null(JobRun.Do("click UIRoot/RunwayCanvas/DefaultRightButtons/BackgroundButton"));
                JobRun.Frames(120);
                Assert.Null(JobRun.Do("click UIRoot/RunwayCanvas/ScreenshotMode/DetailMenu/BackgroundMenu/Viewport/List/Street"));
                JobRun.Frames(120);
                Assert.Equal("Street", PlayerLoop.FindActive("UIRoot/RunwayCanvas/Background/Image").GetComponent<UnityEngine.UI.Image>().sprite.name);
                // The mode's own screenshot button takes the shot; the preview's OK must add
                // exactly one png under Gallery.
                Assert.Null(JobRun.Do("click UIRoot/RunwayCanvas/DefaultLeftButtons/ScreenshotButton"));
                JobRun.Frames(300);
                var gallery = Path.Combine(Application.persistentDataPath, "Gallery");
                // The count before the shot is 0 when the folder does not exist yet.
                int saved = Directory.Exists(gallery) ? Directory.GetFiles(gallery, "*.png", SearchOption.AllDirectories).Length : 0;
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/ScreenshotPreviewDialog/OkButton"));
                JobRun.Frames(300);
                Assert.Equal(saved + 1, Directory.GetFiles(gallery, "*.png", SearchOption.AllDirectories).Length);

                // The first Escape only leaves the screenshot mode and returns to the wardrobe;
                // the second Escape closes the wardrobe.
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(300);
                Assert.False(Shown("UIRoot/RunwayCanvas/ScreenshotMode"));
                Assert.True(Shown("UIRoot/RunwayCanvas/WardrobeCanvas"));
                // The reward record's count is read before the wardrobe closes, so the single
                // reward can be checked as +1 afterwards.
                int rewards = UserRecord.Get(UserRecordType.GetAttendanceReward).IntArg;
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(300);
                Assert.False(Shown("UIRoot/RunwayCanvas/WardrobeCanvas"));
                // Its close checks attendance: today's reward, given once, is taken by Escape, and the check answers.
                Assert.IsType<DailyRewardDialog>(DialogModule.CurrentDialog);
                for (int i = 0; i < 5 && DialogModule.CurrentDialog != null; i++)
                {
                    Assert.Null(JobRun.Do("key Escape"));
                    JobRun.Frames(120);
                }
                Assert.Equal(rewards + 1, UserRecord.Get(UserRecordType.GetAttendanceReward).IntArg);
                // Reopening and closing the wardrobe must not bring up another reward dialog.
                // Escape in the town then opens the basic dialog, and a second Escape closes it.
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/Wardrobe"));
                JobRun.Frames(300);
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(300);
                Assert.False(Shown("UIRoot/RunwayCanvas/WardrobeCanvas"));
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(60);
                Assert.True(Shown("UIRoot/DialogCanvas/BasicDialog"));
                Assert.Null(JobRun.Do("key Escape"));
                JobRun.Frames(60);
                Assert.False(Shown("UIRoot/DialogCanvas/BasicDialog"));

                // The dev command moves the reward's date a day back (no "실패" dialog); the next arrival from a stage
                // shows day 2, given once on the server; Escape on it and the other popups lets the town go on.
                Assert.Null(JobRun.DevCommand("신규 유저 일일 보상 출석 시간 수정"));
                JobRun.Frames(60);
                // Accepts the input dialog's value for the dev command.
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                JobRun.Frames(120);
                Assert.False(Shown("UIRoot/DialogCanvas/BasicDialog"));
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(300);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                JobRun.Frames(600);
                Assert.True(JobRun.ClearToSummary());
                Assert.Null(JobRun.Do("click " + JobRun.SummaryOk));
                JobRun.Frames(900);
                // The dialog shown on return from the stage must be the day 2 reward.
                Assert.Equal(2, Assert.IsType<DailyRewardDialog>(DialogModule.CurrentDialog).LastRewardDayNumber);
                for (int i = 0; i < 10 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
                {
                    // Escape is sent only when a dialog or the custom dialog canvas is shown;
                    // otherwise frames just run, up to 10 rounds.
                    if (DialogModule.CurrentDialog != null || Shown("UIRoot/CustomDialogCanvas"))
                        Assert.Null(JobRun.Do("key Escape"));
                    JobRun.Frames(120);
                }
                Assert.True(TownPopupSequenceModule.IsSequenceEnd());
                // Two rewards in all: today's and the one moved back a day.
                Assert.Equal(rewards + 2, UserRecord.Get(UserRecordType.GetAttendanceReward).IntArg);
                // The local server's player file holds a single player whose last first-week
                // reward day is 2.
                Assert.Equal(2, GameServer.PlayerBook.Load("LocalServer/Players.json").Players.Values.Single().DailyReward.LastFirstRewardDayNumber);
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(300);
                // Once the popups are gone, the play button must open the stage prepare dialog
                // again.
                Assert.True(Shown("UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
            });
        }
    }
}
