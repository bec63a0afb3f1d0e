/*
 * Shows the two partner characters on the dialog canvas, one in front and one tinted grey behind,
 * and lets the player swap them. Which one is in front comes from the saved choice, or from a
 * fixed partner given by the stage info that overrides it. Pointer-down handlers on the change
 * button and both character areas call SwapCharacter. SwapCharacter starts the swap animation,
 * flips and saves the choice, then dispatches Swapped. Show and Hide slide the whole group and the
 * change button between two anchor positions.
 */
using DG.Tweening;
using Melvezo;
using MT.Common;
using MT.Model;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class CharacterSelector : ResettableEntity<StagePlayInfo>
    {
        /// <summary>
        /// Dispatched after each accepted swap, once the new choice has been written and saved. It
        /// carries no data, so receivers read CurrentCharacter to learn the result.
        /// </summary>
        public class Swapped : MessageBase
        {
        }

        // 캐릭터 영역
        [PrefabPool("UI/CharacterSelector", RegisterDispatcher = true)]
        private Transform characterSelector;
        [PrefabPool("UI/CharacterSelector", ChildPath = "CharacterGroup")]
        private Transform characterGroupTr;
        /// <summary>
        /// The out and in anchors are the two world positions that Show and Hide slide
        /// characterGroupTr between. OnSetup parks the group at the out anchor.
        /// </summary>
        [PrefabPool("UI/CharacterSelector", ChildPath = "CharacterGroupOutAnchor")]
        private Transform characterGroupOutAnchorTr;
        [PrefabPool("UI/CharacterSelector", ChildPath = "CharacterGroupInAnchor")]
        private Transform characterGroupInAnchorTr;
        [PrefabPool("UI/CharacterSelector", ChildPath = "ChangeButton")]
        private RectTransform changeButtonTr;
        [PrefabPool("UI/CharacterSelector", ChildPath = "Characters")]
        private Transform charactersTr;
        /// <summary>
        /// Front and back anchors give both the position and the scale each character takes in that
        /// slot. SwapChore reads them when it runs and exchanges the two characters between them.
        /// </summary>
        [PrefabPool("UI/CharacterSelector", ChildPath = "Anchors/BackAnchor")]
        private Transform backAnchorTr;
        [PrefabPool("UI/CharacterSelector", ChildPath = "Anchors/FrontAnchor")]
        private Transform frontAnchorTr;
        /// <summary>
        /// Holder A always carries jamie and holder B jerome. Which one is in front is decided only
        /// by CurrentCharacter, through GetCharacter.
        /// </summary>
        [PrefabPool("UI/CharacterSelector", ChildPath = "Characters/CharacterHolderA")]
        private Transform characterHolderA;
        [PrefabPool("UI/CharacterSelector", ChildPath = "Characters/CharacterHolderB")]
        private Transform characterHolderB;

        // Common
        [SceneObject("UIRoot/DialogCanvas")]
        private RectTransform dialogCanvasTr;

        // State
        private CompositeSpineCharacter jamieCharacter;
        private CompositeSpineCharacter jeromeCharacter;
        private SpineSkeletonGraphic jamieSkeleton;
        private SpineSkeletonGraphic jeromeSkeleton;

        /// <summary>
        /// Created in OnSetup and executed again for each swap. Its IsExecuting flag is what blocks
        /// a new swap while one is still animating.
        /// </summary>
        [Managed]
        private Chore swapChore;
        private Chore showChore;
        private Chore hideChore;

        private GameObject tutorialArrow;

        // 캐릭터 영역
        private static readonly Vector3 CHANGE_BUTTON_SHOW = new Vector3(20f, 20f);
        /// <summary>
        /// Anchored positions of the change button. Both use x = 20, and the hidden one sits 140
        /// units lower (y -120 versus 20).
        /// </summary>
        private static readonly Vector3 CHANGE_BUTTON_HIDE = new Vector3(20f, -120f);

        /// <summary>
        /// A fixed partner overrides the saved choice both ways: the getter returns it and the
        /// setter does nothing. The stored choice is therefore left untouched on a fixed stage.
        /// </summary>
        public PartnerCharacter CurrentCharacter
        {
            get
            {
                if (FixCharacter != PartnerCharacter.None)
                {
                    return FixCharacter;
                }
                // The choice is kept as an int under SelectedCharacter. The setter only writes the
                // value; SwapCharacter saves the storage itself afterwards.
                return StashStorage.GetInt("SelectedCharacter").IntToEnum32<PartnerCharacter>();
            }
            set
            {
                if (FixCharacter != PartnerCharacter.None)
                {
                    return;
                }
                StashStorage.SetInt("SelectedCharacter", value.Enum32ToInt());
            }
        }
        public PartnerCharacter FixCharacter { get; private set; }

        private Swapped swappedMsg = new Swapped();

        protected override bool OnSetup(StagePlayInfo playInfo)
        {
            // Read first, because CurrentCharacter, GetCharacter and the visibility choices below
            // all depend on it.
            FixCharacter = playInfo.GetFixPartnerCharacter();

            characterSelector.SetParent(dialogCanvasTr, false);
            characterSelector.SetActive(true);

            // Rebuilding the layout right after reparenting makes the anchor world positions
            // copied below match the canvas layout in this same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(dialogCanvasTr);

            InitCharacter("jamie", characterHolderA, out jamieCharacter, out jamieSkeleton);
            InitCharacter("jerome", characterHolderB, out jeromeCharacter, out jeromeSkeleton);

            // The front character takes the front anchor's position and scale and is drawn last,
            // so it covers the back one. Only it starts the standing loop here.
            GetCharacter(true, out var frontCharacter, out var frontSkeleton);
            frontCharacter.Tr.position = frontAnchorTr.position;
            frontCharacter.Tr.localScale = frontAnchorTr.localScale;
            frontCharacter.Tr.SetAsLastSibling();
            frontCharacter.Play("standing", loop: true);


            GetCharacter(false, out var backCharacter, out var backSkeleton);
            backCharacter.Tr.position = backAnchorTr.position;
            backCharacter.Tr.localScale = backAnchorTr.localScale;
            // Half grey marks the back slot. SwapChore lerps between this same grey and white, so
            // the two values must stay equal.
            backSkeleton.SetColor(new Color(0.5f, 0.5f, 0.5f));
            // With a fixed partner only the front character is shown and the change button is
            // hidden, since there is nothing to swap to.
            backCharacter.Tr.SetActive(FixCharacter == PartnerCharacter.None);

            changeButtonTr.SetActive(FixCharacter == PartnerCharacter.None);


            // Only created here, not run; SwapCharacter executes it.
            swapChore = Chore.Create(SwapChore);

            // Starts at the out anchor with the button at its hidden offset. Show must run before
            // the panel reaches its in position.
            characterGroupTr.position = characterGroupOutAnchorTr.position;
            changeButtonTr.anchoredPosition = CHANGE_BUTTON_HIDE;

            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref jamieCharacter);
            Smart.Cleanup(ref jeromeCharacter);
            Smart.Cleanup(ref showChore);
            Smart.Cleanup(ref hideChore);
            Smart.Cleanup(ref tutorialArrow);
        }

        public void AddTutorialArrow()
        {
            // Spawned under the change button, turned 180 degrees about z and placed 150 units to
            // its right in anchored space. It is released by RemoveTutorialArrow or OnCleanup.
            tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", changeButtonTr, "Arrow");
            tutorialArrow.transform.Rotate(Vector3.forward, 180f);
            tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(150f, 0f);
            tutorialArrow.SetActive(true);
        }

        public void RemoveTutorialArrow()
        {
            Smart.Cleanup(ref tutorialArrow);
        }

        [Handler("./ChangeButton")]
        private void Handler_ChangeButton(InputAssistant.PointerDown msg)
        {
            // Checked here as well as in SwapCharacter, so the click sound and haptic don't fire
            // while a swap is still animating.
            if (swapChore.IsExecuting)
            {
                return;
            }
            SoundModule.PlaySound("ButtonClick");
            HapticModule.TriggerHaptic(HapticType.UI);
            SwapCharacter();
        }

        [Handler("./CharactersItem")]
        private void Handler_CharactersItem(InputAssistant.PointerDown msg)
        {
            // The character-area and item handlers perform the same swap as the button, with a
            // haptic but no click sound.
            if (swapChore.IsExecuting)
            {
                return;
            }
            HapticModule.TriggerHaptic(HapticType.UI);
            SwapCharacter();
        }

        [Handler("./BackCharacterArea")]
        private void Handler_BackCharacterArea(InputAssistant.PointerDown msg)
        {
            if (swapChore.IsExecuting)
            {
                return;
            }
            HapticModule.TriggerHaptic(HapticType.UI);
            SwapCharacter();
        }

        [Handler("./FrontCharacterArea")]
        private void Handler_FrontCharacterArea(InputAssistant.PointerDown msg)
        {
            if (swapChore.IsExecuting)
            {
                return;
            }
            HapticModule.TriggerHaptic(HapticType.UI);
            SwapCharacter();
        }

        private System.Collections.IEnumerator SwapChore()
        {
            // Front and back are resolved from CurrentCharacter when the body first runs. Every
            // later step uses these captured references, so flipping the selection can't change
            // which object moves mid-animation.
            GetCharacter(true, out var frontCharacter, out var frontSkeleton);
            GetCharacter(false, out var backCharacter, out var backSkeleton);

            Vector3 frontPos = frontAnchorTr.localPosition;
            Vector3 backPos = backAnchorTr.localPosition;
            // The first 0.15 s phase pushes the pair apart with CubicIn. Front moves by +45 x and
            // +15 y, and back by -45 x and -15 y, in local units.
            Vector3 frontExtPos = frontPos + new Vector3(45f, 15f, 0f);
            Vector3 backExtPos = backPos + new Vector3(-45f, -15f, 0f);
            Vector3 frontScale = frontAnchorTr.localScale;
            Vector3 backScale = backAnchorTr.localScale;
            Color frontColor = Color.white;
            Color backColor = new Color(0.5f, 0.5f, 0.5f);

            TimeTracker hideTracker = TimeTracker.Create(0.15f);
            while (!hideTracker.IsIntervalOver)
            {
                // Yielding before applying means each step uses the time rate after a frame has
                // passed.
                yield return WaitFor.Update();
                float t = Easing.CubicIn(hideTracker.IntervalRate01);
                frontCharacter.Tr.localPosition = Vector3.LerpUnclamped(frontPos, frontExtPos, t);
                backCharacter.Tr.localPosition = Vector3.LerpUnclamped(backPos, backExtPos, t);
            }

            SoundModule.PlaySound("item_move");

            // The leaving character keeps animating for another 0.15 s while it starts sliding
            // back, then stops and stands still in the back slot.
            DPCModule.Reserve(0.15f, () =>
            {
                frontCharacter.Stop();
            });

            // Sibling order flips here at the phase change, so the incoming character draws on top
            // for the whole second phase.
            frontCharacter.Tr.SetAsFirstSibling();

            TrackEntry trackEntry = backCharacter.Play("standing", loop: true);
            // Starting the standing loop at a random point in its duration stops it from
            // restarting on the same frame every swap.
            trackEntry.TrackTime = UnityEngine.Random.Range(0f, trackEntry.Animation.Duration);
            backCharacter.Tr.SetAsLastSibling();

            // The second 0.4 s phase uses CubicOut. It moves each character from its pushed-out
            // spot to the other's anchor and swaps their scale and tint. For example, at t = 0.5
            // both tints are 0.75 grey, halfway between 0.5 and white.
            TimeTracker tracker = TimeTracker.Create(0.4f);
            while (!tracker.IsIntervalOver)
            {
                yield return WaitFor.Update();
                float t = Easing.CubicOut(tracker.IntervalRate01);
                frontCharacter.Tr.localPosition = Vector3.LerpUnclamped(frontExtPos, backPos, t);
                frontCharacter.Tr.localScale = Vector3.LerpUnclamped(frontScale, backScale, t);
                backCharacter.Tr.localPosition = Vector3.LerpUnclamped(backExtPos, frontPos, t);
                backCharacter.Tr.localScale = Vector3.LerpUnclamped(backScale, frontScale, t);
                frontSkeleton.SetColor(Color.Lerp(frontColor, backColor, t));
                backSkeleton.SetColor(Color.Lerp(backColor, frontColor, t));
            }
        }

        private System.Collections.IEnumerator ShowChore()
        {
            // Fixed state is captured once. With a partner fixed, the button stays at its hidden
            // offset for the whole slide.
            bool isCharacterFixed = FixCharacter != PartnerCharacter.None;
            Vector3 from = characterGroupOutAnchorTr.position;
            Vector3 to = characterGroupInAnchorTr.position;

            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (!tracker.IsIntervalOver)
            {
                yield return WaitFor.Update();
                // CubicOut eases the group into the in anchor over 0.5 s, and the button moves up
                // in step. HideChore mirrors this with CubicIn toward the out anchor.
                float t = Easing.CubicOut(tracker.IntervalRate01);
                characterGroupTr.position = Vector3.LerpUnclamped(from, to, t);
                if (!isCharacterFixed)
                {
                    changeButtonTr.anchoredPosition = Vector3.LerpUnclamped(CHANGE_BUTTON_HIDE, CHANGE_BUTTON_SHOW, t);
                }
            }
        }

        private System.Collections.IEnumerator HideChore()
        {
            bool isCharacterFixed = FixCharacter != PartnerCharacter.None;
            Vector3 from = characterGroupInAnchorTr.position;
            Vector3 to = characterGroupOutAnchorTr.position;

            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (!tracker.IsIntervalOver)
            {
                yield return WaitFor.Update();
                float t = Easing.CubicIn(tracker.IntervalRate01);
                characterGroupTr.position = Vector3.LerpUnclamped(from, to, t);
                if (!isCharacterFixed)
                {
                    changeButtonTr.anchoredPosition = Vector3.LerpUnclamped(CHANGE_BUTTON_SHOW, CHANGE_BUTTON_HIDE, t);
                }
            }
        }

        /// <summary>
        /// The opposite chore is cleared first, so the two slides never both drive characterGroupTr
        /// at once.
        /// </summary>
        public void Show()
        {
            Smart.Cleanup(ref hideChore);
            showChore = Chore.Execute(ShowChore);
        }

        public void Hide()
        {
            Smart.Cleanup(ref showChore);
            hideChore = Chore.Execute(HideChore);
        }


        /// <summary>
        /// Builds one Spine character inside the given holder. It reparents the holder under
        /// Characters and sets the UI layer. It then applies the Spine row named by the character
        /// table and the wardrobe parts for that id. The cast relies on the Graphic skeleton type
        /// requested in Setup.
        /// </summary>
        private void InitCharacter(string characterId, Transform tr, out CompositeSpineCharacter character, out SpineSkeletonGraphic skeleton)
        {
            character = new CompositeSpineCharacter();
            character.Setup(tr, SpineSkeletonType.Graphic);
            character.Tr.SetParent(charactersTr, false);
            character.Layer = "UI";

            string spineId = GameDB.CharacterTable[characterId].Spine;
            SpineRowEx.ApplyRow(character, SpineDB.GetRow(spineId));

            WardrobeModule wardrobeModule = GameSystem.FindModule<WardrobeModule>();
            wardrobeModule.UpdateCharacterParts(characterId, character);

            skeleton = (SpineSkeletonGraphic)character.GetSpineCharacter().GetSpineSkeleton();
        }

        private void GetCharacter(bool front, out CompositeSpineCharacter character, out SpineSkeletonGraphic skeleton)
        {
            // Only Jamie puts jamie in front; any other value puts jerome in front.
            bool charactersA = CurrentCharacter == PartnerCharacter.Jamie;
            if (front)
            {
                character = charactersA ? jamieCharacter : jeromeCharacter;
                skeleton = charactersA ? jamieSkeleton : jeromeSkeleton;
            }
            else
            {
                character = charactersA ? jeromeCharacter : jamieCharacter;
                skeleton = charactersA ? jeromeSkeleton : jamieSkeleton;
            }
        }

        private void SwapCharacter()
        {
            // A fixed partner blocks swaps here too, since the handlers themselves only check the
            // running chore.
            if (swapChore.IsExecuting || FixCharacter != PartnerCharacter.None)
            {
                return;
            }

            swapChore.Execute();
            // Jamie becomes Jerome, and every other value becomes Jamie. For example, a stored
            // Jerome turns into Jamie.
            CurrentCharacter = CurrentCharacter switch
            {
                PartnerCharacter.Jamie => PartnerCharacter.Jerome,
                _ => PartnerCharacter.Jamie,
            };
            // Saved before Swapped is dispatched, so listeners already see the new choice
            // persisted.
            StorageModule.SaveNow<StashStorage>();
            swappedMsg.Dispatch();
        }
    }
}
