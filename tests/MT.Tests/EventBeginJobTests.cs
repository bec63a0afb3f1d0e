using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class EventBeginJobTests
    {
        /// <summary>A new player at the given main stage (the local server's record) with these events scheduled, from the title into the town, its popups closed; the saves and players before are put back after.</summary>
        static void Run(int stage, string[] events, Action check)
        {
            var dirs = new[] { Path.GetFullPath(Application.persistentDataPath).TrimEnd('/'), Path.GetFullPath("LocalServer") };
            foreach (var dir in dirs)
            {
                if (Directory.Exists(dir + ".kept"))
                    Directory.Delete(dir + ".kept", true);
                if (Directory.Exists(dir))
                    Directory.Move(dir, dir + ".kept");
            }
            try
            {
                JobRun.Start(() => JobRun.WaitForServer());
                var book = PlayerBook.Load("LocalServer/Players.json");
                foreach (var player in book.Players.Values)
                    player.MainStageNumber = stage;
                var begin = DateTime.UtcNow.Date.AddDays(-1);
                book.Events = new List<EventInfoRowV2>();
                foreach (var type in events)
                    book.Events.Add(new EventInfoRowV2 { Id = type + "900", Type = type, Begin = begin, End = begin.AddDays(10), Active = true, ArgsForClient = string.Empty });
                book.Save();
                UnityEngine.Random.InitState(2);
                JobRun.Start(() =>
                {
                    JobRun.WaitForServer();
                    Assert.Null(JobRun.ToTown());
                    CloseAll();
                    check();
                });
            }
            finally
            {
                foreach (var dir in dirs)
                {
                    if (Directory.Exists(dir))
                        Directory.Delete(dir, true);
                    if (Directory.Exists(dir + ".kept"))
                        Directory.Move(dir + ".kept", dir);
                }
            }
        }

        /// <summary>Closes the popups with the back key until the town's popup sequence ends; the dialogs seen.</summary>
        static List<string> CloseAll()
        {
            var seen = new List<string>();
            for (int i = 0; i < 30 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
            {
                var dialog = DialogModule.CurrentDialog;
                if (dialog != null && GameSystem.FindModule<DialogModule>().AnyVisible())
                {
                    seen.Add(dialog is PrefabDialog p ? p.Tr.name : dialog.GetType().Name);
                    JobRun.Do(dialog is DailyRewardDialog ? "click UIRoot/DialogCanvas/" + dialog.Tr.name + "/OkButton" : "key Escape");
                }
                JobRun.Frames(120);
            }
            return seen;
        }

        /// <summary>Plays the next main stage to a clear and comes back to the town; the popups seen there.</summary>
        static List<string> ClearStage()
        {
            PlayStage();
            return CloseAll();
        }

        /// <summary>Plays the next main stage to a clear (the dev finish) and taps the result's OK; prepared runs at the prepare dialog.</summary>
        static void PlayStage(string menu = "PlayStage", Action inStage = null, Action prepared = null)
        {
            Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/" + menu));
            Until("UIRoot/DialogCanvas/StagePrepareDialog/OkButton");
            prepared?.Invoke();
            Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
            for (int i = 0; i < 20 && !(JobRun.State == AppStateModule.State.Stage && EntitySystem.Get<Stage>()?.IsStable == true); i++)
                JobRun.Frames(60);
            inStage?.Invoke();
            Assert.True(JobRun.ClearToSummary());
            Assert.Null(JobRun.Do("click " + JobRun.SummaryOk));
            for (int i = 0; i < 20 && JobRun.State != AppStateModule.State.Town; i++)
                JobRun.Frames(60);
        }

        /// <summary>Runs frames until the object at the path is active (at most 3600), then lets it settle.</summary>
        static void Until(string path)
        {
            for (int i = 0; i < 60 && PlayerLoop.FindActive(path) == null; i++)
                JobRun.Frames(60);
            JobRun.Frames(120);
        }

        static string Text(string path) => PlayerLoop.FindActive(path)?.GetComponent<UnityEngine.UI.Text>()?.text;

        [Fact]
        public void J26_J28_J29_EventsBeginAfterAStageAndCountTheClears()
        {
            Run(26, new[] { "ButterflyCollectingEvent", "CostumeDesignEvent", "tailorClassEvent", "SpecialCostumeEvent" }, () =>
            {
                var butterfly = GameSystem.FindModule<ButterflyCollectingEventModule>();
                var tailor = GameSystem.FindModule<TailorClassEventModule>();
                var costume = GameSystem.FindModule<SpecialCostumeEventModule>();
                Assert.False(tailor.IsEventOn());

                // The first clear: the butterfly event's ranking and the special costume event begin; costume design waits while butterflies are collected.
                PlayStage();
                Until("UIRoot/DialogCanvas/ButterflyCollectingEventRankingDialog");
                Assert.Equal(I18N.GetText("desc_butterflyCollectionEnter"), Text("UIRoot/DialogCanvas/ButterflyCollectingEventRankingDialog/Description"));
                Assert.Equal(10, PlayerLoop.FindActive("UIRoot/DialogCanvas/ButterflyCollectingEventRankingDialog/List").transform.childCount);
                Assert.Contains("SpecialCostumeEventDialog", CloseAll());
                Assert.Equal(ButterflyCollectingEventModule.State.Enter, butterfly.GetEventState());
                Assert.Null(GameSystem.FindModule<EventManagerModule>().GetActiveEvent<CostumeDesignEventModule>());
                Assert.Equal(1, costume.StageClearCount);

                // The next clear, with a butterfly swiped on its board, begins the tailoring class and counts for the special costume and the butterflies.
                PlayStage(inStage: () =>
                {
                    // The butterfly's view, named as the screen shows it: the n-th active child of its name.
                    var view = EntitySystem.Enumerable<BombTile>().First(tile => tile.BombType == BombType.Homing).View.transform;
                    int nth = 0;
                    for (int i = 0; i <= view.GetSiblingIndex(); i++)
                        if (view.parent.GetChild(i).name == view.name && view.parent.GetChild(i).gameObject.activeInHierarchy)
                            nth++;
                    Assert.Null(JobRun.Do($"drag 2DRoot/Stage/{view.name}#{nth} 0 -100"));
                    JobRun.Frames(600);
                    Assert.Equal(1, EntitySystem.Get<StageData>().UsedButterflyCountOnStage);
                });
                Assert.Contains("TailoringClassInfoDialog", CloseAll());
                Assert.Equal(1, butterfly.CollectedCount);
                Assert.True(tailor.IsEventOn());
                Assert.Equal(2, costume.StageClearCount);

                // A clear while the class runs is its first win; the class's progress beside the prepare dialog takes touches.
                // The special costume's last clear gives its costume, and the town's popups go on to their end.
                costume.StageClearCount = costume.StageClearMaxCount - 1;
                var reward = EventRewardDB.Get(costume.RewardId, SpecialCostumeEventModule.EVENT_TYPE, 1).CostumeItems;
                Assert.NotEmpty(reward);
                PlayStage(prepared: () =>
                {
                    const string progress = "UIRoot/DialogCanvas/TailoringClassProgress(Clone)/";
                    Assert.Null(JobRun.Do("click " + progress + "TailorEventReward1"));
                    Assert.NotNull(PlayerLoop.FindActive(progress + "Tooltip1"));
                    Assert.Null(JobRun.Do("click " + progress + "TailorEventInfo"));
                    Until("UIRoot/DialogCanvas/TailoringClassInfoDialog/OkButton");
                    Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/TailoringClassInfoDialog/OkButton"));
                    Until("UIRoot/DialogCanvas/StagePrepareDialog/OkButton");
                });
                Assert.Contains("SpecialCostumeEventDialog", CloseAll());
                Assert.True(TownPopupSequenceModule.IsSequenceEnd());
                Assert.Equal(1, tailor.TailorClassWinCount);
                Assert.All(reward, item => Assert.Contains(item, CostumeStorage.CollectCostumes));

                // The second win is rewarded with tickets, which the ticket counter shows.
                ClearStage();
                Assert.Equal(2, tailor.TailorClassWinCount);
                Assert.True(SyncResources.EventTicket > 0);
                Assert.Equal(SyncResources.EventTicket, EntitySystem.Get<EventTicketStatus>().EventTicketValue);
            });
        }

        [Fact]
        public void J27_CostumeDesignBeginsAndItsDialogMakesDesignsOfTheBombsOfAStage()
        {
            Run(26, new[] { "CostumeDesignEvent" }, () =>
            {
                var design = GameSystem.FindModule<EventManagerModule>().GetActiveEvent<CostumeDesignEventModule>();
                Assert.NotNull(design);
                Assert.Equal(0, design.RemainUsedBombCount);

                // The clear's bombs bring the dialog up by itself, which makes designs of every 15 and keeps the rest.
                Assert.Contains(nameof(CostumeDesignEventDialog), ClearStage());
                Assert.Same(design, GameSystem.FindModule<EventManagerModule>().GetActiveEvent<CostumeDesignEventModule>());
                Assert.True(0 < design.Slot1Step + design.Slot2Step + design.Slot3Step + design.GainRewardCount);
                Assert.InRange(design.RemainUsedBombCount, 0, CostumeDesignEventModule.COSTUME_DESIGN_COST - 1);
                Assert.Equal(design.RemainUsedBombCount, StashStorage.GetInt("CostumeDesignEventRemainUsedBombCount"));

                // Bombs for a few rewards (the dev command), spent in the dialog from its slot: the boosters fly to the play button.
                var items = GameSystem.FindModule<InventoryModule>().Client;
                Func<int> boosters = () => items.BoosterRnB + items.BoosterCube + items.BoosterBomb + items.Eraser;
                int before = boosters();
                bool flown = false;
                Assert.Null(JobRun.DevCommand("의상 도안 이벤트 폭탄 사용 수 설정"));
                Until("UIRoot/DialogCanvas/InputDialog/OkButton");
                Assert.Null(JobRun.Do("type UIRoot/DialogCanvas/InputDialog/InputField 150"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                JobRun.Frames(60);
                Assert.Empty(JobRun.Thrown(() =>
                {
                    Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/RegularEventGroup/MainSlot/MakingCostumeDesign"));
                    for (int i = 0; i < 90 && CostumeDesignEventModule.COSTUME_DESIGN_COST <= design.RemainUsedBombCount; i++)
                    {
                        JobRun.Frames(60);
                        // Each reward's copy flies over the designer's canvas.
                        var canvas = PlayerLoop.FindActive("UIRoot/UICharacterCanvas");
                        flown |= canvas != null && PlayerLoop.FindActive("UIRoot/UICharacterCanvas/UICharacterEffect/olga") != null
                            && canvas.GetComponentsInChildren<UnityEngine.RectTransform>().Any(t => t.name.EndsWith("(Clone)"));
                    }
                    Until("UIRoot/DialogCanvas/MakingCostumeDesignInfoDialog/CloseButton");
                }));
                Assert.True(before < boosters());
                Assert.True(flown);
            });
        }

        [Fact]
        public void J14_TownReactsToAStageFailedWithItsLastHeart()
        {
            Run(10, new string[0], () =>
            {
                const string bubble = "UIRoot/TownPanel/BubbleGroup/TownBubble/Text";
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                Until("UIRoot/DialogCanvas/StagePrepareDialog/OkButton");
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
                Until("UIRoot/StageCanvas/MenuButton");
                Assert.Null(JobRun.DevCommand("하트 제거"));
                Assert.Null(JobRun.DevCommand("스테이지 실패"));
                Until("UIRoot/DialogCanvas/StageContinueDialog");
                Assert.Null(JobRun.Do("key Escape"));
                for (int i = 0; i < 40 && Text(bubble) != I18N.GetText("interaction_levelClearFail_1"); i++)
                    JobRun.Frames(30);
                Assert.Equal(I18N.GetText("interaction_levelClearFail_1"), Text(bubble));
            });
        }

        [Fact]
        public void J30_StudioBeginsAfterAStageAsksForTheWorldMapThenPaysAPhaseClear()
        {
            Run(26, new[] { "NonstopEvent" }, () =>
            {
                Assert.False(GameSystem.FindModule<NonstopEventModule>().IsEventAvailable());
                PlayStage();
                Until("UIRoot/DialogCanvas/PhotoStudioInfoDialog/Begin");
                Assert.Equal(I18N.GetText("desc_studioBegin"), Text("UIRoot/DialogCanvas/PhotoStudioInfoDialog/Begin/Desc"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/PhotoStudioInfoDialog/OkButton"));
                Until("UIRoot/DialogCanvas/BasicDialog");
                Assert.True(GameSystem.FindModule<NonstopEventModule>().IsEventAvailable());
                Assert.Equal(I18N.GetText("desc_studioUnlock_2"), Text("UIRoot/DialogCanvas/BasicDialog/DescText"));
                CloseAll();

                // The second chapter's first quest done (the dev command), the world map leads to the studio; a studio stage's clear is counted.
                Assert.Null(JobRun.DevCommand("퀘스트 진척도 변경하기"));
                Until("UIRoot/DialogCanvas/InputDialog/OkButton");
                Assert.Null(JobRun.Do("type UIRoot/DialogCanvas/InputDialog/InputField q_2_1_2"));
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                JobRun.Frames(120);
                ClearStage();
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/WorldMap"));
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("click UIRoot/TownCanvas/WorldMap/Regions/JustinStudio"));
                JobRun.Frames(600);
                Assert.Equal("JustinStudio", GameSystem.FindModule<TownModule>().GetCurrentRegionId());
                for (int i = 0; i < 20 && PlayerLoop.FindActive("UIRoot/TownCanvas/CutsceneForeground") != null; i++)
                {
                    JobRun.Do("click UIRoot/TownCanvas/CutsceneForeground/SkipButton");
                    JobRun.Frames(120);
                }
                CloseAll();

                // A clear of the first phase's last level moves on to the next phase and gives the phase's coins.
                var studio = GameSystem.FindModule<NonstopEventDataManager>();
                studio.CurrentProgress.Level = NonstopEventDataManager.EVENT_PHASE_LEVEL_COUNT[0] - 1;
                PlayStage("PlayNonstopEvent");
                Until("UIRoot/DialogCanvas/RewardDialog/OkButton");
                int coins = SyncResources.Coin;
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/RewardDialog/OkButton"));
                CloseAll();
                Assert.Equal(1, studio.CurrentProgress.Phase);
                Assert.Equal(0, studio.CurrentProgress.Level);
                Assert.Contains($"NonstopEvent_{studio.CurrentSeason}_0", BasicStorage.ReceivedNonstopEventRewards);
                Assert.Equal(coins + 300, SyncResources.Coin);
            });
        }
    }
}
