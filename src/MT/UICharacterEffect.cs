/*
 * Keeps up to two Spine characters under a root object it creates in the UI character canvas, and
 * reacts to Show, Animation and Hide messages. Show creates or reuses each side's character,
 * applies costumes, position, scale, flip and sorting, then plays its animations and sends Shown.
 * Hide either removes both characters at once, or fades their skeleton alpha over 0.2 seconds,
 * removes them and then sends Hidden. Only one hide chore is kept, and every Show or Hide cancels
 * it first, so an old fade cannot remove characters that were just shown.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The two characters that stand beside a dialog (left and right), driven by messages: Show
    /// puts them on (in their worn costumes unless others are given), Animation plays on them and
    /// Hide takes them away. One is set up by the dialog that uses it.
    /// </summary>
    public class UICharacterEffect : ResettableEntity
    {
        public class Show : MessageBase
        {
            public bool ShowLeft = true;
            /// <summary>
            /// The handler treats this the same as ShowLeft: either flag being true shows the left
            /// side.
            /// </summary>
            public bool ShowLeftForce;
            public bool ShowRight = true;
            public bool ShowRightForce;
            /// <summary>
            /// An empty id removes that side's character instead of showing one.
            /// </summary>
            public string LeftCharacterId = "jamie";
            public string RightCharacterId = "jerome";
            public Vector3 LeftCharacterPosition = DEFAULT_LEFT_POSITION;
            public Vector3 RightCharacterPosition = DEFAULT_RIGHT_POSITION;
            public Vector3 CharacterScale = DEFAULT_SCALE;
            public int SortingOrder = DEFAULT_SORTING_ORDER;
            public CharacterAnimation.AnimType LeftAnimation = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType RightAnimation = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType LeftAnimationLoop = CharacterAnimation.AnimType.Standing;
            public CharacterAnimation.AnimType RightAnimationLoop = CharacterAnimation.AnimType.Standing;
            /// <summary>
            /// When empty, only what the wardrobe sets is worn; each entry is set on top and then
            /// applied once.
            /// </summary>
            public List<CostumeItem> LeftCostumes { get; } = new List<CostumeItem>();
            public List<CostumeItem> RightCostumes { get; } = new List<CostumeItem>();
        }

        public class Shown : MessageBase { }

        public class Hide : MessageBase
        {
            public bool Instant;
        }

        public class Hidden : MessageBase { }

        public class Animation : MessageBase
        {
            /// <summary>
            /// None leaves that side untouched, even if a loop is given.
            /// </summary>
            public CharacterAnimation.AnimType LeftCharacter = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType RightCharacter = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType LeftAnimationLoop = CharacterAnimation.AnimType.Standing;
            public CharacterAnimation.AnimType RightAnimationLoop = CharacterAnimation.AnimType.Standing;
        }

        public static readonly Vector3 DEFAULT_LEFT_POSITION = new Vector3(-300f, -600f, 0f);
        public static readonly Vector3 DEFAULT_RIGHT_POSITION = new Vector3(300f, -600f, 0f);
        public static readonly Vector3 DEFAULT_SCALE = new Vector3(60f, 60f, 60f);
        public const int DEFAULT_SORTING_ORDER = 100;
        private const float HIDE_DURATION = 0.2f;

        [SceneObject("UIRoot/UICharacterCanvas")] private Transform uiRoot;

        private GameObject root;
        private CompositeSpineCharacter left;
        private CompositeSpineCharacter right;
        private Chore hideChore;

        protected override bool OnSetup()
        {
            // Parented without keeping world position, so the root sits at the canvas's local
            // origin.
            root = new GameObject("UICharacterEffect");
            root.AddComponent<RectTransform>();
            root.transform.SetParent(uiRoot, false);
            return true;
        }

        protected override void OnCleanup()
        {
            // The chore is cancelled first, so a running fade cannot touch characters after they
            // are destroyed.
            Smart.Cleanup(ref hideChore);
            Remove(ref left);
            Remove(ref right);
            Object.Destroy(root);
            root = null;
        }

        public Vector3 GetLeftChracterBonePosition(string bone)
        {
            // Returns zero when that side has no character.
            return left == null ? Vector3.zero : left.GetBonePosition(bone);
        }

        public Vector3 GetRightChracterBonePosition(string bone)
        {
            return right == null ? Vector3.zero : right.GetBonePosition(bone);
        }

        [Handler]
        private void Handler(Show msg)
        {
            // Cancels a fade in progress, which would otherwise remove the characters this Show
            // puts on.
            Smart.Cleanup(ref hideChore);
            // The loading screen turned the canvas off; its owner turns it back on when it shows.
            uiRoot.SetActive(true);
            if (msg.ShowLeft || msg.ShowLeftForce)
            {
                Put(ref left, msg.LeftCharacterId, msg.LeftCostumes, msg.LeftCharacterPosition, msg, false);
                Play(left, msg.LeftAnimation, msg.LeftAnimationLoop);
            }
            else Remove(ref left);

            if (msg.ShowRight || msg.ShowRightForce)
            {
                Put(ref right, msg.RightCharacterId, msg.RightCostumes, msg.RightCharacterPosition, msg, true);
                Play(right, msg.RightAnimation, msg.RightAnimationLoop);
            }
            else Remove(ref right);

            // Sent on the next frame: the callers start listening only after their Show returns.
            new Shown().DelayedDispatch(0f);
        }

        [Handler]
        private void Handler(Animation msg)
        {
            // A side plays only when its one-shot is not None, so a loop alone is ignored here,
            // unlike in Show.
            if (msg.LeftCharacter != CharacterAnimation.AnimType.None) Play(left, msg.LeftCharacter, msg.LeftAnimationLoop);
            if (msg.RightCharacter != CharacterAnimation.AnimType.None) Play(right, msg.RightCharacter, msg.RightAnimationLoop);
        }

        [Handler]
        private void Handler(Hide msg)
        {
            Smart.Cleanup(ref hideChore);
            // Instant removal sends Hidden in the same call; the faded path sends it when the fade
            // ends.
            if (msg.Instant)
            {
                Remove(ref left);
                Remove(ref right);
                new Hidden().Dispatch();
                return;
            }
            hideChore = Chore.Execute(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            var tracker = TimeTracker.Create(HIDE_DURATION, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Alpha falls linearly from 1 toward 0 on both sides over HIDE_DURATION.
                SetAlpha(1f - tracker.IntervalRate01);
                yield return WaitFor.Update();
            }
            Remove(ref left);
            Remove(ref right);
            new Hidden().Dispatch();
        }

        private void SetAlpha(float alpha)
        {
            foreach (var character in new[] { left, right })
            {
                // Skips a missing side or a character with no skeleton.
                var skeleton = character?.GetSpineCharacter().Skeleton;
                if (skeleton != null) skeleton.A = alpha;
            }
        }

        /// <summary>
        /// A character is made only where none of that id stands; a costume list, when given,
        /// replaces the worn costumes.
        /// </summary>
        private void Put(ref CompositeSpineCharacter character, string characterId, List<CostumeItem> costumes, Vector3 position, Show msg, bool flipX)
        {
            if (characterId.IsNullOrEmpty())
            {
                Remove(ref character);
                return;
            }
            // A new character is built only when the side is empty or holds another id, matched by
            // the name set below; otherwise the existing one is kept and only updated.
            if (character == null || character.Tr.name != characterId)
            {
                Remove(ref character);
                var row = Model.GameDB.CharacterTable[characterId];
                // An unknown id or missing Spine data leaves the side empty, since the old
                // character is already removed, and Play then does nothing for that side.
                if (row == null || !Model.SpineDB.Exist(row.Spine)) return;
                character = new CompositeSpineCharacter();
                character.Setup(null, SpineSkeletonType.Animation);
                // The name is the id, so a later Show can tell whether this character can be
                // reused.
                character.Tr.name = characterId;
                character.Tr.SetParent(root.transform, false);
                character.ApplyRow(Model.SpineDB.GetRow(row.Spine));
            }

            // Looked up here: a stage adds the wardrobe after the module that sets this up, the town has none.
            GameSystem.FindModule<WardrobeModule>()?.UpdateCharacterParts(characterId, character);
            // Costumes are set one by one and applied once at the end.
            if (costumes.Count > 0)
            {
                foreach (var costume in costumes) character.SetCostume(costume);
                character.Apply();
            }
            character.Tr.localPosition = position;
            character.Tr.localScale = msg.CharacterScale;
            character.FlipX = flipX;
            character.SortingOrder = msg.SortingOrder;
            var skeleton = character.GetSpineCharacter().Skeleton;
            // Restores full alpha, which a fade cancelled part way may have left below 1.
            if (skeleton != null) skeleton.A = 1f;
        }

        private static void Play(CompositeSpineCharacter character, CharacterAnimation.AnimType animation, CharacterAnimation.AnimType loop)
        {
            if (character == null) return;
            if (animation != CharacterAnimation.AnimType.None)
            {
                // The one-shot plays first and the loop is queued behind it to repeat, e.g. a
                // greeting followed by Standing.
                character.Play(CharacterAnimation.GetClipName(animation));
                if (loop != CharacterAnimation.AnimType.None) character.QueueAtTail(CharacterAnimation.GetClipName(loop), true);
            }
            else if (loop != CharacterAnimation.AnimType.None)
            {
                // With no one-shot, the loop plays repeating at once; with neither, the current
                // animation is left as is.
                character.Play(CharacterAnimation.GetClipName(loop), true);
            }
        }

        private static void Remove(ref CompositeSpineCharacter character)
        {
            if (character == null) return;
            // The character is cleaned up before its object is destroyed, and the ref is set to
            // null so the side reads as empty.
            character.Cleanup();
            Object.Destroy(character.Tr.gameObject);
            character = null;
        }
    }
}
