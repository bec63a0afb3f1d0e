/*
 * Defines a leveled flower pot tile with two effects. A change effect plays at the cell each time
 * the pot loses a level, and at the matching point on the UI canvas when its destruction begins.
 * An idle effect replays after a random wait while the tile idles, or plays at once when the pot
 * is tapped. Each effect's cleanup callback sets its field back to null, so a null field means
 * that effect is not running.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class FlowerPotTile : LevelTile, IResettableEntity<int>
    {
        static readonly float CHANGE_FX_TIME = 1f;
        static readonly float IDLE_FX_TIME = 5.0f;
        /// <summary>
        /// Upper bound, in seconds, of the random wait before each idle effect.
        /// </summary>
        static readonly float IDLE_FX_WAIT_MAX_TIME = 5f;
        [SceneObject("UIRoot/Camera")] private Camera uiCamera;
        [Injection] StageCameraController stageCameraController;

        private FXPlayer changeFx;
        private FXPlayer idleFx;
        private float idleFxWaitTime;
        private bool idleFxPlaying;

        [PrefabPool("Tile/FlowerPotTile")]
        public override TileView View { get; protected set; }

        public bool Setup(int level)
        {
            BeginSetup();
            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.B);
            SetMoveType(MoveType.A);
            SetTapTremble(true);
            SetTapSound("FlowerPotTap");
            SetDestroySound("FlowerPotDestroy");
            SetHitSound("FlowerPotDestroy");
            Level = level;
            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

            // The first idle effect waits a random 0 to 5 seconds, so pots set up together do not
            // all start at once.
            idleFxWaitTime = UnityEngine.Random.Range(0, IDLE_FX_WAIT_MAX_TIME);
            idleFxPlaying = false;

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            changeFx = null;
            // Only the idle effect is despawned here; the change-effect reference is simply
            // dropped.
            if (idleFx != null)
            {
                FXPlayer.Despawn(idleFx);
            }
        }

        //-----------------------------------------------------------------
        // Abstract Extends
        //-----------------------------------------------------------------
        public static FlowerPotTile Spawn(int level = 1)
        {
            return EntityPool<FlowerPotTile>.Spawn(level);
        }

        public static void Despawn(FlowerPotTile tile)
        {
            EntityPool<FlowerPotTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is FlowerPotTile;
        }

        protected override bool IsCollectingTile()
        {
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                var flowerPotObjective = objective as FlowerPotObjective;
                if (flowerPotObjective != null)
                {
                    if (flowerPotObjective.IsCollectingTile(this))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void OnPlayTap()
        {
            if (idleFx == null)
            {
                PlayIdleFx();
            }
        }

        protected override void OnLevelDown()
        {
            PlayChangeFx(Coordinates.CellToWorld(Cell), "2DRoot");
        }

        protected override void OnDestroyedBegin()
        {
            // Maps the cell's world position to viewport coordinates with the stage camera, then
            // back to world space with the UI camera, so the effect appears at the same screen
            // spot inside the UI canvas. For example, a cell at the center of the screen maps to
            // viewport (0.5, 0.5) and then to the center of the UI camera's view.
            var worldPoint = stageCameraController.Camera.WorldToViewportPoint(Coordinates.CellToWorld(Cell));
            var uiPoint = uiCamera.ViewportToWorldPoint(worldPoint);
            PlayChangeFx(uiPoint, "UIRoot/StageEffectCanvas");
            // The layer and position are set again after spawning so the effect renders on the UI
            // layer at that exact point.
            if (changeFx != null)
            {
                changeFx.Fx.SetLayer("UI");
                changeFx.Fx.position = uiPoint;
            }
        }

        protected override void OnIdleUpdating()
        {
            if (idleFx == null)
            {
                // A null effect while idleFxPlaying is still set means the last idle effect has
                // just ended, so a new wait is drawn before the next one.
                if (idleFxPlaying)
                {
                    idleFxWaitTime = UnityEngine.Random.Range(0, IDLE_FX_WAIT_MAX_TIME);
                    idleFxPlaying = false;
                }

                // For example, a wait of 2.3 seconds at 60 frames per second drops by about 0.017
                // each frame and falls below zero after roughly 138 frames, which starts the next
                // effect.
                if (0f < idleFxWaitTime)
                {
                    idleFxWaitTime -= Time.deltaTime;
                }

                if (idleFxWaitTime < 0)
                {
                    PlayIdleFx();
                    idleFxPlaying = true;
                }
            }
        }

        private void PlayChangeFx(Vector3 vec, string parent = "2DRoot")
        {
            changeFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_flowerpot_change_01", vec, CHANGE_FX_TIME, 0f, 1.2f, parent);
            if (changeFx != null)
            {
                changeFx.SetActionOnCleanup(() => changeFx = null);
            }
        }

        private void PlayIdleFx()
        {
            idleFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_flowerpot_idle_01", Coordinates.CellToWorld(Cell), 
                IDLE_FX_TIME, 0, 1.5f, "2DRoot");
            if (idleFx != null)
            {
                idleFx.SetActionOnCleanup(() => idleFx = null);
            }
        }
    }
}
