/*
 * Bomb tile that keeps a type, a level, idle visuals and an optional repeating timer. Idle effects
 * and animation start only after the tile's own Tile.Deployed message; after that, Stage.Stabled
 * and Grid.ActiveAreaChanged recheck them through CheckFx. CheckFx shows them only while the tile
 * is unused, not on a muffler cell and inside the active area. Destroy absorbs hits while Level is
 * above 1. A used round bomb can run TimerBombChore, which keeps dispatching BurstSelf until its
 * level runs out. Use marks the bomb once and announces it with a Used message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    public class BombTile : Tile, IResettableEntity<BombType, int>
    {
        /// <summary>
        /// Dispatched by the timer chore each time a timed round bomb bursts again; Tile is the
        /// bomb itself.
        /// </summary>
        public class BurstSelf : MessageBase
        {
            public BombTile Tile;
        }

        public class Used : MessageBase
        {
            public BombTile Tile;
        }

        [Injection]
        TileCounter tileCounter;
        [Injection]
        Muffler muffler;
        FXPlayer idleFx;
        FXPlayer idleFxByBombType;
        FXPlayer idleFxByBombType2;
        /// <summary>
        /// One message object reused for every Use call on this tile; only its Tile field is set
        /// before dispatch.
        /// </summary>
        Used usedMsg = new Used();
        [Managed]
        Chore timerBombChore;
        /// <summary>
        /// Set on this tile's own Deployed message; until then the Stabled and ActiveAreaChanged
        /// handlers do nothing.
        /// </summary>
        bool isFxInitialized;
        /// <summary>
        /// Whether idle effects and animation are running, so CheckFx acts only when availability
        /// changes.
        /// </summary>
        bool isFxPlaying;
        /// <summary>
        /// Level at the last burst; Setup seeds it as level + 1 so the first TriggerTimerBomb
        /// passes the lastBursted &lt;= Level check.
        /// </summary>
        int lastBursted;
        bool isExplosionAnimationStarted;

        /// <summary>
        /// Faint white aura used when no colour-linked neighbour is found.
        /// </summary>
        static readonly Color BASE_BOMB_AURA_COLOR = new Color(1, 1, 1, 0.15f);
        /// <summary>
        /// Maps the colour chosen by tileCounter to an aura colour; a colour outside these six keys
        /// would throw KeyNotFoundException in UpdateIdleFxColor.
        /// </summary>
        static readonly Dictionary<TileColor, Color> TILE_TO_COLOR = new Dictionary<TileColor, Color>()
        {
            {TileColor.Red, Color.red},
            {TileColor.Green, Color.green},
            {TileColor.Yellow, new Color(1f, 0.8f, 0f, 1f)},
            {TileColor.Blue, new Color(0f, 0.1f, 1f, 1f)},
            {TileColor.Cyan, new Color(0f, 0.8f, 1f, 1f)},
            {TileColor.Magenta, Color.magenta}
        };

        /// <summary>
        /// Filled with Level - 1, so a level 3 round bomb shows "Tile/Bomb_RoundCounter2".
        /// </summary>
        private const string ROUND_BOMB_LEVEL_SPRITE = "Tile/Bomb_RoundCounter{0}";

        public BombType BombType { get; private set; }
        public bool IsUsed { get; set; }
        public int Level { get; private set; }
        public bool IsStained { get; private set; }

        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        public override TileView View { get; protected set; }

        public bool Setup(BombType bombType, int level)
        {
            BeginSetup();

            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.B);
            SetMoveType(MoveType.C);

            BombType = bombType;
            Level = level;
            lastBursted = level + 1;

            UpdateSprite();
            View.SetSortingOrder(StageSortingOrder.Tile);

            Animator = EntityPool<TileAnimator>.Spawn(this);

            Fsm.Setup(this, Tile.State.Unplaced);

            isFxInitialized = false;
            isFxPlaying = false;
            IsStained = false;
            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            // Animator is despawned only below, so the idle loop is stopped while it still exists;
            // StopIdleFx also strips the effect children from the sprite.
            StopIdleAnimation();
            StopIdleFx();

            Fsm.Cleanup(false);

            EntityPool<TileAnimator>.Despawn(ref Animator);

            // Reset so a pooled bomb can be used and play its pre-explosion animation again.
            IsUsed = false;
            isExplosionAnimationStarted = false;
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            if (!isFxInitialized)
                return;

            CheckFx();
            UpdateIdleFxColor();
        }

        [Handler]
        void Handler(Tile.Deployed msg)
        {
            // Only this tile's own deploy message starts the effects, and only the first time.
            if (!isFxInitialized && msg.Tile == this)
            {
                isFxInitialized = true;
                CheckFx();
            }
        }

        [Handler]
        void Handler(Grid.ActiveAreaChanged msg)
        {
            if (!isFxInitialized)
                return;

            CheckFx();
            UpdateIdleFxColor();
        }

        public override bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            // Once destruction is forced to completion, levels no longer absorb the hit.
            if (DestroyingCompeletely)
                return base.Destroy(e, dType, anim, target, to);

            // Post-decrement compares the old Level, then Level drops by one either way. At Level
            // 2 the test passes: Level becomes 1, the bomb trembles, dispatches Destroyed with
            // StillAlive set and returns false. At Level 1 the test fails, Level becomes 0 and
            // base.Destroy runs.
            if (1 < Level--)
            {
                DestroyOrExileCell = to;
                Animator.PlayTremble();
                PlayBeforeExplosionAnimation();
                var msg = new Destroyed()
                {
                    OrderEntity = e,
                    StillAlive = true,
                    DestroyCell = DestroyOrExileCell,
                    DestroyType = dType,
                };
                Dispatch(msg);
                return false;
            }

            return base.Destroy(e, dType, anim, target, to);
        }

        public static BombTile Spawn(BombType bombType)
        {
            var stageData = EntitySystem.Get<StageData>();
            // A round bomb starts at level 2 when the stage play info has UseBooster3 set; every
            // other case, including missing StageData, gets level 1.
            var level = (bombType == BombType.Round && stageData != null && stageData.PlayInfo.UseBooster3) ? 2 : 1;
            return Spawn(bombType, level);
        }

        public static BombTile Spawn(BombType bombType, int level)
        {
            return EntityPool<BombTile>.Spawn(bombType, level);
        }

        public static void Despawn(BombTile bombTile)
        {
            EntityPool<BombTile>.Despawn(bombTile);
        }

        public bool Use()
        {
            // Later calls return false and dispatch nothing until IsUsed is reset, which OnCleanup
            // does.
            if (IsUsed)
                return false;

            IsUsed = true;

            UserRecord.Increase(UserRecordType.UseBomb, 1);
            usedMsg.Tile = this;
            usedMsg.Dispatch();
            return true;
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            var bombTile = tile as BombTile;
            return bombTile != null && bombTile.BombType == BombType;
        }

        public void SetFixed(bool isFixed)
        {
            // Fixing blocks both dropping and swapping; unfixing allows both again.
            isDroppable = !isFixed;
            isSwapable = !isFixed;
        }

        public void SetInvincible(bool isInvincible_)
        {
            isInvincible = isInvincible_;
        }

        public void AdjustsortingOrder(int adjust)
        {
            View.AdjustsortingOrder(adjust);
        }

        public void StopIdleFx()
        {
            if (idleFx != null)
            {
                FXPlayer.Despawn(idleFx);
                idleFx = null;
            }

            if (idleFxByBombType != null)
            {
                FXPlayer.Despawn(idleFxByBombType);
                idleFxByBombType = null;
            }

            if (idleFxByBombType2 != null)
            {
                FXPlayer.Despawn(idleFxByBombType2);
                idleFxByBombType2 = null;
            }

            // Removes every child attached to the sprite, not only the three effects above.
            View.RemoveAllChildrenFromSprite();
        }

        public void StopIdleAnimation()
        {
            // Must match the loop started in PlayIdleAnimation: fluttering for homing, snooping
            // for cube, breathing for all others.
            if (BombType == BombType.Homing)
            {
                Animator.StopLoop<FlutteringAnimation>();
            }
            else if (BombType == BombType.Cube)
            {
                Animator.StopLoop<SnoopingAnimation>();
            }
            else
            {
                Animator.StopLoop<BreathingAnimation>();
            }
        }

        public void PlayIdleFx()
        {
            // With Scouter active no idle effects spawn and the fields stay null, which StopIdleFx
            // and ChangeIdleFxColor both check for.
            if (!Scouter.IsActive())
            {
                idleFx = FXPlayer.Spawn("FX/Prefab/Fx_powerup_item_idle_01", Vector3.zero, "2DRoot");
                idleFx.SetScale(1.1f);
                View.AddToSprite(idleFx.Fx);
                // Called after idleFx is assigned, because ChangeIdleFxColor does nothing while it
                // is null.
                UpdateIdleFxColor();
                idleFx.Run();

                if (BombType == BombType.Round)
                {
                    idleFxByBombType = FXPlayer.Spawn("FX/Prefab/Fx_bomb_wick_01", new Vector3(-0.35f, 0.5f), "2DRoot");                        
                    View.AddToSprite(idleFxByBombType.Fx);
                    idleFxByBombType.Run();
                }
                else if (BombType == BombType.Vertical)
                {
                    // Two wicks at opposite ends, rotated 90 and -90 degrees; the horizontal case
                    // below uses 0 and 180.
                    idleFxByBombType = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(0.22f, 0.45f), 90, "2DRoot");
                    idleFxByBombType2 = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(-0.24f, -0.55f), -90, "2DRoot");
                    View.AddToSprite(idleFxByBombType.Fx);
                    View.AddToSprite(idleFxByBombType2.Fx);
                    idleFxByBombType.Run();
                    idleFxByBombType2.Run();
                }
                else if (BombType == BombType.Horizontal)
                {
                    idleFxByBombType = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(0.55f, 0.16f), 0f, "2DRoot");
                    idleFxByBombType2 = FXPlayer.Spawn("FX/Prefab/Fx_missile_wick_01", new Vector3(-0.5f, -0.19f), 180f, "2DRoot");
                    View.AddToSprite(idleFxByBombType.Fx);
                    View.AddToSprite(idleFxByBombType2.Fx);
                    idleFxByBombType.Run();
                    idleFxByBombType2.Run();
                }
            }
        }

        public void UpdateSprite()
        {
            // Other bomb types above level 1, and Level 0, keep the current sprite. AddLevel and
            // SetLevel do not call this, so callers refresh the sprite themselves.
            if (Level == 1)
            {
                View.SetSprite(BombType);
            }
            else if (BombType == BombType.Round && 1 < Level)
            {
                View.SetSprite(string.Format(ROUND_BOMB_LEVEL_SPRITE, Level - 1));
            }
        }

        public void AddLevel(int level)
        {
            Level += level;
        }

        public void SetLevel(int level)
        {
            Level = level;
        }

        public void UpdateLastBursted()
        {
            // Makes the next TriggerTimerBomb wait until Level falls below its current value.
            lastBursted = Level;
        }

        public void UpdateBombType(BombType bombType)
        {
            BombType = bombType;
        }

        public void CheckFx()
        {
            // A used bomb always loses its idle visuals, wherever it is.
            if (IsUsed)
            {
                isFxPlaying = false;
                StopIdleAnimation();
                StopIdleFx();
                return;
            }

            // Visuals start or stop only when availability differs from isFxPlaying, so repeated
            // calls spawn no duplicates.
            if (isFxPlaying && !IsFxAvailable())
            {
                StopIdleAnimation();
                StopIdleFx();
                isFxPlaying = false;
            }
            else if (!isFxPlaying && IsFxAvailable())
            {
                isFxPlaying = true;
                PlayIdleFx();

                if (!IsUsed)
                {
                    PlayIdleAnimation();
                }
            }
        }

        public void TriggerTimerBomb(float time, bool isStained)
        {
            // A running timer chore is never restarted.
            if (timerBombChore != null && timerBombChore.IsExecuting)
                return;

            // Only a used round bomb with a level left, whose level has dropped since the last
            // burst, starts the timer. For example, with lastBursted 3, Level 3 is rejected and
            // Level 2 starts it.
            if (!IsUsed || BombType != BombType.Round || Level <= 0 || lastBursted <= Level)
                return;

            IsStained = isStained;

            Smart.Cleanup(ref timerBombChore);
            // Any finished chore is cleaned up before a new one starts; the CheckFx call then
            // hides idle visuals because the bomb is used.
            timerBombChore = Chore.Execute(TimerBombChore, time);
            CheckFx();
        }

        /// <summary>
        /// Repeats until Level reaches 0. Each round waits the given game seconds, then waits until
        /// the tile is Idle, records the level and dispatches BurstSelf.
        /// </summary>
        IEnumerator TimerBombChore(float time)
        {
            while (true)
            {
                yield return WaitFor.GameSeconds(time);
                // Holds the burst while the tile is in any state other than Idle.
                while (CurrentState != Tile.State.Idle)
                {
                    yield return WaitFor.Update();
                }

                if (Level <= 0)
                {
                    yield break;
                }

                lastBursted = Level;
                new BurstSelf()
                {
                    Tile = this,
                }.Dispatch();
            }
        }

        private void PlayIdleAnimation()
        {
            if (!Scouter.IsActive())
            {
                if (BombType == BombType.Homing)
                {
                    Animator.PlayFluttering(0.4f, 2f);

                }
                else if (BombType == BombType.Round)
                {
                    Animator.PlayBreathing(new Vector3(1.05f, 1.05f, 1), 2);
                }
                else if (BombType == BombType.Vertical)
                {
                    Animator.PlayBreathing(new Vector3(0.975f, 1.05f, 1), 2);
                }
                else if (BombType == BombType.Horizontal)
                {
                    Animator.PlayBreathing(new Vector3(1.05f, 0.975f, 1), 2);
                }
                else if (BombType == BombType.Cube)
                {
                    Animator.PlaySnooping(-5, 0.6f, 1.8f);
                }
            }
        }

        private void UpdateIdleFxColor()
        {
            // A cube gets the colour aura when any orthogonal neighbour is a bomb of a different
            // type; any other bomb gets it when a neighbour is a cube. Two adjacent cubes keep the
            // base aura.
            if ((BombType == BombType.Cube && (IsOtherBomb(Cell + PointI.Top) ||
                                               IsOtherBomb(Cell + PointI.Bottom) ||
                                               IsOtherBomb(Cell + PointI.Right) ||
                                               IsOtherBomb(Cell + PointI.Left))) ||
                 (BombType != BombType.Cube && (IsCube(Cell + PointI.Top) ||
                                                IsCube(Cell + PointI.Bottom) ||
                                                IsCube(Cell + PointI.Right) ||
                                                IsCube(Cell + PointI.Left))))
            {
                TileColor color = tileCounter.PickMostColorByColorOrder(null);
                ChangeIdleFxColor(TILE_TO_COLOR[color]);
            }
            else
            {
                ChangeIdleFxColor(BASE_BOMB_AURA_COLOR);
            }
        }

        private bool IsOtherBomb(PointI cell)
        {
            var bomb = Grid.GetTile(cell, false) as BombTile;

            if (bomb == null)
                return false;

            if (bomb.BombType != BombType)
                return true;

            return false;
        }

        private bool IsCube(PointI cell)
        {
            var bomb = Grid.GetTile(cell, false) as BombTile;

            if (bomb == null)
                return false;

            switch (bomb.BombType)
            {
                case BombType.Cube:
                    return true;
                default:
                    return false;
            }
        }

        private void ChangeIdleFxColor(Color color)
        {
            if (idleFx != null)
            {
                // Only the start colour of the back_light child's particle system changes; without
                // that child nothing happens.
                var aura = idleFx.Fx.Find("back_light");

                if (aura != null)
                {
                    var particle = aura.GetComponent<ParticleSystem>();
                    var main = particle.main;
                    main.startColor = color;
                }
            }
        }

        private bool IsFxAvailable()
        {
            // Idle visuals are hidden on a muffler cell or outside the grid's active area.
            if (muffler.IsMufflerCell(Cell))
                return false;

            if (Grid.IsInsideActiveArea(Cell) == false)
                return false;

            return true;
        }

        private void PlayBeforeExplosionAnimation()
        {
            // Plays once per spawn; further hits that the bomb survives only make it tremble.
            if (!isExplosionAnimationStarted)
            {
                isExplosionAnimationStarted = true;
                Animator.PlayBeforeExplosion();
            }
        }
    }
}
