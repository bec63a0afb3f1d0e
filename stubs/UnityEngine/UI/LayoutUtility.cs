// Stands in for the Unity engine (UI): asks the layout elements of a RectTransform for its sizes.
using System;

namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.preferredWidth, 0f);

        public static float GetPreferredHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.preferredHeight, 0f);

        /// <summary>
        /// The value of the enabled element with the highest priority that gives one (negative means none),
        /// the largest among equal priorities; defaultValue when no element gives one.
        /// </summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
                return 0f;
            float result = defaultValue;
            int bestPriority = int.MinValue;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement element) || (component is Behaviour behaviour && !behaviour.isActiveAndEnabled))
                    continue;
                int priority = element.layoutPriority;
                if (priority < bestPriority)
                    continue;
                float value = property(element);
                if (value < 0f)
                    continue;
                if (priority > bestPriority || value > result)
                    result = value;
                bestPriority = priority;
            }
            return result;
        }
    }
}
