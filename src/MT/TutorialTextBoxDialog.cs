/*
 * Shows a tutorial text box as a dialog: the static Show builds an instance holding the text,
 * size, position, cursor and character options and hands it to DialogModule. OnSetup then applies
 * those stored values to the prefab's TutorialTextBox component and enables touch. Any pointer
 * down on the dialog's touch panel cancels it.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MT {
    public class TutorialTextBoxDialog : Dialog
    {
        bool isTweenCursor;
        bool withoutCharacter;
        string text;
        Vector2 rectVec;
        Vector2 position;
        TutorialTextBox textBox;

        public TutorialTextBoxDialog() { }

        public override string PrefabName { get { return "UI/TutorialTextBox"; } }

        protected override bool OnSetup(RectTransform parentTr) {
            base.OnSetup(parentTr);

            textBox = Tr.GetComponent<TutorialTextBox>();
            textBox.SetText(text, 1);
            // The x and y of rectVec go to whichever rect layout withoutCharacter selects.
            if(withoutCharacter)
                textBox.SetRectWithoutCharacter(rectVec.x, rectVec.y);
            else
                textBox.SetRect(rectVec.x, rectVec.y);
            textBox.transform.SetPositionXY(position);
            textBox.SetCursorBlink(isTweenCursor);
            textBox.SetTouchEnable(true);

            return true;
        }

        [Handler("DialogCanvas/Touch")]
        void Handler_ScreenPanel(InputAssistant.PointerDown msg)
        {
            Cancel(DialogCancelType.Cancel);
        }

        public static TutorialTextBoxDialog Show(string text_, Vector2 rectVec_, Vector2 pos, bool isTweenCursor_, bool withoutCharacter_ = false,
            DialogOptions options = DialogOptions.AutoClose)
        {
            // Fields are filled before DialogModule.Show because OnSetup reads them when the
            // prefab is set up.
            var dialog = new TutorialTextBoxDialog()
            {
                text = text_,
                rectVec = rectVec_,
                position = pos,
                isTweenCursor = isTweenCursor_,
                withoutCharacter = withoutCharacter_,
                Options = options
            };

            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
