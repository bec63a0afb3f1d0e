/*
 * Set up with a start cell and an angle, the bomb picks a target when it executes and locks it. It
 * then announces the flight with FlightStart and waits the flight time before destroying the
 * target tile and reporting the burst. With no usable tile it ends without locking or destroying
 * anything.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Butterfly let loose by a homing bomb: flies to a tile that a goal still needs (else any
    /// tile) and clears it.
    /// </summary>
    public class ButterflyBomb : Bomb
    {
        public class FlightStart : MessageBase
        {
            public ButterflyBomb Bomb;
            public PointI Target;
            public float Angle;
        }

        /// <summary>
        /// Seconds of game time between sending FlightStart and clearing the target.
        /// </summary>
        const float FLIGHT_TIME = 0.5f;
        float angle;

        public bool Setup(PointI cell, float angle)
        {
            BeginSetup();
            Cell = cell;
            this.angle = angle;
            SetBoomSound("ButterflyHit");
            Fsm.Setup(this, State.Execute);
            return EndSetup();
        }

        protected override void OnBeforeExecute()
        {
        }

        protected override IEnumerator OnExecuting()
        {
            var target = PickTarget();
            if (target == Coordinates.INVALID_CELL)
                yield break;

            Lock(target);
            new FlightStart { Bomb = this, Target = target, Angle = angle }.Dispatch();
            yield return WaitFor.GameSeconds(FLIGHT_TIME);

            // Cell moves to the target so that later uses of Cell refer to where the hit happened.
            Cell = target;
            DestroyTile(target, Tile.DestroyAnimation.Fade, false, true);
            NotifyBursted();
            PlayBoomSound();
        }

        PointI PickTarget()
        {
            var candidates = new List<PointI>();
            var wanted = new List<PointI>();
            foreach (var cell in Grid.GetCells(FindOptions.Occupied))
            {
                var tile = Grid.GetTile(cell);
                // Passes over cells with no active tile, tiles already being destroyed, bomb tiles
                // and locked cells; every other occupied cell becomes a candidate.
                if (tile == null || !tile.IsActive() || tile.CurrentState == Tile.State.Destroying || tile is BombTile || Grid.IsLocked(cell))
                    continue;
                candidates.Add(cell);
                foreach (var objective in EntitySystem.Enumerable<Objective>())
                {
                    // A cell is added once per objective that collects its tile, so a tile wanted
                    // by two goals is twice as likely to be drawn.
                    if (objective is CollectableObjective collectable && collectable.IsCollectingTile(tile))
                        wanted.Add(cell);
                }
            }

            var list = wanted.Count > 0 ? wanted : candidates;
            // Random.Range with int bounds excludes the upper one, so any index from 0 to Count-1
            // can be drawn.
            return list.Count > 0 ? list[Random.Range(0, list.Count)] : Coordinates.INVALID_CELL;
        }

        protected override void Despawn()
        {
            Bomb<ButterflyBomb>.Despawn(this);
        }
    }
}
