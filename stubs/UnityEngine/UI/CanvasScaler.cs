// Stands in for the Unity engine (UI): sets its canvas' scale factor from the screen size and a reference resolution.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand
        }

        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] float m_MatchWidthOrHeight;

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set => m_ReferenceResolution = value;
        }

        public ScreenMatchMode screenMatchMode
        {
            get => m_ScreenMatchMode;
            set => m_ScreenMatchMode = value;
        }

        /// <summary>0 matches the width, 1 the height, between them a blend of both.</summary>
        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set => m_MatchWidthOrHeight = Mathf.Clamp01(value);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update() => Handle();

        void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null)
                return;
            float x = Screen.width / m_ReferenceResolution.x;
            float y = Screen.height / m_ReferenceResolution.y;
            float scale;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    scale = Mathf.Min(x, y);
                    break;
                default:
                    // Blended in log space, so halfway between 2x and 0.5x is 1x.
                    scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(x, 2f), Mathf.Log(y, 2f), m_MatchWidthOrHeight));
                    break;
            }
            if (canvas.scaleFactor != scale)
                canvas.scaleFactor = scale;
        }
    }
}
