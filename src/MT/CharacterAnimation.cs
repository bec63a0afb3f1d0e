/*
 * Drives a Spine character's animations from a fixed set of animation types, mapping each type to
 * a clip name and telling listeners when the clip it last started or queued has finished. Play,
 * QueueAtTail and PlayRandom start or queue a single clip and record the returned track entry in
 * currentTrackEntry. The Completed handler compares finished entries against that field, clears it
 * on a match and dispatches AnimationCompleted. PlayIdle runs a coroutine chore that plays a batch
 * of six idle clips, waits for AnimationCompleted on the batch's last entry, then builds the next
 * batch. Play, QueueAtTail and Stop cancel that chore first, so an explicit animation replaces the
 * idle loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using Spine;
using UnityEngine;

namespace MT {
    public class CharacterAnimation : EntityBase {
        #region Type Define
        /// <summary>
        /// Sent from this entity once the clip held in currentTrackEntry completes; PlayIdleImpl
        /// waits on it to know when a batch or a prior clip has finished.
        /// </summary>
        public class AnimationCompleted : MessageBase { }

        public enum IdleAnimType {
            Standing,
            Talking,
            DressRoom,
        }

        public enum AnimGroup {
            DressRoom,
            ChangeOutfit,
            CostumeView,
        }
        
        /// <summary>
        /// None (-1) has no case in GetClipName, so it yields an empty clip name and any call that
        /// uses it plays nothing.
        /// </summary>
        public enum AnimType {
            None = -1,
            Aha,
            Angry,
            Awkward,
            Change,
            Change2,
            Change3,
            Change4,
            Change5,
            Change6,
            Change7,
            Change8,
            Change9,
            Change10,
            Clapping,
            Clapping_Loop,
            Disappoint,
            Headache,
            Hey,
            Highfive1,
            Joy1,
            Joy2,
            Laugh1,
            Laugh2,
            Lookaround,
            No,
            Realize,
            Sad,
            Satisfy,
            Shameful,
            Sorry,
            Speaking1,
            Speaking2,
            Speaking3,
            Speaking5,
            Standing,
            Standing2,
            StandingIdle1,
            StandingIdle2,
            StandingIdle3,
            StayAway,
            Success,
            Suggest,
            Suggest_Loop,
            Surprise,
            Suspicion,
            Talking1,
            Talking2,
            Talking3,
            Talking4,
            Talking5,
            Talking6,
            Thinking,
            ThumbsUp,
            Walk,
            Yes,
            Yes2,
            StoryClear_JamieHouse_01_1,
            StoryClear_JamieHouse_01_2,
            StoryClear_JamieHouse_01_3,
        }
        #endregion
        #region Constant & Readonly
        /// <summary>
        /// Length of each idle batch: even slots hold the base standing pose and odd slots a random
        /// pick, so six slots give three of each.
        /// </summary>
        private const int SIZE_OF_IDLE_ANIMATION_QUEUE = 6;
        #endregion
        #region Instance Attribute
        /// <summary>
        /// Bound in Initialize and set to null in OnCleanup; the idle coroutine's while loop ends
        /// once it is null.
        /// </summary>
        private CompositeSpineCharacter spineCharacter = null;
        /// <summary>
        /// Entry of the clip most recently started or queued by this class, or null when none is
        /// pending; only a completion of this exact entry raises AnimationCompleted.
        /// </summary>
        private TrackEntry currentTrackEntry = null;
        /// <summary>
        /// Running idle coroutine from PlayIdle; Smart.Cleanup on it stops the idle loop before
        /// another animation takes over.
        /// </summary>
        [Managed]
        private Chore chore = null;

        /// <summary>
        /// Candidates for the odd slots of a Standing idle batch, filtered by IsIgnoredAnim at
        /// batch build time.
        /// </summary>
        private readonly List<AnimType> standingIdleAnimations = new List<AnimType>() {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.StandingIdle1,
            AnimType.StandingIdle2,
            AnimType.StandingIdle3,
        };
        /// <summary>
        /// Empty, so a Talking idle batch fills every slot with its default pose.
        /// </summary>
        private readonly List<AnimType> talkingIdleAnimations = new List<AnimType>();
        private readonly List<AnimType> dressRoomIdleAnimations = new List<AnimType>() {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.StandingIdle1,
            AnimType.StandingIdle2,
            AnimType.StandingIdle3,
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
        };
        /// <summary>
        /// The three group lists are copied, not modified, when PlayRandom picks from them.
        /// </summary>
        private readonly List<AnimType> dressRoomAnimations = new List<AnimType>() {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.StandingIdle1,
            AnimType.StandingIdle2,
            AnimType.StandingIdle3,
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
            AnimType.Change6,
            AnimType.Change7,
            AnimType.Change8,
            AnimType.Change9,
            AnimType.Change10,
        };
        private readonly List<AnimType> changeOutfitAnimations = new List<AnimType>() {
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
            AnimType.Change6,
            AnimType.Change7,
            AnimType.Change8,
            AnimType.Change9,
            AnimType.Change10,
        };
        private readonly List<AnimType> costumeViewAnimations = new List<AnimType>() {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.StandingIdle1,
            AnimType.StandingIdle2,
            AnimType.StandingIdle3,
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
            AnimType.Change6,
            AnimType.Change7,
            AnimType.Change8,
            AnimType.Change9,
            AnimType.Change10,
        };
        #endregion
        #region Property
        #endregion
        #region Constructor & Initializer & Cleaner
        public CharacterAnimation() { }
        /// <summary>
        /// Sets this entity as the spine component's Receiver between BeginInitialize and
        /// EndInitialize; OnCleanup undoes both assignments, so Initialize must run before any play
        /// call dereferences spineCharacter.
        /// </summary>
        public void Initialize(CompositeSpineCharacter spineComponent_) {
            BeginInitialize();
            this.spineCharacter = spineComponent_;
            this.spineCharacter.Receiver = this;
            EndInitialize();
        }
        protected override void OnCleanup() {
            this.spineCharacter.Receiver = null;
            this.spineCharacter = null;
        }
        #endregion
        #region Event Handling
        /// <summary>
        /// A completion of any other entry, such as an earlier clip that was replaced, is ignored;
        /// clearing the field before dispatching means a later duplicate completion cannot fire
        /// again.
        /// </summary>
        [Handler]
        private void Handler(CompositeSpineCharacter.Completed msg) {
            if (msg.Entry == currentTrackEntry) {
                currentTrackEntry = null;
                new AnimationCompleted().Dispatch(this);
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns false when the character ignores the type or the type has no clip name; the idle
        /// chore is stopped in either case, even when nothing new plays.
        /// </summary>
        public bool Play(AnimType animType, bool isLoop = false) {
            Smart.Cleanup(ref chore);
            if (spineCharacter.IsIgnoredAnim(animType)) {
                return false;
            }
            var clip = GetClipName(animType);
            if (false == clip.IsNullOrEmpty()) {
                currentTrackEntry = spineCharacter.Play(clip, isLoop);
                return true;
            }

            return false;
        }

        public void PlayIdle(IdleAnimType type, bool queueAtTail = false) {
            Smart.Cleanup(ref chore);
            chore = Chore.Execute(PlayIdleImpl(type, queueAtTail));
        }

        /// <summary>
        /// Picks one clip at random from the group, skipping types the character ignores, and
        /// either replaces the current animation or queues it after the existing ones; with no
        /// usable candidate it returns and leaves currentTrackEntry unchanged.
        /// </summary>
        public void PlayRandom(AnimGroup group, bool queueAtTail = false) {
            var reservedAnimations = new List<AnimType>();
            switch (group) {
                case AnimGroup.DressRoom:
                    reservedAnimations.AddRange(dressRoomAnimations);
                    break;
                case AnimGroup.ChangeOutfit:
                    reservedAnimations.AddRange(changeOutfitAnimations);
                    break;
                case AnimGroup.CostumeView:
                    reservedAnimations.AddRange(costumeViewAnimations);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("group", group, null);
            }

            // Stepping i back after RemoveAt re-checks the element that shifted into the removed
            // slot, e.g. removing index 3 of 18 moves the old index 4 to 3.
            for (int i = 0; i < reservedAnimations.Count; i++) {
                if (spineCharacter.IsIgnoredAnim(reservedAnimations[i])) {
                    reservedAnimations.RemoveAt(i);
                    i--;
                }
            }

            string clip = null;
            if (0 < reservedAnimations.Count) {
                // Random.Range with int bounds excludes the upper bound, so the index stays in
                // 0..Count-1.
                var anim = reservedAnimations[UnityEngine.Random.Range(0, reservedAnimations.Count)];
                clip = GetClipName(anim);
            }

            if (clip.IsNullOrEmpty()) {
                return;
            }

            if (queueAtTail) {
                currentTrackEntry = spineCharacter.QueueAtTail(clip);
            } else {
                currentTrackEntry = spineCharacter.Play(clip);
            }
        }

        /// <summary>
        /// Unlike Play, no IsIgnoredAnim check is made here; only an empty clip name prevents
        /// queuing.
        /// </summary>
        public void QueueAtTail(AnimType animType, bool isLoop = false) {
            Smart.Cleanup(ref chore);
            var clip = GetClipName(animType);
            if (false == clip.IsNullOrEmpty()) {
                currentTrackEntry = spineCharacter.QueueAtTail(clip, isLoop);
            }
        }

        /// <summary>
        /// Clearing currentTrackEntry before stopping means a completion arriving for the stopped
        /// clip no longer matches and raises no AnimationCompleted.
        /// </summary>
        public void Stop() {
            Smart.Cleanup(ref chore);

            currentTrackEntry = null;
            spineCharacter.Stop();
        }
        #endregion
        #region Static
        /// <summary>
        /// Maps each type to its clip name; unmapped values such as None log a warning and return
        /// an empty string, which Play, QueueAtTail and PlayRandom treat as nothing to play.
        /// </summary>
        public static string GetClipName(AnimType animType) {
            switch (animType) {
                case AnimType.Aha: return "aha";
                case AnimType.Angry: return "angry";
                case AnimType.Awkward: return "awkward";
                case AnimType.Change: return "change";
                case AnimType.Change2: return "change2";
                case AnimType.Change3: return "change3";
                case AnimType.Change4: return "change4";
                case AnimType.Change5: return "change5";
                case AnimType.Change6: return "change6";
                case AnimType.Change7: return "change7";
                case AnimType.Change8: return "change8";
                case AnimType.Change9: return "change9";
                case AnimType.Change10: return "change10";
                case AnimType.Clapping: return "clapping";
                case AnimType.Clapping_Loop: return "clapping_loop";
                case AnimType.Disappoint: return "disappoint";
                case AnimType.Headache: return "headache";
                case AnimType.Hey: return "hey";
                case AnimType.Highfive1: return "highfive1";
                case AnimType.Joy1: return "joy1";
                case AnimType.Joy2: return "joy2";
                case AnimType.Laugh1: return "laugh1";
                case AnimType.Laugh2: return "laugh2";
                case AnimType.Lookaround: return "lookaround";
                case AnimType.No: return "no";
                case AnimType.Realize: return "realize";
                case AnimType.Sad: return "sad";
                case AnimType.Satisfy: return "satisfy";
                case AnimType.Shameful: return "shameful";
                case AnimType.Sorry: return "sorry";
                case AnimType.Speaking1: return "speaking1";
                case AnimType.Speaking2: return "speaking2";
                case AnimType.Speaking3: return "speaking3";
                case AnimType.Speaking5: return "speaking5";
                case AnimType.Standing: return "standing";
                case AnimType.Standing2: return "standing2";
                case AnimType.StandingIdle1: return "standing_idle1";
                case AnimType.StandingIdle2: return "standing_idle2";
                case AnimType.StandingIdle3: return "standing_idle3";
                case AnimType.StayAway: return "stayaway";
                case AnimType.Success: return "success";
                case AnimType.Suggest: return "suggest";
                case AnimType.Suggest_Loop: return "suggest_loop";
                case AnimType.Surprise: return "surprise";
                case AnimType.Suspicion: return "suspicion";
                case AnimType.Talking1: return "talking1";
                case AnimType.Talking2: return "talking2";
                case AnimType.Talking3: return "talking3";
                case AnimType.Talking4: return "talking4";
                case AnimType.Talking5: return "talking5";
                case AnimType.Talking6: return "talking6";
                case AnimType.Thinking: return "thinking";
                case AnimType.ThumbsUp: return "thumbsUp";
                case AnimType.Walk: return "walk";
                case AnimType.Yes: return "yes";
                case AnimType.Yes2: return "yes2";
                case AnimType.StoryClear_JamieHouse_01_1: return "StoryClear_JamieHouse_01_1";
                case AnimType.StoryClear_JamieHouse_01_2: return "StoryClear_JamieHouse_01_2";
                case AnimType.StoryClear_JamieHouse_01_3: return "StoryClear_JamieHouse_01_3";
            }

            Debug.LogWarning("클립명이 지정되지 않은 애니메이션 타입입니다. AnimType: " + animType);
            return string.Empty;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Builds one idle batch of six types: even indices take a default pose, odd indices a
        /// random non-ignored candidate from the list for the idle type. For a human character in
        /// Standing mode the default is rolled per slot, Standing2 when RandomEx.Probability(0.7f)
        /// is true and Standing otherwise, giving e.g. Standing2, Talking3, Standing,
        /// StandingIdle1, Standing2, Talking1; non-human characters and DressRoom always use
        /// Standing.
        /// </summary>
        private List<AnimType> MakeRandomIdleAnimationQueue(IdleAnimType type) {
            List<AnimType> reservedAnimations;
            switch (type) {
                case IdleAnimType.Standing:
                    reservedAnimations = standingIdleAnimations;
                    break;
                case IdleAnimType.Talking:
                    reservedAnimations = talkingIdleAnimations;
                    break;
                case IdleAnimType.DressRoom:
                    reservedAnimations = dressRoomIdleAnimations;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            List<AnimType> processedActions = new List<AnimType>();
            foreach (var anim in reservedAnimations) {
                if (!spineCharacter.IsIgnoredAnim(anim)) {
                    processedActions.Add(anim);
                }
            }

            List<AnimType> queue = new List<AnimType>();
            for (int i = 0; i < SIZE_OF_IDLE_ANIMATION_QUEUE; i++) {
                var defaultAnimType = AnimType.Standing;
                if (spineCharacter.IsHumanType()) {
                    switch (type) {
                        case IdleAnimType.Standing:
                            defaultAnimType = RandomEx.Probability(0.7f) ? AnimType.Standing2 : AnimType.Standing;
                            break;
                        case IdleAnimType.Talking:
                            defaultAnimType = AnimType.Standing2;
                            break;
                    }
                }

                // When the filtered list is empty, as it always is for Talking, odd slots also
                // receive the default pose.
                if (i % 2 == 0) {
                    queue.Add(defaultAnimType);
                } else {
                    queue.Add(processedActions.Count > 0 ? processedActions[UnityEngine.Random.Range(0, processedActions.Count)] : defaultAnimType);
                }
            }

            return queue;
        }
        #endregion
        #region Routines
        /// <summary>
        /// With queueAtTail and a pending clip, the first batch waits until that clip completes, so
        /// the idle loop starts after it instead of cutting it off.
        /// </summary>
        private IEnumerator PlayIdleImpl(IdleAnimType type, bool queueAtTail = false) {
            if (queueAtTail && null != currentTrackEntry) {
                // 종료 메시지를 기다립니다.
                yield return WaitFor.Message<AnimationCompleted>(this);
            }

            // Each pass plays the first clip of a new batch, replacing whatever is running, and
            // queues the other five behind it; currentTrackEntry ends on the sixth, so the wait
            // below covers the whole batch before a fresh random batch is built.
            while (null != spineCharacter) {
                // 아이들 애니메이션 종류에 따라 플레이할 애니메이션을 만듭니다.
                var animations = MakeRandomIdleAnimationQueue(type);

                for (int i = 0; i < animations.Count; ++i) {
                    // 큐에 추가합니다.
                    currentTrackEntry = 0 == i ? spineCharacter.Play(GetClipName(animations[i])) : spineCharacter.QueueAtTail(GetClipName(animations[i]));
                    // standing은 중간 종료하는 Interrupt 를 합니다. 확률은 0.5보다 크고 1보다 작은 스케일로 랜덤 개념으로 실행
                    if (animations[i] == AnimType.Standing) {
                        // Cuts Standing short at a random 50–100% of its length, e.g. duration 2.0
                        // s with factor 0.75 ends 1.5 s after AnimationStart; the next queued clip
                        // then follows sooner.
                        currentTrackEntry.AnimationEnd = currentTrackEntry.AnimationStart + currentTrackEntry.Animation.Duration * UnityEngine.Random.Range(0.5f, 1f);
                    }
                }

                yield return WaitFor.Message<AnimationCompleted>(this);
            }
        }
        #endregion
    }
}
