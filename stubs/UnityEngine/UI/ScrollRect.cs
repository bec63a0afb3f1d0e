// Stands in for the Unity engine (UI): a dragged content moved inside its viewport, kept within its bounds, with its vertical scrollbar.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [SerializeField] Scrollbar m_VerticalScrollbar;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>The scrollbar's value moves the content; each frame the scrollbar follows the content.</summary>
        protected override void OnEnable()
        {
            if (m_VerticalScrollbar != null)
                m_VerticalScrollbar.onValueChanged.AddListener(SetVertical);
        }

        protected override void OnDisable()
        {
            if (m_VerticalScrollbar != null)
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVertical);
        }

        void SetVertical(float value)
        {
            if (m_Content != null)
                normalizedPosition = new Vector2(normalizedPosition.x, value);
        }

        void LateUpdate()
        {
            if (m_VerticalScrollbar != null && m_Content != null)
                m_VerticalScrollbar.value = normalizedPosition.y;
        }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>
        /// Where the content is scrolled to on each axis: 0 at its left / bottom edge, 1 at its right / top edge.
        /// The content is taken to lie directly in the viewport.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get
            {
                var view = ViewRect.rect;
                var min = ContentMin();
                var hidden = m_Content.rect.size - view.size;
                return new Vector2(Normalized(view.xMin - min.x, hidden.x), Normalized(view.yMin - min.y, hidden.y));
            }
            set
            {
                var view = ViewRect.rect;
                var hidden = m_Content.rect.size - view.size;
                var min = ContentMin();
                var to = new Vector2(hidden.x > 0f ? view.xMin - value.x * hidden.x : min.x, hidden.y > 0f ? view.yMin - value.y * hidden.y : min.y);
                if (to == min)
                    return;
                m_Content.localPosition += (Vector3)(to - min);
                // Invoked at once from the setter here; Unity raises onValueChanged in LateUpdate,
                // after it sees that the content has moved.
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        static float Normalized(float scrolled, float hidden)
        {
            if (hidden > 0f)
                return scrolled / hidden;
            return scrolled > 0.001f ? 1f : 0f;
        }

        Vector2 ContentMin() => (Vector2)m_Content.localPosition + m_Content.rect.min;

        /// <summary>Moves the content with the pointer on the allowed axes, no further than its edges.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
                return;
            var canvas = GetComponentInParent<Canvas>();
            var delta = eventData.delta / (canvas != null ? canvas.rootCanvas.scaleFactor : 1f);
            var position = normalizedPosition;
            var hidden = m_Content.rect.size - ViewRect.rect.size;
            // Unity's default elastic movement lets a drag pull past the edges and spring back,
            // with inertia after release; here the position is clamped and stops with the pointer.
            if (m_Horizontal && hidden.x > 0f)
                position.x = Mathf.Clamp01(position.x - delta.x / hidden.x);
            if (m_Vertical && hidden.y > 0f)
                position.y = Mathf.Clamp01(position.y - delta.y / hidden.y);
            normalizedPosition = position;
        }
    }
}
