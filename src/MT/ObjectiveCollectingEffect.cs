/*
 * Plays the fly-to-target effect for an objective item collected on a stage cell. OnSetup maps the
 * cell's position from the stage camera's view into UI camera space, builds a CollectingEffect
 * with the item's sprite, and starts ProcessChore. That chore plays from there to the item sprite
 * and dispatches Completed. Effects on the same cell are staggered through a dictionary shared by
 * all instances.
 */
using Melvezo;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace MT
{
    public class ObjectiveCollectingEffect : ResettableEntity<ObjectiveItem, PointI, Vector3>
    {
        [SceneObject("UIRoot/Camera")]
        Camera uiCamera;
        [Injection]
        StageCameraController stageCameraController;
        public ObjectiveItem TargetItem { get; private set; }

        const float EFFECT_INTERVAL = 0.1f;


        [Managed]
        CollectingEffect effect;
        [Managed]
        Chore processChore;

        /// <summary>
        /// Any entity linked through SetOrderEntity; HasOrderEntity compares by reference only, and
        /// OnCleanup clears it.
        /// </summary>
        EntityBase orderEntity;

        public class Completed : MessageBase
        {
            public ObjectiveCollectingEffect Effect;
        }

        /// <summary>
        /// Last scheduled start time per cell, shared by every instance and kept across cleanups.
        /// </summary>
        static Dictionary<PointI, float> lastEffectTimes = new Dictionary<PointI, float>();

        protected override bool OnSetup(ObjectiveItem targetItem, PointI collectedCell, Vector3 offset)
        {
            this.TargetItem = targetItem;

            this.effect = new CollectingEffect();
            this.effect.Setup(targetItem.Sprite.sprite);
            this.effect.AddEffect(targetItem.CollectingEffectName);

            // Cell world position plus offset, projected through the stage camera, gives a
            // viewport point that the UI camera turns back into UI world space.
            var viewportPosition = stageCameraController.Camera.WorldToViewportPoint(Coordinates.CellToWorld(collectedCell) + offset);
            var uiWorldPosition = uiCamera.ViewportToWorldPoint(viewportPosition);

            //같은 좌표에 여러개의 effect가 붙을 때, effect간에 일정 간격을 두고 실행되도록 한다.
            float startDelay = 0f;
            if (lastEffectTimes.ContainsKey(collectedCell) == true)
            {
                var elapsed = Time.time - lastEffectTimes[collectedCell];
                // Keeps starts on one cell at least 0.1 s apart. For example, if the last start
                // was at 10.00 and a new effect comes at 10.03, the delay is 0.07 and 10.10 is
                // stored. Another effect at 10.05 then gets a delay of 0.15 and stores 10.20.
                startDelay = Mathf.Max(EFFECT_INTERVAL - elapsed, 0f);
                lastEffectTimes.AddOrUpdate(collectedCell, Time.time + startDelay);
            } else
            {
                lastEffectTimes.AddOrUpdate(collectedCell, Time.time);
            }
            this.processChore = Chore.Execute(ProcessChore(uiWorldPosition, targetItem.Sprite.transform.position, startDelay));
            return true;
        }

        protected override void OnCleanup()
        {
            this.orderEntity = null;
        }

        public void SetOrderEntity(EntityBase e)
        {
            this.orderEntity = e;
        }

        public bool HasOrderEntity(EntityBase e)
        {
            return ReferenceEquals(this.orderEntity, e) == true;
        }

        IEnumerator ProcessChore(Vector3 from, Vector3 to, float delay)
        {
            if (delay > 0)
            {
                yield return WaitFor.GameSeconds(delay);
            }
            effect.Play(from, to);
            // Only waits for the effect's own Completed when Play left it playing; otherwise
            // Completed is dispatched right away.
            if (effect.IsPlaying == true)
            {
                yield return WaitFor.Message<CollectingEffect.Completed>(this.effect);
            }
            yield return new Completed { Effect = this }.Dispatch();
        }

    }
}
