using System;
using System.Collections.Generic;
using System.Threading;
using Melvezo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace MT.Tests
{
    /// <summary>
    /// Runs a job as the player does: the main scene, frames at a device's pace, console lines; cleans up after.
    /// Use from test classes in [Collection("Global")].
    /// </summary>
    static class JobRun
    {
        public static void Start(Action check)
        {
            Model.StoryQuestDB.Data.Clear();
            SceneManager.LoadScene("Main");
            try
            {
                Frames(600);
                check();
            }
            finally
            {
                // As on quit: the game cleans up while its scene is alive (a stage's tiles still reach their views).
                GameSystem.Cleanup();
                foreach (var name in new[] { "Execution", "EventSystem", "UIRoot", "2DRoot", "Data" })
                    Object.DestroyImmediate(GameObject.Find(name));
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        /// <summary>Runs frames until the local server's session is open (at most 3000); whether it opened.</summary>
        public static bool WaitForServer()
        {
            var server = GameSystem.FindModule<ServerModule>();
            for (int i = 0; i < 3000 && !server.IsOpened; i++)
                Frames(1);
            return server.IsOpened;
        }

        /// <summary>Taps the title, runs frames until the town is reached (at most 1800), then lets the arrival settle; null when the tap was done.</summary>
        public static string ToTown()
        {
            var tapped = Do("click UIRoot/TitleCanvas/Touch");
            for (int i = 0; i < 30 && State != AppStateModule.State.Town; i++)
                Frames(60);
            Frames(300);
            SkipCutscene();
            return tapped;
        }

        /// <summary>Skips the town cutscene playing (a quest's unlock cutscene on arrival) and takes its costume reward.</summary>
        public static void SkipCutscene()
        {
            if (Do("click UIRoot/TownCanvas/CutsceneForeground/SkipButton") != null)
                return;
            Frames(120);
            Do("click UIRoot/DialogCanvas/CostumeDialog/OkButton");
            Frames(300);
        }

        public const string SummaryOk = "UIRoot/StageResultCanvas/Summary/OkButton";

        /// <summary>Clears the stage with the dev finish (moves left), runs frames until its result's summary shows (at most 7200), then lets it settle; whether it showed.</summary>
        public static bool ClearToSummary(Action watch = null)
        {
            new Stage.DevForceFinish { Success = true }.Dispatch();
            for (int i = 0; i < 120 && PlayerLoop.FindActive(SummaryOk) == null; i++)
            {
                Frames(60);
                watch?.Invoke();
            }
            Frames(120);
            return PlayerLoop.FindActive(SummaryOk) != null;
        }

        /// <summary>Picks a dev command by its name from the debug menu, as a user does; null when both clicks were done.</summary>
        public static string DevCommand(string name)
        {
            var refused = Do("click UIRoot/DebugMenuCanvas/OpenButton");
            Frames(2);
            return refused ?? Do("click UIRoot/DebugMenuCanvas/Panel/Content/Command" + GameSystem.CommandManager.Commands.FindIndex(c => c.Name == name));
        }

        /// <summary>A console line (click PATH, drag PATH DX DY, key NAME, frames N…); null when it was done.</summary>
        public static string Do(string line)
        {
            return PlayerLoop.Execute(line);
        }

        /// <summary>Runs the steps; the exceptions the game logged meanwhile.</summary>
        public static List<string> Thrown(Action steps)
        {
            var thrown = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) thrown.Add(text); };
            Application.logMessageReceived += log;
            try { steps(); }
            finally { Application.logMessageReceived -= log; }
            return thrown;
        }

        public static AppStateModule.State State => GameSystem.FindModule<AppStateModule>().CurrentState;
    }
}
