/*
 * Caps the preferred width and height that Unity's layout system reads for this RectTransform,
 * using optional limits where a negative value means no limit. Each layout input pass and each
 * size change re-reads the preferred size that the other layout components on the object report,
 * and clamps it to the limit. SetMaxSize changes the limits and schedules a rebuild so the new
 * caps take effect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class LayoutOption : LayoutElement
{
    /// <summary>
    /// 가로 길이 제한을 사용합니다.
    /// </summary>
    public bool AllowMaxWidth => maxWidth >= 0f;

    /// <summary>
    /// 가로 길이 제한입니다. (음수일 경우 제한하지 않음)
    /// </summary>
    public float MaxWidth => maxWidth;

    /// <summary>
    /// 세로 길이 제한을 사용합니다.
    /// </summary>
    public bool AllowMaxHeight => maxHeight >= 0f;

    /// <summary>
    /// 세로 길이 제한입니다. (음수일 경우 제한하지 않음)
    /// </summary>
    public float MaxHeight => maxHeight;

    [SerializeField]
    private float maxWidth = -1f;
    [SerializeField]
    private float maxHeight = -1f;

    /// <summary>
    /// Priority 2 outranks Text (0) and a default LayoutElement (1), so Unity takes this element's
    /// clamped preferred size over theirs.
    /// </summary>
    public override int layoutPriority => 2;

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        UpdateLayoutOption();
    }

    public override void CalculateLayoutInputVertical()
    {
        base.CalculateLayoutInputVertical();
        UpdateLayoutOption();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        UpdateLayoutOption();
    }

    /// <summary>
    /// A width or height of -1 clears that limit.
    /// </summary>
    public void SetMaxSize(float width, float height)
    {
        // Lifting a limit drops the preferred size that it capped.
        if (width == -1 && maxWidth != -1)
            this.preferredWidth = -1;
        if (height == -1 && maxHeight != -1)
            this.preferredHeight = -1;
        maxWidth = width;
        maxHeight = height;

        // Nothing recalculates until the layout is marked dirty, so new limits would otherwise
        // wait for an unrelated rebuild.
        LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
    }

    private void UpdateLayoutOption()
    {
        var rt = transform as RectTransform;

        if (maxWidth != -1)
        {
            // This element returns -1 here so the query skips it. Without that, its own priority 2
            // would make it read back its own clamped value and stay stuck at the cap after the
            // content shrinks. If no other component reports a size, the default is maxWidth.
            // Example: a Text reporting 500 with maxWidth 300 gives 300.
            var preferredWidth = LayoutUtility.GetLayoutProperty(rt, e => e.Equals(this) ? -1 : e.preferredWidth, maxWidth);
            this.preferredWidth = Mathf.Min(preferredWidth, maxWidth);
        }

        if (maxHeight != -1)
        {
            // Same as the width case: content of 120 with maxHeight 200 keeps 120.
            var preferredHeight = LayoutUtility.GetLayoutProperty(rt, e => e.Equals(this) ? -1 : e.preferredHeight, maxHeight);
            this.preferredHeight = Mathf.Min(preferredHeight, maxHeight);
        }
    }
}
