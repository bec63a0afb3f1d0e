// Stands in for the Unity engine (UI): a scroll position from 0 to 1, moved by dragging along its direction; a change invokes onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] Direction m_Direction;
        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public Direction direction
        {
            get => m_Direction;
            set => m_Direction = value;
        }

        /// <summary>The handle's part of the bar, 0 to 1.</summary>
        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }

        public ScrollEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp01(value);
                if (m_Value == value)
                    return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>Moves the value as far as the handle follows the pointer along the bar.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            var vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            var reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            var rect = ((RectTransform)transform).rect;
            var canvas = GetComponentInParent<Canvas>();
            var travel = (vertical ? rect.height : rect.width) * (1f - m_Size) * (canvas != null ? canvas.rootCanvas.scaleFactor : 1f);
            if (travel <= 0f)
                return;
            // The value moves by the pointer's delta over the handle's free travel in screen
            // pixels (width 200, size 0.2, scale 1: travel 160, delta 40 adds 0.25), whereas
            // Unity's Scrollbar places the handle from the pointer's position.
            var moved = (vertical ? eventData.delta.y : eventData.delta.x) / travel;
            value += reverse ? -moved : moved;
        }
    }
}
