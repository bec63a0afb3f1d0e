// Stands in for the Unity engine (UI): the host's touch on an object, sent through EventSystems as a touch on a device is.
using System;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        const int DragSteps = 5;
        const float DoubleClickTime = 0.3f;

        static GameObject lastClicked;
        static float lastClickTime;
        static int clickCount;

        /// <summary>Whether the object itself takes clicks, and a click on it would be sent: nothing over the whole screen lies on it.</summary>
        public static bool IsClickable(GameObject go) => go != null && Handles<IPointerClickHandler>(go) && Refusal(go) == null
            && !(go.transform is RectTransform && go.GetComponentInParent<Canvas>() != null && Cover(go) != null);

        /// <summary>
        /// Presses, releases and clicks at the object's screen point; null when the touch reached it, else why not.
        /// The touch goes to what is on top there, as on a device: a graphic drawn over the object that covers it
        /// (an input blocker, a dialog's background) takes it, and an object off the screen cannot be touched.
        /// </summary>
        public static string Click(GameObject go)
        {
            var reason = Blocked(go);
            if (reason != null)
                return reason;
            var point = PlayerLoop.ScreenPoint(go);
            if (point.x < 0f || point.y < 0f || point.x > Screen.width || point.y > Screen.height)
                return $"off the screen (at {point.x:0}, {point.y:0})";
            var ui = go.transform is RectTransform && go.GetComponentInParent<Canvas>() != null;
            var cover = Cover(ui ? go : null);
            var target = cover ?? (Takes<IPointerClickHandler>(go) ? go : HitAt(point));
            reason = target == null ? "nothing handles a click" : Refusal(target);
            if ((cover == null || !ui) && reason != null)
                return target == null || target == go ? reason : $"the touch lands on '{target.name}': {reason}";
            if (reason == null)
            {
                var press = HandlerOf<IPointerDownHandler>(target);
                var clicked = HandlerOf<IPointerClickHandler>(target);
                var now = Time.unscaledTime;
                clickCount = clicked == lastClicked && now - lastClickTime < DoubleClickTime ? clickCount + 1 : 1;
                lastClicked = clicked;
                lastClickTime = now;
                var data = NewData(point);
                Send<IPointerDownHandler>(press, data, (h, d) => h.OnPointerDown(d));
                Send<IPointerUpHandler>(press ?? clicked, data, (h, d) => h.OnPointerUp(d));
                Send<IPointerClickHandler>(clicked, data, (h, d) => h.OnPointerClick(d));
            }
            return cover == null || !ui ? null : $"the touch lands on '{PathOf(cover)}', which is on top" + (reason != null ? $" ({reason})" : "");
        }

        /// <summary>
        /// Presses on the object's screen point, moves by delta pixels in a few steps and releases; moved is called
        /// after each step, so that the finger stays there for a frame. An object that handles no pointer event passes
        /// the touch to the object drawn on top at that point, as a device does; one that takes the press but no drag
        /// follows the finger through Input.
        /// </summary>
        public static string Drag(GameObject go, Vector2 delta, Action<Vector2> moved)
        {
            var reason = Blocked(go);
            if (reason != null)
                return reason;
            var start = PlayerLoop.ScreenPoint(go);
            var target = Takes<IDragHandler>(go) || Takes<IPointerDownHandler>(go) ? go : HitAt(start);
            var dragged = target == null ? null : HandlerOf<IDragHandler>(target);
            var press = target == null ? null : HandlerOf<IPointerDownHandler>(target);
            if (dragged == null && press == null)
                return "nothing handles a drag";
            var data = NewData(start);
            data.clickCount = 1;
            Send<IPointerDownHandler>(press, data, (h, d) => h.OnPointerDown(d));
            var threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
            var dragging = false;
            for (var i = 1; i <= DragSteps; i++)
            {
                var position = start + delta * i / DragSteps;
                data.delta = position - data.position;
                data.position = position;
                if (!dragging && dragged != null && (position - start).sqrMagnitude >= threshold * threshold)
                {
                    dragging = true;
                    Send<IBeginDragHandler>(dragged, data, (h, d) => h.OnBeginDrag(d));
                    // The press ends when another object takes the drag.
                    if (press != dragged)
                    {
                        Send<IPointerUpHandler>(press, data, (h, d) => h.OnPointerUp(d));
                        press = null;
                    }
                }
                if (dragging)
                    Send<IDragHandler>(dragged, data, (h, d) => h.OnDrag(d));
                moved(position);
            }
            data.delta = Vector2.zero;
            Send<IPointerUpHandler>(press, data, (h, d) => h.OnPointerUp(d));
            var over = target.transform is RectTransform rt && RectTransformUtility.RectangleContainsScreenPoint(rt, data.position) ? target : HitAt(data.position);
            if (press != null && over != null && press == HandlerOf<IPointerClickHandler>(over))
                Send<IPointerClickHandler>(press, data, (h, d) => h.OnPointerClick(d));
            if (dragged != null && !dragging)
                return $"moved less than the drag threshold ({threshold} px)";
            if (dragging)
                Send<IEndDragHandler>(dragged, data, (h, d) => h.OnEndDrag(d));
            return null;
        }

        static PointerEventData NewData(Vector2 position) => new PointerEventData(EventSystem.current)
        {
            pointerId = 0,
            button = PointerEventData.InputButton.Left,
            position = position,
            pressPosition = position,
            clickCount = clickCount,
        };

        /// <summary>Why a touch cannot reach the object: inactive, its canvas hidden or without raycasts, or a CanvasGroup letting none through.</summary>
        static string Blocked(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
                return "not active";
            var canvas = go.GetComponentInParent<Canvas>();
            if (canvas != null && !canvas.enabled)
                return "not shown (its canvas is disabled)";
            var raycaster = canvas != null ? canvas.GetComponent<GraphicRaycaster>() : null;
            if (raycaster != null && !raycaster.enabled)
                return "blocked (its canvas' GraphicRaycaster is disabled)";
            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled)
                    continue;
                if (!group.blocksRaycasts)
                    return "blocked (a CanvasGroup lets no touch through)";
                if (group.ignoreParentGroups)
                    break;
            }
            return null;
        }

        /// <summary>Why a click on the object would not be sent.</summary>
        static string Refusal(GameObject go)
        {
            var reason = Blocked(go);
            if (reason != null)
                return reason;
            var clicked = HandlerOf<IPointerClickHandler>(go);
            if (clicked == null)
                return "nothing handles a click";
            var press = HandlerOf<IPointerDownHandler>(go);
            if (press != null && press != clicked)
                return $"the press goes to '{press.name}', which takes no click";
            var selectable = clicked.GetComponent<Selectable>();
            if (selectable != null && selectable.isActiveAndEnabled && !selectable.IsInteractable())
                return "not interactable";
            return null;
        }

        /// <summary>Whether the object or a parent handles the event.</summary>
        static bool Takes<T>(GameObject go) => HandlerOf<T>(go) != null;

        /// <summary>The object itself or its nearest parent that handles the event.</summary>
        static GameObject HandlerOf<T>(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (Handles<T>(t.gameObject))
                    return t.gameObject;
            return null;
        }

        static bool Handles<T>(GameObject go) => go.activeInHierarchy && Array.Exists(go.GetComponents<Component>(), c => c is T && Live(c));

        static bool Live(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        /// <summary>
        /// Sends the event to each live component of the object that handles it, with its own copy of the data,
        /// since the events of one touch come at once here rather than over frames.
        /// </summary>
        static void Send<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call)
        {
            if (go == null)
                return;
            data = data.Copy();
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is T handler) || !Live(c))
                    continue;
                try
                {
                    call(handler, data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// The UI object drawn on top at the screen point that a touch reaches: one with a graphic that is a raycast
        /// target or a pointer handler, on the canvas of the highest sorting order, later in the hierarchy drawing over earlier.
        /// </summary>
        static GameObject HitAt(Vector2 point)
        {
            GameObject hit = null;
            var order = int.MinValue;
            foreach (var go in World.AllObjects())
            {
                if (!(go.transform is RectTransform rt) || !go.activeInHierarchy || go.GetComponentInParent<Canvas>() == null)
                    continue;
                if (!Array.Exists(go.GetComponents<Component>(), c => (c is Graphic g && g.raycastTarget || c is IEventSystemHandler) && Live(c)))
                    continue;
                var sorting = SortingOrder(go);
                if (sorting < order || !RectTransformUtility.RectangleContainsScreenPoint(rt, point) || Blocked(go) != null)
                    continue;
                hit = go;
                order = sorting;
            }
            return hit;
        }

        /// <summary>
        /// The top graphic over the whole screen that takes a touch meant for an object: drawn over a UI object and not
        /// a part of it (an input blocker, a dialog's background, a transition's foreground), or, for an object of the
        /// world (go null), the top one of all (the town's panel, a dialog's background). Views stretch over the
        /// screen what covers it and leave the rest at the default size at their parent's centre, unplaced, so only
        /// a graphic over the whole screen is taken to lie over another object.
        /// </summary>
        static GameObject Cover(GameObject go)
        {
            var all = World.AllObjects();
            var index = go == null ? -1 : all.IndexOf(go);
            var order = go == null ? int.MinValue : SortingOrder(go);
            GameObject top = null;
            for (var i = 0; i < all.Count; i++)
            {
                var c = all[i];
                if (!(c.transform is RectTransform rt) || !c.activeInHierarchy || go != null && c.transform.IsChildOf(go.transform) || c.GetComponentInParent<Canvas>() == null)
                    continue;
                var sorting = SortingOrder(c);
                if (sorting < order || sorting == order && i < index)
                    continue;
                if (!Array.Exists(c.GetComponents<Graphic>(), g => g.raycastTarget && Live(g)) || Blocked(c) != null)
                    continue;
                var box = ScreenBox(rt);
                if (box.xMin > 0.5f || box.yMin > 0.5f || box.xMax < Screen.width - 0.5f || box.yMax < Screen.height - 0.5f)
                    continue;
                top = c;
                order = sorting;
                index = i;
            }
            return top;
        }

        /// <summary>The sorting order of the canvas that draws the object: the nearest root or overriding one.</summary>
        static int SortingOrder(GameObject go)
        {
            var canvas = go.GetComponentInParent<Canvas>();
            while (!canvas.isRootCanvas && !canvas.overrideSorting)
                canvas = canvas.transform.parent.GetComponentInParent<Canvas>();
            return canvas.sortingOrder;
        }

        static Rect ScreenBox(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return Rect.MinMaxRect(Mathf.Min(corners[0].x, corners[2].x), Mathf.Min(corners[0].y, corners[2].y),
                Mathf.Max(corners[0].x, corners[2].x), Mathf.Max(corners[0].y, corners[2].y));
        }

        static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }
}
