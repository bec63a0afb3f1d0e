using UnityEngine;

namespace Melvezo
{
    public static class GameObjectEx
    {
        /// <summary>
        /// Destroys at the end of the frame while playing, at once otherwise.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (Application.isPlaying)
                Object.Destroy(obj);
            else
                Object.DestroyImmediate(obj);
        }

        /// <summary>
        /// The object at a path ("UIRoot/Camera"): the first name must be an active object, the
        /// rest may be inactive and each may stand any depth below the one before it.
        /// </summary>
        public static GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0)
                return GameObject.Find(path);
            var first = GameObject.Find(path.Substring(0, slash));
            if (first == null)
                return null;
            var tr = first.transform.FindChildByPath(path.Substring(slash + 1));
            return tr != null ? tr.gameObject : null;
        }

        public static T Find<T>(string path) where T : Component
        {
            var obj = Find(path);
            return obj != null ? obj.GetComponent<T>() : null;
        }

        /// <summary>
        /// Puts the object named name under the object named parentName.
        /// </summary>
        public static void MoveTo(string name, string parentName, bool worldPositionStays = true)
        {
            var obj = Find(name);
            var parent = Find(parentName);
            if (obj != null && parent != null)
                obj.transform.SetParent(parent.transform, worldPositionStays);
        }
    }
}
