/*
 * Drives a RectTransform's anchors so the element lines up with the whole screen or with the safe
 * area, whatever its parent is. SetDirty resolves the element, its parent and the root canvas and,
 * when all exist and the element is not the root itself, marks it initialized and calls
 * UpdateAnchor. UpdateAnchor registers the anchors as driven, maps the target region from
 * root-canvas space into the parent's anchor space through world rects, and puts the previous
 * offsets back. Enabling and parent changes rerun SetDirty, dimension changes rerun UpdateAnchor,
 * and disabling releases the driven anchors.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
public class ScreenAnchor : UIBehaviour, ILayoutSelfController, ILayoutController
{
    [SerializeField]
    private ScreenAnchorType anchorType = ScreenAnchorType.None;

    [SerializeField]
    private bool ignoreParentRect = false;

    private RectTransform rectTr;
    private RectTransform parentRectTr;
    private RectTransform rootCanvasRectTr;
    private bool isInitilized;
    /// <summary>
    /// Marks the anchors as driven so they show as locked in the inspector; it is cleared and
    /// refilled on each update.
    /// </summary>
    private DrivenRectTransformTracker tracker = default(DrivenRectTransformTracker);

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        isInitilized = false;
        tracker.Clear();
        // After the driven anchors are released a layout rebuild is requested so the rect is laid
        // out again.
        LayoutRebuilder.MarkLayoutForRebuild(rectTr);
        base.OnDisable();
    }

    protected override void OnTransformParentChanged()
    {
        SetDirty();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        UpdateAnchor();
    }

    /// <summary>
    /// Required by ILayoutSelfController but left empty; anchors are updated from the transform
    /// callbacks instead.
    /// </summary>
    public void SetLayoutHorizontal()
    {

    }

    public void SetLayoutVertical()
    {

    }

    private void SetDirty()
    {
        this.isInitilized = false;
        this.rectTr = GetComponent<RectTransform>();
        if (this.rectTr == null)
        {
            return;
        }

        if (transform.parent == null)
        {
            return;
        }

        this.parentRectTr = transform.parent.GetComponent<RectTransform>();
        if (this.parentRectTr == null)
        {
            return;
        }

        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return;
        }

        this.rootCanvasRectTr = canvas.rootCanvas.RectTransform();
        // An element that is itself the root canvas is left alone, since the canvas sets its rect.
        if (this.rootCanvasRectTr.transform == transform)
        {
            return;
        }

        this.isInitilized = true;
        UpdateAnchor();
    }

    private void UpdateAnchor()
    {
        if (!IsActive() || !isInitilized)
        {
            return;
        }

        // Cleared before the None check so switching to None also releases the anchors.
        tracker.Clear();

        if (this.anchorType == ScreenAnchorType.None)
        {
            return;
        }

        tracker.Add(this, this.rectTr, DrivenTransformProperties.Anchors);

        Vector2 localAnchorMin = Vector2.zero;
        Vector2 localAnchorMax = Vector2.one;

        switch (this.anchorType)
        {
            case ScreenAnchorType.Screen:
                this.CalculateLocalAnchor(Vector2.zero, Vector2.one, out localAnchorMin, out localAnchorMax);
                break;

            case ScreenAnchorType.SafeArea:
                Rect safeArea = SafeAreaHelper.GetSafeArea();
                Vector2 safeAreaAnchorMin = new Vector2(safeArea.xMin / Screen.width, safeArea.yMin / Screen.height);
                Vector2 safeAreaAnchorMax = new Vector2(safeArea.xMax / Screen.width, safeArea.yMax / Screen.height);
                this.CalculateLocalAnchor(safeAreaAnchorMin, safeAreaAnchorMax, out localAnchorMin, out localAnchorMax);
                break;
        }

        // Offsets are read before and written back after the anchor change so the element keeps
        // the same margins from its new anchors.
        Vector2 localOffsetMin = this.rectTr.offsetMin;
        Vector2 localOffsetMax = this.rectTr.offsetMax;

        this.rectTr.anchorMin = localAnchorMin;
        this.rectTr.anchorMax = localAnchorMax;
        this.rectTr.offsetMin = localOffsetMin;
        this.rectTr.offsetMax = localOffsetMax;
    }

    private Rect GetWorldRect(RectTransform rectTransform)
    {
        Matrix4x4 matrix = rectTransform.localToWorldMatrix;
        Rect rect = rectTransform.rect;

        // The bottom-left and top-right corners are taken to world space and spanned; without
        // rotation these are the rect's world extents.
        Vector3 rectMin = matrix.MultiplyPoint(new Vector3(rect.x, rect.y, 0f));
        Vector3 rectMax = matrix.MultiplyPoint(new Vector3(rect.xMax, rect.yMax, 0f));
        return Rect.MinMaxRect(rectMin.x, rectMin.y, rectMax.x, rectMax.y);
    }

    private void CalculateLocalAnchor(Vector2 anchorMin, Vector2 anchorMax, out Vector2 localAnchorMin, out Vector2 localAnchorMax)
    {
        if (ignoreParentRect)
        {
            localAnchorMin = anchorMin;
            localAnchorMax = anchorMax;
            return;
        }

        // Example: a root canvas spanning 0..1000 in world x with safe anchors 0.05..0.95 gives
        // 50..950; a parent spanning 100..900 yields local anchors (50-100)/800 = -0.0625 and 1 +
        // (950-900)/800 = 1.0625, outside 0..1 because the target reaches past the parent.
        Rect worldRect = GetWorldRect(rootCanvasRectTr);
        worldRect.xMin += anchorMin.x * worldRect.width;
        worldRect.xMax += (anchorMax.x - 1f) * worldRect.width;
        worldRect.yMin += anchorMin.y * worldRect.height;
        worldRect.yMax += (anchorMax.y - 1f) * worldRect.height;

        Rect parentWorldRect = GetWorldRect(parentRectTr);

        localAnchorMin.x = (worldRect.xMin - parentWorldRect.xMin) / parentWorldRect.width;
        localAnchorMax.x = 1 + (worldRect.xMax - parentWorldRect.xMax) / parentWorldRect.width;
        localAnchorMin.y = (worldRect.yMin - parentWorldRect.yMin) / parentWorldRect.height;
        localAnchorMax.y = 1 + (worldRect.yMax - parentWorldRect.yMax) / parentWorldRect.height;
    }
}
