/*
 * Provides Text extension methods that set content after applying the language's font. Each setter
 * first calls SetLocalizedFont, which picks one font for Korean and English and another for every
 * other language code. It loads each font from Resources once and caches it in a static field.
 * Texts with non-dynamic fonts, or tagged InvariantFont, keep their font.
 */
using MT.Common;
using MT.Model;
using System;
using UnityEngine;
using UnityEngine.UI;

public static class TextExForLocalize
{
    static Font defaultFont;
    static Font etcFont;
    const string INVARIANT_FONT_TAG = "InvariantFont";

    /// <summary>
    /// Setting true overwrites any existing tag. Setting false only clears the tag if it is
    /// InvariantFont; any other tag is left unchanged and a warning is logged.
    /// </summary>
    public static void SetInvariantFont(this Text text, bool value)
    {
        if (value == true) {
            text.tag = INVARIANT_FONT_TAG;
        } else {
            if (text.CompareTag(INVARIANT_FONT_TAG) == false) {
                Debug.LogWarning("Text에 다른 tag가 할당되어 있습니다.");
                return;
            }
            text.tag = "Untagged";
        }
    }

    public static void SetText(this Text text, string value)
    {
        SetLocalizedFont(text);
        text.text = value;
    }

    public static void SetFormatText(this Text text, string format, params object[] args)
    {
        SetLocalizedFont(text);
        text.text = String.Format(format, args);
    }

    public static void SetLocalizedText(this Text text, string textId)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetText(textId);
    }

    public static void SetLocalizedFormatText(this Text text, string textId, params object[] args)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetFormatText(textId, args);
    }

    public static void SetLocalizedTimeSpan(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpan(timeSpan);
    }

    public static void SetLocalizedTimeSpanShort(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpanShort(timeSpan);
    }

    /// <summary>
    /// Writes the same short time-span text as SetLocalizedTimeSpanShort and returns nothing.
    /// </summary>
    public static void GetLocalizedTimeSpanShort(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpanShort(timeSpan);
    }
    public static void SetLocalizedTimeSpanForStatus(this Text text, TimeSpan timeSpan)
    {
        SetLocalizedFont(text);
        text.text = I18N.GetLocalizedTimeSpanForStatus(timeSpan);
    }

    static void SetLocalizedFont(this Text text)
    {
        if (text.font.dynamic == false) return;
        if (text.CompareTag(INVARIANT_FONT_TAG) == true) return;

        Font font = null;
        switch (I18N.Code)
        {
            case LangCode.KO:
            case LangCode.EN:
                // The font is loaded on first use only; if Resources.Load returns null, the field
                // stays null and loading is tried again on the next call.
                if (defaultFont == null) defaultFont = Resources.Load<Font>("Fonts/Font_BinggraeBold");
                font = defaultFont;
                break;
            default:
                if (etcFont == null) etcFont = Resources.Load<Font>("Fonts/Font_NotoSansBold");
                font = etcFont;
                break;
        }

        // When no font loaded, the Text keeps its current font; assigning only on change avoids
        // needless font swaps.
        if (font != null && text.font != font) {
            text.font = font;
        }
    }
}
