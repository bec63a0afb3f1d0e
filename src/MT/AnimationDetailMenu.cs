/*
 * Shows a screenshot-mode list of character animations and plays the one the user taps. List items
 * are named "<body type>_<animation>". UpdateListItems shows only the items whose body type
 * matches the current character and whose animation is in SNAPSHOT_ANIMATIONS or is the Random
 * entry, and it marks the current choice. A click goes through Handler_AnimationItem to
 * ChangeAnimation. ChangeAnimation dispatches a repeat-play message, records the choice in
 * selectedAnimation and redraws the list. Nothing runs unless the current character is a human
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MT.Common;
using Melvezo;
using Object = UnityEngine.Object;

namespace MT {
    public class AnimationDetailMenu : ScreenshotDetailMenu {
        public const string RANDOM_ANIMATION_NAME = "Random";
        /// <summary>
        /// Acts as an allow-list. Both UpdateListItems and ChangeAnimation reject any parsed
        /// animation that is not in it, so a prefab item whose animation is missing here stays
        /// hidden and cannot be played.
        /// </summary>
        public static readonly List<CharacterAnimation.AnimType> SNAPSHOT_ANIMATIONS = new List<CharacterAnimation.AnimType> {
            CharacterAnimation.AnimType.Talking1,
            CharacterAnimation.AnimType.Talking2,
            CharacterAnimation.AnimType.Talking3,
            CharacterAnimation.AnimType.Talking4,
            CharacterAnimation.AnimType.Talking5,

            CharacterAnimation.AnimType.StandingIdle1,
            CharacterAnimation.AnimType.StandingIdle2,
            CharacterAnimation.AnimType.StandingIdle3,

            CharacterAnimation.AnimType.Change,
            CharacterAnimation.AnimType.Change2,
            CharacterAnimation.AnimType.Change3,
            CharacterAnimation.AnimType.Change4,
            CharacterAnimation.AnimType.Change5,
            CharacterAnimation.AnimType.Change6,
            CharacterAnimation.AnimType.Change7,
            CharacterAnimation.AnimType.Change8,
            CharacterAnimation.AnimType.Change9,
            CharacterAnimation.AnimType.Change10,
            CharacterAnimation.AnimType.Awkward,
            CharacterAnimation.AnimType.Clapping,
            CharacterAnimation.AnimType.Disappoint,
            CharacterAnimation.AnimType.Joy1,
            CharacterAnimation.AnimType.Joy2,
            CharacterAnimation.AnimType.Laugh1,
            CharacterAnimation.AnimType.Laugh2,
            CharacterAnimation.AnimType.Lookaround,
            CharacterAnimation.AnimType.No,
            CharacterAnimation.AnimType.Realize,
            CharacterAnimation.AnimType.Sad,
            CharacterAnimation.AnimType.Satisfy,
            CharacterAnimation.AnimType.Shameful,
            CharacterAnimation.AnimType.Sorry,
            CharacterAnimation.AnimType.StayAway,
            CharacterAnimation.AnimType.Success,
            CharacterAnimation.AnimType.Suggest,
            CharacterAnimation.AnimType.Surprise,
            CharacterAnimation.AnimType.Suspicion,
            CharacterAnimation.AnimType.Thinking,
            CharacterAnimation.AnimType.ThumbsUp,
            CharacterAnimation.AnimType.Yes,
            CharacterAnimation.AnimType.Yes2,
        };

        [PrefabPool("UI/AnimationMenu", "UIRoot/RunwayCanvas/ScreenshotMode/DetailMenu", "AnimationMenu")]
        public override RectTransform MenuTr { get; protected set; }
        [PrefabPool("UI/AnimationMenu", ChildPath = "Viewport/List")]
        public override RectTransform ItemListTr { get; protected set; }
        [SceneObject("UIRoot/RunwayCanvas/DefaultRightButtons/AnimationButton")]
        private RectTransform animationButtonTr;
        [SceneObject("UIRoot/RunwayCanvas/DefaultRightButtons/AnimationButton/Image")]
        private Image selectedAnimImage;
        /// <summary>
        /// None is the state for the Random entry: when it is None, UpdateListItems highlights the
        /// Random item.
        /// </summary>
        private CharacterAnimation.AnimType selectedAnimation = CharacterAnimation.AnimType.None;

        public AnimationDetailMenu() {
        }

        /// <summary>
        /// Resets the menu to the origin, makes it visible and restarts from Random, between the
        /// base class's begin and end initialization calls.
        /// </summary>
        public void Initialize() {
            BeginInitialize();
            MenuTr.anchoredPosition = Vector2.zero;
            MenuTr.SetActive(true);
            selectedAnimation = CharacterAnimation.AnimType.None;
            EndInitialize();
        }

        /// <summary>
        /// Hides the menu and clears the choice, so the next setup starts from Random again.
        /// </summary>
        protected override void OnCleanup() {
            MenuTr.SetActive(false);
            selectedAnimation = CharacterAnimation.AnimType.None;
        }

        [Handler("AnimationItem")]
        private void Handler_AnimationItem(InputAssistant.Clicked msg) {
            // Only the animation token is used; the body-type token is ignored here because only
            // matching items are visible. A name with more or fewer than one underscore, such as
            // "A_B_C", gives a token count other than 2 and the click is dropped.
            string[] tokens = msg.GameObject.name.Split('_');
            if (tokens.Length != 2) {
                return;
            }

            ChangeAnimation(tokens[1]);
        }

        /// <summary>
        /// The animation button is shown only for human-type characters. For any other character,
        /// UpdateListItems returns at once, so the items stay in whatever state they had before.
        /// </summary>
        public override void SetupMenu() {
            selectedAnimation = CharacterAnimation.AnimType.None;

            animationButtonTr.SetActive(CanvasController.SpineCharacter.IsHumanType());

            UpdateListItems();
        }

        /// <summary>
        /// Walks every child of the list once and hides, shows or highlights each one. With
        /// updateScroll set, it also scrolls to the highlighted item.
        /// </summary>
        public override void UpdateListItems(bool updateScroll = false) {
            if (!CanvasController.SpineCharacter.IsHumanType()) {
                return;
            }

            string thisBodyTypeString = CanvasController.SpineCharacter.GetBodyType().ToString();

            RectTransform selectedItemTr = null;
            foreach (Transform item in ItemListTr) {
                string[] tokens = item.name.Split('_');
                if (tokens.Length != 2) {
                    item.SetActive(false);
                    continue;
                }
                string itemBodyTypeString = tokens[0];
                // An item for another body type is hidden, so only one body type's set is visible
                // at a time.
                if (itemBodyTypeString != thisBodyTypeString) {
                    item.SetActive(false);
                    continue;
                }
                string itemAnimNameString = tokens[1];

                bool isItemSelected;
                // The Random entry is not an enum value, so it is matched by name and counts as
                // selected exactly when no specific animation is chosen.
                if (itemAnimNameString == RANDOM_ANIMATION_NAME) {
                    isItemSelected = (selectedAnimation == CharacterAnimation.AnimType.None);
                } else {
                    var itemAnimation = StringConv.ToEnum<CharacterAnimation.AnimType>(itemAnimNameString, false);
                    if (!SNAPSHOT_ANIMATIONS.Contains(itemAnimation)) {
                        item.SetActive(false);
                        continue;
                    }
                    isItemSelected = (itemAnimation == selectedAnimation);
                }

                // The side button copies the selected item's sprite, so the button shows the
                // current choice.
                if (isItemSelected) {
                    selectedAnimImage.sprite = item.FindChildByName<Image>("Image").sprite;

                    item.FindChildByName("Selected").SetActive(true);
                    selectedItemTr = item.RectTransform();
                } else {
                    item.FindChildByName("Selected").SetActive(false);
                }
                item.SetActive(true);
            }

            // The scroll is deferred by 0.1 through DPC.Reserve and uses the item captured by the
            // lambda. With no highlighted item, nothing is scheduled.
            if (updateScroll && selectedItemTr != null) {
                DPC.Reserve(0.1f, () => {
                    ScrollListToTarget(selectedItemTr);
                });
            }
        }

        private void ChangeAnimation(string animName) {
            if (!CanvasController.SpineCharacter.IsHumanType()) {
                return;
            }

            // Random hands the choice to the runway canvas controller with the DressRoom group and
            // resets selectedAnimation to None so the Random item is highlighted.
            if (animName == RANDOM_ANIMATION_NAME) {
                var msg = new RunwayCanvasController.PlayRandomAnimationRepeatedlyCall ();
                msg.AnimGroup = CharacterAnimation.AnimGroup.DressRoom;
                msg.Dispatch ();
                selectedAnimation = CharacterAnimation.AnimType.None;
            } else {
                var animType = StringConv.ToEnum<CharacterAnimation.AnimType>(animName, false);
                // A name that does not parse to an allowed animation returns before anything is
                // dispatched or redrawn, so the current choice stays as it is.
                if (!SNAPSHOT_ANIMATIONS.Contains(animType)) {
                    return;
                }

                var msg = new RunwayCanvasController.PlayAnimationRepeatedlyCall ();
                msg.AnimType = animType;
                msg.Dispatch ();
                selectedAnimation = animType;
            }

            // The list is redrawn without scrolling so the highlight follows the new choice.
            UpdateListItems();
        }
    }
}
