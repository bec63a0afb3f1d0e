/*
 * Base for tiles made of slots that each absorb one hit. Subclasses fill slotRemains with one flag
 * per slot. A normal Destroy clears one random remaining slot, while the protected Destroy with a
 * slot index clears a specific one. Both routes end in CommonDestoryRoutine. While any slot
 * remains, it trembles, plays the hit sound, dispatches a StillAlive Destroyed message and returns
 * false. Once none remain, it hands over to Tile.Destroy. OnSlotDestroyed tells subclasses which
 * slot was lost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelvezoClient;
using Melvezo;

namespace MT
{
    public abstract class MultihitTile : Tile
    {
        string hitSound;
        protected List<bool> slotRemains = new List<bool>();
        /// <summary>
        /// Scratch list of remaining slot indices, cleared and refilled on each DestroyRandomSlot
        /// call.
        /// </summary>
        List<int> tempSlot = new List<int>();

        protected MultihitTile()
        {
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            FixedDestoryAnimation = DestroyAnimation.Fade;
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            hitSound = null;
            Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref Animator);
        }

        /// <summary>
        /// Example: slots [true, true, false] hit once leave one slot, so the tile survives. The
        /// next hit empties it and base.Destroy runs. A tile with no slots left goes straight to
        /// base.Destroy.
        /// </summary>
        public override bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            if (DestroyingCompeletely)
            {
                return base.Destroy(e, dType, anim, target, to);
            }

            if (0 < GetRemainSlots())
            {
                DestroyRandomSlot();
            }

            return CommonDestoryRoutine(e, dType, anim, target, to);
        }

        protected virtual void OnSlotDestroyed(int slotIndex)
        {
        }

        protected void SetHitSound(string name)
        {
            hitSound = name;
        }

        protected void PlayHitSound()
        {
            if (hitSound == null)
            {
                return;
            }

            SoundModule.PlaySound(hitSound);
        }

        /// <summary>
        /// Counts true entries; an empty list gives 0, which CommonDestoryRoutine treats as fully
        /// destroyed.
        /// </summary>
        protected int GetRemainSlots()
        {
            int count = 0;

            foreach (var remain in slotRemains)
            {
                if (remain)
                {
                    count++;
                }
            }

            return count;
        }

        protected bool DestroyRandomSlot()
        {
            tempSlot.Clear();

            for (int i = 0; i < slotRemains.Count; i++)
            {
                if (slotRemains[i])
                {
                    tempSlot.Add(i);
                }
            }

            if (0 < tempSlot.Count)
            {
                // The integer Random.Range excludes its upper bound, so every remaining index has
                // an equal chance.
                int slot = tempSlot[UnityEngine.Random.Range(0, tempSlot.Count)];
                slotRemains[slot] = false;
                OnSlotDestroyed(slot);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An index past the end or a slot already cleared returns false and calls nothing.
        /// </summary>
        protected bool DestroySlot(int slotIndex)
        {
            if (slotIndex < slotRemains.Count && slotRemains[slotIndex])
            {
                slotRemains[slotIndex] = false;
                OnSlotDestroyed(slotIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the override, a slot that is already gone produces no tremble, sound or message.
        /// It just returns false.
        /// </summary>
        protected virtual bool Destroy(EntityBase e, int slotIndex)
        {
            if (DestroySlot(slotIndex))
            {
                return CommonDestoryRoutine(e, DestroyType.Self, DestroyAnimation.Fade, Cell, Cell);
            }

            return false;
        }

        bool CommonDestoryRoutine(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            if (0 != GetRemainSlots())
            {
                DestroyOrExileCell = to;
                Animator.PlayTremble();

                PlayHitSound();

                var destroy = new Destroyed();
                destroy.OrderEntity = e;
                destroy.StillAlive = true;
                destroy.DestroyCell = DestroyOrExileCell;
                destroy.DestroyType = dType;

                Dispatch(destroy);
                return false;
            }
            else
            {
                return base.Destroy(e, dType, anim, target, to);
            }
        }
    }
}
