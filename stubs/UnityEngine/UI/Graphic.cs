// Stands in for the Unity engine (UI): the base of what a canvas draws; nothing is drawn, the state is kept.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;
        [System.NonSerialized] UnityAction dirtyVertices;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>The material set, or the canvas' shared default one.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default")));
            set => m_Material = value;
        }

        /// <summary>Whether a touch on it stops here (Unity's default), else passes to what is under it.</summary>
        public bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        public void RegisterDirtyVerticesCallback(UnityAction action) => dirtyVertices += action;

        public void UnregisterDirtyVerticesCallback(UnityAction action) => dirtyVertices -= action;

        /// <summary>Tells the listeners that what is drawn has changed.</summary>
        protected void SetVerticesDirty() => dirtyVertices?.Invoke();
    }
}
