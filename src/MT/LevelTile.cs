/*
 * Base for tiles that survive several hits. Each Destroy that isn't a complete destruction lowers
 * Level by one and updates the sprite. While Level stays above zero, it trembles, may launch a
 * fragment, plays the hit sound, dispatches a Destroyed message marked StillAlive and returns
 * false. At zero it defers to Tile.Destroy. Subclasses set Level and the hit sound in their Setup
 * and can react through OnLevelDown.
 */
using System;
using UnityEngine;
using MelvezoClient;
using Melvezo;

namespace MT
{
    public abstract class LevelTile : Tile
    {
        string hitSound;

        protected LevelTile()
        {
        }

        public int Level { get; protected set; }

        protected override void OnSetup()
        {
            base.OnSetup();
            FixedDestoryAnimation = DestroyAnimation.Fade;

            var multi = View as MultiSpriteTileView;

            if (multi)
            {
                multi.ApplyNormal();
            }
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            hitSound = null;
            Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref Animator);
        }

        /// <summary>
        /// Example: a Level 3 tile hit once drops to 2, shows sprite index 1 and returns false. A
        /// Level 1 tile drops to 0 and goes to base.Destroy. A complete destruction skips the level
        /// step.
        /// </summary>
        public override bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            if (DestroyingCompeletely)
            {
                return base.Destroy(e, dType, anim, target, to);
            }

            if (0 < Level)
            {
                --Level;
            }

            UpdateLevelSprite();

            if (0 < Level)
            {
                DestroyOrExileCell = to;
                Animator.PlayTremble();

                // The fragment is chosen by the level left after the hit. With three names, only
                // remaining levels 1 to 3 launch one.
                if (Level <= FragmentName.Count)
                {
                    LaunchFragment(Level);
                }

                PlayHitSound();

                var destroy = new Destroyed();
                destroy.OrderEntity = e;
                destroy.StillAlive = true;
                destroy.DestroyCell = DestroyOrExileCell;
                destroy.DestroyType = dType;

                Dispatch(destroy);
                OnLevelDown();

                return false;
            }

            return base.Destroy(e, dType, anim, target, to);
        }

        protected virtual void UpdateLevelSprite()
        {
            var multi = View as MultiSpriteTileView;

            if (multi != null)
            {
                // Index is Level minus 1, clamped at 0, so levels 1 and 0 both show index 0.
                multi.ToggleActive(Mathf.Max(Level - 1, 0));
            }
        }

        protected virtual void OnLevelDown()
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
    }
}
