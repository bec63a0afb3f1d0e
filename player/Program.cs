using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The host's part: loads the game's assembly, opens the first scene and runs frames with typed lines from
    /// standard input (click PATH, drag PATH DX DY, key NAME, frames N, wait SECONDS, screen, quit).
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Assembly.Load(new AssemblyName("MT"));
            SceneManager.LoadScene("Main");
            PlayerLoop.RunFrame();
            PlayerLoop.Run(Console.In);
        }
    }
}
