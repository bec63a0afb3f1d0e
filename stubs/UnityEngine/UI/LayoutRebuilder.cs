// Stands in for the Unity engine (UI): runs the layout of a subtree: element sizes bottom-up, then controllers top-down.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            Calculate(layoutRoot, true);
            Control(layoutRoot, true);
            Calculate(layoutRoot, false);
            Control(layoutRoot, false);
        }

        /// <summary>The layout is run at once rather than before the next draw.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);

        static void Calculate(Transform t, bool horizontal)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (Transform child in t)
                Calculate(child, horizontal);
            foreach (var component in t.GetComponents<Component>())
            {
                if (!(component is ILayoutElement e) || component is Behaviour b && !b.enabled)
                    continue;
                if (horizontal)
                    e.CalculateLayoutInputHorizontal();
                else
                    e.CalculateLayoutInputVertical();
            }
        }

        static void Control(Transform t, bool horizontal)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (var component in t.GetComponents<Component>())
            {
                if (!(component is ILayoutController c) || component is Behaviour b && !b.enabled)
                    continue;
                if (horizontal)
                    c.SetLayoutHorizontal();
                else
                    c.SetLayoutVertical();
            }
            // This stub visits every active child and calls controllers in component order; Unity
            // skips a subtree whose root has no ILayoutController and runs self-controllers first.
            foreach (Transform child in t)
                Control(child, horizontal);
        }
    }
}
