/*
 * Moves the town camera through four states: Idle; UserControl while the player drags or pinches;
 * Trace while a selected character is followed; and Focus, which only SetCameraMode sets and which
 * blocks user control. Every size and position goes through SetSize, SetPosition or MoveImpl.
 * These clamp the size between MIN_CAMERA_SIZE and MaxCameraSize, and the position so the view
 * stays inside the screen border. Timed moves run as a single Chore in moveChore, and starting a
 * new move, a pan or a trace cleans up the old one. The static methods use Instance and do nothing
 * when no controller is registered.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The town's orthographic camera: panned by a drag, zoomed by pinch or wheel between
    /// MIN_CAMERA_SIZE and MaxCameraSize, kept inside the screen border of the map; it can focus a
    /// character or trace the selected one while the wardrobe is open.
    /// </summary>
    public class TownCameraController : Module
    {
        public enum State
        {
            Idle,
            Focus,
            Trace,
            UserControl,
        }

        /// <summary>
        /// A map was loaded: its camera settings become the initial ones.
        /// </summary>
        public class ReinitializeCall : MessageBase { }

        /// <summary>
        /// The camera came back from tracing a character.
        /// </summary>
        public class OpenningCompleted : MessageBase { }

        public const float MIN_CAMERA_SIZE = 2f;
        /// <summary>
        /// Size used while tracing; SetSize clamps it, so it holds only while MaxCameraSize is at
        /// least this large.
        /// </summary>
        private const float TRACE_CAMERA_SIZE = 2.5f;
        private const float ZOOM_DURATION = 0.3f;

        public static TownCameraController Instance { get; private set; }

        [Injection] private CharacterViewModule characterViewModule;

        [SceneObject("2DRoot/Camera")] private Camera camera;
        [SceneObject("2DRoot/ScreenBorder")] private RectTransform screenBorder;

        /// <summary>
        /// Camera size at registration or at the last reinitialization; RestoreInitialZoom and
        /// FocusDefaultCharacterInstantly return to it.
        /// </summary>
        private float initialSize;
        /// <summary>
        /// Size restored when a trace ends. It is saved only when a trace starts from another
        /// state, so switching targets does not record the trace size.
        /// </summary>
        private float sizeBeforeTrace;
        /// <summary>
        /// World point under the pointer when the pan began; Update shifts the camera so that this
        /// point stays under the pointer.
        /// </summary>
        private Vector3 panStartWorld;
        private float pinchStartDistance;
        private float pinchStartSize;
        private bool isPinching;
        private Character traceTarget;
        private Chore moveChore;

        public State CurrentState { get; private set; }
        /// <summary>
        /// Starts true, becomes false while a character is traced, and turns true again once the
        /// rebound finishes.
        /// </summary>
        public bool IsOpendMenu { get; private set; } = true;

        /// <summary>
        /// The largest size at which the camera still sees only the inside of the screen border.
        /// </summary>
        public float MaxCameraSize
        {
            get
            {
                var size = screenBorder.rect.size;
                // Half the border's height limits the size vertically, and half its width divided
                // by the aspect limits it horizontally. For a 20x12 border at aspect 2 this gives
                // min(6, 5) = 5. The result is never below MIN_CAMERA_SIZE, even when the border
                // is smaller than that view.
                return Mathf.Max(MIN_CAMERA_SIZE, Mathf.Min(size.y * 0.5f, size.x * 0.5f / camera.aspect));
            }
        }

        public override void OnRegistered()
        {
            Instance = this;
            // Records the camera's current size as the initial size.
            Reinitialize();
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref moveChore);
            traceTarget = null;
            CurrentState = State.Idle;
            if (Instance == this) Instance = null;
        }

        public override void Update()
        {
            if (CurrentState == State.UserControl)
            {
                // Pinch: the size scales inversely with the finger distance, so size 4 at a
                // distance of 200 becomes 2 at 400, before clamping.
                if (isPinching && Input.touchCount >= 2)
                {
                    var distance = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
                    // A zero distance would divide by zero, so that frame is skipped.
                    if (distance > 0f) SetSize(pinchStartSize * pinchStartDistance / distance);
                }
                else
                {
                    // Drag: the camera shifts by the difference between panStartWorld and the
                    // world point now under the pointer, so the grabbed point follows the finger.
                    // Matching z keeps the shift in the plane.
                    var world = camera.ScreenToWorldPoint(PointerPosition());
                    world.z = panStartWorld.z;
                    SetPosition(camera.transform.position + (panStartWorld - world));
                }
            }
            else if (CurrentState == State.Trace && traceTarget != null)
            {
                // Follows the target every frame while keeping the camera's own z.
                var target = traceTarget.GetGameObject().transform.position;
                SetPosition(new Vector3(target.x, target.y, camera.transform.position.z));
            }
        }

        public static void SetCameraMode(State state)
        {
            if (Instance != null) Instance.CurrentState = state;
        }

        public static void FocusCharacter(string characterId, float size, Vector3 offset, float duration)
        {
            var character = Instance?.characterViewModule.FindCharacter(characterId);
            // An unknown id, or a missing controller, does nothing.
            if (character == null) return;
            var target = character.GetGameObject().transform.position + offset;
            Instance.MoveTo(target, size, duration, Easing.SineOut);
        }

        /// <summary>
        /// Centres the first main character at the initial zoom at once.
        /// </summary>
        public static void FocusDefaultCharacterInstantly()
        {
            if (Instance == null) return;
            Smart.Cleanup(ref Instance.moveChore);
            Instance.SetSize(Instance.initialSize);
            // Centres the first id in MAIN_CHARACTER_LIST that the view module finds; if none is
            // found, only the size changes.
            foreach (var id in CharacterViewModule.MAIN_CHARACTER_LIST)
            {
                var character = Instance.characterViewModule.FindCharacter(id);
                if (character == null) continue;
                var target = character.GetGameObject().transform.position;
                Instance.SetPosition(new Vector3(target.x, target.y, Instance.camera.transform.position.z));
                return;
            }
        }

        public void StartPanCamera()
        {
            StartPanCamera(camera.ScreenToWorldPoint(PointerPosition()));
        }

        public void StartPanCamera(Vector2 worldPoint)
        {
            // Ignored while the camera focuses, traces or moves on its own.
            if (IsControlBlocked()) return;
            Smart.Cleanup(ref moveChore);
            panStartWorld = worldPoint;
            // A pan always starts as a drag; StartPinchZoom switches it to a pinch once a second
            // touch exists.
            isPinching = false;
            CurrentState = State.UserControl;
        }

        public void StartPinchZoom()
        {
            // Requires a pan that has already started and at least two touches.
            if (CurrentState != State.UserControl || Input.touchCount < 2) return;
            pinchStartDistance = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
            pinchStartSize = camera.orthographicSize;
            isPinching = true;
        }

        /// <summary>
        /// With needSnap the camera eases back inside the border; otherwise it is put there at once.
        /// </summary>
        public void EndPanCamera(bool needSnap)
        {
            isPinching = false;
            // The state becomes Idle before the snap, but a running moveChore still blocks control
            // until it ends.
            CurrentState = State.Idle;
            var inside = ClampPosition(camera.transform.position, camera.orthographicSize);
            // A camera already inside has nothing to ease, so a tap's click that follows its release is not blocked.
            if (needSnap && inside != camera.transform.position) MoveTo(inside, camera.orthographicSize, ZOOM_DURATION, Easing.SineOut);
            else SetPosition(inside);
        }

        public void ChangeCameraSize(float diff)
        {
            SetSize(camera.orthographicSize + diff);
        }

        public void ZoomInOutCamera(float size, float duration, Func<float, float> easing)
        {
            MoveTo(camera.transform.position, size, duration, easing);
        }

        public void RestoreInitialZoom()
        {
            ZoomInOutCamera(initialSize, ZOOM_DURATION, Easing.SineOut);
        }

        public void StopTraceTargetObject()
        {
            // Does nothing outside a trace, so a CharacterSelectionEnded without a trace leaves
            // the camera alone.
            if (CurrentState != State.Trace) return;
            traceTarget = null;
            CurrentState = State.Idle;
            // Rebound eases back to the size from before the trace, and IsControlBlocked stays
            // true while it runs.
            moveChore = Chore.Execute(Rebound());
        }

        /// <summary>
        /// The player can't move the camera while it focuses, traces or moves by itself.
        /// </summary>
        public bool IsControlBlocked()
        {
            // moveChore can hold a chore that has finished, so IsExecuting is checked rather than
            // only null.
            return CurrentState == State.Focus || CurrentState == State.Trace || (moveChore != null && moveChore.IsExecuting);
        }

        [Handler]
        private void Handler(ReinitializeCall call)
        {
            Reinitialize();
        }

        [Handler]
        private void Handler(TownCanvasController.CharacterSelectionStarted msg)
        {
            if (msg.TargetCharacter == null) return;
            Smart.Cleanup(ref moveChore);
            if (CurrentState != State.Trace) sizeBeforeTrace = camera.orthographicSize;
            traceTarget = msg.TargetCharacter;
            CurrentState = State.Trace;
            IsOpendMenu = false;
            // From here on, Update keeps the camera on the target every frame.
            SetSize(TRACE_CAMERA_SIZE);
        }

        [Handler]
        private void Handler(TownCanvasController.CharacterSelectionEnded msg)
        {
            StopTraceTargetObject();
        }

        private IEnumerator Rebound()
        {
            // The position is clamped for the restored size, so the larger view still fits inside
            // the border.
            yield return MoveImpl(ClampPosition(camera.transform.position, sizeBeforeTrace), sizeBeforeTrace, ZOOM_DURATION, Easing.SineOut);
            IsOpendMenu = true;
            new OpenningCompleted().Dispatch();
        }

        private void Reinitialize()
        {
            Smart.Cleanup(ref moveChore);
            traceTarget = null;
            CurrentState = State.Idle;
            initialSize = camera.orthographicSize;
            sizeBeforeTrace = initialSize;
        }

        private void MoveTo(Vector3 position, float size, float duration, Func<float, float> easing)
        {
            Smart.Cleanup(ref moveChore);
            moveChore = Chore.Execute(MoveImpl(position, size, duration, easing));
        }

        private IEnumerator MoveImpl(Vector3 position, float size, float duration, Func<float, float> easing)
        {
            var fromPosition = camera.transform.position;
            var fromSize = camera.orthographicSize;
            // The target is clamped once at the start, and the path between is a lerp.
            // LerpUnclamped follows easings whose value passes 1.
            var toSize = Mathf.Clamp(size, MIN_CAMERA_SIZE, MaxCameraSize);
            var toPosition = ClampPosition(new Vector3(position.x, position.y, fromPosition.z), toSize);
            var tracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var t = easing(tracker.IntervalRate01);
                camera.orthographicSize = Mathf.LerpUnclamped(fromSize, toSize, t);
                camera.transform.position = Vector3.LerpUnclamped(fromPosition, toPosition, t);
                yield return WaitFor.Update();
            }
            // Exact final values are set in case the last frame's rate stopped short of 1.
            camera.orthographicSize = toSize;
            camera.transform.position = toPosition;
        }

        private void SetSize(float size)
        {
            camera.orthographicSize = Mathf.Clamp(size, MIN_CAMERA_SIZE, MaxCameraSize);
            // The position is clamped again because a larger view has less room inside the border.
            SetPosition(camera.transform.position);
        }

        private void SetPosition(Vector3 position)
        {
            camera.transform.position = ClampPosition(position, camera.orthographicSize);
        }

        /// <summary>
        /// The nearest position at which a camera of this size sees only the inside of the border.
        /// </summary>
        private Vector3 ClampPosition(Vector3 position, float size)
        {
            var border = screenBorder.rect;
            // The rect is local, so its centre is offset by the border's world position.
            var center = (Vector2)screenBorder.position + border.center;
            // This is the distance the camera centre may move from the border centre: the border's
            // half-width minus the view's half-width (size times aspect), with no negative value,
            // so a view wider than the border stays centred. For a border 20 wide, size 3 and
            // aspect 2, the centre may move 10 - 6 = 4 to either side.
            var half = new Vector2(Mathf.Max(0f, border.width * 0.5f - size * camera.aspect), Mathf.Max(0f, border.height * 0.5f - size));
            return new Vector3(
                Mathf.Clamp(position.x, center.x - half.x, center.x + half.x),
                Mathf.Clamp(position.y, center.y - half.y, center.y + half.y),
                position.z);
        }

        private static Vector3 PointerPosition()
        {
            // Uses the first touch when one exists, and the mouse otherwise.
            return Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
        }
    }
}
