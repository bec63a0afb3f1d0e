// Stands in for the Unity engine (UI): preferred sizes given by hand to the layout; -1 means none.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual float preferredWidth
        {
            get => m_PreferredWidth;
            // Setting a size here only stores it; Unity's LayoutElement also marks the layout for
            // rebuild when the value changes.
            set => m_PreferredWidth = value;
        }

        public virtual float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }

        public virtual int layoutPriority
        {
            get => m_LayoutPriority;
            set => m_LayoutPriority = value;
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }
}
