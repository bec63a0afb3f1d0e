/*
 * Plays the running game end to end through JobRun: clicks on UI paths, waits frames and reads app
 * state, stage data and stored progress. The test resets the saves, sets the player's stage with a
 * dev request in one session, then in a second session clears the stage and checks that the repeat
 * levels open and advance. JobRun.Do returns null when a step succeeds, so the checks assert null
 * on each click.
 */
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class ProgressJobTests
    {
        /// <summary>
        /// Null-conditionals yield null when the path is inactive or has no Text component, instead
        /// of throwing.
        /// </summary>
        static string Text(string path) => PlayerLoop.FindActive(path)?.GetComponent<UnityEngine.UI.Text>()?.text;

        /// <summary>One start of the game, from the title into the town, the cutscenes and popups of the arrival tapped away; the saves and the server's players stay.</summary>
        static void Run(System.Action check)
        {
            JobRun.Start(() =>
            {
                Assert.True(JobRun.WaitForServer());
                Assert.Null(JobRun.ToTown());
                Assert.Equal(AppStateModule.State.Town, JobRun.State);
                TapArrivalAway();
                check();
            });
        }

        /// <summary>Taps away the cutscenes and popups of an arrival in the town.</summary>
        static void TapArrivalAway()
        {
            // Capped at 30 rounds; each round taps the cutscene foreground and, when a dialog is
            // on top, clicks its CloseButton, falling back to its OkButton when that click fails.
            for (int i = 0; i < 30 && !TownPopupSequenceModule.IsSequenceEnd(); i++)
            {
                JobRun.Do("click UIRoot/TownCanvas/CutsceneForeground");
                // Built before the null check, but used only when a dialog is current.
                var dialog = "click UIRoot/DialogCanvas/" + DialogModule.CurrentDialog?.Tr.name;
                if (DialogModule.CurrentDialog != null && JobRun.Do(dialog + "/CloseButton") != null)
                    JobRun.Do(dialog + "/OkButton");
                JobRun.Frames(120);
            }
            // Extra frames let the town settle after the popup sequence.
            JobRun.Frames(300);
        }

        /// <summary>The prepare dialog's OK, the stage, a clear, its result, back in the town.</summary>
        static void PlayAndClear(string group, int number)
        {
            JobRun.Frames(120);
            Assert.IsType<StagePrepareDialog>(DialogModule.CurrentDialog);
            Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/StagePrepareDialog/OkButton"));
            JobRun.Frames(600);
            Assert.Equal(AppStateModule.State.Stage, JobRun.State);
            var info = EntitySystem.Get<StageData>().PlayInfo;
            // Reads the stage actually being played from the StageData entity and checks its group
            // and number.
            Assert.Equal((group, number), (info.Group, info.StageNumber));
            Assert.True(JobRun.ClearToSummary());
            Assert.Null(JobRun.Do("click " + JobRun.SummaryOk));
            JobRun.Frames(600);
            Assert.Equal(AppStateModule.State.Town, JobRun.State);
        }

        [Fact]
        public void J16_PastTheLastMainStageTheRepeatLevelPlays()
        {
            // Deletes the persistent saves and the local server's data, so the first session
            // creates a fresh player.
            foreach (var dir in new[] { Application.persistentDataPath, "LocalServer" })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            JobRun.Start(() =>
            {
                Assert.True(JobRun.WaitForServer());
                // A dev request puts the player at stage 300; the frames give its reply time to
                // arrive.
                new Protocol.DevSetStageReq { StageNumber = 300 }.Request();
                JobRun.Frames(120);
            });
            Run(() =>
            {
                // No repeat group is stored before the last main stage is cleared.
                Assert.Null(Model.BasicStorage.RepeatStageGroup);
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                PlayAndClear("Main", 300);
                // After clearing stage 300 the play button shows the next number, 301.
                Assert.Equal("301", Text("UIRoot/TownMenuCanvas/PlayStage/Text"));
                // In the same session: the all-clear notice's OK opens the first runway level.
                TapArrivalAway();
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayStage"));
                JobRun.Frames(120);
                Assert.IsType<ClosableDialog>(DialogModule.CurrentDialog);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/CloseableDialog/OkButton"));
                // Clearing the first repeat level stores its group and moves the current level to
                // 2.
                PlayAndClear("Repeat01", 1);
                Assert.Equal("Repeat01", Model.BasicStorage.RepeatStageGroup);
                Assert.Equal(2, Model.BasicStorage.RepeatStageCurrent);
                TapArrivalAway();
                Assert.Null(JobRun.Do("click UIRoot/TownMenuCanvas/PlayRepeatStage"));
                JobRun.Frames(120);
                var prepare = Assert.IsType<StagePrepareDialog>(DialogModule.CurrentDialog);
                // The repeat button opens the prepare dialog for that next level.
                Assert.Equal(("Repeat01", 2), (prepare.PlayInfo.Group, prepare.PlayInfo.StageNumber));
            });
        }
    }
}
