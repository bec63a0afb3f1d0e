using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Material copies made from Resources, destroyed by SafeDespawn or, for leftovers, Cleanup.
    /// </summary>
    public static class MaterialEx
    {
        static List<Material> instances = new List<Material>();

        /// <summary>
        /// Null, with an error, when the material cannot be loaded.
        /// </summary>
        public static Material Instantiate(string resourcePath)
        {
            var source = Resources.Load<Material>(resourcePath);
            if (source == null)
            {
                Debug.LogError("MaterialEx.Instantiate(): Can't load the material: " + resourcePath);
                return null;
            }
            var mat = Object.Instantiate(source);
            instances.Add(mat);
            return mat;
        }

        public static void SafeDespawn(this Material mat)
        {
            if (mat == null) return;
            instances.Remove(mat);
            Object.Destroy(mat);
        }

        public static void Cleanup()
        {
            foreach (var mat in instances)
            {
                if (mat != null) Object.Destroy(mat);
            }
            instances.Clear();
        }
    }
}
