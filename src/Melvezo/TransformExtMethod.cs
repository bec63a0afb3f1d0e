/*
 * Extension methods on any Component that reach its GameObject or Transform: toggling activity,
 * finding descendants by name or path, setting position, scale and layer, and removing children.
 * The searches walk childCount and GetChild, so inactive children are visited too. They return
 * null rather than throw when nothing matches. The XY setters keep the current z.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// GameObject work reached through any component (Transform, RectTransform, Image, Text…).
    /// </summary>
    public static class TransformExtMethod
    {
        public static void SetActive(this Component self, bool active = true)
        {
            self.gameObject.SetActive(active);
        }

        public static bool GetActiveSelf(this Component self)
        {
            return self.gameObject.activeSelf;
        }

        public static void ToggleActive(this Component self)
        {
            self.gameObject.SetActive(!self.gameObject.activeSelf);
        }

        /// <summary>
        /// The first descendant of that name, depth first, inactive ones included; null if none.
        /// </summary>
        public static Transform FindChildByName(this Component self, string name)
        {
            // The search is depth first in child order: a child is checked, then its whole
            // subtree, before its next sibling. For example, if A (which has a child X) comes
            // before a direct child X, the X under A is returned. self itself is never compared.
            var tr = self.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                var child = tr.GetChild(i);
                if (child.name == name)
                    return child;
                var found = child.FindChildByName(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static T FindChildByName<T>(this Component self, string name) where T : Component
        {
            var child = self.FindChildByName(name);
            // Returns null when no descendant has the name, and also when the first one found
            // lacks a T; later matches are not tried.
            return child != null ? child.GetComponent<T>() : null;
        }

        /// <summary>
        /// The descendant at a path of names ("a/b"), inactive ones included; each name may stand any depth below
        /// the one before it. Null if none.
        /// </summary>
        public static Transform FindChildByPath(this Component self, string path)
        {
            // Transform.Find tries the exact path first. Only if that fails does FindByNames let
            // each segment sit at any depth below the one before it.
            return self.transform.Find(path) ?? FindByNames(self.transform, path.Split('/'), 0);
        }

        /// <summary>
        /// Matches names[index..] below tr. A child named names[index] either ends the search (if
        /// it is the last segment) or continues with the next segment under it. Failing that, the
        /// same segment is sought deeper inside the child. Example: "a/b" under root→x→a→y→b. x
        /// does not match, so "a" is sought inside x. a matches, so "b" is sought under a; y fails,
        /// and b is found inside y.
        /// </summary>
        private static Transform FindByNames(Transform tr, string[] names, int index)
        {
            for (int i = 0; i < tr.childCount; i++)
            {
                var child = tr.GetChild(i);
                var found = child.name != names[index] ? null
                    : index == names.Length - 1 ? child : FindByNames(child, names, index + 1);
                if ((found = found ?? FindByNames(child, names, index)) != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Uses only Transform.Find, so every segment must be a direct child of the one before.
        /// </summary>
        public static Transform FindChildByExactPath(this Component self, string path)
        {
            return self.transform.Find(path);
        }

        public static T FindChildByPath<T>(this Component self, string path) where T : Component
        {
            var child = self.FindChildByPath(path);
            return child != null ? child.GetComponent<T>() : null;
        }

        /// <summary>
        /// The direct children that have a T.
        /// </summary>
        public static List<T> FindChilds<T>(this Component self) where T : Component
        {
            // GetComponent gives one T per child, so a child holding two T components adds just
            // one.
            var list = new List<T>();
            var tr = self.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                var c = tr.GetChild(i).GetComponent<T>();
                if (c != null)
                    list.Add(c);
            }
            return list;
        }

        public static RectTransform RectTransform(this Component self)
        {
            // Null when the transform is a plain Transform and not a RectTransform.
            return self.transform as RectTransform;
        }

        public static void SetLocalPositionXY(this Component self, float x, float y)
        {
            var tr = self.transform;
            tr.localPosition = new Vector3(x, y, tr.localPosition.z);
        }

        public static void SetLocalPositionXY(this Component self, Vector3 pos)
        {
            self.SetLocalPositionXY(pos.x, pos.y);
        }

        public static void SetPositionXY(this Component self, float x, float y)
        {
            var tr = self.transform;
            tr.position = new Vector3(x, y, tr.position.z);
        }

        public static void SetPositionXY(this Component self, Vector2 pos)
        {
            self.SetPositionXY(pos.x, pos.y);
        }

        public static void SetLocalScaleXY(this Component self, float x, float y)
        {
            var tr = self.transform;
            tr.localScale = new Vector3(x, y, tr.localScale.z);
        }

        public static void SetLocalScaleXY(this Component self, Vector3 scale)
        {
            self.SetLocalScaleXY(scale.x, scale.y);
        }

        public static void SetLocalScaleX(this Component self, float x)
        {
            var tr = self.transform;
            tr.localScale = new Vector3(x, tr.localScale.y, tr.localScale.z);
        }

        public static void SetLocalScaleZ(this Component self, float z)
        {
            var tr = self.transform;
            tr.localScale = new Vector3(tr.localScale.x, tr.localScale.y, z);
        }

        /// <summary>
        /// The named layer, for the object and everything under it.
        /// </summary>
        public static void SetLayer(this Component self, string layerName, bool recursive = true)
        {
            // LayerMask.NameToLayer gives -1 for an unknown name, and that -1 is passed on as the
            // layer unchanged.
            self.SetLayer(LayerMask.NameToLayer(layerName), recursive);
        }

        public static void SetLayer(this Component self, int layer, bool recursive)
        {
            var tr = self.transform;
            tr.gameObject.layer = layer;
            if (!recursive)
                return;
            // Children are called with true, so the whole subtree gets the layer.
            for (int i = 0; i < tr.childCount; i++)
                tr.GetChild(i).SetLayer(layer, true);
        }

        public static T GetOrAddComponent<T>(this Component self) where T : Component
        {
            return self.gameObject.GetOrAddComponent<T>();
        }

        /// <summary>
        /// Creates an empty child object of that name.
        /// </summary>
        public static GameObject AddChild(this Component self, string name)
        {
            return self.gameObject.AddChild(name);
        }

        /// <summary>
        /// Destroys every child object (at the end of the frame).
        /// </summary>
        public static void DestroyAllChildren(this Component self)
        {
            var tr = self.transform;
            // Counting down from the last index keeps every index valid even if a child leaves the
            // list during the loop.
            for (int i = tr.childCount - 1; i >= 0; i--)
                GameObjectEx.Destroy(tr.GetChild(i).gameObject);
        }

        /// <summary>
        /// Detaches and destroys every child object, so the transform has no children at once.
        /// </summary>
        public static void ClearChildren(this Component self)
        {
            var tr = self.transform;
            for (int i = tr.childCount - 1; i >= 0; i--)
            {
                var child = tr.GetChild(i);
                // Detaching before Destroy drops childCount at once, so code later in the same
                // frame sees no children. false keeps the child's local values instead of
                // adjusting them to hold its world pose.
                child.SetParent(null, false);
                GameObjectEx.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// The path of names from the root, e.g. "UIRoot/Canvas/Button".
        /// </summary>
        public static string GetFullName(this Component self)
        {
            // Each step up prepends one parent name, so a root object gives just its own name.
            var tr = self.transform;
            string name = tr.name;
            for (var p = tr.parent; p != null; p = p.parent)
                name = p.name + "/" + name;
            return name;
        }
    }
}
