using UnityEngine;

namespace Melvezo
{
    public static class GameObjectExtMethod
    {
        public static Transform FindChildByName(this GameObject self, string name)
        {
            return self.transform.FindChildByName(name);
        }

        /// <summary>
        /// The descendant at a path of names ("a/b"), inactive ones included; null if none.
        /// </summary>
        public static T FindChildByName<T>(this GameObject self, string name) where T : Component
        {
            return self.transform.FindChildByName<T>(name);
        }

        public static GameObject FindChild(this GameObject self, string path)
        {
            var child = self.transform.Find(path);
            return child != null ? child.gameObject : null;
        }

        public static void AttachChild(this GameObject self, GameObject child, bool worldPositionStays = true)
        {
            child.transform.SetParent(self.transform, worldPositionStays);
        }

        /// <summary>
        /// Creates an empty child object of that name, placed at the parent's origin.
        /// </summary>
        public static GameObject AddChild(this GameObject self, string name)
        {
            var child = new GameObject(name);
            child.layer = self.layer;
            child.transform.SetParent(self.transform, false);
            return child;
        }

        /// <summary>
        /// Destroys the child object at that path, if there is one.
        /// </summary>
        public static void RemoveChild(this GameObject self, string path)
        {
            var child = self.transform.Find(path);
            if (child != null)
                GameObjectEx.Destroy(child.gameObject);
        }

        public static void Destroy(this GameObject self)
        {
            GameObjectEx.Destroy(self);
        }

        public static T GetOrAddComponent<T>(this GameObject self) where T : Component
        {
            var c = self.GetComponent<T>();
            return c != null ? c : self.AddComponent<T>();
        }
    }
}
