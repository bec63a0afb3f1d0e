/*
 * Shows a chapter-clear panel on the shared custom dialog canvas and records the clear in story
 * storage. Show dispatches a DialogShowRequested message. Its handler runs ShowImpl, which calls
 * SetupDialog and, after a curtain wait, plays a jingle and dispatches DialogOpened. SetupDialog
 * spawns the pooled panel and fills in the chapter number, localized title and today's date. It
 * then places the chapter's ending scene and characters behind the panel, and saves the clear with
 * the costumes those characters wear. The screenshot button hides both buttons while a capture
 * runs; the cancel button dispatches DialogCanceled, then CloseImpl tears everything down and
 * dispatches DialogClosed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// 챕터 클리어 다이얼로그
    /// </summary>
    public class ChapterClearDialog : Module
    {
        /// <summary>
        /// Request message built by Show; its ChapterId must be a key of GameDB.ChapterTable,
        /// because SetupDialog indexes the table with it.
        /// </summary>
        public class DialogShowRequested : MessageBase
        {
            public string ChapterId;
        }

        /// <summary>
        /// Dispatched at the end of ShowImpl, after the curtain wait and the jingle.
        /// </summary>
        public class DialogOpened : MessageBase
        {
        }

        public class DialogClosed : MessageBase
        {
        }

        /// <summary>
        /// Dispatched by the cancel handler before the close wait, so listeners get it ahead of
        /// DialogClosed.
        /// </summary>
        public class DialogCanceled : MessageBase
        {
        }

        /// <summary>
        /// This field and the next bind to the same scene object: the RectTransform is toggled on
        /// and off, and the Canvas supplies the spawn parent and the sortingOrder.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private Canvas canvas;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        private RectTransform bgTr;
        private const string DIALOG_PREFAB_PATH = "UI/ChapterClearDialog";
        private const string ENDING_PREFAB_PATH = "UI/Story";
        private RectTransform dialogTr;
        private ChapterRow chapterData;
        private RectTransform endingSceneTr;
        private RectTransform screenshotButtonTr;
        private RectTransform cancelButtonTr;
        /// <summary>
        /// Filled by UICharacterManager.ProcessCharacterReplace in SetupEndingPrefab and emptied in
        /// CleanupEndingPrefab; its keys are looked up in CostumeStorage when the clear is saved.
        /// </summary>
        private Dictionary<string, CompositeSpineCharacter> characters = new Dictionary<string, CompositeSpineCharacter>();

        public ChapterClearDialog()
        {
        }

        /// <summary>
        /// Tears down any panel and ending scene still shown when the module leaves.
        /// </summary>
        public override void OnUnregistering()
        {
            CleanupDialog();
        }

        [Handler("./ScreenshotButton", ChoreScheme.Single)]
        private IEnumerator Handler_Screenshot(InputAssistant.Clicked msg)
        {
            yield return TakeScreenshot();
        }

        [Handler("./CancelButton", ChoreScheme.Single)]
        private IEnumerator Handler_Cancel(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            new DialogCanceled().Dispatch();
            yield return CloseImpl();
        }

        [Handler(ChoreScheme.SingleManaged)]
        private IEnumerator Handler(DialogShowRequested msg)
        {
            yield return ShowImpl(msg.ChapterId);
        }

        [Handler(Local= true)]
        private void Handler_Clicked(InputAssistant.Clicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI,0);
        }

        public static void Show(string chapterId)
        {
            new DialogShowRequested { ChapterId = chapterId }.Dispatch();
        }
        private void SetupDialog(string chapterId)
        {
            // Clears any earlier panel first, so a second show request replaces the panel instead
            // of stacking one on top.
            CleanupDialog();
            dialogTr = PrefabPool.Spawn(DIALOG_PREFAB_PATH, canvas.transform).GetComponent<RectTransform>();
            dialogTr.SetActive();
            // Registered here and unregistered in CleanupDialog, so the module is attached only
            // while the panel exists.
            dialogTr.Register(this);
            chapterData = GameDB.ChapterTable[chapterId];
            screenshotButtonTr = dialogTr.FindChildByPath<RectTransform>("ScreenshotButton");
            cancelButtonTr = dialogTr.FindChildByPath<RectTransform>("CancelButton");
            var chapterNameText = dialogTr.FindChildByPath<Text>("Frame/ChapterName");
            // For ChapterNum 3 and a title that localizes to "Dawn", the text reads "3 Dawn".
            chapterNameText.SetText($"{chapterData.ChapterNum} {I18N.GetText(chapterData.Title)}");
            // The same time value is shown on screen and saved as the clear time, so the displayed
            // date matches the stored one.
            var systemTime = DateTime.Now.ToClockTime();
            var dateText = dialogTr.FindChildByPath<Text>("Frame/Date");
            dateText.SetText(systemTime.ToString("yyyy-MM-dd"));
            // Must run before SaveChapterClearInfo, which reads the characters dictionary that
            // this call fills.
            SetupEndingPrefab();
            SaveChapterClearInfo(chapterId, systemTime);
        }
        /// <summary>
        /// Works even when nothing is shown: the character loop does nothing on an empty
        /// dictionary, and a null panel is skipped.
        /// </summary>
        private void CleanupDialog()
        {
            CleanupEndingPrefab();
            if (dialogTr != null)
            {
                dialogTr.SetActive(false);
                // Resets the scale before the panel returns to the pool, so the next spawn starts
                // at scale one.
                dialogTr.localScale = Vector3.one;
                dialogTr.Unregister(this);
                PrefabPool.Despawn(dialogTr,true);
                dialogTr = null;
            }
            chapterData = null;
            screenshotButtonTr = null;
            cancelButtonTr = null;
        }
        private IEnumerator ShowImpl(string chapterId)
        {
            // Turns the canvas on and hides its shared Background; CloseImpl reverses both steps
            // in the opposite order.
            canvasTr.SetActive();
            bgTr.SetActive(false);
            SetupDialog(chapterId);
            yield return WaitFor.GameSeconds(TransitionOptions.FocusCurtainTime);
            SoundModule.PlaySound("StoryComplete_jingle", 1, 0);
            new DialogOpened().Dispatch();
        }

        private IEnumerator CloseImpl()
        {
            // Waits 0.2 s longer than the curtain before tearing the panel down.
            yield return WaitFor.GameSeconds(TransitionOptions.FocusCurtainTime+0.2f);
            CleanupDialog();
            bgTr.SetActive();
            canvasTr.SetActive(false);
            new DialogClosed().Dispatch();

        }
        /// <summary>
        /// 스크린샷 촬영 사라질 UI 조종
        /// </summary>
        private void SetUIVisibleStatus(bool status)
        {
            // Both fields are null after CleanupDialog, so this works only while the panel is up.
            screenshotButtonTr.SetActive(status);
            cancelButtonTr.SetActive(status);
        }
        private void SetupEndingPrefab()
        {
            CleanupEndingPrefab();

            // With EndingPrefab "End01", this loads "UI/Story/End01".
            var originalPrefab = Resources.Load($"{ENDING_PREFAB_PATH}/{chapterData.EndingPrefab}");
            // Instantiated rather than pooled, so CleanupEndingPrefab destroys it instead of
            // despawning it.
            var sceneGo = (GameObject)UnityEngine.Object.Instantiate(originalPrefab, dialogTr);
            sceneGo.SetActive(true);
            endingSceneTr = sceneGo.GetComponent<RectTransform>();
            // As the first sibling, the scene draws behind the panel's frame and buttons.
            endingSceneTr.SetAsFirstSibling();
            // Example: sortingOrder 10 and an ending scene with 3 children give 7.
            var orderInLayer = canvas.sortingOrder - endingSceneTr.childCount;
            UICharacterManager.ProcessCharacterReplace(dialogTr, endingSceneTr, canvas, orderInLayer, characters);
        }

        private void CleanupEndingPrefab()
        {
            // Copies the character objects into a list, releases them from last to first, and only
            // then clears the dictionary.
            var charactersKeys = characters.Values.ToList();
            for (var index = charactersKeys.Count - 1; 0 <= index; index--)
            {
                var characterName = charactersKeys[index];
                UICharacterManager.Cleanup(characterName);
            }

            characters.Clear();
            if (endingSceneTr != null)
            {
                endingSceneTr.gameObject.Destroy();
                endingSceneTr = null;
            }
        }


        private IEnumerator TakeScreenshot()
        {
            // Hides the buttons, fades white out and in over 0.1 s, and waits for the fade's
            // Ended. It then captures, waits for Finished, and waits 0.2 s more before showing the
            // buttons again.
            SetUIVisibleStatus(false);
            SoundModule.PlaySound("TakeScreenshot", 1, 0);
            TransitionModule.Fade(TransitionDirection.OutIn, 0.1f, Color.white);
            yield return WaitFor.Message<TransitionModule.Ended>();
            ScreenshotModule.CaptureAndPreview();
            yield return WaitFor.Message<ScreenshotModule.Finished>();
            yield return WaitFor.Seconds(0.2f);
            SetUIVisibleStatus(true);
        }
        /// <summary>
        /// Only characters that have an entry in WearCostumes get a costume list; the others are
        /// skipped. AddOrUpdate replaces any earlier record for the same chapter, and the storage
        /// is saved right after.
        /// </summary>
        private void SaveChapterClearInfo(string chapterId, DateTime clearTime)
        {
            var newAchievement = new StoryClearData
            {
                StoryId = chapterId,
                ClearTime = clearTime
            };
            foreach (var character in characters)
            {
                if (!CostumeStorage.WearCostumes.Raw.ContainsKey(character.Key))
                    continue;
                List<CostumeItem> wearCostumes = new List<CostumeItem>();
                foreach (var wearCostume in CostumeStorage.WearCostumes.Raw[character.Key].Values)
                {
                    wearCostumes.Add(wearCostume);
                }
                newAchievement.CharacterCostumes.Add(character.Key, wearCostumes);
            }
            StoryStorage.StoryClearInfo.AddOrUpdate(chapterId, newAchievement);
            StorageModule.Save<StoryStorage>();
        }
    }
}
