/*
 * A text dialog whose prefab is chosen per call, with OK and close buttons and characters placed
 * into a named child. Show stores the prefab and child names. OnSetup finds the buttons, sets the
 * OK label, and calls SetupPrefab, which hands that child to
 * UICharacterManager.ProcessCharacterReplace. OnCleanup releases the characters and destroys the
 * instance before the base cleanup runs.
 */
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// 해선교 등장 UI
    /// </summary>
    public class CharacterReplacePrefabDialog : TextDialogBase
    {
        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas dialogCanvas;
        protected RectTransform OkButtonTr;
        protected Text OkButtonText;
        protected RectTransform CloseButtonTr;
        /// <summary>
        /// Returned by PrefabName; set only through Show.
        /// </summary>
        private string prefabName;
        /// <summary>
        /// Path of the child, relative to Tr, that receives the characters.
        /// </summary>
        private string parentName;
        /// <summary>
        /// Filled by ProcessCharacterReplace; each entry is released in CleanupPrefab.
        /// </summary>
        private Dictionary<string, CompositeSpineCharacter> characters = new Dictionary<string, CompositeSpineCharacter>();

        public override string PrefabName
        {
            get { return prefabName; }
        }

        public string OkButton { get; protected set; }

        #region Dialog 클래스
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
            CloseButtonTr = Tr.FindChildByPath<RectTransform>("CloseButton");
            
            OkButtonText.SetText(OkButton);
            SetupPrefab();
            return true;
        }

        protected override void OnCleanup()
        {
            CleanupPrefab();
            base.OnCleanup();
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Cancel(DialogCancelType.Close);
        }


        /// <summary>
        /// Same as the full overload, with an empty title.
        /// </summary>
        public static CharacterReplacePrefabDialog Show(string content, string ok, string prefabName_, string parentName_, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(string.Empty, content, ok, prefabName_, parentName_, options);
        }

        public static CharacterReplacePrefabDialog Show(string title, string content, string ok, string prefabName_, string parentName_, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new CharacterReplacePrefabDialog {Title = title, Content = content, Options = options, OkButton = ok, prefabName = prefabName_, parentName = parentName_};
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion Dialog 클래스

        private void SetupPrefab()
        {
            //Hacky approach parent should contain prefab transform
            var dialogTr = Tr.FindChildByPath<RectTransform>(parentName);
            // Example: a dialog canvas sortingOrder of 5 places the characters at 6, one above the
            // canvas.
            var orderInLayer = dialogCanvas.sortingOrder+1;
            UICharacterManager.ProcessCharacterReplace(Tr, dialogTr,dialogCanvas, orderInLayer,characters);
        }

        private void CleanupPrefab()
        {
            // Copies the character objects into a list and releases them from last to first.
            var charactersKeys = characters.Values.ToList();
            for (var index = charactersKeys.Count - 1; 0 <= index; index--)
            {
                var characterName = charactersKeys[index];
                UICharacterManager.Cleanup(characterName);
            }
            // Tr is destroyed and set to null here, before base.OnCleanup runs.
            Tr.gameObject.Destroy();
            Tr = null;
        }
    }
}
