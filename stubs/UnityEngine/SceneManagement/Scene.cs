// Stands in for the Unity engine: UnityEngine.SceneManagement.Scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal List<GameObject> roots;

        public string name { get; internal set; }
        /// <summary>
        /// These are the same test here, whereas Unity can have a valid scene that is not loaded.
        /// </summary>
        public bool isLoaded => roots != null;
        public bool IsValid() => roots != null;
        public int rootCount => roots?.FindAll(g => g).Count ?? 0;
        public GameObject[] GetRootGameObjects() => roots?.FindAll(g => g).ToArray() ?? new GameObject[0];
    }
}
