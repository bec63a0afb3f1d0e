// Stands in for the Unity engine (UI): shows a sprite, whole or filled in part.
namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Image, this stub is not an ILayoutElement, so layout gives it no preferred
    /// size from its sprite.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetVerticesDirty();
            }
        }

        public Type type
        {
            get => m_Type;
            set { m_Type = value; SetVerticesDirty(); }
        }

        public FillMethod fillMethod
        {
            get => m_FillMethod;
            set { m_FillMethod = value; SetVerticesDirty(); }
        }

        /// <summary>The part of a Filled image shown, 0 to 1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set { m_PreserveAspect = value; SetVerticesDirty(); }
        }
    }
}
