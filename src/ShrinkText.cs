/*
 * Keeps a Text component's font size as large as possible, counting down from fontSize, while the
 * text still fits the available height, and redoes this whenever the text's vertices are marked
 * dirty. Width and height come from an optional LayoutOption when its max flags are set, otherwise
 * from the rect itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class ShrinkText : UIBehaviour
{
    [SerializeField]
    private int fontSize;
    
    [SerializeField]
    private int fontSizeMin;

    private Text text;
    private LayoutOption layoutOption;

    protected override void OnEnable()
    {
        this.text = GetComponent<Text>();
        this.layoutOption = GetComponent<LayoutOption>();

        if (this.text != null)
        {
            // Registration here is paired with removal in OnDisable, so only an enabled component
            // resizes the text.
            this.text.RegisterDirtyVerticesCallback(UpdateFontSize);
        }
    }

    protected override void OnDisable()
    {
        if (this.text != null)
        {
            this.text.UnregisterDirtyVerticesCallback(UpdateFontSize);
        }
    }

    private void UpdateFontSize()
    {
        // The callback is removed during the update because setting fontSize dirties the vertices
        // again, which would call this method recursively; it is re-registered at the end.
        this.text.UnregisterDirtyVerticesCallback(UpdateFontSize);

        float width = ((this.layoutOption != null) && this.layoutOption.AllowMaxWidth) ? this.layoutOption.MaxWidth : this.text.GetPixelAdjustedRect().size.x;
        TextGenerationSettings textSetting = this.text.GetGenerationSettings(new Vector2(width, 0f));
        // Overflow is forced only in the measurement settings so the generator reports the full
        // height the text needs instead of a clipped one.
        textSetting.verticalOverflow = VerticalWrapMode.Overflow;

        if ((this.layoutOption != null) && (this.layoutOption.AllowMaxHeight == false))
        {
            // With a LayoutOption that has no max height, the text is first reset to the
            // configured size.
            this.text.fontSize = fontSize;
        }

        RectTransform rectTr = (RectTransform) transform;
        float height = ((this.layoutOption != null) && this.layoutOption.AllowMaxHeight) ? this.layoutOption.MaxHeight : rectTr.rect.height;

        int applySize;
        // Counts down from fontSize and stops at the first size whose preferred height fits; if
        // none fit the loop ends at 1. E.g. fontSize 40 with height 100, where the text needs 130
        // at 40 and first fits at 31, stops at 31.
        for (applySize = fontSize; 1 < applySize; applySize--)
        {
            textSetting.fontSize = applySize;
            // Dividing by pixelsPerUnit turns generator pixels into rect units so the value
            // compares with height.
            float preferredHeight = this.text.cachedTextGeneratorForLayout.GetPreferredHeight(this.text.text, textSetting) / this.text.pixelsPerUnit;
            if (preferredHeight <= height)
            {
                break;
            }
        }

        this.ApplyFontSize(applySize);
        this.text.RegisterDirtyVerticesCallback(UpdateFontSize);
    }

    private void ApplyFontSize(int applySize)
    {
        // Best fit is switched off so it does not override the size chosen here.
        if (this.text.resizeTextForBestFit)
        {
            this.text.resizeTextForBestFit = false;
        }

        if ((this.text.verticalOverflow != VerticalWrapMode.Overflow) && this.text.alignByGeometry)
        {
            Debug.LogWarning("<ShirnkText> Text의 Align By Geometry를 비활성화 했습니다. 해당 옵션을 사용하려면 먼저 Vertical Overflow의 값을 Overflow로 설정하십시오.");
            this.text.alignByGeometry = false;
        }

        if (this.text.fontSize != applySize)
        {
            // fontSizeMin acts as a floor only here: the loop may go lower, but the size written
            // never drops below it.
            this.text.fontSize = Mathf.Max(applySize, fontSizeMin);
        }
    }
}
