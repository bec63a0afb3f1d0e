/*
 * Runs an iron tile that stays off until one of its stored wire paths becomes fully connected,
 * then turns on, fires an IronBomb in its facing direction and places itself again at the same
 * cell. Setup resets a pooled instance with a direction. Deploy asks the injected Wire for paths
 * from the tile's cell. The WireTurnedOn handler matches the lit cell against those paths, starts
 * TurnOnChore once and dispatches a TurnedOn message. OnCleanup empties the paths so a reused
 * instance carries nothing into its next Setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelvezoClient;
using Melvezo;

namespace MT
{
    public class IronTile : Tile, IResettableEntity<PointI>, IBombSpawnable
    {
        public class TurnedOn : MessageBase
        {
            /// <summary>
            /// Filled with this tile's cell just before each dispatch.
            /// </summary>
            public PointI Cell;
        }

        [PrefabPool("Stage/IronTile", "2DRoot/Stage", null)]
        public override TileView View
        {
            get;
            protected set;
        }

        /// <summary>
        /// Each Renderer field uses the same child path as the Transform above it, so each pair
        /// refers to one child object.
        /// </summary>
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/On")]
        Transform onSprite;
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/On")]
        SpriteRenderer onRenderer;
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/Off")]
        Transform offSprite;
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/Off")]
        SpriteRenderer offRenderer;
        /// <summary>
        /// UpdateSprite shows at most one of these four arrows, and TurnOnChore hides all of them.
        /// </summary>
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/up")]
        Transform upSprite;
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/down")]
        Transform downSprite;
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/right")]
        Transform rightSprite;
        [PrefabPool("Stage/IronTile", null, null, ChildPath = "Sprite/left")]
        Transform leftSprite;

        [Injection]
        Wire wire;

        /// <summary>
        /// A single message object is reused for every dispatch.
        /// </summary>
        TurnedOn turnedOn = new TurnedOn();
        /// <summary>
        /// Unit step given to Setup; it picks the arrow sprite and is passed to the IronBomb
        /// spawned on turn-on.
        /// </summary>
        PointI ironDirection;
        /// <summary>
        /// Becomes true when turn-on starts and stays true until the next Setup, so the wire
        /// handler does nothing from then on.
        /// </summary>
        bool panelOn = false;

        List<List<PointI>> wirePaths = new List<List<PointI>>();   // IronTile부터 배터리(가 없을 경우 활성 지역을 벗어날 때)까지 경로 저장용
        /// <summary>
        /// Result buffer for GetAllTurnedOffWirePathCell; callers receive this same set, and its
        /// contents change on the next call.
        /// </summary>
        HashSet<PointI> turnedOffPathcells = new HashSet<PointI>();

        public IronTile()
        {

        }

        /// <summary>
        /// Cell stays INVALID_CELL until Deploy. ironDirection must be set before UpdateSprite,
        /// which reads it. Animator is spawned here and despawned in OnCleanup, and the state
        /// machine starts in Unplaced. Returns EndSetup's result.
        /// </summary>
        public bool Setup(PointI direction)
        {
            BeginSetup();
            OnSetup();
            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.A);
            SetMoveType(MoveType.A);
            isInvincible = true;
            SetTapSound("IronTap");

            MultiSpriteTileView view = View as MultiSpriteTileView;

            if (view)
            {
                view.ApplyNormal();
            }

            ironDirection = direction;
            panelOn = false;
            UpdateSprite();

            Animator = EntityPool<TileAnimator>.Spawn<Tile>(this);
            Fsm.Setup(this, State.Unplaced);

            return EndSetup();
        }

        /// <summary>
        /// Reverses Setup before the tile returns to the pool: it stops the state machine, returns
        /// the animator and restores the tile sorting order.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();
            Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref Animator);
            View.SetSortingOrder(StageSortingOrder.Tile);

            // The inner path lists are emptied as well as the outer list.
            for (int i = 0; i < wirePaths.Count; i++)
            {
                wirePaths[i].Clear();
            }

            wirePaths.Clear();
            turnedOffPathcells.Clear();
        }

        #region 메세지 핸들러들

        /// <summary>
        /// Checks the stored paths in order and acts on the first one that contains the lit cell
        /// and that wire.CheckWireSetConnected reports as connected. Example: with paths A and B
        /// where only B holds the cell, A fails the Contains test and B is checked for connection.
        /// </summary>
        [Handler]
        void Handler(Wire.WireTurnedOn msg)
        {
            if(panelOn == true)
            {
                return;
            }

            for (int i = 0; i < wirePaths.Count; i++)
            {
                if (wirePaths[i].Contains(msg.Cell) == false)
                {
                    continue;
                }

                if (wire.CheckWireSetConnected(wirePaths[i]) == false)
                {
                    continue;
                }

                // Set before starting the chore so a later message arriving mid-animation is
                // ignored; the loop stops here so only one TurnOnChore starts.
                panelOn = true;
                Chore.Execute(TurnOnChore);

                // 내장 Wire 제어 메세지 구축 및 발송
                turnedOn.Cell = Cell;
                turnedOn.Dispatch();
                break;
            }
        }

        #endregion

        #region 자기 생성, 폐기

        /// <summary>
        /// Spawn and Despawn go through EntityPool, so instances are reused and depend on Setup and
        /// OnCleanup for a full reset.
        /// </summary>
        public static IronTile Spawn(PointI direction)
        {
            return EntityPool<IronTile>.Spawn<PointI>(direction);
        }

        public static void Despawn(IronTile tile)
        {
            EntityPool<IronTile>.Despawn(tile);
        }

        #endregion

        #region 타겟 반환 구현

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is IronTile;
        }

        #endregion

        #region 함정 타일로서 Grid에 배치됨

        /// <summary>
        /// Paths are computed only when base.Deploy succeeds, because UpdatePaths searches from
        /// Cell. A failed deploy leaves wirePaths as they were.
        /// </summary>
        public override bool Deploy(PointI cell)
        {
            if(base.Deploy(cell) == false)
            {
                return false;
            }

            // Grid 배치 시 갱신해야 하는 것
            // 1. Paths 갱신
            UpdatePaths();

            return true;
        }

        #endregion

        #region 다른 코드에서 꺼내쓰는 메서드들

        /// <summary>
        /// Adds each cell that wire.IsTurnedOffWire reports as off. A cell shared by two paths
        /// appears once because the result is a set. Example: paths [a,b,c] and [c,d] with b and c
        /// off give {b, c}.
        /// </summary>
        public HashSet<PointI> GetAllTurnedOffWirePathCell()
        {
            turnedOffPathcells.Clear();

            for(int i = 0; i < wirePaths.Count; i++)
            {
                for(int j = 0; j < wirePaths[i].Count; j++)
                {
                    if(wire.IsTurnedOffWire(wirePaths[i][j]) == true)
                    {
                        turnedOffPathcells.Add(wirePaths[i][j]);
                    }
                }
            }

            return turnedOffPathcells;
        }

        #endregion

        #region 내부 함수들

        /// <summary>
        /// Direction mapping: (0,-1) shows up, (0,1) shows down, (1,0) shows right and (-1,0) shows
        /// left. Any other value leaves no arrow visible. The method always ends with the off
        /// sprite showing.
        /// </summary>
        void UpdateSprite()
        {
            upSprite.SetActive(false);
            downSprite.SetActive(false);
            rightSprite.SetActive(false);
            leftSprite.SetActive(false);

            if (ironDirection.x == 0 && ironDirection.y == -1)
            {
                upSprite.SetActive(true);
            }
            else if (ironDirection.x == 0 && ironDirection.y == 1)
            {
                downSprite.SetActive(true);
            }
            else if (ironDirection.x == 1 && ironDirection.y == 0)
            {
                rightSprite.SetActive(true);
            }
            else if(ironDirection.x == -1 && ironDirection.y == 0)
            {
                leftSprite.SetActive(true);
            }

            onSprite.SetActive(false);
            offSprite.SetActive(true);
        }

        /// <summary>
        /// Coroutine run by Chore.Execute. It fades in the on sprite over 0.3 seconds, hides the
        /// arrows, spawns the bomb, waits 0.5 game seconds and then places the tile again at its
        /// own cell.
        /// </summary>
        IEnumerator TurnOnChore()
        {
            SoundModule.PlaySound("IronActive");

            onSprite.SetActive(true);
            // The raised sorting order keeps the fading sprite in front while it animates; it is
            // set back to 10 at the end.
            onRenderer.sortingOrder = 12;
            onRenderer.color = Color.white.OverrideAlpha(0.0f);

            var tempColor = new Color(1.0f, 1.0f, 1.0f);
            var tracker = Melvezo.TimeTracker.Create(0.3f);

            while (tracker.IsIntervalOver == false)
            {
                // The rate goes from 0 to 1 across the 0.3 second interval, so alpha follows
                // elapsed time: at 0.15 seconds alpha is 0.5.
                var t = tracker.IntervalRate01;

                tempColor.a = Mathf.Lerp(0.0f, 1.0f, t);
                onRenderer.color = tempColor;

                yield return WaitFor.Update();
            }

            // Forces full opacity after the loop, since the last frame's rate can end below 1.
            onRenderer.color = Color.white;

            upSprite.SetActive(false);
            downSprite.SetActive(false);
            rightSprite.SetActive(false);
            leftSprite.SetActive(false);

            Bomb<IronBomb>.Spawn(this, Cell, ironDirection);
            yield return WaitFor.GameSeconds(0.5f);

            offSprite.SetActive(false);
            onRenderer.sortingOrder = 10;
            // The tile is taken off the grid before Place puts it back at the same cell.
            Grid.Unoccupy(this);
            Place(Cell);
        }

        /// <summary>
        /// wire.FindPath refills wirePaths by ref starting from Cell. An empty result is logged,
        /// and with no paths the wire handler has nothing to match, so it never turns the tile on.
        /// </summary>
        void UpdatePaths()
        {
            wire.FindPath(Cell, ref wirePaths);

            if (wirePaths.Count == 0)
            {
                Debug.LogError("배터리로 이어지는 경로가 하나도 없습니다!");
            }
        }
        #endregion
    }
}
