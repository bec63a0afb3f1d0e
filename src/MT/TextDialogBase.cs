using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A dialog with a title (TitleFrame/TitleText, the frame hidden when the title is empty) and
    /// a text (DescText).
    /// </summary>
    public abstract class TextDialogBase : Dialog
    {
        public string Title { get; protected set; }
        public string Content { get; protected set; }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            var titleFrame = Tr.FindChildByPath<RectTransform>("TitleFrame");
            if (titleFrame != null)
            {
                titleFrame.SetActive(!string.IsNullOrEmpty(Title));
                titleFrame.FindChildByPath<Text>("TitleText").SetText(Title ?? string.Empty);
            }
            var desc = Tr.FindChildByPath<Text>("DescText");
            if (desc != null)
                desc.SetText(Content ?? string.Empty);
            return true;
        }
    }
}
