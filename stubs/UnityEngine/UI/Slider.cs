// Stands in for the Unity engine (UI): a value between minValue and maxValue; a change invokes onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            // Only the bound is stored; Unity's Slider also re-clamps the current value into the
            // new range, which can invoke onValueChanged.
            set => m_MinValue = value;
        }

        public float maxValue
        {
            get => m_MaxValue;
            set => m_MaxValue = value;
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public virtual float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == value)
                    return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
