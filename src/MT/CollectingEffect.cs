/*
 * Flies a sprite and its shadow across the stage effect canvas for one second, then dispatches
 * Completed. Setup gives both renderers the sprite and the canvas sorting order and keeps the
 * object hidden. Play starts the flight, during which the sprite hops, grows and shrinks back. An
 * FX added beforehand with AddEffect follows the sprite while it flies.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class CollectingEffect : ResettableEntity<Sprite>
    {
        public class Completed : MessageBase {}

        [PrefabPool("UI/CollectingEffect", "UIRoot/StageEffectCanvas")]
        private Transform tr;
        [PrefabPool("UI/CollectingEffect", ChildPath = "Sprite")]
        private SpriteRenderer spriteRenderer;
        [PrefabPool("UI/CollectingEffect", ChildPath = "Shadow")]
        private SpriteRenderer shadowRenderer;

        [Injection]
        private StageEffectCanvasController effectCanvasController;

        /// <summary>
        /// Applied recursively in OnSetup, so a different layer must be set before setup.
        /// </summary>
        public string Layer = "UI";

        [Managed]
        private Chore animationChore;

        private FXPlayer fx;

        public bool IsPlaying
        {
            get
            {
                // False before Play has ever been called, because the chore is still null.
                return animationChore != null && animationChore.IsExecuting;
            }
        }

        protected override bool OnSetup(Sprite sprite)
        {
            // Hidden until the animation chore activates it.
            tr.SetActive(false);
            tr.SetLayer(Layer, true);

            spriteRenderer.sortingOrder = effectCanvasController.SortingOrder;
            spriteRenderer.sprite = sprite;

            shadowRenderer.sortingOrder = effectCanvasController.SortingOrder;
            shadowRenderer.sprite = sprite;

            return true;
        }

        protected override void OnCleanup()
        {
            spriteRenderer.sprite = default;
            shadowRenderer.sprite = default;

            // Only the reference is cleared here.
            if (fx != null)
                fx = null;
        }

        public void Play(Vector3 from, Vector3 to)
        {
            animationChore = Chore.Execute(AnimationChore, from, to);
        }

        public void AddEffect(string name)
        {
            if (name.IsNullOrEmpty() == true)
                return;

            // An FX added before Play is run for 0.95 s when the flight starts and then follows
            // the sprite each frame.
            fx = FXPlayer.Spawn(name, Vector3.zero, "UIRoot/StageEffectCanvas");
        }

        private System.Collections.IEnumerator AnimationChore(Vector3 from, Vector3 to)
        {
            tr.SetActive(true);

            if (fx != null)
            {
                fx.RunAndDespawn(0.95f);
                // Clearing fx from its cleanup action stops the loop below from moving an FX that
                // is already gone.
                fx.SetActionOnCleanup(() =>
                {
                    if (fx != null)
                        fx = null;
                });
            }

            TimeTracker tracker = TimeTracker.Create(1f);
            while (!tracker.IsIntervalOver)
            {
                // Unclamped lerps let eased values outside 0 to 1 carry the position and rotation
                // past their end points.
                float t = Easing.BackIn(Easing.SineOut(tracker.IntervalRate01));

                tr.position = Vector3.LerpUnclamped(from, to, t);

                tr.localRotation = Quaternion.LerpUnclamped(Quaternion.Euler(0f, 0f, -5f), Quaternion.Euler(0f, 0f, 10f), t);

                // t2 rises from 0 to 1 over the first half and falls back to 0. For example, rate
                // 0.25 gives 0.5, rate 0.5 gives 1 and rate 0.75 gives 0.5. So the sprite hops up
                // to 2 units and reaches 1.5 times its size at the midpoint.
                float t2 = Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2;
                spriteRenderer.transform.localPosition = spriteRenderer.transform.localPosition.OverrideY(t2 * 2f);

                if (fx != null && fx.Fx != null)
                {
                    fx.Fx.position = tr.position;
                    fx.Fx.localPosition = new Vector3(fx.Fx.localPosition.x, fx.Fx.localPosition.y + t2 * 2f);
                }

                float t3 = Easing.CircOut(t2);
                spriteRenderer.transform.localScale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.5f, 1.5f, 1f), t3);
                shadowRenderer.color = shadowRenderer.color.OverrideAlpha(Number.Proportion(0, t3, 1, 0.7f, 0.3f));
                // The pose is applied before each yield, so the first pose is set as soon as the
                // body starts.
                yield return WaitFor.Update();
            }

            // Dispatched with this effect as the source once the one-second flight is over.
            yield return Exitable.Dispatch(new Completed(), this);
        }
    }
}
