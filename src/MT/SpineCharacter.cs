/*
 * Wraps exactly one of SkeletonGraphic or SkeletonAnimation, chosen at construction; an existing
 * component is reused, otherwise one is added. Every skeleton and animation access routes to
 * whichever one is present. Playback uses track 0 only: Play replaces the current clip and
 * QueueAtTail appends. PauseAt freezes the state through a TimeScale of 0, which Play and Stop set
 * back to 1. GetBonePosition maps a bone's X and Y into world space through Tr, mirrored when
 * FlipX is set.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// One Spine skeleton on a GameObject, as a SkeletonAnimation (world) or a SkeletonGraphic (UI).
    /// </summary>
    public class SpineCharacter
    {
        private const float FRAME_RATE = 30f;

        /// <summary>
        /// Exactly one of these two is non-null for the object's lifetime.
        /// </summary>
        private readonly SkeletonAnimation animation;
        private readonly SkeletonGraphic graphic;
        private SpineSkeleton spineSkeleton;

        public Transform Tr { get; private set; }
        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public BodyType BodyType { get; set; }

        public SpineCharacter(Transform tr, SpineSkeletonType type)
        {
            Tr = tr;
            if (type == SpineSkeletonType.Graphic)
                graphic = tr.GetComponent<SkeletonGraphic>() ?? tr.gameObject.AddComponent<SkeletonGraphic>();
            else
                animation = tr.GetComponent<SkeletonAnimation>() ?? tr.gameObject.AddComponent<SkeletonAnimation>();
        }

        /// <summary>
        /// The body's height against the standard one: the root bone's vertical scale.
        /// </summary>
        public float Growth => Skeleton == null || Skeleton.Bones.Count == 0 ? 1f : Skeleton.Bones.Items[0].ScaleY;

        public Skeleton Skeleton => graphic != null ? graphic.Skeleton : animation.Skeleton;
        public AnimationState AnimationState => graphic != null ? graphic.AnimationState : animation.AnimationState;

        /// <summary>
        /// The skeleton is drawn mirrored (facing left).
        /// </summary>
        public bool FlipX { get; set; }

        public SpineSkeleton GetSpineSkeleton()
        {
            // The cached wrapper is rebuilt whenever Skeleton returns a different instance than
            // the one it wraps, so a SetData never leaves it stale.
            if (spineSkeleton == null || spineSkeleton.Skeleton != Skeleton)
                spineSkeleton = graphic != null ? new SpineSkeletonGraphic(Skeleton) : new SpineSkeleton(Skeleton);
            return spineSkeleton;
        }

        /// <summary>
        /// Uses the skeleton data (and its skin); the skeleton is built again.
        /// </summary>
        public void SetData(SkeletonDataAsset dataAsset)
        {
            if (graphic != null)
            {
                graphic.skeletonDataAsset = dataAsset;
                graphic.Initialize(true);
            }
            else
            {
                animation.skeletonDataAsset = dataAsset;
                animation.Initialize(true);
            }
        }

        public TrackEntry Play(string clip, bool loop)
        {
            var state = AnimationState;
            // Returns null without changing anything when there is no state or the skeleton data
            // has no clip of that name.
            if (state == null || Skeleton.Data.FindAnimation(clip) == null) return null;
            // Restores normal speed, undoing an earlier PauseAt.
            state.TimeScale = 1f;
            return state.SetAnimation(0, clip, loop);
        }

        public TrackEntry QueueAtTail(string clip, bool loop)
        {
            var state = AnimationState;
            if (state == null || Skeleton.Data.FindAnimation(clip) == null) return null;
            // An empty track 0 starts the clip at once; otherwise it is added after the entries
            // already on that track. TimeScale is left as it is, so a paused state stays paused.
            return state.GetCurrent(0) == null ? state.SetAnimation(0, clip, loop) : state.AddAnimation(0, clip, loop, 0f);
        }

        public void ResetPose()
        {
            Skeleton?.SetToSetupPose();
        }

        /// <summary>
        /// Holds the clip at the given frame (30 frames a second).
        /// </summary>
        public void PauseAt(string clip, int frame)
        {
            var entry = Play(clip, false);
            if (entry == null) return;
            // For example, frame 15 sets the track time to 0.5 seconds. Playback is then frozen
            // there by a TimeScale of 0.
            entry.TrackTime = frame / FRAME_RATE;
            AnimationState.TimeScale = 0f;
        }

        public void Stop()
        {
            var state = AnimationState;
            if (state == null) return;
            // Clearing tracks does not call ResetPose; the pose stays until reset.
            state.ClearTracks();
            state.TimeScale = 1f;
        }

        public Vector3 GetBonePosition(string boneName)
        {
            var bone = Skeleton?.FindBone(boneName);
            // An unknown bone or a missing skeleton gives Tr.position. Otherwise X and Y are
            // treated as a point in Tr's local space, with X negated when FlipX is set.
            return bone == null ? Tr.position : Tr.TransformPoint(new Vector3(FlipX ? -bone.X : bone.X, bone.Y, 0f));
        }
    }
}
