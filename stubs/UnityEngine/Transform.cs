// Stands in for the Unity engine: UnityEngine.Transform (parent, children, local and world placement).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal virtual Vector3 LocalPos { get => m_LocalPosition; set => m_LocalPosition = value; }
        internal virtual Vector3 LocalScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => LocalScale; set => LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(LocalPos, m_LocalRotation, LocalScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => m_Parent == null ? LocalPos : m_Parent.localToWorldMatrix.MultiplyPoint3x4(LocalPos);
            set => LocalPos = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => m_Parent == null ? LocalScale : Vector3.Scale(m_Parent.lossyScale, LocalScale);

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 axis, float angle) => m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
        public void Translate(Vector3 translation) => position += rotation * translation;

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null)
                    t = t.m_Parent;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        /// <summary>The child at a path of names ("a/b"), inactive ones included, or null.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.m_Parent)
                if (t == p)
                    return true;
            return false;
        }

        List<Transform> Siblings => m_Parent != null ? m_Parent.children : null;

        public int GetSiblingIndex() => m_Parent != null ? m_Parent.children.IndexOf(this) : World.roots.IndexOf(gameObject);

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                if (World.roots.Remove(gameObject))
                    World.roots.Insert(Mathf.Clamp(index, 0, World.roots.Count), gameObject);
                return;
            }
            var s = Siblings;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void DetachChildren()
        {
            foreach (var c in children.ToArray())
                c.SetParent(null);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent)
                return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Can't set a transform's parent to one of its children.");
                return;
            }
            var go = gameObject;
            var oldParent = m_Parent;
            var size = this is RectTransform r ? r.rect.size : Vector2.zero;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            var wasActive = go.activeInHierarchy;
            if (m_Parent != null)
                m_Parent.children.Remove(this);
            else
                World.roots.Remove(go);
            m_Parent = p;
            if (p != null)
                p.children.Add(this);
            else if (!go.asset)
                World.roots.Add(go);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            var isActive = go.activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive)
                    World.Activate(go);
                else
                    World.Deactivate(go);
            }
            World.Notify(this, "OnTransformParentChanged", true);
            if (oldParent != null)
                World.Notify(oldParent, "OnTransformChildrenChanged", false);
            if (p != null)
                World.Notify(p, "OnTransformChildrenChanged", false);
            (this as RectTransform)?.SizeChanged(size);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        /// <summary>
        /// This enumerates a snapshot, so children added or removed during a loop are not seen,
        /// whereas Unity walks the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
