/*
 * Drives the game through JobRun's text commands (click, type, dev commands) and checks what a
 * player would see. A click that lands on the input blocker does nothing. Tapping a town character
 * raises a selection message, which a registered Listener records. The second to-do row's ad
 * raises the stored watch count. A dev command's input dialog reads the typed number and adds
 * nothing when the field is empty. InTown is the shared setup for the town tests. The static log
 * is shared between Listener and J5, so J5 clears it before registering.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    /// <summary>The console's touch and keyboard as a user meets them: what is on top takes a click; typing.</summary>
    [Collection("Global")]
    public class ConsoleJobTests
    {
        [Fact]
        public void J12_AButtonUnderTheInputBlockerTakesNoClick()
        {
            JobRun.Start(() =>
            {
                Assert.True(JobRun.WaitForServer());
                // Do and DevCommand return null when they reach their target and a description
                // otherwise, as the exact message asserted below shows.
                Assert.Null(JobRun.DevCommand("일반 일일 보상 출석 시간 수정"));
                JobRun.Frames(60);
                // Pressing OK starts the change whose server wait raises the blocker the loop
                // below polls for, checking for it once per frame for up to 300 frames.
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                // The change waits for the server behind the input blocker.
                for (int i = 0; i < 300 && PlayerLoop.FindActive("UIRoot/InputBlockCanvas/Blocker") == null; i++)
                    PlayerLoop.RunFrame();
                // The exact text proves the touch reaches the blocker and not the title's touch
                // area.
                Assert.Equal("click: the touch lands on 'UIRoot/InputBlockCanvas/Blocker', which is on top (nothing handles a click)", JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                JobRun.Frames(300);
                // Still at the title after 300 frames, so the blocked touch never started the move
                // to town.
                Assert.Equal(AppStateModule.State.Title, JobRun.State);
            });
        }

        public class Listener
        {
            /// <summary>
            /// H records the selected character's id in the shared log once an instance is
            /// registered with GameSystem.
            /// </summary>
            [Handler] void H(TownCanvasController.CharacterSelectionStarted m) { log.Add(m.TargetCharacter.CharacterId); }
        }

        /// <summary>
        /// Shared by every Listener instance and read by J5, so it must be cleared before each use.
        /// </summary>
        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();

        /// <summary>Logs in, sets the main stage to 25 (the to-do list's ad is offered past level 10), taps the title and closes the arrival popups.</summary>
        static void InTown()
        {
            Assert.True(JobRun.WaitForServer());
            // The dev request changes the server's record. The client's server and client copies
            // are then set to 25 directly, so both agree without waiting for a sync.
            new Protocol.DevSetStageReq { StageNumber = 25 }.Request();
            JobRun.Frames(120);
            var inventory = GameSystem.FindModule<InventoryModule>();
            inventory.Server.StageNumber = inventory.Client.StageNumber = 25;
            BasicStorage.LastPlayTime = TimeModule.Now();
            Assert.Null(JobRun.ToTown());
            // Up to 10 rounds of 120 frames. Each round clicks the current dialog's CloseButton
            // and ends early once the popup sequence reports its end.
            for (int i = 0; i < 10 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
            {
                var dialog = DialogModule.CurrentDialog;
                if (dialog != null)
                    JobRun.Do("click UIRoot/DialogCanvas/" + dialog.Tr.name + "/CloseButton");
                JobRun.Frames(120);
            }
        }

        [Fact]
        public void J5_ClickOnATownCharacterSelectsIt()
        {
            JobRun.Start(() =>
            {
                InTown();
                log.Clear();
                GameSystem.RegisterObject(new Listener());
                Assert.Null(JobRun.Do("click 2DRoot/CharacterView/jamie"));
                Assert.Equal(new[] { "jamie" }, log);
            });
        }

        [Fact]
        public void J7_J22_TheSecondToDoRowPlaysItsAd()
        {
            JobRun.Start(() =>
            {
                // No to-do ad watched yet, as for a new player.
                BasicStorage.TodoListAdWatchCount = 0;
                InTown();
                // The list's ad loads when the list first opens, and is offered from the next opening.
                const string list = "UIRoot/CustomDialogCanvas/TownStoryDialogV2/";
                // Each click is given 120 frames, so the list opens, closes and reopens before the
                // row is used.
                foreach (var line in new[] { "TownMenuCanvas/StoryQuest", "CustomDialogCanvas/TownStoryDialogV2/CloseButton", "TownMenuCanvas/StoryQuest" })
                {
                    Assert.Null(JobRun.Do("click UIRoot/" + line));
                    JobRun.Frames(120);
                }
                var watched = BasicStorage.TodoListAdWatchCount;
                // Item(Clone)#2 names the second of the same-named cloned rows.
                Assert.Null(JobRun.Do("click " + list + "TodoList/Container/Item(Clone)#2/AdLayout/WatchButton"));
                JobRun.Frames(300);
                // Exactly one more watch is counted; for example, 0 before becomes 1.
                Assert.Equal(watched + 1, BasicStorage.TodoListAdWatchCount);
            });
        }

        [Fact]
        public void J40_ADevCommandTakesATypedNumberAndRefusesAnEmptyField()
        {
            JobRun.Start(() =>
            {
                Assert.True(JobRun.WaitForServer());
                const string dialog = "UIRoot/DialogCanvas/InputDialog/";
                // Runs the dev command and presses OK. When typed is null the field is left
                // untouched, so OK is pressed with nothing entered.
                void AddInfiniteBooster(string typed)
                {
                    Assert.Null(JobRun.DevCommand("무제한 부스터 30분 추가"));
                    JobRun.Frames(60);
                    if (typed != null)
                        Assert.Null(JobRun.Do("type " + dialog + "InputField " + typed));
                    Assert.Null(JobRun.Do("click " + dialog + "OkButton"));
                    JobRun.Frames(60);
                }
                var second = InfiniteBooster.TranslateInfiniteItem(1);
                var remain = InfiniteBooster.GetInfiniteRemainTime(second);
                AddInfiniteBooster(null);
                // The check uses <= because the remaining time may tick down while frames run. An
                // empty field must add nothing.
                Assert.True(InfiniteBooster.GetInfiniteRemainTime(second) <= remain);
                AddInfiniteBooster("2");
                // Typing 2 must raise the remaining time by more than 25 * 60 = 1500 over the
                // first reading.
                Assert.True(InfiniteBooster.GetInfiniteRemainTime(second) > remain + 25 * 60);
                // After a valid entry the input dialog is closed.
                Assert.Null(PlayerLoop.FindActive(dialog));
            });
        }
    }
}
