using UnityEngine;

namespace Melvezo
{
    public static class TransformEx
    {
        /// <summary>
        /// A new empty object at the scene root.
        /// </summary>
        public static Transform Create(string name)
        {
            return new GameObject(name).transform;
        }
    }
}
