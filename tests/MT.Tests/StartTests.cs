/*
 * Starts the game from its main scene under the player loop and checks how far the startup gets:
 * the title screen, the login to the local server, and the trip from the title to the town and
 * back. Start clears the story quest data, loads the scene, runs 600 frames, runs the check, and
 * then always destroys the scene's root objects and cleans up the game system, so the next test
 * starts fresh.
 */
using System;
using System.Threading;
using Melvezo;
using MT;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MT.Tests
{
    [Collection("Global")]
    public class StartTests
    {
        /// <summary>Starts as the player does: the main scene, then frames at a device's pace; cleans up after the check.</summary>
        static void Start(Action check)
        {
            // Quest data left over from an earlier test would otherwise carry into this start.
            Model.StoryQuestDB.Data.Clear();
            SceneManager.LoadScene("Main");
            try
            {
                Frames(600);
                check();
            }
            finally
            {
                // These root objects are destroyed in finally even when the check fails.
                // GameObject.Find only finds active objects, so a root that is inactive stays
                // behind.
                foreach (var name in new[] { "Execution", "EventSystem", "UIRoot", "2DRoot", "Data" })
                    Object.DestroyImmediate(GameObject.Find(name));
                GameSystem.Cleanup();
            }
        }

        static void Frames(int count)
        {
            // Each frame is followed by a 2 ms sleep, so time-based steps move forward at about a
            // device's pace.
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        static AppStateModule.State State => GameSystem.FindModule<AppStateModule>().CurrentState;

        [Fact]
        public void J1_StartReachesTheTitle()
        {
            Start(() =>
            {
                Assert.Equal("Dev", GameSystem.Config["Variant"]);
                Assert.True(Model.BasicStorage.IsLoadingFinished);
                Assert.Null(PlayerLoop.FindActive("UIRoot/LoadingCanvas"));
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/TitleCanvas/Touch"));
            });
        }

        [Fact]
        public void J2_StartLogsInToTheLocalServer()
        {
            Start(() =>
            {
                var server = GameSystem.FindModule<ServerModule>();
                // Polls for up to 3000 single frames until the login has opened the server
                // session.
                for (int i = 0; i < 3000 && !server.IsOpened; i++)
                    Frames(1);
                Assert.True(server.IsOpened);
                Assert.True(GameSystem.FindModule<TimeModule>().IsInitialized);
            });
        }

        [Fact]
        public void J3_TitleToTownAndBack()
        {
            Start(() =>
            {
                // ExitCall returns the startup to the title, so the test goes on from a known
                // state whatever screen the first frames reached.
                new AppStateModule.ExitCall().Dispatch();
                Frames(60);
                Assert.Equal(AppStateModule.State.Title, State);
                Assert.Null(PlayerLoop.Execute("click UIRoot/TitleCanvas/Touch"));
                Frames(600);
                Assert.Equal(AppStateModule.State.Town, State);
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/TownMenuCanvas/PlayStage/PlayBtn"));
                Assert.Null(PlayerLoop.FindActive("UIRoot/TitleCanvas"));
                new AppStateModule.ExitCall().Dispatch();
                Frames(600);
                Assert.Equal(AppStateModule.State.Title, State);
                Assert.NotNull(PlayerLoop.FindActive("UIRoot/TitleCanvas/Touch"));
            });
        }
    }
}
