using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Put on objects PrefabPool spawns: which prefab they came from, and that they go back to the
    /// pool rather than being destroyed.
    /// </summary>
    public class PrefabTag : MonoBehaviour
    {
        public string PrefabName;
        public bool UsePool;
    }
}
