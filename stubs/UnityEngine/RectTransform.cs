// Stands in for the Unity engine: UnityEngine.RectTransform (anchors, pivot, size; a root canvas fills the screen).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition;
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => Resize(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Resize(() => m_AnchorMax = value); }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Resize(() => m_SizeDelta = value); }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        void Resize(Action change)
        {
            var size = rect.size;
            change();
            SizeChanged(size);
        }

        /// <summary>Tells the behaviours of this rect and of the stretched rects below it that the size changed, as Unity does.</summary>
        internal void SizeChanged(Vector2 oldSize)
        {
            if (gameObject != null && rect.size != oldSize)
                World.Notify(this, "OnRectTransformDimensionsChange", true, c => c is RectTransform r && r.m_AnchorMin != r.m_AnchorMax);
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; }
        }

        Canvas RootCanvas
        {
            get
            {
                var c = gameObject != null ? gameObject.GetComponent<Canvas>() : null;
                return c != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas ? c : null;
            }
        }

        Vector2 ParentSize
        {
            get
            {
                if (m_Parent is RectTransform p)
                    return p.rect.size;
                var c = RootCanvas;
                return c == null ? Vector2.zero : new Vector2(Screen.width, Screen.height) / c.scaleFactor;
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(m_Parent is RectTransform p))
                    return Vector2.zero;
                var r = p.rect;
                return new Vector2(r.xMin + r.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                    r.yMin + r.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        internal override Vector3 LocalPos
        {
            get
            {
                // Every root canvas not in world space, camera mode included, is placed at the
                // screen centre in pixels and scaled by its scale factor here; in Unity a
                // camera-mode canvas is placed in front of its camera in world units.
                if (RootCanvas != null)
                    return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                var p = AnchorReference + m_AnchoredPosition;
                return new Vector3(p.x, p.y, m_LocalPosition.z);
            }
            set
            {
                m_AnchoredPosition = (Vector2)value - AnchorReference;
                m_LocalPosition.z = value.z;
            }
        }

        internal override Vector3 LocalScale
        {
            get
            {
                var c = RootCanvas;
                return c == null ? m_LocalScale : Vector3.one * c.scaleFactor;
            }
            set => m_LocalScale = value;
        }

        public Rect rect
        {
            get
            {
                var size = RootCanvas != null ? ParentSize : Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                Resize(() =>
                {
                    m_SizeDelta -= offset;
                    m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
                });
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                Resize(() =>
                {
                    m_SizeDelta += offset;
                    m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
                });
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            var m = localToWorldMatrix;
            fourCornersArray[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin));
        }

        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            var i = (int)axis;
            var d = m_SizeDelta;
            d[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = d;
        }

        public enum Axis
        {
            Horizontal,
            Vertical,
        }
    }
}
