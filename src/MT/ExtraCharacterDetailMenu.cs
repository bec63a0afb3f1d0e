/*
 * Manages the screenshot-mode menu that pairs the currently selected main character with a second,
 * extra character. SetupMenu bakes a portrait of the main character and resets the selection to
 * none, showing the entry button only if at least one other unlocked character exists. Clicking a
 * list item calls ChangeExtraCharacter, which shows or hides the extra Spine character, records
 * the selected id and refreshes every item's visibility, selection marker and portrait. List items
 * are matched to characters by GameObject name, so each item must be named after a character id or
 * the none constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Model;

namespace MT
{
    public class ExtraCharacterDetailMenu : ScreenshotDetailMenu
    {
        /// <summary>
        /// Sentinel id for no extra character, and also the name of the list item that clears the
        /// selection; that item is never hidden by UpdateListItems.
        /// </summary>
        public const string NONE_EXTRA_CHARACTER_NAME = "none";

        [SceneObject("UIRoot/RunwayCanvas/DefaultRightButtons/ExtraCharacterButton")]
        RectTransform extraCharacterButtonTr;
        [SceneObject("UIRoot/RunwayCanvas/DefaultRightButtons/ExtraCharacterButton/Character/User")]
        Image selectedMainCharacterImage;
        [SceneObject("UIRoot/RunwayCanvas/DefaultRightButtons/ExtraCharacterButton/Character/Extra")]
        Image selectedExtraCharacterImage;

        [Injection] WardrobeModule wardrobeModule;

        CharacterAnimation extraCharacterAnimation;
        /// <summary>
        /// Compared with clicked item names so that a repeat click on the current choice is
        /// ignored.
        /// </summary>
        string selectedExtraCharacterId = NONE_EXTRA_CHARACTER_NAME;

        [PrefabPoolAttribute("UI/ExtraCharacterMenu", "UIRoot/RunwayCanvas/ScreenshotMode/DetailMenu", "ExtraCharacterMenu")]
        public override RectTransform MenuTr { get; protected set; }
        [PrefabPoolAttribute("UI/ExtraCharacterMenu", null, null, ChildPath = "Viewport/List")]
        public override RectTransform ItemListTr { get; protected set; }

        public void Initialize(CharacterAnimation extraCharacterAnimation_)
        {
            BeginInitialize();

            MenuTr.anchoredPosition = Vector2.zero;
            MenuTr.SetActive(true);

            // Each initialization starts with no extra character and stores the animation that the
            // show and hide paths play and stop.
            selectedExtraCharacterId = NONE_EXTRA_CHARACTER_NAME;
            extraCharacterAnimation = extraCharacterAnimation_;

            EndInitialize();
        }

        protected override void OnCleanup()
        {
            MenuTr.SetActive(false);
            selectedExtraCharacterId = NONE_EXTRA_CHARACTER_NAME;
            // Showing a character after this needs Initialize to run again, since
            // SetAndShowExtraCharacter plays through this animation.
            extraCharacterAnimation = null;
        }

        [Handler("ExtraCharacterItem")]
        void Handler_ExtraCharacterItem(InputAssistant.Clicked msg)
        {
            // Clicking the already selected item skips a reapply of the same character and a list
            // refresh.
            if(msg.GameObject.name == selectedExtraCharacterId)
                return;

            ChangeExtraCharacter(msg.GameObject.name);
        }

        public override void SetupMenu()
        {
            List<string> allUsableExtraCharacterIds = GetAllUsableExtraCharacterIds();
            if(0 < allUsableExtraCharacterIds.Count)
            {
                // The portrait is baked before ChangeExtraCharacter because UpdateListItems copies
                // this sprite into every item's User image.
                selectedMainCharacterImage.sprite = BakeMainCharacterImage();
                ChangeExtraCharacter(NONE_EXTRA_CHARACTER_NAME);
                extraCharacterButtonTr.SetActive(true);
            }
            else
            {
                extraCharacterButtonTr.SetActive(false);
            }
        }

        public override void UpdateListItems(bool updateScroll = false)
        {
            List<string> allUsableExtraCharacterIds = GetAllUsableExtraCharacterIds();
            RectTransform selectedItemTr = null;
            foreach(Transform item in ItemListTr)
            {
                // Keeps only the none item and usable characters; for example, the main
                // character's own item is hidden because GetAllUsableExtraCharacterIds excludes
                // it.
                if(item.name != NONE_EXTRA_CHARACTER_NAME && !allUsableExtraCharacterIds.Contains(item.name))
                {
                    item.SetActive(false);
                    continue;
                }

                if(item.name == selectedExtraCharacterId)
                {
                    // The selected item's extra portrait is mirrored onto the entry button, so the
                    // button shows the current pairing, including the none item's image.
                    selectedExtraCharacterImage.sprite = item.FindChildByPath<Image>("Character/Extra").sprite;
                    item.FindChildByName("Selected").SetActive(true);
                    selectedItemTr = item.RectTransform();
                }
                else
                {
                    item.FindChildByName("Selected").SetActive(false);
                }
                item.FindChildByPath<Image>("Character/User").sprite = selectedMainCharacterImage.sprite;
                item.SetActive(true);
            }

            // Scrolling happens only when requested and a visible item matched the selection, and
            // is scheduled 0.1 seconds later through DPC.Reserve.
            if(updateScroll && selectedItemTr != null)
            {
                DPC.Reserve(0.1f, () => {
                    ScrollListToTarget(selectedItemTr);
                });
            }
        }

        public void ChangeExtraCharacter(string characterId)
        {
            // The id is updated before UpdateListItems runs, which relies on it to mark the
            // selected item.
            if(characterId == NONE_EXTRA_CHARACTER_NAME)
            {
                HideExtraCharacter();
                selectedExtraCharacterId = NONE_EXTRA_CHARACTER_NAME;
            }
            else
            {
                SetAndShowExtraCharacter(characterId);
                selectedExtraCharacterId = characterId;
            }

            UpdateListItems();
        }

        Sprite BakeMainCharacterImage()
        {
            // Per-body-type bone name, center offset and bounds size are passed to
            // TownUtility.BakeCharacterImage; Female and Male share one setup, Dog01 and Dog02
            // another.
            Vector3 femaleMaleOffset = new Vector3(0.02f, -0.1f, 0);
            Vector3 dog01DogOffset = new Vector3(0.1f, -0.08f, 0);
            Vector3 cat01Offset = new Vector3(0.01f, -0.1f, 0);

            string baseBoneName;
            Vector3 boundsCenterOffset;
            Vector3 boundsSize;

            switch(CanvasController.SpineCharacter.GetBodyType())
            {
            case BodyType.Female:
            case BodyType.Male:
                baseBoneName = "neck";
                boundsCenterOffset = femaleMaleOffset;
                boundsSize = new Vector3(0.95f, 0.95f, 0);
                break;
            case BodyType.Dog01:
            case BodyType.Dog02:
                baseBoneName = "spine";
                boundsCenterOffset = dog01DogOffset;
                boundsSize = new Vector3(0.75f, 0.75f, 0);
                break;
            case BodyType.Cat01:
                baseBoneName = "head";
                boundsCenterOffset = cat01Offset;
                boundsSize = new Vector3(0.75f, 0.75f, 0);
                break;
            case BodyType.None:
            default:
                // Unknown body types log and return null, so SetupMenu assigns a null sprite that
                // UpdateListItems then copies into every item.
                Debug.LogError($"{nameof(ExtraCharacterDetailMenu)}.{nameof(BakeMainCharacterImage)}, 유효하지 않은 BodyType의 캐릭터입니다, characterId={CanvasController.SelectedCharacterId}, bodyType={CanvasController.SpineCharacter.GetBodyType()}");
                return null;
            }

            return TownUtility.BakeCharacterImage(
                CanvasController.SpineCharacter.GetSpineCharacter(),
                selectedMainCharacterImage,
                new TownUtility.BakeCharacterData()
                {
                    BaseBoneName = baseBoneName,
                    BoundsCenterOffset = boundsCenterOffset,
                    BoundsSize = boundsSize
                }
            );
        }

        void SetAndShowExtraCharacter(string characterId)
        {
            // The character row's Spine key selects the Spine row applied before the wardrobe
            // parts, so parts are set on the new skeleton.
            CharacterRow characterRow = GameDB.CharacterTable[characterId];
            SpineRow spineRow = SpineDB.GetRow(characterRow.Spine);

            CanvasController.ExtraSpineCharacter.ApplyRow(spineRow);
            wardrobeModule.UpdateCharacterParts(characterId, CanvasController.ExtraSpineCharacter);
            extraCharacterAnimation.PlayIdle(CharacterAnimation.IdleAnimType.DressRoom);
            // Alpha 1 is what IsExtraCharacterShown tests to treat the extra character as visible.
            CanvasController.ExtraSpineCharacter.GetSpineCharacter().Skeleton.A = 1f;

            // Mirrors the main character across the origin on x only: an extra character at x = 2
            // puts the main one at x = -2, keeping its y and z.
            CanvasController.SpineCharacter.Tr.localPosition = CanvasController.SpineCharacter.Tr.localPosition.OverrideX(-CanvasController.ExtraSpineCharacter.Tr.localPosition.x);
        }

        void HideExtraCharacter()
        {
            // Nothing to stop or move when no extra character is visible.
            if(IsExtraCharacterShown() == false)
                return;

            extraCharacterAnimation.Stop();
            CanvasController.ExtraSpineCharacter.Stop();
            CanvasController.ExtraSpineCharacter.GetSpineCharacter().Skeleton.A = 0f;
            // Resets the whole local position, not just x, to the origin.
            CanvasController.SpineCharacter.Tr.localPosition = Vector3.zero;
        }

        bool IsExtraCharacterShown()
        {
            // Shown means a real body type plus an alpha approximately equal to 1, as set by
            // SetAndShowExtraCharacter.
            return CanvasController.ExtraSpineCharacter.GetBodyType() != BodyType.None && CanvasController.ExtraSpineCharacter.GetSpineCharacter().Skeleton.A.Approximately(1f);
        }

        List<string> GetAllUsableExtraCharacterIds()
        {
            List<string> result = new List<string>();

            foreach(CharacterRow characterRow in GameDB.CharacterTable.Rows)
            {
                // Skips the current main character and any locked character; the result keeps
                // table order.
                if(characterRow.Id == CanvasController.SelectedCharacterId)
                    continue;

                if(StoryStorage.CheckCharacterUnlocked(characterRow.Id) == false)
                    continue;

                result.Add(characterRow.Id);
            }

            return result;
        }
    }
}
