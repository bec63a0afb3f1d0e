// Stands in for the Unity engine: UnityEngine.SceneManagement.SceneManager (scenes are view files in Scenes/ beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        static readonly List<KeyValuePair<AsyncOperation, Action>> loading = new List<KeyValuePair<AsyncOperation, Action>>();
        static Scene active;
        static readonly List<Scene> scenes = new List<Scene>();

        public static int sceneCount => scenes.Count;

        public static Scene GetSceneAt(int index) => scenes[index];

        /// <summary>Destroys the scene's objects and drops it from the loaded scenes.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            scenes.Remove(scene);
            foreach (var go in scene.GetRootGameObjects())
                World.DestroyNow(go);
            // The unload is finished before this returns, whereas Unity completes it on a later
            // frame.
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>Single unloads every scene object but those kept by DontDestroyOnLoad, then builds Scenes/NAME.scene.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var file = SceneFile(sceneName);
            if (file == null)
                return;
            // The swap happens at once, inside this call, whereas Unity finishes LoadScene on the
            // next frame.
            if (mode == LoadSceneMode.Single)
                foreach (var go in World.roots.ToArray())
                    if (!go.dontDestroy)
                        World.DestroyNow(go);
            var scene = new Scene { name = sceneName, roots = ViewLoader.LoadScene(file) };
            if (mode == LoadSceneMode.Single)
                scenes.Clear();
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single || active.roots == null)
                active = scene;
            sceneLoaded?.Invoke(scene, mode);
        }

        static string SceneFile(string sceneName)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Scenes", sceneName + ".scene");
            if (File.Exists(file))
                return file;
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        /// <summary>The scene loads on a later frame; held at progress 0.9 while allowSceneActivation is false; null for a missing scene.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (SceneFile(sceneName) == null)
                return null;
            var op = new AsyncOperation();
            loading.Add(new KeyValuePair<AsyncOperation, Action>(op, () => LoadScene(sceneName, mode)));
            return op;
        }

        internal static void Update()
        {
            foreach (var pair in loading.ToArray())
            {
                var op = pair.Key;
                // Progress jumps straight to 0.9 on the first update, whereas Unity climbs toward
                // it while loading.
                op.m_Progress = 0.9f;
                if (!op.allowSceneActivation)
                    continue;
                loading.Remove(pair);
                pair.Value();
                op.Finish();
            }
        }
    }
}
