using UnityEngine.SceneManagement;

namespace Melvezo
{
    public static class SceneManagerEx
    {
        /// <summary>
        /// Unloads loaded scenes left without objects, keeping at least one scene.
        /// </summary>
        public static void RemoveEmptyScenes()
        {
            for (int i = SceneManager.sceneCount - 1; i >= 0 && SceneManager.sceneCount > 1; i--)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded && scene.rootCount == 0) SceneManager.UnloadSceneAsync(scene);
            }
        }
    }
}
