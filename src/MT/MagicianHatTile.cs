/*
 * Runs a leveled tile that spawns a MagicianHatBomb carrying its MagicianHatInfo when its
 * destruction begins. It also shows a looping idle effect on its sprite. The effect is ignored
 * until the tile receives its own Deployed message. After that, Deployed, stage-stable and
 * active-area messages each run CheckFx, which starts or stops the loop according to whether the
 * cell is outside the muffler cells and inside the active area. OnCleanup despawns the effect and
 * clears both flags so a reused instance starts fresh.
 */
using UnityEngine;
using MelvezoClient;
using Melvezo;

namespace MT
{
    public class MagicianHatTile : LevelTile, IResettableEntity<MagicianHatInfo, int>, IBombSpawnable
    {
        [PrefabPool("Tile/MagicianHatTile", "2DRoot/Stage", null)]
        public override TileView View
        {
            get;
            protected set;
        }

        [Injection]
        Muffler muffler;

        // 진행중인 상태 루프 이펙트
        FXPlayer idleFx = null;
        /// <summary>
        /// Stays false until this tile's own Deployed message. Before then the stable and area
        /// handlers leave the effect alone, since Cell is INVALID_CELL after Setup.
        /// </summary>
        bool isFxInitialized = false;
        /// <summary>
        /// Records whether the loop is meant to be on. It can be true while idleFx is null, because
        /// PlayIdleFx returns early when Scouter is active.
        /// </summary>
        bool isFxPlaying = false;

        public MagicianHatInfo Info
        {
            get;
            protected set;
        }

        public MagicianHatTile()
        {
        }

        /// <summary>
        /// Level sets how many hits LevelTile lets the tile absorb. The destroy sound also serves
        /// as the hit sound.
        /// </summary>
        public bool Setup(MagicianHatInfo info, int level)
        {
            BeginSetup();
            OnSetup();
            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.D);
            SetMoveType(MoveType.A);
            SetTapTremble(true);
            SetTapSound("MagicianHatTap");
            SetDestroySound("MagicianHatDestroy");
            SetHitSound("MagicianHatDestroy");
            Info = info;
            Level = level;

            UpdateLevelSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn<Tile>(this);
            Fsm.Setup(this, State.Unplaced);
            // Replaces the Fade set in LevelTile.OnSetup, so it has to run after OnSetup.
            FixedDestoryAnimation = DestroyAnimation.Manual;

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            StopIdleFx();
            isFxInitialized = false;
            isFxPlaying = false;
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            if (isFxInitialized == false)
            {
                return;
            }

            CheckFx();
        }

        [Handler]
        void Handler(MT.Tile.Deployed msg)
        {
            // The msg.Tile check ignores deploy messages for other tiles. Only the first one for
            // this tile starts the effect logic.
            if (isFxInitialized == false && msg.Tile == this)
            {
                isFxInitialized = true;
                CheckFx();
            }
        }

        [Handler]
        void Handler(Grid.ActiveAreaChanged msg)
        {
            if (isFxInitialized == false)
            {
                return;
            }

            CheckFx();
        }

        public static MagicianHatTile Spawn(MagicianHatInfo info, int level = 1)
        {
            return EntityPool<MagicianHatTile>.Spawn<MagicianHatInfo, int>(info, level);
        }

        public static void Despawn(MagicianHatTile tile)
        {
            EntityPool<MagicianHatTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is MagicianHatTile;
        }

        protected override void OnDestroyedBegin()
        {
            // The bomb receives Info, the summon groups this hat releases.
            Bomb<MagicianHatBomb>.Spawn(this, Cell, Info);
        }

        void StopIdleFx()
        {
            if (idleFx != null)
            {
                FXPlayer.Despawn(idleFx);
                idleFx = null;
            }
        }

        /// <summary>
        /// Does nothing while Scouter is active. Otherwise the effect is parented under the view's
        /// sprite and placed slightly below its centre.
        /// </summary>
        void PlayIdleFx()
        {
            if (Scouter.IsActive())
            {
                return;
            }

            idleFx = FXPlayer.Spawn("FX/Prefab/Fx_magic_hat_idle_01", Vector3.zero, "2DRoot");
            View.AddToSprite(idleFx.Fx);
            idleFx.Fx.localPosition = new Vector3(0.0f, -0.39f, 0.0f);
            idleFx.Run();
        }

        /// <summary>
        /// Acts only on a change: it stops the loop when it is playing and no longer allowed, and
        /// starts it when it is stopped and now allowed. Repeated messages therefore don't spawn
        /// duplicate effects.
        /// </summary>
        void CheckFx()
        {
            if (isFxPlaying && (IsFxAvailable() == false))
            {
                StopIdleFx();
                isFxPlaying = false;
            }
            else if (isFxPlaying == false && IsFxAvailable())
            {
                isFxPlaying = true;
                PlayIdleFx();
            }
        }

        bool IsFxAvailable()
        {
            // 마법사 모자 루프 이펙트는 먼지 타일 위에서 재생하지 않는다.
            if (muffler.IsMufflerCell(Cell))
            {
                return false;
            }
            if (Grid.IsInsideActiveArea(Cell) == false)
            {
                return false;
            }
            return true;
        }
    }
}
