/*
 * A dialog that shows the characters of a costume offer wearing it, with a localized description.
 * Show stores the description key and character infos before handing the dialog to DialogModule,
 * because OnSetup reads them. OnSetup puts one character into each numbered place and records it.
 * OnCleanup releases every character it recorded.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Shows the characters of a costume offer dressed in it, side by side ("Character1",
    /// "Character2"… places), with the offer's description.
    /// </summary>
    public class CostumeViewDialog : Dialog
    {
        public override string PrefabName
        {
            get { return "UI/CostumeViewDialog"; }
        }

        [SceneObject("UIRoot/DialogCanvas")] private Canvas dialogCanvas;

        private string descTextKey;
        private List<UICharacterInfo> infos;
        private readonly List<CompositeSpineCharacter> characters = new List<CompositeSpineCharacter>();

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // The Desc text is optional; without it, the description key goes unused.
            var desc = Tr.FindChildByPath<Text>("Desc");
            if (desc != null) desc.text = I18N.GetText(descTextKey);

            for (var i = 0; i < infos.Count; i++)
            {
                // Places are numbered from 1, so infos[0] goes to "Character1". Filling stops at
                // the first missing place, and any remaining infos are not shown.
                var place = Tr.FindChildByPath<RectTransform>("Character" + (i + 1));
                if (place == null) break;
                // Each character sorts one above the dialog canvas and one above the character
                // before it: with a canvas order of 10, the first two get 11 and 12.
                var character = UICharacterManager.CharacterReplace(place, infos[i], dialogCanvas, dialogCanvas.sortingOrder + 1 + i);
                // Only characters that were actually created are kept, so OnCleanup never sees a
                // null.
                if (character != null) characters.Add(character);
            }
            return true;
        }

        protected override void OnCleanup()
        {
            // The characters are released before the base cleanup and the list is emptied, so a
            // second cleanup releases nothing twice.
            foreach (var character in characters) UICharacterManager.Cleanup(character);
            characters.Clear();
            base.OnCleanup();
        }

        [Handler("./CloseButton")]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        /// <summary>
        /// The fields are set in the initializer so they are in place before DialogModule.Show
        /// leads to OnSetup.
        /// </summary>
        public static CostumeViewDialog Show(string descTextKey, List<UICharacterInfo> costumeInfoList, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new CostumeViewDialog
            {
                descTextKey = descTextKey,
                infos = costumeInfoList,
                Options = options,
            };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
